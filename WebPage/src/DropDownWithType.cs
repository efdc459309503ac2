/*
 * Fills a drop-down with the Amount, Interest and Free choices, using the same string for text and
 * value, and adds RMD only when type is 1.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class DropDownWithType
    {
        public static void Fill(DropDownList d)
        {
            int type = 0;
            Fill(d, type);
        }
        /// <summary>
        /// The one-argument overload passes type 0, so it never offers RMD. Any type other than 1
        /// behaves the same way.
        /// </summary>
        public static void Fill(DropDownList d, int type)
        {
            d.Items.Clear();
            d.Items.Add(new ListItem("Amount", "Amount"));
            d.Items.Add(new ListItem("Interest", "Interest"));
            d.Items.Add(new ListItem("Free", "Free"));
            if (type == 1)
            {
                d.Items.Add(new ListItem("RMD", "RMD"));
            }
        }
    }
}
