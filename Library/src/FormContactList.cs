/*
 * Lists contact records kept as one XML file each in PathStore, and drives adding, editing,
 * deleting, backing up and restoring them. Each grid row holds a file's full path in column 1;
 * Selected reads it back, and Edit and Delete act on that path. Add and Edit wrap a Packet's
 * markup in a Packet element and write it out, then refresh the grid. Backup packs every *.XML
 * file into a timestamped archive. Restore unpacks a chosen archive into PathStore, overwriting
 * existing files only if the user agrees. The chosen backup folder is saved as the "BackupFolder"
 * token and offered again next time.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Xml;

namespace Library
{
//============================================================================
// FormContactList
//============================================================================
public partial class FormContactList: Form
{
//============================================================================
// FormContactList - Application interface variables - Private
//============================================================================
private string                IName;
public  InitFile              Init;
private Sizer                 TheSizer;
private float                 GrowRate;
private StateList             SList;
private string                PathStore;
private string                PathBackup;
private string                SortBy;
/// <summary>
/// Each entry is a tab-separated string whose second part names the Packet field shown in a grid
/// column; when the list is empty, ShowFile shows the file name instead.
/// </summary>
private ArrayList             CList;
private string                BackupID;
//============================================================================
// FormContactList - Create / Destroy - Public
//============================================================================
public FormContactList(XmlElement e)
	{
	InitializeComponent();
	LangDocument.Add(new Type[] {typeof(FormMessageBox),typeof(FormContact)});
	LangManager.PushControl(e, this);
	}
public FormContactList(float grow_rate,
                             StateList s_list,
                             string path_store,
                             string path_backup,
                             string sort_by,
                             ArrayList c_list)
	{
	InitializeComponent();

	LangDocument.Add(new Type[] {typeof(FormMessageBox),typeof(FormContact)});

	IName      = "FormContactList.Init";
	Init       = new InitFile();
	TheSizer   = new Sizer(this);
	GrowRate   = grow_rate;
	SList      = s_list;
	PathStore  = path_store;
	PathBackup = path_backup;
	SortBy     = sort_by;
	CList      = c_list;

	// Used both as the archive identity passed to Make and FormBackupList and inside the archive
	// file name.
	BackupID   = "Contacts";
	}
//============================================================================
// FormContactList - Access - Public
//============================================================================
public string Selected
	{
	get
		{
		string f_name = String.Empty;
		Int32  y      = GridList.SelectedY;

		if (y != -1)
			{
			// Converts the selection to a grid row by skipping the heading rows plus one more;
			// with the designer's HeadingSize of 0, SelectedY 0 reads row 1.
			int i = y + (GridList.HeadingSize + 1);
			f_name = GridList[1, i];
			}

		return(f_name);
		}
	}
//============================================================================
// FormContactList - Events - Private
//============================================================================
private void FormContactList_Load(Object sender, EventArgs e)
	{
	TheSizer.Update(GrowRate);
	TheSizer.FormMin(GrowRate);

	Init.FileLoad(IName);
	Init.FormLoad(this);

	ShowList();
	}
private void FormContactList_FormClosing
                             (Object sender, FormClosingEventArgs e)
	{
	if (e.Cancel) {return;}

	Init.FormSave(this);
	Init.FileSave(IName);
	}
private void GridList_CellDoubleClick(Int32 x, Int32 y)
	{
	// A double-click accepts the dialog only when OK is enabled.
	if (PushOK.Enabled) {PushOK.PerformClick();}
	}
//============================================================================
// FormContactList - Events - Private
//============================================================================
private void PushAdd_Click(Object sender, EventArgs e)
	{
	Packet d = new Packet();
	// New records start with the state list's default office state code.
	d["OfficeStateCode"] = SList.Default;

	FormContact fc = new FormContact(GrowRate, SList);
	XmlElement x = LangDocument.Document.DocumentElement;
	if (x != null) {LangManager.PullControl(x, fc);}
	fc.Data = d;

	if (fc.ShowDialog(this) == DialogResult.OK)
		{
		d = fc.Data;

		// The "N" format gives 32 hex digits without dashes. The name is appended straight to
		// PathStore, so PathStore must already end with a directory separator.
		string id = Guid.NewGuid().ToString("N");
		string n = PathStore + id + ".XML";

		try
			{
			TextFile.Write(n,"<Packet>\r\n" +
			                 d.MarkupOut(false) +
			                 "</Packet>\r\n");
			}
		catch (Exception ex)
			{
			ShowError(ex);
			return;
			}

		// The grid is refreshed with the new path only after the write succeeds.
		ShowList(n);
		}
	}
private void PushEdit_Click(Object sender, EventArgs e)
	{
	string heading = String.Empty;
	string message = String.Empty;

	// An empty string means nothing is selected; it is handled in the else branch.
	string f_path  = Selected;

	if (f_path.Length > 0)
		{
		Packet d = new Packet();

		try
			{
			d.MarkupIn(TextFile.Read(f_path), "Packet");
			}
		catch (Exception ex)
			{
			ShowError(ex);
			return;
			}

		FormContact fc = new FormContact(GrowRate, SList);
		XmlElement x = LangDocument.Document.DocumentElement;
		if (x != null) {LangManager.PullControl(x, fc);}
		fc.Data = d;

		if (fc.ShowDialog(this) == DialogResult.OK)
			{
			d = fc.Data;

			try
				{
				TextFile.Write(f_path,"<Packet>\r\n" +
				                      d.MarkupOut(false) +
				                      "</Packet>\r\n");
				}
			catch (Exception ex)
				{
				ShowError(ex);
				return;
				}

			ShowList(f_path);
			}
		}
	else
		{
		heading = TableMess.Table["ErrHeading"];
		message = TableMess.Table["ErrSelect"];

		MyMessageBox.Show(this, 
		                  message,
		                  heading,
		                  MessageBoxButtons.OK,
		                  MessageBoxIcon.Exclamation,
		                  GrowRate,
		                  LangDocument.Document.DocumentElement);
		}

	}
private void PushDelete_Click(Object sender, EventArgs e)
	{
	string heading = String.Empty;
	string message = String.Empty;

	string f_path  = Selected;

	if (f_path.Length > 0)
		{
		heading = TableMess.Table["AskHeading"];
		message = TableMess.Table["AskDelete"];

		DialogResult dr = MyMessageBox.Show(this,
		                                    message, 
		                                    heading,
		                                    MessageBoxButtons.YesNo,
		                                    MessageBoxIcon.Question,
		                                    GrowRate,
		                                    LangDocument.Document.DocumentElement);
		// The file is deleted only on an explicit Yes; No or closing the box leaves it in place.
		if (dr == DialogResult.Yes)
			{
			try
				{
				File.Delete(f_path);

				// Runs only after the delete succeeds; if it fails, the catch shows an error and
				// the grid is not refreshed.
				ShowList();
				}
			catch
				{
				heading = TableMess.Table["ErrHeading"];
				message = TableMess.Table["ErrDeleteFail"];

				MyMessageBox.Show(this,
				                  message,
				                  heading,
				                  MessageBoxButtons.OK,
				                  MessageBoxIcon.Exclamation,
				                  GrowRate,
				                  LangDocument.Document.DocumentElement);
				}
			}
		}
	else
		{
		heading = TableMess.Table["ErrHeading"];
		message = TableMess.Table["ErrSelect"];

		MyMessageBox.Show(this,
		                  message,
		                  heading,
		                  MessageBoxButtons.OK,
		                  MessageBoxIcon.Exclamation,
		                  GrowRate,
		                  LangDocument.Document.DocumentElement);
		}
	}
private void PushBackup_Click(Object sender, EventArgs e)
	{
	XmlElement x = LangDocument.Document.DocumentElement;

	string heading = String.Empty;
	string message = String.Empty;

	string p_name = PathBackup;
	if (Init.Exists("BackupFolder"))
		{
		p_name = Init.GetString("BackupFolder");
		}

	FormFolder fo;
	FormBackupTag ft;
	// Cancelling the folder dialog leaves the method; cancelling the description dialog shows the
	// folder dialog again with the last chosen path.
	while (true)
		{
		fo = new FormFolder(GrowRate);
		if (x != null) {LangManager.PullControl(x, fo);}
		fo.Init.Parent = Init;
		fo.PathName    = p_name;

		if (fo.ShowDialog(this) != DialogResult.OK) {return;}

		p_name = fo.PathName;
		Init.TokenSet("BackupFolder", p_name);

		ft = new FormBackupTag(GrowRate);
		if (x != null) {LangManager.PullControl(x, ft);}
		ft.Init.Parent = Init;

		if (ft.ShowDialog(this) == DialogResult.OK) {break;}
		}

	string d = ft.Description;



	// Do Backup
	ArchivePack zp = new ArchivePack();
	PopupMeter pm = new PopupMeter(this,GrowRate);
	zp.Progress += new ArchiveProgress(pm.CallbackProgress);

	DateTime now = DateTime.Now;
	// The archive name is the folder, "Backup_", BackupID, the local time as _yyyy-MM-dd-HH-mm-ss,
	// then ".NETRes". The folder is concatenated directly, so it must end with a separator.
	string a_name = p_name + 
	                "Backup_" + 
	                BackupID  + 
	                now.ToString("_yyyy-MM-dd-HH-mm-ss") +
	                ".NETRes";

	try
		{
		zp.Make(a_name, BackupID, d, now);

		// Paths are reduced to bare file names because DoBackup receives PathStore separately as
		// the base folder.
		String[] file_list = Directory.GetFiles(PathStore, "*.XML");
		for (int i = 0; i < file_list.Length; ++i)
			{
			file_list[i] = Path.GetFileName(file_list[i]);
			}

		zp.DoBackup(file_list, PathStore);
		}
	catch
		{
		heading = TableMess.Table["ErrHeading"];
		message = TableMess.Table["ErrBackup"];

		MyMessageBox.Show(pm.Form,
		                  message,
		                  heading,
		                  MessageBoxButtons.OK,
		                  MessageBoxIcon.Exclamation,
		                  GrowRate,
		                  LangDocument.Document.DocumentElement);

		// Removes the partly written archive so that a failed backup leaves no archive behind.
		File.Delete(a_name);
		}

	// Reached after both success and failure, so the meter is always closed.
	pm.MeterOff();
	}
private void PushRestore_Click(Object sender, EventArgs e)
	{
	XmlElement x = LangDocument.Document.DocumentElement;

	string heading = String.Empty;

	string message = String.Empty;

	string p_name = PathBackup;
	if (Init.Exists("BackupFolder"))
		{
		p_name = Init.GetString("BackupFolder");
		}

	// The outer loop re-prompts for a folder whenever the user backs out of the backup list;
	// cancelling the folder dialog ends the restore.
	while (true)
		{
		FormFolder fo = new FormFolder(GrowRate);
		if (x != null) {LangManager.PullControl(x, fo);}
		fo.Init.Parent = Init;
		fo.PathName = p_name;

		if (fo.ShowDialog(this) != DialogResult.OK) {return;}

		p_name = fo.PathName;
		Init.TokenSet("BackupFolder", p_name);

		FormBackupList fb = 
		  new FormBackupList(GrowRate, p_name, BackupID);
		if (x != null) {LangManager.PullControl(x, fb);}
		fb.Init.Parent = Init;

		while (true)
			{
			if (fb.ShowDialog(this) != DialogResult.OK) {break;}

			ArchivePack zp = fb.Selected;
			bool write_over = false;

			heading = TableMess.Table["AskHeading"];

			message = TableMess.Table["AskWriteOver"];

			DialogResult dr = MyMessageBox.Show(this, 
			                          message,
			                          heading,
			                          MessageBoxButtons.YesNoCancel,
			                          MessageBoxIcon.Question,
			                          GrowRate,
			                          LangDocument.Document.DocumentElement);

			// Cancel returns to the same backup list instead of restoring.
			if (dr == DialogResult.Cancel) {continue;}
			// No restores only files that are missing from PathStore; Yes also replaces files that
			// already exist.
			if (dr == DialogResult.Yes)    {write_over = true;}

			// Now do the unpacking

            PopupMeter pm = new PopupMeter(this,GrowRate);
			pm.CallbackProgress(0);

			try
				{
				Int32 sum   = zp.List.Items.Count;
				Int32 count = 0;
				for (Int32 i = 0; i < sum; ++i)
					{
					// Percent is computed before each item. For 4 items the meter shows 0, 25, 50
					// and 75, then 100 after the loop. An empty archive skips the loop, so there
					// is no division by zero.
					count = i * 100 / sum;
					pm.CallbackProgress(count);

					ArchiveItem ai = (ArchiveItem)zp.List.Items[i];
					String f_name = PathStore + ai.Name;

					// A file is restored when it is absent, or when it exists and overwriting was
					// allowed.
					Boolean f_restore = false;
					if (File.Exists(f_name))
						{
						if (write_over)
							{f_restore = true;}
						}
					else
						{
						f_restore = true;
						}
					 
					if (f_restore)
						{
						zp.DoRestore(i, PathStore);
						}
					}
				}
			catch
				{
				heading = TableMess.Table["ErrHeading"];
				message = TableMess.Table["ErrRestore"];

				MyMessageBox.Show(pm.Form,
				                  message,
				                  heading,
				                  MessageBoxButtons.OK,
				                  MessageBoxIcon.Exclamation,
				                  GrowRate,
				                  LangDocument.Document.DocumentElement);
				}

			pm.CallbackProgress(100);
			pm.MeterOff();

			ShowList();

			// Only one archive is restored per click; the method leaves both loops here.
			return;
			}
		}
	}
//============================================================================
// FormContactList - Suport - Private
//============================================================================
private void ShowError(Exception ex)
	{
	MyMessageBox.Show(this,
	                  ex.Message,
	                  TableMess.Table["ErrHeading"],
	                  MessageBoxButtons.OK,
	                  MessageBoxIcon.Exclamation,
	                  GrowRate,
	                  LangDocument.Document.DocumentElement);
	}

private void ShowList()
	{
	// Refreshes with an empty path.
	ShowList(String.Empty);
	}
private void ShowList(String f_path)
	{
	// OK, Edit and Delete act on a selected row, so they are enabled only when there are rows.
	PushOK.Enabled     = false;
	PushEdit.Enabled   = false;
	PushDelete.Enabled = false;

	// The files are sorted by the record field SortBy, or by file name when SortBy is empty.
	String[] files = Directory.GetFiles(PathStore, "*.XML");
	String[] keys  = new String[files.Length];
	for (Int32 k = 0; k < files.Length; ++k)
		{
		keys[k] = Path.GetFileName(files[k]);
		if (SortBy.Length > 0)
			{
			Packet d = new Packet();
			try
				{
				d.MarkupIn(TextFile.Read(files[k]), "Packet");
				}
			catch {}
			keys[k] = d.GetString(SortBy);
			}
		}
	Array.Sort(keys, files, StringComparer.CurrentCultureIgnoreCase);

	GridList.Suspend();
	GridList.Reset();
	GridList.CanScrollV  = true;
	GridList.CanScrollH  = true;
	GridList.AutoSelect  = LedgerAutoSelect.Row;
	// Each column entry's first part is its heading; without columns there is no heading row.
	GridList.HeadingSize = (CList.Count > 0) ? 1 : 0;
	GridList.FontName    = GridList.Font.Name;
	GridList.FontSize    = (Int32)GridList.Font.Size;
	if (CList.Count > 0)
		{
		GridList.FontBold = true;
		for (Int32 j = 0; j < CList.Count; ++j)
			{
			GridList[j+1+1, 1] = ((String)CList[j]).Split('\t')[0].Trim();
			}
		GridList.YSize(1, GridList.YAuto(1));
		GridList.FontBold = false;
		}

	Int32 select = -1;
	for (Int32 k = 0; k < files.Length; ++k)
		{
		ShowFile(k + GridList.HeadingSize + 1, files[k]);
		if (String.Compare(files[k], f_path, true) == 0) {select = k;}
		}

	// Column 1 holds the path for Selected and is not shown.
	GridList.XSize(1, 0);
	for (Int32 j = 2; j <= GridList.GridWidth; ++j)
		{
		GridList.XSize(j, GridList.XAuto(j) + (Int32)GridList.Font.Size);
		}
	if (select == -1 && files.Length > 0) {select = 0;}
	GridList.SelectedY = select;
	GridList.Resume();

	if (files.Length > 0)
		{
		PushOK.Enabled     = true;
		PushEdit.Enabled   = true;
		PushDelete.Enabled = true;
		}
	}
private void ShowFile(Int32 i, String f_path)
	{
	GridList.CellAlignX = LedgerCellAlignX.general;

	GridList[1, i] = f_path;

	// Each configured column is filled from the record's own data. If the file cannot be read, the
	// empty Packet is queried instead.
	if (CList.Count > 0)
		{
		Packet d = new Packet();

		try
			{
			d.MarkupIn(TextFile.Read(f_path), "Packet");
			}
		catch {}

		for (Int32 j = 0; j < CList.Count; ++j)
			{
			// For an entry such as "Name\tFullName", column j+2 is filled from the Packet field
			// "FullName"; column 1 already holds the path.
			String[] part = ((String)CList[j]).Split('\t');
			GridList[j+1+1, i] = 
			                     d.GetString(part[1].Trim());
			}
		}
	else
		{
		// For example, "…\3f2a.XML" is shown as "3f2a".
		String t = Path.GetFileNameWithoutExtension(f_path);

		GridList[2, i] = t;
		}

	// Resizes the row to fit the content just written.
	GridList.YSize(i, GridList.YAuto(i));
	}
//============================================================================
}//End of class FormContactList
//============================================================================
}//End of namespace Library
