/*
 * Fills a drop-down with consecutive whole numbers. Each number is both the text and the value,
 * and the list is cleared first.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class DropDownAge
    {
        public static void Fill(DropDownList d, int a_start, int a_stop)
        {
            d.Items.Clear();
            // The stop value is excluded: Fill(d, 18, 21) adds 18, 19 and 20, and a start at or
            // above the stop leaves the list empty.
            for (int i = a_start; i < a_stop; i++)
            {
                d.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
    }
}
