/*
 * Keeps a trail of visited page names as one slash-separated string.
 */
using System;
using System.Web;

using Library;

namespace WebPage
{
    public class PageChain
    {
        /// <summary>
        /// Keeps the chain up to, but not including, the first entry that matches the page ignoring
        /// case, then appends the page. With "A/B/C", page "B" gives "A/B" and page "D" gives
        /// "A/B/C/D".
        /// </summary>
        public static string Enter(string my_chain, string my_page)
        {
            string result = string.Empty;
            if (my_chain.Length > 0)
            {
                foreach (string item in my_chain.Split('/'))
                {
                    if (string.Compare(item, my_page, true) == 0)
                    {
                       break;
                    }
                    if (result.Length > 0) result = result + '/';
                    result = result + item;
                }
            }
            if (result.Length > 0) result = result + '/';
            result = result + my_page;
            return result;
        }
        /// <summary>
        /// Returns the second-to-last entry, trimmed: "A/B/C" gives "B". An empty chain or one with
        /// a single entry gives an empty string.
        /// </summary>
        public static string GetExit(string my_chain)
        {
            string result = string.Empty;
            if (my_chain.Length > 0)
            {
                string[] test = my_chain.Split('/');
                int index = test.Length;
                if (index > 1)
                {
                    index = index - 1;
                    index--;
                    result = test[index].Trim();
                }
            }
            return result;
        }       
    }
}
