/*
 * Fills the card type, expiry month and expiry year dropdowns and converts between their
 * selections and a DateTime. The month and year lists hold consecutive numbers as values, which
 * lets SetExpiration turn a date into item indexes by subtraction.
 */
using System;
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
    /// <summary>Provides support for working with credit card web controls</summary>
    public class UtilCreditCard
        {
        //---- DROPDOWN LIST ROUTINES ----

        /// <summary>Fills a drop down list with credit card types</summary>
        public static void DropFillType(DropDownList d, string[] the_codes)
            {
            d.Items.Clear();
            int count = the_codes.Length;
            for (int i = 0; i < count; i++)
                {
                string the_value = the_codes[i];
                // The code is kept as the item value and the name from CreditCardNumber as the
                // text, so SelectedValue gives back the code.
                string the_text = CreditCardNumber.GetTypeName(the_value);
                d.Items.Add(new ListItem(the_text, the_value));
                }
            }

        /// <summary>Fills a drop down list with valid months for CC expiration</summary>
        public static void DropFillExpireMonth(DropDownList d)
            {
            // For credits we need 1 to 12
            int start = 1;
            int finish = 12;

            d.Items.Clear();
            for (int i = start; i <= finish; i++)
                {
                // Months are written without padding, so the values run from "1" to "12".
                string value = i.ToString();
                d.Items.Add(new ListItem(value, value));
                }
            }

        /// <summary>Fills a drop down list with years for cc expiration</summary>
        public static void DropFillExpireYear(DropDownList d)
            {
            int start = 2000;
            int finish = 2049;

            d.Items.Clear();
            for (int i = start; i <= finish; i++)
                {
                string value = i.ToString();
                d.Items.Add(new ListItem(value, value));
                }
            }


        //---- DATE/TIME ROUTINES ----

        /// <summary>Returns an expiration date from month/year dropdown list
        /// values formatted for Oracle</summary>
        public static DateTime GetExpiration(DropDownList drop_month, DropDownList drop_year)
            {
            // get expiration date
            int month = MyConvert.ToInt32(drop_month.SelectedValue);
            int year = MyConvert.ToInt32(drop_year.SelectedValue);
            // The day is the last of the month, so the card counts as valid through its whole
            // expiry month; month 2 of a leap year gives day 29.
            DateTime exp = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return exp;
            }

        /// <summary>Sets an expiration date from month/year dropdown list
        /// values formatted for Oracle</summary>
        public static void SetExpiration(
            DropDownList drop_month,
            DropDownList drop_year,
            DateTime date)
            {
            int month = date.Month;
            int year = date.Year;

            // The index is the value minus the first item's value, which holds only for lists
            // filled with consecutive numbers as above: month 7 gives index 6, and 2049 against a
            // first item of 2000 gives index 49.
            drop_month.SelectedIndex = month - MyConvert.ToInt32(drop_month.Items[0].Value);
            drop_year.SelectedIndex = year - MyConvert.ToInt32(drop_year.Items[0].Value);
            }
        }
    }
