/*
 * Routes a postback from dynamically created controls to a handler method on the page, chosen by
 * name. Register stores a handler name in view state under KeyPrefix plus a control-ID prefix.
 * PostBack collects and removes every such entry. Then, for each stored prefix that starts the
 * event target, it invokes the page's non-public instance method of that name with the rest of the
 * target as its only string argument. Entries are removed on every PostBack, so a page must
 * register again to handle a later postback.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using Library;

namespace WebPage
{
    public class DynamicControl
    {
        public static string KeyPrefix = "Dynamic_";
        /// <summary>
        /// Registering the same prefix again overwrites the earlier method name.
        /// </summary>
        public static void Register(StateBag view_state, string the_prefix, string the_method)
        {
            string key = KeyPrefix + the_prefix;
            view_state[key] = the_method;
        }
        public static void PostBack(StateBag view_state, string event_target, Control the_page)
        {
            ArrayList entry = new ArrayList();
            string key;
            string the_method;
            // Matching entries are copied out first so that keys can be removed after the
            // enumeration of view_state.Keys has finished.
            foreach (string item in view_state.Keys)
            {
                if (item.StartsWith(KeyPrefix))
                {
                    key = item.Substring(KeyPrefix.Length);
                    the_method = (string)view_state[item];
                    entry.Add(new dynamic_item(key, the_method));
                }
            }
            // Every registration is dropped, matched or not, before any handler runs.
            foreach (dynamic_item item in entry)
            {
                view_state.Remove(KeyPrefix + item.the_prefix);
            }
            
            string the_control;
            Type my_type;
            MethodInfo my_method;
            object[] parameter;
            
            foreach (dynamic_item item in entry)
            {
                // Several prefixes can match one target, for example "Row" and "RowEdit". Each
                // match invokes its own handler, in the order the entries were collected.
                if (event_target.StartsWith(item.the_prefix))
                {
                    // With the prefix "Del_" and the target "Del_42", the handler receives "42".
                    the_control = event_target.Substring(item.the_prefix.Length);
                    my_type = the_page.GetType();
                    // The lookup uses the page's runtime type and only non-public instance
                    // methods. If no method is found, the entry is skipped without error.
                    my_method = my_type.GetMethod(item.the_method, 
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    if (my_method != null)
                    {
                        parameter = new object[1];
                        parameter[0] = the_control;
                        
                        try
                        {
                            my_method.Invoke(the_page, parameter);
                        }
                        catch (Exception ex)
                        {
                            // Invoke wraps a handler's exception, so the inner exception's message
                            // is reported and kept as the cause, and the new message names the
                            // handler.
                            Exception cause = ex.InnerException ?? ex;
                            throw new Exception("Error in DynamicControl.PostBack method \"" +
                                item.the_method + "\" {" + cause.Message + "}", cause);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Holds one registration read from view state: the control-ID prefix and the handler
        /// method name.
        /// </summary>
        private class dynamic_item
        {
            public string the_prefix;
            public string the_method;
            
            public dynamic_item(string the_prefix, string the_method)
            {
                this.the_prefix = the_prefix;
                this.the_method = the_method;
            }
        }
    }
}
