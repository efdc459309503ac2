/*
 * Sends HTML e-mail through an SMTP server whose name and sender address come from an EMail.Init
 * text loaded from a resource beside the assembly. The settings are read on the first send and
 * then reused for the life of the instance. A failure while sending is logged and turned into a
 * false return value.
 */
using System;
using System.Collections;
using System.Net.Mail;
using Library;
using DataNetCommon;

namespace DataNetWeb
    {
    /// <summary>Defines an object which handles sending email 
    /// from the website</summary>
    public class WebEMail
        {
        private string RPath; // path to the module assembly
        private string RName; // full path of the resource file 
        private InitFile the_init;

        ///<summary>Constructor</summary>
        public WebEMail()
            {
            AssemblyInfo info = new AssemblyInfo();
            this.RPath = info.RPath;
            // The resource name is the assembly folder path followed by the RFile value;
            // LoadInitFile later appends a "|" and the item name to it.
            this.RName = RPath + DataNetWeb.RFile; // full path of the resource file 
            this.the_init = null;
            }


        //---- SEND EMAIL ROUTINES ----


        /// <summary>Sends an email message with optional attachments</summary>
        public bool SendEMail(
            string address_to,
            string the_subject,
            string the_body)
            {
            // Passing null for the attachments skips the loop that adds them.
            return SendEMail(address_to, the_subject, the_body, null);
            }

        /// <summary>Sends an email message with optional attachments</summary>
        public bool SendEMail(
            string address_to,
            string the_subject,
            string the_body,
            ArrayList attachments)
            {
            // set up return value
            bool success = false;

            // load the parameters init file
            this.LoadInitFile();

            // set up SMTP sender
            string the_server = this.the_init["SmtpServer"];
            string the_from = this.the_init["AddressFrom"];
            SmtpClient the_sender = new SmtpClient(the_server);

            // set up email message
            MailMessage the_email = new MailMessage();
            try
                {
            the_email.From = new MailAddress(the_from);
            the_email.To.Add(new MailAddress(address_to));
            the_email.Subject = the_subject;
            // Every message is flagged as HTML, so a plain-text body needs HTML tags for its line
            // breaks to show.
            the_email.IsBodyHtml = true;
            the_email.Body = the_body;
            if (attachments != null)
                {
                int count = attachments.Count;
                for (int i = 0; i < count; i++)
                    { // attach the files
                    // Each entry must be a string holding a file path, which Attachment opens; an
                    // entry of another type fails the cast.
                    the_email.Attachments.Add(new Attachment((string)attachments[i]));
                    }
                }

            // send the email
                the_sender.Send(the_email);
                success = true;
                }
            catch (Exception x)
                { // log any errors and otherwise ignore
                // The exception goes to the site's error log through WebError, and success stays
                // false so the caller learns of the failure from the return value.
                WebError my_err = new WebError();
                my_err.AppendLog(x);
                }
            finally
                {
                the_email.Dispose();
                the_sender.Dispose();
                }
            return success;
            }

        ///<summary>Loads the email init file if needed</summary>
        private void LoadInitFile()
            {
            // load email settings
            if (this.the_init == null)
                {
                this.the_init = new InitFile();
                ResLoad loader = new ResLoad();
                string wt = "EMail";
                // The resource key is the resource file path, a "|" separator and EMail.Init; its
                // text is parsed into the_init, which later lookups read by key.
                this.the_init.FileText(loader.LoadString(this.RName + "|" + wt + ".Init"));
                }
            }

        }
    }
