/*
 * Treats an ArrayList of controls as one radio group and skips entries that are not RadioButtons.
 * The Pull methods report the checked button by ID suffix, list position or attribute. The Push
 * methods check a button by the same keys, uncheck the rest and fall back to the first enabled
 * button when no enabled one matches. Clear unchecks and disables every button. An ID is read as a
 * prefix followed by a name, and the prefix is "Radio" by default, so "RadioYes" has the name
 * "Yes".
 */
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Library;

namespace WebPage
{
    public class UtilRadioButton
    {
        /// <summary>
        /// Buttons stay disabled afterwards. The Push methods only check enabled buttons, so a Push
        /// after Clear checks nothing until some buttons are enabled again.
        /// </summary>
        public static void Clear(ArrayList control)
        {
            int limit = control.Count;
            if (limit > 0)
            {
                for (int i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        button.Checked = false;
                        button.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Pull and the one-argument PullName both use PullName with the "Radio" prefix.
        /// </summary>
        public static string Pull(ArrayList control)
        {
            return PullName(control);
        }
        public static string PullName(ArrayList control)
        {
            return PullName(control, "Radio");
        }
        /// <summary>
        /// Finds the first checked RadioButton and returns its ID without the prefix. Returns an
        /// empty string when no button is checked.
        /// </summary>
        public static string PullName(ArrayList control, string prefix)
        {
            string result = string.Empty;
            int limit = control.Count;
            if (limit > 0)
            {
                for (int i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        if (button.Checked == true)
                        {
                            // Only the prefix's length is used: the first prefix.Length characters
                            // are dropped, so "RadioMonthly" gives "Monthly". An ID shorter than
                            // the prefix makes Substring throw.
                            result = button.ID.Substring(prefix.Length);
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the position of the first checked button, or -1 if none is checked.
        /// </summary>
        public static int PullIndex(ArrayList control)
        {
            int result = -1;
            int limit = control.Count;
            if (limit > 0)
            {
                for (int i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        if (button.Checked == true)
                        {
                            // The position counts every list entry, including entries that are not
                            // RadioButtons, so it uses the same numbering as PushIndex.
                            result = i;
                            break;
                        }
                    }
                }
            }
            return result;
        }
        public static string PullAttrib(ArrayList control, string attrib)
        {
            return PullAttrib(control, attrib, string.Empty);
        }
        /// <summary>
        /// The named attribute of the first checked button is converted with MyConvert.ToString.
        /// The unknown default is returned only when no button is checked.
        /// </summary>
        public static string PullAttrib(ArrayList control, string attrib, string unknown)
        {
            string result = unknown;
            int limit = control.Count;
            if (limit > 0)
            {
                for (int i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        if (button.Checked == true)
                        {
                            result = MyConvert.ToString(button.Attributes[attrib]);
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Push and the two-argument PushName both use PushName with the "Radio" prefix.
        /// </summary>
        public static void Push(ArrayList control, string name)
        {
           PushName(control, name);
        }
        public static void PushName(ArrayList control, string name)
        {
            PushName(control, name, "Radio");
        }
        /// <summary>
        /// Every RadioButton is unchecked during the first pass. The first enabled button whose ID
        /// suffix matches name, ignoring case, is checked, and later matches stay unchecked. If
        /// none matches, a second pass checks the first enabled button, so a choice is checked
        /// whenever any button is enabled.
        /// </summary>
        public static void PushName(ArrayList control, string name, string prefix)
        {
            int limit = control.Count;
            if (limit > 0)
            {
                bool found = false;
                int i;
                for(i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        button.Checked = false;
                        if (button.Enabled == true)
                        {
                            // Disabled buttons are never matched, even when their name is equal.
                            // An ID shorter than the prefix throws here, as in PullName.
                            string item = button.ID.Substring(prefix.Length);
                            if (!found && string.Compare(item, name, true) == 0)
                            {
                                button.Checked = true;
                                found = true;
                                continue;
                            }
                        }
                    }
                }
                // For example, pushing "Weekly" to enabled buttons RadioAnnual and RadioMonthly
                // checks RadioAnnual.
                if (!found)
                {
                    for (i = 0; i < limit; i++)
                    {
                        if (control[i] is RadioButton)
                        {
                            RadioButton button = (RadioButton)control[i];
                            if (button.Enabled == true)
                            {
                                
                                button.Checked = true;
                                break;
                            }
                        }
                    }
                }
            }           
        }
        /// <summary>
        /// Position i counts every list entry, as PullIndex does. If entry i is not an enabled
        /// RadioButton, or i is out of range, the first enabled button is checked instead.
        /// </summary>
        public static void PushIndex(ArrayList control, int i)
        {
            int limit = control.Count;
            if (limit > 0)
            {
                bool found = false;
                int j;
                for (j = 0; j < limit; j++)
                {
                    if (control[j] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[j];
                        button.Checked = false;
                        if (button.Enabled == true && j == i)
                        {
                            button.Checked = true;
                            found = true;
                            continue;
                        }
                    }
                }
                if (!found)
                {
                    for (j = 0; j < limit; j++)
                    {
                        if (control[j] is RadioButton)
                        {
                            RadioButton button = (RadioButton)control[j];
                            if (button.Enabled == true)
                            {

                                button.Checked = true;
                                break;
                            }
                        }
                    }
                }
            } 
        }
        /// <summary>
        /// Matches the attribute value, converted with MyConvert.ToString, against text ignoring
        /// case. The argument order is text and then attribute name, the reverse of PullAttrib's
        /// order. Otherwise the same rules as PushName apply: all buttons are unchecked, only
        /// enabled ones match, and the first enabled button is the fallback.
        /// </summary>
        public static void PushAttrib(ArrayList control, string text, string attrib)
        {
            int limit = control.Count;
            if (limit > 0)
            {
                bool found = false;
                int i;
                for (i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        button.Checked = false;
                        if (button.Enabled == true)
                        {
                            string item = MyConvert.ToString(button.Attributes[attrib]);
                            if (!found && string.Compare(item, text, true) == 0)
                            {
                                button.Checked = true;
                                found = true;
                                continue;
                            }
                        }
                    }
                }
                if (!found)
                {
                    for (i = 0; i < limit; i++)
                    {
                        if (control[i] is RadioButton)
                        {
                            RadioButton button = (RadioButton)control[i];
                            if (button.Enabled == true)
                            {

                                button.Checked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses GetText with the "Radio" prefix.
        /// </summary>
        public static string GetText(ArrayList control, string name)
        {
            return GetText(control, name, "Radio");
        }
        /// <summary>
        /// Returns the display Text of the first button whose ID suffix matches name ignoring case,
        /// whether or not it is checked or enabled. Returns an empty string if none matches.
        /// </summary>
        public static string GetText(ArrayList control, string name, string prefix)
        {
            string result = string.Empty;
            int limit = control.Count;
            if (limit > 0)
            {
                for (int i = 0; i < limit; i++)
                {
                    if (control[i] is RadioButton)
                    {
                        RadioButton button = (RadioButton)control[i];
                        string item = button.ID.Substring(prefix.Length);
                        if (string.Compare(item, name, true) == 0)
                        {
                            result = button.Text;
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
