/*
 * Static helpers for a folder of XML files, each holding a list of Packet items, plus the dialogs
 * that pick, name, back up and restore those files. Load, Save and Delete all build the same path:
 * the folder, then the name with spaces turned into underscores, then ".XML". Select, NameTag,
 * Backup and Restore each load a settings file named "FileStore_" plus the group plus ".Init" with
 * parent_init as its parent. They make it the parent of each dialog's Init and save it back at the
 * end, so one group's dialogs share settings such as BackupFolder. The overloads taking a
 * System.Windows.Window convert it with UIThunk.WindowToForm and pass on to the Form overloads.
 * Failures are rethrown as a new Exception whose text names the method and keeps only the inner
 * message in braces.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using Library;
namespace Library
{
public class FileStore
    {
    /// <summary>
    /// Writes the built-in English texts for the store's error messages into lang_element under
    /// fixed keys. Backup calls it on a fresh language document, so those texts are still available
    /// when the caller passes no language element.
    /// </summary>
    public static void LangTemplate(XmlElement lang_element)
        {
        LangManager.PushText(lang_element, "StoreErrHeading", "Error");
        LangManager.PushText(lang_element, "StoreErrEmpty", "The storage folder is empty.");
        LangManager.PushText(lang_element, "StoreErrLoad", "Could not load the file.");
        LangManager.PushText(lang_element, "StoreErrSave", "Could not save the file.");
        LangManager.PushText(lang_element, "StoreErrBackup", "Could not backup.");
        LangManager.PushText(lang_element, "StoreErrRestore", "Could not restore.");
        }
    /// <summary>
    /// Same as the full overload, with an empty column list.
    /// </summary>
    public static string Select(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate,
        string group, string f_dir, bool can_def, ref string def_name)
        {
        return Select(owner, parent_init, lang_element, grow_rate, group, f_dir, can_def, ref def_name, new ArrayList());
        }
    /// <summary>
    /// Converts the window to its Form owner and shows the same dialog.
    /// </summary>
    public static string Select(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, 
        string group, string f_dir, bool can_def, ref string def_name, ArrayList col_list)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        return Select(form, parent_init, lang_element, grow_rate, group, f_dir, can_def, ref def_name, col_list);
        }
    public static string Select(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, 
        string group, string f_dir, bool can_def, ref string def_name)
        {
        return Select(owner, parent_init, lang_element, grow_rate, group, f_dir, can_def, ref def_name, new ArrayList());
        }
    /// <summary>
    /// Shows FormFileList over f_dir and returns the chosen file name, or an empty string if the
    /// dialog is cancelled or nothing is selected. When can_def is true, def_name is updated
    /// through the ref parameter.
    /// </summary>
    public static string Select(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, 
        string group, string f_dir, bool can_def, ref string def_name, ArrayList col_list)
        {
        string result;
        result = string.Empty;
        try
            {
            string my_file;
            // The same name pattern is used by NameTag, Backup and Restore, so all of a group's
            // dialogs read and write one settings file.
            my_file = "FileStore_" + group + ".Init";
            InitFile init_file;
            init_file = new InitFile();
            init_file.Parent = parent_init;
            init_file.FileLoad(my_file);
            FormFileList form = new FormFileList(grow_rate, f_dir, can_def, def_name, col_list);
            if (lang_element != null)
                {
                LangManager.PullControl(lang_element, form);
                }
            // Chains the form's own settings to the group file, which is in turn chained to
            // parent_init.
            form.Init.Parent = init_file;
            if (form.ShowDialog(owner) == DialogResult.OK)
                {
                FileListItem item;
                item = form.Selected;
                if (item != null)
                    {
                    result = item.FileName;
                    }
                }
            // The default is read even after Cancel, and def_name keeps its incoming value when
            // the form reports no default.
            if (can_def)
                {
                FileListItem item;
                item = form.Default;
                if (item != null)
                    {
                    def_name = item.FileName;
                    }
                }
            form.Dispose();
            // The group settings are written back only after the dialog has closed and been
            // disposed.
            init_file.FileSave(my_file);
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Select {" + e.Message + "}");
            }
        return result;
        }
    /// <summary>
    /// load items
    /// </summary>
    /// <param name="f_dir">store folder, ends with a slash</param>
    /// <param name="f_name">file name without extension</param>
    public static ArrayList Load(string f_dir, string f_name)
        {
        ArrayList data;
        data = new ArrayList();
        try
            {
            FileStream file;
            // The path is built by plain concatenation, so f_dir needs its trailing separator. For
            // example, f_dir "C:\Store\" and f_name "My Items" give "C:\Store\My_Items.XML".
            file = new FileStream(f_dir + f_name.Replace(' ', '_') + ".XML",
                             FileMode.Open, FileAccess.Read);
            int cnt;
            cnt = (int)file.Length;
            byte[] buffer = new byte[cnt];
            file.Read(buffer, 0, cnt);
            file.Close();
            UTF8Encoding encode;
            encode = new UTF8Encoding();
            string doc_text;
            doc_text = encode.GetString(buffer, 0, cnt);
            // A byte-order mark at the start of the file decodes to U+FEFF. Dropping it lets
            // LoadXml start at the root element, so files with or without a mark both load.
            if (doc_text.Length > 0 && doc_text[0] == '\uFEFF')
                {
                doc_text = doc_text.Substring(1);
                }
            XmlDocument xdoc;
            xdoc = new XmlDocument();
            xdoc.LoadXml(doc_text);
            XmlElement m_data;
            // The root element must be named Data; any other root gives a null here and the load
            // fails.
            m_data = xdoc["Data"];
            if (m_data == null)
                {
                throw new Exception("Element \"Data\" not found");
                }
            XmlNodeList item_list;
            item_list = m_data.ChildNodes;
            int num;
            num = item_list.Count;
            // Every child of Data must be an element. Insignificant whitespace, such as the line
            // breaks Save writes, is not kept because XmlDocument drops it by default, but a
            // comment or text node fails the whole load.
            for (int i = 0; i < num; i++)
                {
                if (item_list[i].NodeType == XmlNodeType.Element)
                    {
                    XmlElement node;
                    node = (XmlElement)item_list[i];
                    Packet packet;
                    packet = new Packet();
                    // The element name becomes the packet's Tag, the reverse of Save, which writes
                    // Tag as the element name.
                    packet.Tag = node.Name;
                    try
                        {
                        packet.MarkupIn(node.OuterXml, node.Name);
                        }
                    catch (Exception e)
                        {
                        // Adds the offending element name to the message, so the outer wrapper
                        // reports which item failed.
                        throw new Exception("Element \"" + node.Name + "\" parse failure {" + e.Message + "}");
                        }
                    data.Add(packet);
                    }
                else
                    {
                    throw new Exception("Node \"" + item_list[i].Name + "\" unknown type");
                    }
                }

            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Load   {" + e.Message + "}");
            }
        return data;
        }
    /// <summary>
    /// name a file
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public static string NameTag(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, 
        string group)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        return NameTag(form, parent_init, lang_element, grow_rate, group);
        }
    /// <summary>
    /// Shows FormFileTag and returns the description entered, or an empty string when the dialog is
    /// cancelled.
    /// </summary>
    public static string NameTag(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, 
        string group)
        {
        string result;
        result = string.Empty;
        try
            {
            string my_file;
            my_file = "FileStore_" + group + ".Init";
            InitFile init_file;
            init_file = new InitFile();
            init_file.Parent = parent_init;
            init_file.FileLoad(my_file);
            FormFileTag form = new FormFileTag(grow_rate);
            if (lang_element != null)
                {
                LangManager.PullControl(lang_element, form);
                }
            form.Init.Parent = init_file;
            if (form.ShowDialog(owner) == DialogResult.OK)
                {
                result = form.Description;
                }
            form.Dispose();
            init_file.FileSave(my_file);
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.NameTag {" + e.Message + "}");
            }
        return result;
        }
    /// <summary>
    /// save items
    /// </summary>
    /// <param name="f_dir">store folder, ends with a slash</param>
    /// <param name="f_name">file name without extension</param>
    /// <param name="data">list of packets</param>
    public static void Save(string f_dir, string f_name, ArrayList data)
        {
        // Builds the whole document as text first and opens the file only afterwards. A bad item
        // therefore throws before the existing file is touched.
        try
            {
            string s;
            s = string.Empty;
            // An empty list still produces a valid document, a Data element with no children,
            // which Load reads back as an empty list.
            s += "<Data>\r\n";
            int cnt;
            cnt = data.Count;
            for (int i = 0; i < cnt; i++)
                {
                if (data[i] is Packet)
                    {
                    Packet packet;
                    packet = (Packet)data[i];
                    // Each packet needs a Tag, because its text becomes the element name that Load
                    // later turns back into the Tag.
                    if (packet.Tag == null)
                        {
                        throw new Exception("Item " + i.ToString() + " does not have a name");
                        }
                    string tag;
                    tag = packet.Tag.ToString();
                    s += "<" + tag + ">\r\n";
                    // The packet's markup is wrapped in an element named after its Tag. Load hands
                    // that whole element, outer tags included, to MarkupIn.
                    s += packet.MarkupOut(false);
                    s += "</" + tag + ">\r\n";
                    }
                else
                    {
                    throw new Exception("Item " + i.ToString() + " is not a Library.Packet");
                    }
                }
            s += "</Data>\r\n";
            FileStream file;
            // FileMode.Create replaces an existing file of the same name, so a save overwrites and
            // never appends.
            file = new FileStream(f_dir + f_name.Replace(' ', '_') + ".XML",
                                FileMode.Create, FileAccess.Write);
            UTF8Encoding encode;
            encode = new UTF8Encoding();
            byte[] buffer = encode.GetBytes(s);
            int cnt_byte;
            cnt_byte = buffer.Length;
            file.Write(buffer, 0, cnt_byte);
            file.Close();
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Save   {" + e.Message + "}");
            }
        }
    public static void Delete(string f_dir, string f_name)
        {
        try
            {
            // Uses the same name mapping as Load and Save. File.Delete does not throw when the
            // file is absent.
            File.Delete(f_dir + f_name.Replace(' ', '_') + ".XML");
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Delete {" + e.Message + "}");
            }
        }
    public static void Backup(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string build,
        string group, string f_dir, string b_dir)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        Backup(form, parent_init, lang_element, grow_rate, build, group, f_dir, b_dir);
        }
    /// <summary>
    /// Archives every .XML file in f_dir into one new archive in a folder the user chooses. If
    /// f_dir has no such file, it shows an information message instead.
    /// </summary>
    public static void Backup(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string build,
        string group, string f_dir, string b_dir)
        {
        try
            {
            string w;
            string[] f_list = Directory.GetFiles(f_dir, "*.XML");
            int fcnt;
            fcnt = f_list.Length;
            if (fcnt > 0)
                {
                w = string.Empty;
                // Joins the file names, stripped of their folder, into one string and then splits
                // it on tab. With the separator added here, names ends up with one entry per file,
                // in GetFiles order.
                for (int i = 0; i < fcnt; i++)
                    {
                    if (w.Length > 0)
                        {
                        w += MyConvert.ToChar(9);
                        }
                    w += Path.GetFileName(f_list[i]);
                    }
                string[] names;
                names = w.Split(new char[] { '\t' });
                string my_file;
                my_file = "FileStore_" + group + ".Init";
                InitFile init_file;
                init_file = new InitFile();
                init_file.Parent = parent_init;
                init_file.FileLoad(my_file);
                string p;
                p = b_dir;
                // A folder chosen in an earlier backup or restore overrides the b_dir default.
                if (init_file.Exists("BackupFolder"))
                    {
                    p = init_file.GetString("BackupFolder");
                    }
                FormFolder form_f;
                FormBackupTag form_b = null;
                bool accepted = false;
                // Shows the folder dialog, then the description dialog. Cancelling the description
                // dialog returns to the folder dialog, starting from the folder just picked.
                // Cancelling the folder dialog leaves the loop with accepted still false, so
                // nothing is written.
                do
                    {
                    form_f = new FormFolder(grow_rate);
                    if (lang_element != null)
                        {
                        LangManager.PullControl(lang_element, form_f);
                        }
                    form_f.Init.Parent = init_file;
                    form_f.PathName = p;
                    if (form_f.ShowDialog(owner) != DialogResult.OK)
                        {
                        form_f.Dispose();
                        break;
                        }
                    p = form_f.PathName;
                    form_f.Dispose();
                    // The chosen folder is stored as soon as it is confirmed, even if the
                    // description dialog is cancelled afterwards.
                    init_file.TokenSet("BackupFolder", p);
                    form_b = new FormBackupTag(grow_rate);
                    if (lang_element != null)
                        {
                        LangManager.PullControl(lang_element, form_b);
                        }
                    form_b.Init.Parent = init_file;
                    accepted = form_b.ShowDialog(owner) == DialogResult.OK;
                    if (!accepted)
                        {
                        form_b.Dispose();
                        }
                    } while (!accepted);
                // When accepted is true, form_b holds the description dialog that returned OK and
                // has not yet been disposed.
                if (accepted)
                    {
                    string description;
                    description = form_b.Description;
                    form_b.Dispose();
                    ArchivePack pack;
                    pack = new ArchivePack();
                    PopupMeter meter = new PopupMeter(owner, grow_rate);
                    pack.Progress += meter.CallbackProgress;
                    DateTime ct;
                    ct = DateTime.Now;
                    string a_name;
                    // The folder text is joined directly to the name, so it needs its trailing
                    // separator. The name is "Backup_", then build, then the time as
                    // "_yyyy-MM-dd-HH-mm-ss", then ".NETRes". Two backups made within the same
                    // second would get the same name.
                    a_name = p + "Backup_" + build + ct.ToString("_yyyy-MM-dd-HH-mm-ss") + ".NETRes";
                    // Make sets up the archive with its header values before DoBackup adds the
                    // files. The meter is subscribed beforehand so it receives the progress
                    // events.
                    pack.Make(a_name, build, description, ct);
                    pack.DoBackup(names, f_dir);
                    meter.MeterOff();
                    }
                init_file.FileSave(my_file);
                }
            else
                {
                // The built-in texts are loaded first and replaced by the caller's language texts
                // when lang_element is given.
                XmlDocument lang_doc = LangManager.NewDocument;
                FileStore.LangTemplate(lang_doc.DocumentElement);
                string head = LangManager.PullText(lang_doc.DocumentElement, "StoreErrHeading");
                string body = LangManager.PullText(lang_doc.DocumentElement, "StoreErrEmpty");
                if (lang_element != null)
                    {
                    head = LangManager.PullText(lang_element, "StoreErrHeading");
                    body = LangManager.PullText(lang_element, "StoreErrEmpty");
                    }
                MyMessageBox.Show(owner, body, head, MessageBoxButtons.OK, MessageBoxIcon.Information, grow_rate, lang_element);
                }
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Backup {" + e.Message + "}");
            }
        }
    public static void Restore(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string build,
        string group, string f_dir, string b_dir)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        Restore(form, parent_init, lang_element, grow_rate, build, group, f_dir, b_dir);
        }
    /// <summary>
    /// Restores items from an archive through a chain of dialogs. The dialogs run in this order:
    /// folder, archive list, overwrite mode, and in Choose mode an item picker. Cancelling any one
    /// of them goes back to the dialog before it, and cancelling the folder dialog ends the method
    /// without restoring.
    /// </summary>
    public static void Restore(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string build,
        string group, string f_dir, string b_dir)
        {
        try
            {
            string my_file;
            my_file = "FileStore_" + group + ".Init";
            InitFile init_file;
            init_file = new InitFile();
            init_file.Parent = parent_init;
            init_file.FileLoad(my_file);
            string p;
            p = b_dir;
            if (init_file.Exists("BackupFolder"))
                {
                p = init_file.GetString("BackupFolder");
                }
            // A single folder dialog is reused on every retry, so it reopens showing the state the
            // user last left it in.
            FormFolder form_f = new FormFolder(grow_rate);
            if (lang_element != null)
                {
                LangManager.PullControl(lang_element, form_f);
                }
            form_f.Init.Parent = init_file;
            form_f.PathName = p;
            bool folder_again = true;
            while (folder_again)
                {
                folder_again = false;
                if (form_f.ShowDialog(owner) == DialogResult.OK)
                    {
                    p = form_f.PathName;
                    init_file.TokenSet("BackupFolder", p);
                    FormBackupList form_b;
                    form_b = new FormBackupList(grow_rate, p, build);
                    if (lang_element != null)
                        {
                        LangManager.PullControl(lang_element, form_b);
                        }
                    form_b.Init.Parent = init_file;
                    ArchivePack pack = null;
                    bool[] selected = null;
                    int count = 0;
                    bool list_again = true;
                    // Cancelling the archive list sets folder_again, which skips the restore below
                    // and shows the folder dialog again.
                    while (list_again)
                        {
                        list_again = false;
                        if (form_b.ShowDialog(owner) != DialogResult.OK)
                            {
                            folder_again = true; /* FormFolder shows again */
                            break;
                            }
                        pack = form_b.Selected;
                        FormWriteOver f_over = new FormWriteOver(grow_rate);
                        if (lang_element != null)
                            {
                            LangManager.PullControl(lang_element, f_over);
                            }
                        f_over.Init.Parent = init_file;
                        bool over_again = true;
                        // Cancelling the overwrite dialog sets list_again, which shows the archive
                        // list again. In Choose mode, cancelling the item picker sets over_again,
                        // which shows the overwrite dialog again.
                        while (over_again /* FormWriteOver shows again */)
                            {
                            over_again = false;
                            if (f_over.ShowDialog(owner) != DialogResult.OK)
                                {
                                list_again = true; /* FormBackupList shows again */
                                break;
                                }
                            StoreWriteOver mode;
                            mode = f_over.Mode;
                            count = pack.List.Items.Count;
                            // A fresh all-false array is made on each pass, so choices from a
                            // cancelled pass are not carried over.
                            selected = new bool[count];
                            if (mode == StoreWriteOver.Choose)
                                {
                                FormRestore form_r;
                                form_r = new FormRestore(grow_rate, f_dir, pack);
                                if (lang_element != null)
                                    {
                                    LangManager.PullControl(lang_element, form_r);
                                    }
                                form_r.Init.Parent = init_file;
                                if (form_r.ShowDialog(owner) == DialogResult.OK)
                                    {
                                    selected = form_r.Selected;
                                    }
                                else
                                    {
                                    over_again = true;
                                    }
                                form_r.Dispose();
                                }
                            else /* Not choosing items */
                                {
                                // Decides each item from the mode and the file on disk. An item
                                // with no file in f_dir is always restored. Never keeps every
                                // existing file and Always replaces all of them. Update replaces a
                                // file only when its last write is older than the archived item's
                                // DateWrite. The Restore mode replaces a file only when its last
                                // write is newer. For example, with Update, a disk file last
                                // written before the archived copy is replaced.
                                for (int i = 0; i < count; i++)
                                    {
                                    ArchiveItem a_item;
                                    a_item = (ArchiveItem)pack.List.Items[i];
                                    selected[i] = false;
                                    string full_file;
                                    full_file = f_dir + a_item.Name;
                                    if (File.Exists(full_file))
                                        {
                                        DateTime fdate;
                                        fdate = Library.MyConvert.ToDateTime(Library.MyConvert.ToString(File.GetLastWriteTime(full_file)));
                                        switch (mode)
                                            {
                                            case StoreWriteOver.Never:
                                                break;
                                            case StoreWriteOver.Always:
                                                selected[i] = true;
                                                break;
                                            case StoreWriteOver.Update:
                                                if (fdate < a_item.DateWrite)
                                                    {
                                                    selected[i] = true;
                                                    }
                                                break;
                                            case StoreWriteOver.Restore:
                                                if (fdate > a_item.DateWrite)
                                                    {
                                                    selected[i] = true;
                                                    }
                                                break;
                                            } /* Switch */
                                        }
                                    else
                                        {
                                        selected[i] = true;
                                        }
                                    } /* For each archive item */
                                } /* Not choosing items */
                            } /* FormWriteOver */
                        f_over.Dispose();
                        } /* FormBackupList */
                    // Reached with folder_again false only after the overwrite step was confirmed,
                    // so pack and selected are both set.
                    if (!folder_again)
                        {
                        int total = 0;
                        for (int i = 0; i < count; i++)
                            {
                            if (selected[i])
                                {
                                total++;
                                }
                            }
                        if (total > 0)
                            {
                            PopupMeter meter = new PopupMeter(owner, grow_rate);
                            int progress = 0;
                            meter.CallbackProgress(0);
                            // Progress is the whole-number percentage of selected items done so
                            // far. For example, with total 4, the meter goes 0, 25, 50, 75, 100.
                            for (int i = 0; i < count; i++)
                                {
                                if (selected[i]) /* Item is selected for restore */
                                    {
                                    pack.DoRestore(i, f_dir);
                                    progress++;
                                    meter.CallbackProgress(progress * 100 / total);
                                    } /* Item selected */
                                } /* For each archive item */
                            meter.CallbackProgress(100);
                            meter.MeterOff();
                            } /* There were items to restore */
                        }
                    form_b.Dispose();
                    } /* Store OK */
                } /* FormFolder */
            form_f.Dispose();
            init_file.FileSave(my_file);
            }
        catch (Exception e)
            {
            throw new Exception("Library.FileStore.Restore {" + e.Message + "}");
            }
        }
    /// <summary>
    /// Returns f_name with the listed punctuation removed. Letters, digits, comma, hyphen, space
    /// and any character not listed are kept. For example, "Q1: Notes (v2)" becomes "Q1 Notes v2",
    /// and the underscore is removed as well.
    /// </summary>
    public static string Filter(string f_name)
        {
        string result;
        result = string.Empty;
        int cnt;
        cnt = f_name.Length;
        for (int i = 0; i < cnt; i++)
            {
            char ch;
            ch = f_name[i];
            // A continue drops the character and goes to the next one. A break leaves the switch,
            // so the character is appended below.
            switch (ch)
                {
                case '!':
                    continue;
                case '"':
                    continue;
                case '#':
                    continue;
                case '$':
                    continue;
                case '%':
                    continue;
                case '&':
                    continue;
                case '\'':
                    continue;
                case '(':
                    continue;
                case ')':
                    continue;
                case '*':
                    continue;
                case '+':
                    continue;
                case ',':
                    break;
                case '-':
                    break;
                case '.':
                    continue;
                case '/':
                    continue;
                case '0':
                    break;
                case '1':
                    break;
                case '2':
                    break;
                case '3':
                    break;
                case '4':
                    break;
                case '5':
                    break;
                case '6':
                    break;
                case '7':
                    break;
                case '8':
                    break;
                case '9':
                    break;
                case ':':
                    continue;
                case ';':
                    continue;
                case '<':
                    continue;
                case '=':
                    continue;
                case '>':
                    continue;
                case '?':
                    continue;
                case '@':
                    continue;
                case '[':
                    continue;
                case '\\':
                    continue;
                case ']':
                    continue;
                case '^':
                    continue;
                case '_':
                    continue;
                case '{':
                    continue;
                case '|':
                    continue;
                case '}':
                    continue;
                case '~':
                    continue;
                default:
                    break;
                }
            result += ch;
            } /* For each character in the string */
        return result;
        }
    } // class FileStore
} // namespace Library
