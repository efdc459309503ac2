using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using Library;
namespace Library
{
public class MyStore
    {
    public string            TheGate;
    public string            TheBuild;
    public string            FileDir;
    public bool              CanDef;
    public string            DefName;
    public ArrayList         Columns;
    public MyStore()
        {
        TheGate = string.Empty;
        TheBuild = string.Empty;
        FileDir = string.Empty;
        CanDef = false;
        DefName = string.Empty;
        this.Columns = new ArrayList();
        }
    /// <summary>
    /// read/only property
    /// returns the path with directory separators
    /// ends with a slash 
    /// </summary>
    public string PathToBackup
        {
        get
            {
            string path;
            path = WorkPath.FolderRoot(WorkPathType.Local);
            path += "Backup" + Path.DirectorySeparatorChar;
            return path;
            }
        }
    /// <summary>
    /// read/only property
    /// returns the path with directory separators
    /// ends with a slash 
    /// </summary>
    public string PathToStore
        {
        get
            {
            string path;
            path = string.Empty;
            if (this.TheGate.Length > 0)
                {
                if (this.TheBuild.Length > 0)
                    {
                    path = WorkPath.FolderBuild(WorkPathType.Local, this.TheGate, this.TheBuild);
                    }
                else
                    {
                    path = WorkPath.FolderGate(WorkPathType.Local, this.TheGate);
                    }
                if (this.FileDir.Length > 0)
                    {
                    path += this.FileDir + Path.DirectorySeparatorChar;
                    }
                else
                    {
                    throw new Exception("Invalid \"FileDir\"");
                    }
                }
            else
                {
                throw new Exception("Invalid \"TheGate\"");
                }
            return path;
            }
        }
    /// <summary>
    /// create both store and backup folders
    /// </summary>
    public void Make()
        {
        string path;
        path = this.PathToStore;
        Directory.CreateDirectory(path);
        path = this.PathToBackup;
        Directory.CreateDirectory(path);
        }
    /// <summary>
    /// move old build file items to target folder for this build
    /// </summary>
    /// <param name="path">old folder holding the file directory</param>
    public void Move(string path)
        {
        string work;
        string source_dir;
        string target_dir;
        string[] source_list;
        string source_path;
        string target_name;
        string target_path;
        try
            {
            if (this.FileDir.Length > 0)
                {
                work = path + this.FileDir + Path.DirectorySeparatorChar;
                if (Directory.Exists(work))
                    {
                    source_dir = work;
                    target_dir = this.PathToStore;
                    source_list = Directory.GetFiles(source_dir, "*.XML");
                    foreach (string loop in source_list)
                        {
                        source_path = loop;
                        target_name = Path.GetFileName(source_path);
                        target_path = target_dir + target_name;
                        if (!File.Exists(target_path))
                            {
                            File.Move(source_path, target_path);
                            }
                        else
                            {
                            File.Delete(source_path);
                            }
                        }
                    Directory.Delete(source_dir, true);
                    }
                }
            }
        catch
            {
            }
        }
    /// <summary>
    /// handles file popup form, returns a file name
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public string Select(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        return Select(form, parent_init, lang_element, grow_rate);
        }
    /// <summary>
    /// handles file popup form, returns a file name
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public string Select(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        string def_name;
        string result;
        string store_path;
        store_path = this.PathToStore;
        def_name = this.DefName;
        result = FileStore.Select(owner, parent_init, lang_element, grow_rate, this.FileDir, store_path, this.CanDef, 
            ref def_name, this.Columns);
        this.DefName = def_name;
        return result;
        }
    /// <summary>
    /// load items
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public ArrayList Load(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string f_name)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        return Load(form, parent_init, lang_element, grow_rate, f_name);
        }
    /// <summary>
    /// load items
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public ArrayList Load(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string f_name)
        {
        ArrayList data;
        data = new ArrayList();
        try
            {
            data = FileStore.Load(this.PathToStore, f_name);
            }
        catch
            {
            XmlDocument lang_doc = LangManager.NewDocument;
            FileStore.LangTemplate(lang_doc.DocumentElement);
            string head = LangManager.PullText(lang_doc.DocumentElement, "StoreErrHeading");
            string body = LangManager.PullText(lang_doc.DocumentElement, "StoreErrLoad");
            if (lang_element != null)
                {
                head = LangManager.PullText(lang_element, "StoreErrHeading");
                body = LangManager.PullText(lang_element, "StoreErrLoad");
                }
            MyMessageBox.Show(owner, body, head, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, grow_rate, lang_element);
            }
        return data;
        }
    /// <summary>
    /// name a file
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public string NameTag(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        return NameTag(form, parent_init, lang_element, grow_rate);
        }
    /// <summary>
    /// name a file
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public string NameTag(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        return FileStore.NameTag(owner, parent_init, lang_element, grow_rate, this.FileDir);
        }
    /// <summary>
    /// save items
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Save(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string f_name, ArrayList data)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        Save(form, parent_init, lang_element, grow_rate, f_name, data);
        }
    /// <summary>
    /// save items
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Save(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate, string f_name, ArrayList data)
        {
        try
            {
            FileStore.Save(this.PathToStore, f_name, data);
            if (this.CanDef && this.DefName.Length == 0)
                {
                this.DefName = f_name;
                }
            }
        catch
            {
            XmlDocument lang_doc = LangManager.NewDocument;
            FileStore.LangTemplate(lang_doc.DocumentElement);
            string head = LangManager.PullText(lang_doc.DocumentElement, "StoreErrHeading");
            string body = LangManager.PullText(lang_doc.DocumentElement, "StoreErrSave");
            if (lang_element != null)
                {
                head = LangManager.PullText(lang_element, "StoreErrHeading");
                body = LangManager.PullText(lang_element, "StoreErrSave");
                }
            MyMessageBox.Show(owner, body, head, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, grow_rate, lang_element);
            }
        }
    /// <summary>
    /// backup a file
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Backup(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        Backup(form, parent_init, lang_element, grow_rate);
        }
    /// <summary>
    /// backup a file
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Backup(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        try
            {
            FileStore.Backup(owner, parent_init, lang_element, grow_rate, this.TheBuild, this.FileDir, this.PathToStore, this.PathToBackup);
            }
        catch
            {
            XmlDocument lang_doc = LangManager.NewDocument;
            FileStore.LangTemplate(lang_doc.DocumentElement);
            string head = LangManager.PullText(lang_doc.DocumentElement, "StoreErrHeading");
            string body = LangManager.PullText(lang_doc.DocumentElement, "StoreErrBackup");
            if (lang_element != null)
                {
                head = LangManager.PullText(lang_element, "StoreErrHeading");
                body = LangManager.PullText(lang_element, "StoreErrBackup");
                }
            MyMessageBox.Show(owner, body, head, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, grow_rate, lang_element);
            }
        }
    /// <summary>
    /// store restore
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Restore(System.Windows.Window owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        Form form;
        form = UIThunk.WindowToForm(owner);
        Restore(form, parent_init, lang_element, grow_rate);
        }
    /// <summary>
    /// store restore
    /// </summary>
    /// <param name="parent_init">parent init file</param>
    /// <param name="lang_element">parent language element</param>
    /// <param name="grow_rate">grow rate</param>
    public void Restore(Form owner, InitFile parent_init, XmlElement lang_element, float grow_rate)
        {
        try
            {
            FileStore.Restore(owner, parent_init, lang_element, grow_rate, this.TheBuild, this.FileDir, this.PathToStore, this.PathToBackup);
            }
        catch
            {
            XmlDocument lang_doc = LangManager.NewDocument;
            FileStore.LangTemplate(lang_doc.DocumentElement);
            string head = LangManager.PullText(lang_doc.DocumentElement, "StoreErrHeading");
            string body = LangManager.PullText(lang_doc.DocumentElement, "StoreErrRestore");
            if (lang_element != null)
                {
                head = LangManager.PullText(lang_element, "StoreErrHeading");
                body = LangManager.PullText(lang_element, "StoreErrRestore");
                }
            MyMessageBox.Show(owner, body, head, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, grow_rate, lang_element);
            }
        }
    } // class MyStore
} // namespace Library
