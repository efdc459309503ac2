/*
 * Clamps input to allowed ranges. A date of birth is held between about 101 years ago and today,
 * and an age is held between 0 and 100.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class InputRangeTest
    {
        public static DateTime DOB(DateTime d)
        {
            DateTime today = DateTime.Today;
            int day = today.Day;
            int month = today.Month;
            int year = today.Year;
            // The lower bound is the first of this month 101 years back, plus today's day number.
            // When today is the 15th, the bound is the 16th of this month, 101 years ago.
            DateTime low_dob = new DateTime(year - 100 - 1, month, 1).AddDays(day);
            DateTime high_dob = today;
            if(d < low_dob)
            {
                d = low_dob;
            }
            if(d > high_dob)
            {
                d = high_dob;
            }
            return d;
        }
        public static int Age(int d)
        {
            if (d < 0)
            {
                d = 0;
            }
            if (d > 100)
            {
                d = 100;
            }
            return d;
        }
    }
}
