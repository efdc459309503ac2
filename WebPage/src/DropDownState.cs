/*
 * Copies each entry of a state list into a drop-down in list order. Each item shows the state name
 * and uses the state code as its value.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ListItem = System.Web.UI.WebControls.ListItem;
using Library;

namespace WebPage
{
    public class DropDownState
    {
        public static void Fill(DropDownList d, StateList s_list)
        {
            d.Items.Clear();
            for (int i = 0, j = s_list.States.Count; i < j; i++)
            {
                Library.StateItem s_item = (Library.StateItem)s_list.States[i];
                d.Items.Add(new ListItem(s_item.StateName, s_item.StateCode));
            }
        }
    }
}
