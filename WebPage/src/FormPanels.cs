/*
 * Treats the Panel controls directly under a form or parent control as exclusive views. JumpTo
 * shows the panel whose ID matches a name and hides all other panels. GetName reports the first
 * visible panel. Only immediate children are examined, so panels nested deeper are never shown,
 * hidden or reported.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class FormPanels
    {
        public static void JumpTo(HtmlForm form, string name)
        {
            JumpTo((Control)form, name);
        }
        public static void JumpTo(Control parent, string name)
        {
            bool found = false;
            for (int i = 0, j = parent.Controls.Count; i < j; i++)
            {
                Control control = parent.Controls[i];
                if (control is Panel)
                {
                    Panel panel = (Panel)control;
                    // The ID comparison ignores case. If several panels match, all of them are
                    // shown.
                    if (panel.ID != null && string.Compare(panel.ID, name, true) == 0)
                    {
                        panel.Visible = true;
                        found = true;
                    }
                    else
                    {
                        panel.Visible = false;
                    }
                }
            }
            // All non-matching panels have already been hidden when this throws, so an unknown
            // name leaves every child panel hidden.
            if (!found)
            {
                throw new Exception("Panel \"" + name + "\" not found.");
            }
        }
        public static string GetName(HtmlForm form)
        {
            return GetName((Control)form);
        }
        public static string GetName(Control parent)
        {
            string result = string.Empty;
            for (int i = 0, j = parent.Controls.Count; i < j; i++)
            {
                Control control = parent.Controls[i];
                // Returns the ID of the first visible Panel, or an empty string when no Panel
                // child is visible.
                if (control is Panel && control.Visible)
                {
                    result = control.ID;
                    break;
                }
            }
            return result;
        }
    }
}
