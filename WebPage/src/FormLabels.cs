/*
 * Hides every visible Label in a control tree whose ID, trimmed and compared without regard to
 * case, begins with "ERROR".
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class FormLabels
    {
        public static void ErrorOff(ControlCollection Controls)
        {
            Label label;
            foreach (Control control in Controls)
            {
                if (control is Label)
                {
                    label = (Label)control;
                    if (label.ID != null &&
                        label.ID.Trim().ToUpper().StartsWith("ERROR") && label.Visible)
                    {
                        label.Visible = false;
                    }
                }
                // Recursion walks the children of every control, labels included, so labels inside
                // nested containers are reached too.
                ErrorOff(control.Controls);
            }
        }
    }
}
