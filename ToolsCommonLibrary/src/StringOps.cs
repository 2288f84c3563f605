/*
 * Small string helpers: capitalising the first letter, counting one character, and subtracting one
 * list of strings from another.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StringOps
    {
        public static string CapitalizeWord(string word)
        {
            if (String.IsNullOrEmpty(word))
            {
                return String.Empty;
            }
            else
            {
                char[] chars = word.ToCharArray();
                // Only the first character changes, so "hELLO" becomes "HELLO"; ToUpper uses the
                // current culture.
                chars[0] = Char.ToUpper(chars[0]);
                return new string(chars);
            }
        }

        public static int CountNumberOfOccurrances(string word, char charToCount)
        {
            var charsFound =
                from w in word
                where w == charToCount
                select w;
            return charsFound.Count();
        }

        public static List<string> StringListSubtract(List<string> biglist, List<string> smalllist)
        {
            List<string> returnList = new List<string>();
            foreach (string bigStr in biglist)
            {
                // Keeps the first occurrence of each string in its original order, and the
                // comparison is exact and case-sensitive. Example: [a, b, a, c] minus [c] gives
                // [a, b].
                if (!smalllist.Contains(bigStr))
                    if (!returnList.Contains(bigStr))
                        returnList.Add(bigStr);
            }

            return returnList;
        }
    }
}
