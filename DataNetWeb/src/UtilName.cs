/*
 * Compares two three-part names loosely, calling them different only when some pair of non-blank
 * parts shows no containment in either direction.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DataNetCommon;
using Library;

namespace DataNetWeb
    {
    /// <summary>Provides support for working with name values</summary>
    public class UtilName
        {
        //---- COMPARISON METHODS ----

        /// <summary>Returns True unless some pair of name parts bears no resemblance</summary>
        public static Boolean IsSimilar(
            string a_first,
            string a_middle,
            string a_last,
            string b_first,
            string b_middle,
            string b_last)
            {
            // Each part is trimmed and upper-cased, so case and surrounding spaces never matter; a
            // null part fails at Trim.
            bool is_different = false;

            string t_first = a_first.Trim().ToUpper();
            string t_middle = a_middle.Trim().ToUpper();
            string t_last = a_last.Trim().ToUpper();
            string f_first = b_first.Trim().ToUpper();
            string f_middle = b_middle.Trim().ToUpper();
            string f_last = b_last.Trim().ToUpper();

            // A pair counts as matching when either part is blank or one contains the other: "JON"
            // against "JONATHAN" passes, while "ANN" against "BETH" marks the names different. One
            // differing pair is enough.
            if (t_first.Length > 0 && f_first.Length > 0 && t_first.IndexOf(f_first) == -1 && f_first.IndexOf(t_first) == -1)
                is_different = true;

            if (t_middle.Length > 0 && f_middle.Length > 0 && t_middle.IndexOf(f_middle) == -1 && f_middle.IndexOf(t_middle) == -1)
                is_different = true;

            if (t_last.Length > 0 && f_last.Length > 0 && t_last.IndexOf(f_last) == -1 && f_last.IndexOf(t_last) == -1)
                is_different = true;

            return !is_different;
            }
        }
    }
