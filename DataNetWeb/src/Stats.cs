/*
 * Records the last login as XML in a record's Stats field, adding to the XML already there instead
 * of replacing it.
 */
using System;
using System.Xml;
using Library;
using DataNetCommon;
using DataNetUtil;

namespace DataNetWeb
    {
    /// <summary>Manages the Stats field of the client record</summary>
    public class Stats
        {
        #region LOGIN
        //---- LOGIN ROUTINES ----

        /// <summary>Sets the last login information from the website</summary>
        public static void SetLogin(TableBasic t)
            {
            // The current local time and the source "Website" describe the login before the other
            // overload stores it.
            StatLogin l = new StatLogin(DateTime.Now, "Website");
            Stats.SetLogin(t, l);
            }

        /// <summary>Sets the last login information</summary>
        public static void SetLogin(TableBasic t, StatLogin last_login)
            {
            // set up an xml document
            XmlDocument doc = new XmlDocument();
            string temp = t["Stats"].GetString();
            if (temp.Length > 0)
                {
                // Text that does not parse is ignored, and the code goes on to look for or create
                // a Stats element.
                try
                    {
                    doc.LoadXml(temp);
                    }
                catch
                    { // do not fuss over errors
                    }
                }
            // look for the xml element under stats
            // create if not found
            XmlElement root = doc["Stats"];
            if (root == null)
                {
                // When the field was empty the document has no root, so the new Stats element
                // becomes it. The login is then written under that element, and the whole document
                // is stored back as text.
                root = doc.CreateElement("Stats");
                doc.AppendChild(root);
                }
            // update the login info
            last_login.Revise(root);
            // save the value back to the database
            t["Stats"].MyData = doc.OuterXml;
            }
        #endregion
        }
    }
