/*
 * Saves and loads per-form language XML. Save reads the form's en-us file if it exists, removes
 * any element named after the form, and pushes the form and string table back in through
 * LangManager before rewriting the file. Entries for other forms in the same file are kept. Load
 * fetches a resource for another language key and pulls its content into the form and table; it
 * does nothing for en-us.
 */
using System.IO;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebPage
{
    public class LangDoc
    {
        public static void Save(HtmlForm form, Library.LangStrTable table, string r_path)
        {
            // r_path is joined directly to the form ID, so it must end with its own separator. For
            // example, "lang/" and form "Main" give "lang/Main_en-us.XML".
            string the_file = r_path + form.ID + "_en-us.XML";
            XmlDocument the_doc = Library.LangManager.NewDocument;
            if (File.Exists(the_file))
            {
                try
                {
                    string my_xml = Library.TextFile.Read(the_file);
                    the_doc.LoadXml(my_xml);
                }
                catch
                {
                    throw;
                }
            }
            // The old element for this form is removed first, so each save replaces that form's
            // data rather than adding a second copy.
            XmlElement form_elem = the_doc.DocumentElement[form.ID];
            if (form_elem != null)
            {
                the_doc.DocumentElement.RemoveChild(form_elem);
            }
            form_elem = Library.LangManager.PushWebUI(the_doc.DocumentElement, form);
            Library.LangManager.PushStrTable(form_elem, table, "LangTable");
            Library.TextFile.Write(the_file, Library.MyXMLText.Expand(the_doc.OuterXml));
        }

        public static void Load(HtmlForm form, Library.LangStrTable table, string r_name, string key)
        {
            // en-us in any casing returns at once without loading anything.
            if (string.Compare(key, "en-us", true) == 0) return;
            Library.ResLoad load = new Library.ResLoad();
            // Every exception from loading or pulling is swallowed, so a missing or broken
            // language resource raises no error.
            try
            {
                // The resource name is r_name, a pipe, then the form ID, an underscore and the
                // key, such as "Res|Main_fr-fr.XML".
                XmlDocument the_doc = load.LoadXML(r_name + '|' + form.ID + '_' + key + ".XML");
                XmlElement form_elem = Library.LangManager.PullWebUI(the_doc.DocumentElement, form);
                Library.LangManager.PullStrTable(form_elem, table, "LangTable");
            }
            catch
            {
            }
        }
    }
}
