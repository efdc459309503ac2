/*
 * Lists every record of a product profile in a drop-down. Each item shows the record's Name with
 * "[SM]" removed and uses its Index as the value.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ListItem = System.Web.UI.WebControls.ListItem;
using Library;

namespace WebPage
{
    public class DropDownProduct
    {
        public static void Fill(DropDownList d, ProdProfile profile)
        {
            d.Items.Clear();
            // Root is changed while the records are walked, so the caller's Root is saved here and
            // restored after the loop.
            string old_root = profile.Root;
            profile.Root = string.Empty;
            string[] produce = profile.ListRecord(string.Empty);
            for (int i = produce.Length, j = 0; j < i; j++)
            {
                // Root is set to each listed record before its Name and Index are read.
                profile.Root = produce[j];
                d.Items.Add(new ListItem(
                    profile.GetString("Name").Replace("[SM]", string.Empty),
                    profile.GetString("Index")));
            }
            profile.Root = old_root;
        }
    }
}
