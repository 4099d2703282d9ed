/*
 * Appends messages and exception reports to one text file in the user's temp folder. The file is
 * opened and closed on every call, and any error is swallowed so that logging never throws to its
 * caller.
 */
using System;
using System.IO;

namespace QBSearchIndexer
{
    internal static class Logger
    {
        /// <summary>
        /// Shared by both overloads, so every instance in the process writes to the same file.
        /// </summary>
        static string tempFile = System.IO.Path.GetTempPath() + "\\QBSearchIndexerError.txt";
        private const bool m_logEnabled = true;

        internal static void Log(Exception ex)
        {
            try
            {
                // The true argument appends to the file instead of overwriting it.
                using (var writer = new StreamWriter(tempFile, true))
                {
                    writer.WriteLine("--Exception Data START--");
                    writer.WriteLine("Time: " + DateTime.Now.ToString());
                    writer.WriteLine(ex.Source);
                    writer.WriteLine(ex.Message);
                    writer.WriteLine(ex.StackTrace);
                    writer.WriteLine("--Exception Data END--");
                    writer.WriteLine();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the message as a single line, with no time stamp.
        /// </summary>
        internal static void Log(string msg)
        {
            try
            {
                using (var writer = new StreamWriter(tempFile, true))
                {
                    writer.WriteLine(msg);
                }
            }
            catch
            {

            }
        }

    }

}
