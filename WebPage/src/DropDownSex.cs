/*
 * Fills a drop-down with the two sex choices, coded "0" for Male and "1" for Female, and replaces
 * any earlier items.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ListItem = System.Web.UI.WebControls.ListItem;
using Library;

namespace WebPage
{
    public class DropDownSex
    {
        public static void Fill(DropDownList d)
        {
            d.Items.Clear();
            d.Items.Add(new ListItem("Male", "0"));
            d.Items.Add(new ListItem("Female", "1"));
        }
    }
}
