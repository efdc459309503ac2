/*
 * Fills a drop-down with payment-frequency choices, each with a fixed code from "0" (Annual) to
 * "3" (Monthly) as its value. One overload always adds all four choices; the other adds only the
 * choices a product profile enables under a given key prefix.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ListItem = System.Web.UI.WebControls.ListItem;
using Library;

namespace WebPage
{
    public class DropDownMode
    {
        public static void Fill(DropDownList d)
        {
            d.Items.Clear();
            d.Items.Add(new ListItem("Annual", "0"));
            d.Items.Add(new ListItem("Semi-Annual", "1"));
            d.Items.Add(new ListItem("Quarterly", "2"));
            d.Items.Add(new ListItem("Monthly", "3"));
        }

        /// <summary>
        /// Each choice is added only when its profile key, such as prefix + ".Monthly", reads
        /// exactly 1. Codes keep their fixed numbers when earlier choices are skipped, so Quarterly
        /// alone still has value "2".
        /// </summary>
        public static void Fill(DropDownList d, ProdProfile profile, string prefix)
        {
            d.Items.Clear();
            // With no ".Root" entry under the prefix, the list falls back to Annual alone.
            if (profile.Exists(prefix + ".Root"))
            {
                // If none of the four flags equals 1, the list ends up empty.
                if (profile.GetInt32(prefix + ".Annually") == 1)
                {
                    d.Items.Add(new ListItem("Annual", "0"));
                }
                if (profile.GetInt32(prefix + ".Semiannually") == 1)
                {
                    d.Items.Add(new ListItem("Semi-Annual", "1"));
                }
                if (profile.GetInt32(prefix + ".Quarterly") == 1)
                {
                    d.Items.Add(new ListItem("Quarterly", "2"));
                }
                if (profile.GetInt32(prefix + ".Monthly") == 1)
                {
                    d.Items.Add(new ListItem("Monthly", "3"));
                }
            }
            else
            {
                d.Items.Add(new ListItem("Annual", "0"));
            }
        }
    }
}
