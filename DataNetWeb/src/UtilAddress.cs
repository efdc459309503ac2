/*
 * Fills a state dropdown from the product's state list, selects a state by its code, and enables
 * or disables that dropdown depending on the country typed in a text box. Both selecting and
 * resetting rely on index 0 being the blank entry that DropFillState puts first.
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
    /// <summary>Provides support for working with Address parts</summary>
    public class UtilAddress
        {
        //---- DROPDOWN LIST ROUTINES ----

        /// <summary>Fills a drop down list with all the US states and 
        /// territories, empty in front</summary>
        public static void DropFillState(DropDownList d)
            {
            WebProduct product = new WebProduct();
            StateList st = product.GetStateList();

            d.Items.Clear();
            // The blank first entry lets a form show no state, and it is what DropFindState and
            // ResolveState fall back to.
            d.Items.Add(new ListItem(string.Empty, string.Empty));
            int count = st.States.Count;
            for (int i = 0; i < count; i++)
                {
                Library.StateItem item = (Library.StateItem)st.States[i];
                d.Items.Add(new ListItem(item.StateName, item.StateCode));
                }
            }

        /// <summary>Finds the state</summary>
        public static void DropFindState(DropDownList d, string s_code)
            {
            int count = d.Items.Count;
            if (count > 0)
                {
                // j starts at 0, so an unknown or empty code selects the first item; codes match
                // without regard to case. An empty list is left untouched.
                int j = 0;
                for (int i = 0; i < count; i++)
                    {
                    if (string.Compare(s_code, d.Items[i].Value, true) == 0)
                        {
                        j = i;
                        break;
                        }
                    }
                d.SelectedIndex = j;
                }
            }


        //---- ADDRESS *THING* RESOLUITION ROUTINES ----

        /// <summary>Resolves the backround for a State when the Country has
        /// been specified</summary>
        public static void ResolveState(DropDownList d, TextBox t)
            {
            string country = t.Text.Trim();
            bool show_state = false;

            if (country.Length == 0 || AddressLocale.IsUSA(country))
                show_state = true;

            if (show_state)
                {
                d.Enabled = true;
                }
            else
                {
                // Outside the USA the state is reset to the first entry before the list is
                // disabled, so a stale state is not kept; this needs at least one item in the
                // list.
                d.SelectedIndex = 0;
                d.Enabled = false;
                }
            }
        }
    }
