/*
 * Finds, selects and reads drop-down items by text or value. The Find methods return the index of
 * the first match ignoring case, or -1. The Select methods build on Find and fall back to the
 * first item. The Pull methods return an empty string when nothing is selected.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class UtilDropDownList
    {
        public static int FindText(DropDownList d, string t)
        {
            int result = -1;
            for (int i = 0, j = d.Items.Count; i < j; i++)
            {
                ListItem item = d.Items[i];
                // Matching ignores case, so "ohio" finds an item with the text "Ohio". Only the
                // first of several equal texts is found.
                if (string.Compare(t, item.Text, true) == 0)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }
        public static int FindValue(DropDownList d, string t)
        {
            int result = -1;
            for (int i = 0, j = d.Items.Count; i < j; i++)
            {
                ListItem item = d.Items[i];
                // This compares the item's Value, not its Text, using the same case-insensitive
                // first-match rule.
                if (string.Compare(t, item.Value, true) == 0)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        public static void SelectText(DropDownList d, string t)
        {
            int i = FindText(d, t);
            // Unmatched text selects item 0 instead of clearing the selection.
            if (i == -1) i = 0;
            d.SelectedIndex = i;
        }
        public static void SelectValue(DropDownList d, string t)
        {
            int i = FindValue(d, t);
            // As with SelectText, a value that is not in the list selects the first item.
            if (i == -1) i = 0;
            d.SelectedIndex = i;
        }

        public static string PullText(DropDownList d)
        {
            string result = string.Empty;
            // SelectedItem is null when nothing is selected, and that case yields an empty string.
            if (d.SelectedItem != null)
            {
                result = d.SelectedItem.Text;
            }
            return result;
        }
        public static string PullValue(DropDownList d)
        {
            string result = string.Empty;
            if (d.SelectedItem != null)
            {
                result = d.SelectedItem.Value;
            }
            return result;
        }
    }
}
