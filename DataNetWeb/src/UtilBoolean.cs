/*
 * Fills two-item dropdowns whose labels differ but whose values are always the strings produced by
 * bool.ToString, with false first.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ListItem = System.Web.UI.WebControls.ListItem;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DataNetCommon;
using Library;

namespace DataNetWeb
    {
    /// <summary>Provides support for working with boolean web controls</summary>
    public class UtilBoolean
        {

        //---- YES/NO ROUTINES ----

        /// <summary>Fills a drop down list with No/Yes bool values</summary>
        public static void DropFillNoYes(DropDownList d)
            {
            d.Items.Clear();
            // The values are "False" and "True", so bool.Parse on SelectedValue reads any of these
            // lists the same way, and index 0 is always false.
            d.Items.Add(new ListItem("No", false.ToString()));
            d.Items.Add(new ListItem("Yes", true.ToString()));
            }

        /// <summary>Fills a drop down list with Off/On bool values</summary>
        public static void DropFillOffOn(DropDownList d)
            {
            d.Items.Clear();
            // Off/On uses the same values as No/Yes, so a stored bool selects the same index in
            // either list.
            d.Items.Add(new ListItem("Off", false.ToString()));
            d.Items.Add(new ListItem("On", true.ToString()));
            }

        /// <summary>Fills a drop down list with False/True bool values</summary>
        public static void DropFillFalseTrue(DropDownList d)
            {
            d.Items.Clear();
            d.Items.Add(new ListItem("False", false.ToString()));
            d.Items.Add(new ListItem("True", true.ToString()));
            }
        }
    }
