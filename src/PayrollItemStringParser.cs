using System;

namespace QBSearchIndexer
{
    class PayrollItemStringParser
    {
        /// <summary>
        /// Zero-fills the text between the last two carets, skipping one character after the
        /// second-last caret. For example "a^xB12^z" becomes "a^x000^z", since lengthToBeChanged =
        /// 6 - 1 - 2 = 3 covers "B12", from index 3.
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
                            string replaceString = new string('0', lengthToBeChanged);

                            // Only the part between the carets is swapped, not the same text
                            // elsewhere in the string.
                            returnString = inputString.Substring(0, secondLastIndex + 2) + replaceString
                                + inputString.Substring(lastIndex);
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
