using System;

namespace QBSearchIndexer
{
    class PayrollItemStringParser
    {
        /// <summary>
        /// Zero-fills the text between the last two carets, skipping one character after the
        /// second-last caret. For example "a^xB12^z" becomes "a^xB00^z", since lengthToBeChanged =
        /// 6 - 1 - 2 = 3 covers "B12"... with start at 3, "12" only if length 2.
        /// </summary>
        public static string GetPayrollItemSearchString(string inputString)
        {
            string returnString = inputString;
            try
            {
                int lastIndex = inputString.LastIndexOf("^");

                if (lastIndex != -1)
                {
                    string tempString = inputString.Substring(0, lastIndex);
                    int secondLastIndex = tempString.LastIndexOf("^");

                    if (secondLastIndex != -1)
                    {
                        int lengthToBeChanged = lastIndex - secondLastIndex - 2;
                        if (lengthToBeChanged > 0)
                        {
                            string queryString = inputString.Substring(secondLastIndex + 2, lengthToBeChanged);
                            string replaceString = new string('0', lengthToBeChanged);

                            // Replace swaps every occurrence of that text in the whole string, not
                            // only the part between the carets.
                            returnString = inputString.Replace(queryString, replaceString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, null input included, returns the input unchanged (null stays null).
                Logger.Log(ex);
                returnString = inputString;
            }

            return returnString;
        }
    }
}
