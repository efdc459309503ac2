/*
 * Shows the XML files of one folder in a modal grid, one row per file, and lets the user pick a
 * file, delete one or mark a default. On Load, every *.XML file becomes a FileListItem, whose
 * column texts come from the file's Data element as described by the ColList specs; files that
 * fail to load are left out. Items are bubble-sorted by column text, then ShowList draws the
 * heading and the rows, and ShowFile draws one row and its default check mark. ShowFile puts Items
 * index k on grid row k + HeadingSize + 1, while SelectedY is read and written as an Items index.
 * The last chosen file name and the window layout go through InitFile on close, and that name is
 * reselected on the next Load.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Library {
public class FormFileList : Form {

	/// <summary>
	/// Key under which Init loads and saves this dialog's settings.
	/// </summary>
	string IName;
	public InitFile Init;
	Sizer TheSizer;
	float GrowRate;
	Label LabelCount;
	CtrlLedger GridList;
	Button PushDelete;
	Panel PanelSelect;
	Panel PanelPush;
	Button PushCancel;
	Button PushOK;
	CtrlLangDocument LangDocument;
	CtrlStringTable TableMess;
	System.ComponentModel.IContainer components;

	/// <summary>
	/// FileListItem objects in display order after the sort in Load, so an index here is also a row
	/// index for ShowFile.
	/// </summary>
	ArrayList Items;

	string FileDir;
	/// <summary>
	/// When false, the Default button is hidden, no check mark is drawn and Default returns null.
	/// </summary>
	bool CanDef;
	/// <summary>
	/// Compared case-insensitively with FileListItem.FileName, which has underscores turned into
	/// spaces and no extension. PushDefault changes it only in memory, and callers read the result
	/// through Default.
	/// </summary>
	string DefName;
	/// <summary>
	/// Each entry is a tab-separated spec: heading, then an optional slash path into the file, then
	/// an optional format mask. An empty list gives one column holding the file name.
	/// </summary>
	ArrayList ColList;

	/// <summary>
	/// Last mouse position handled by MouseMove, or -1 for none, so a repeated event at the same
	/// point does not restart the tip.
	/// </summary>
	int hit_x;
	int hit_y;
	TipPopup t_popup;
	/// <summary>
	/// Pixel offset of the tip from the cursor; t_on and t_off are passed unchanged to
	/// TipPopup.DisplayTimer.
	/// </summary>
	int t_offset;
	int t_on;
	int t_off;
	Button PushDefault;

	/// <summary>
	/// Builds the controls and passes them with e to LangManager.PushControl. Init, Items and the
	/// other state stay null, so this instance is not set up for Load.
	/// </summary>
	public FormFileList (XmlElement e) {
		InitializeComponent ();
		LangDocument.Add (typeof (FormMessageBox));
		LangManager.PushControl (e, this);
	}

	public FormFileList (
			float grow_rate, 
			string f_dir,
			bool can_def,
			string def_name,
			ArrayList col_list
		) {
		InitializeComponent ();
		LangDocument.Add (typeof (FormMessageBox));
		IName = "FormFileList.Init";
		Init = new InitFile ();
		TheSizer = new Sizer (this);
		GrowRate = grow_rate;
		Items = new ArrayList ();
		FileDir = f_dir;
		CanDef = can_def;
		DefName = def_name;
		ColList = col_list;
		// The Default button is hidden, but ShowList still enables it.
		if (!CanDef) {
			PushDefault.Visible = false;
		}
		hit_x = -1;
		hit_y = -1;
		t_popup = new TipPopup ();
		t_offset = 24;
		t_on = 10; 
		t_off = 200;
	}

	/// <summary>
	/// Item whose name matches DefName, or null when defaults are off or no file matches.
	/// </summary>
	public FileListItem Default {
		get {
			FileListItem f = null;
			if (CanDef) {
				int i = FindFile (DefName);
				if (i != -1) {
					f = (FileListItem) Items [i];
				}
			}
			return (f);
		}
	}
	/// <summary>
	/// SelectedY is used directly as an Items index; -1 gives null.
	/// </summary>
	public FileListItem Selected {
		get {
			FileListItem f = null;
			int k = GridList.SelectedY;
			if (k != -1) {
				f = (FileListItem) Items [k];
			}
			return (f);
		}
	}

	/// <summary>
	/// Order matters: sizing first, then settings, then reading and sorting the files and drawing
	/// the list with the remembered selection. The minimum size is measured from the drawn grid,
	/// and Init.FormLoad runs last, after that minimum is set.
	/// </summary>
	void FormFileList_Load (object sender, EventArgs e) {
		TheSizer.Update (GrowRate);
		TheSizer.FormMin (GrowRate);
		Init.FileLoad (IName);
		string auto = Init.GetString ("AutoSelect");
		int i, j;
		string [] files = Directory.GetFiles (FileDir, "*.XML");
		Items.Clear ();
		for (j = 0; j < files.Length; j++) {
			string f_path = files [j];
			// The display name drops the extension and shows underscores as spaces, so
			// "My_File.XML" becomes "My File".
			string f_name = Path.GetFileNameWithoutExtension (f_path);
			// FileListItem throws when a file cannot be read or parsed, and that file is simply
			// left out of the list.
			try {
				Items.Add (new FileListItem (f_path, f_name.Replace ('_', ' '), ColList));
			} catch {
			}
		}
		FileListItem pivot, pair;
		// Bubble sort: each outer pass moves the largest remaining item to index i. Items swap
		// only when Compare is above zero, so equal items keep their directory order.
		for (i = Items.Count - 1; i > 0; i--) {
			for (j = 0; j < i; j++) {
				pivot = (FileListItem) Items [j];
				pair = (FileListItem) Items [j + 1];
				if (pivot.Compare (pair) > 0) {
					Items [j] = pair;
					Items [j + 1] = pivot;
				}
			}
		}
		ShowList (auto);
		// The needed grid size is the scroll bar width plus column 0, and the scroll bar height
		// plus up to eight rows from row 1. For example, with one heading row and three files,
		// four rows are measured; with twenty files, eight are.
		Size heavy_min = new Size (
			SystemInformation.VerticalScrollBarWidth,
			SystemInformation.HorizontalScrollBarHeight);
		heavy_min.Width += GridList.GetXSize (0);
		for (i = 0; i < Math.Min (8, GridList.HeadingSize + Items.Count); i++) {
			heavy_min.Height += GridList.GetYSize (i + 1);
		}
		Size light_min = Size.Empty;
		// The form grows by the gap between the needed and the current grid size plus 4 pixels,
		// and never drops below the designer minimum.
		light_min.Width = Math.Max (
			this.MinimumSize.Width, 
			this.Size.Width + (heavy_min.Width - GridList.Width) + 4);
		light_min.Height = Math.Max (
			this.MinimumSize.Height, 
			this.Size.Height + (heavy_min.Height - GridList.Height) + 4);
		this.MinimumSize = light_min;
		Init.FormLoad (this);
	}
	/// <summary>
	/// On OK, the chosen file name with its extension is stored as AutoSelect, which the next Load
	/// passes to ShowList.
	/// </summary>
	void FormFileList_FormClosing (object sender, FormClosingEventArgs e) {
		t_popup.DisplayOff ();
		if (!e.Cancel) {
			if (this.DialogResult == DialogResult.OK) {
				Init.TokenSet ("AutoSelect", Path.GetFileName (Selected.FilePath));
			}
			Init.FormSave (this);
			Init.FileSave (IName);
		}
	}
	void GridList_MouseMove (object sender, MouseEventArgs e) {
		// Only a real move is handled. The old tip is hidden before the new hit test.
		if (hit_x != e.X || hit_y != e.Y) {
			hit_x = e.X;
			hit_y = e.Y;
			t_popup.DisplayOff ();
			int hit_sect = 0;
			int hit_line = 0;
			GridList.HitTest (hit_x, hit_y, ref hit_sect, ref hit_line);
			// Converts the grid row to an Items index. With HeadingSize 1, hit_line 2 gives k = 0,
			// the first file, and hit_line 1 (the heading) gives -1, so no tip is shown.
			int k = hit_line - (GridList.HeadingSize + 1);
			if (hit_line > 0 && k >= 0 && k < Items.Count) {
				int font_size = GridList.FontSize;
				FileListItem f = (FileListItem) Items [k];
				// Tip text uses TipPopup's tilde-delimited commands: the file name in a font two
				// points above the grid font, then a body font one point below it. Two label and
				// short-date lines follow, and their XTab value is seven times the grid font size.
				string normf_head = 
					"~Font,Microsoft Sans Serif," + 
					(font_size + 2).ToString () + 
					",true,false,false~";
				string normf_body =
					"~Font,Microsoft Sans Serif," +
					(font_size - 1).ToString () + 
					",false,false,false~";
				string normy_tabs =
					"~XTab," + font_size.ToString () + "~";
				string normx_tabs =
					"~XTab," + (font_size * 7).ToString () + "~";
				string text_create = TableMess.Table ["HintCreate"];
				string text_update = TableMess.Table ["HintUpdate"];
				string text_final = 
					normf_head +
					f.FileName +
					normf_body +
					"~YTab,-1~" +
					normy_tabs +
					text_create +
					normx_tabs +
					f.DateCreate.ToString ("d") +
					"~YTab,-1~" +
					normy_tabs +
					text_update +
					normx_tabs +
					f.DateWrite.ToString ("d");
				if (text_final.Length > 0) {
					// The tip is placed at the screen cursor plus t_offset in both directions.
					t_popup.DisplayTimer (
						true, 
						this, 
						text_final,
						Cursor.Position.X + t_offset, 
						Cursor.Position.Y + t_offset,
						t_on, 
						t_off
					);
				}
			}
		}
	}
	void GridList_MouseLeave (object sender, EventArgs e) {
		// Clearing the last position makes the next move inside the grid show a tip again, even at
		// the same point.
		hit_x = -1;
		hit_y = -1;
		t_popup.DisplayOff ();
	}
	void GridList_DoubleClick (object sender, EventArgs e) {
		// DoubleClick carries no coordinates, so the screen cursor position is converted into grid
		// client coordinates before hit testing.
		Point sp = Cursor.Position;
		Point cp = GridList.PointToScreen (Point.Empty);
		int mx = sp.X - cp.X;
		int my = sp.Y - cp.Y;
		int hit_sect = 0;
		int hit_line = 0;
		GridList.HitTest (mx, my, ref hit_sect, ref hit_line);
		// Only hit_line 0 is ignored; any other row, including the heading, clicks OK when OK is
		// enabled.
		if (hit_line != 0) {
			if (PushOK.Enabled) {
				PushOK.PerformClick ();
			}
		}
	}

	void PushDelete_Click (object sender, EventArgs e) {
		string head = string.Empty;
		string body = string.Empty;
		int k = GridList.SelectedY;
		// Deleting needs a confirmed Yes. On success the item is removed and the list redrawn
		// without an auto name, so the first row becomes selected.
		if (k != -1) {
			head = TableMess.Table ["AskHeading"];
			body = TableMess.Table ["AskDelete"];
			if (
				MyMessageBox.Show (
					this, 
					body, 
					head,
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question,
					GrowRate, 
					LangDocument.Document.DocumentElement
				) == DialogResult.Yes
			) {
				// If File.Delete throws, Items stays unchanged and only an error box is shown.
				try {
					File.Delete (((FileListItem) Items [k]).FilePath);
					Items.RemoveAt (k);
					ShowList ();
				} catch {
					head = TableMess.Table ["ErrHeading"];
					body = TableMess.Table ["ErrDeleteFail"];
					MyMessageBox.Show (
						this, 
						body, 
						head,
						MessageBoxButtons.OK, 
						MessageBoxIcon.Exclamation,
						GrowRate, 
						LangDocument.Document.DocumentElement
					);
				}
			}
		} else {
			head = TableMess.Table ["ErrHeading"];
			body = TableMess.Table ["ErrSelect"];
			MyMessageBox.Show (
				this, 
				body, 
				head,
				MessageBoxButtons.OK, 
				MessageBoxIcon.Exclamation,
				GrowRate, 
				LangDocument.Document.DocumentElement
			);
		}
	}
	void PushDefault_Click (object sender, EventArgs e) {
		string head = string.Empty;
		string body = string.Empty;
		int i = GridList.SelectedY;
		if (i != -1) {
			FileListItem f = (FileListItem) Items [i];
			// The old default row is found before DefName changes, so both the old and the new row
			// are redrawn with the right mark.
			int x = FindFile (DefName);
			DefName = f.FileName;
			GridList.Suspend ();
			if (x != -1) {
				ShowFile (x);
			}
			ShowFile (i);
			GridList.Resume ();
		} else {
			head = TableMess.Table ["ErrHeading"];
			body = TableMess.Table ["ErrSelect"];
			MyMessageBox.Show (
				this, 
				body, 
				head,
				MessageBoxButtons.OK, 
				MessageBoxIcon.Exclamation,
				GrowRate, 
				LangDocument.Document.DocumentElement
			);
		}
	}

	void ShowList () {
		ShowList (string.Empty);
	}
	/// <summary>
	/// Buttons are disabled while the grid is rebuilt and re-enabled at the end: all of them when
	/// there are files, only Cancel when the folder is empty.
	/// </summary>
	void ShowList (string auto) {
		PushDelete.Enabled = false;
		PushDefault.Enabled = false;
		PushOK.Enabled = false;
		PushCancel.Enabled = false;
		GridList.Suspend ();
		GridList.Reset ();
		GridList.CanScrollV = true;
		GridList.CanScrollH = true;
		GridList.HotTracking = false;
		GridList.TipActive = false;
		GridList.Effects = true;
		GridList.AutoSelect = LedgerAutoSelect.Item;
		int i;
		int n = Items.Count;
		if (n > 0) {
			int j, x;
			// With column specs, row 1 becomes a bold heading at 1.25 times the grid font (a
			// 12-point font gives 15). Text starts in column 2, because column 1 holds the check
			// image.
			if (ColList.Count > 0) {
				GridList.HeadingSize = 1;
				GridList.FontName = GridList.Font.Name;
				GridList.FontSize = (int) (GridList.Font.Size * 1.25f);
				GridList.FontBold = true;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				GridList.CellAlignX = 0;
				for (i = 0; i < ColList.Count; i++) {
					string col = (string) ColList [i];
					string [] parts = col.Split ('\t');
					GridList [i + 2, 1] = parts [0].Trim ();
				}
				GridList.YSize (1, GridList.YAuto (1));
			}
			// Font settings are set before the rows are written, just as the heading's were set
			// before its cells.
			GridList.FontName = GridList.Font.Name;
			GridList.FontSize = (int) (GridList.Font.Size * 1);
			GridList.FontBold = false;
			GridList.FontItalic = false;
			GridList.FontUnder = false;
			// found starts at 0, so the first row is selected when auto matches no file name. The
			// match ignores case and includes the extension.
			int found = 0;
			for (j = 0; j < n; j++) {
				ShowFile (j);
				if (string.Compare (auto, Path.GetFileName (
						((FileListItem) Items [j]).FilePath
					), true) == 0) {
					found = j;
				}
			}
			// Column 1 is one font size wide, enough for the check glyph, whose sides are the font
			// size minus 3. The other columns get their automatic width plus the same padding.
			x = GridList.FontSize;
			GridList.XSize (1, x); 
			if (ColList.Count > 0) {
				for (i = 0; i < ColList.Count; i++) {
					GridList.XSize (i + 2, GridList.XAuto (i + 2) + x); 
				}
			} else {
				GridList.XSize (2, GridList.XAuto (2) + x); 
			}
			GridList.SelectedY = found;
		}
		GridList.Resume ();
		// Shows the localized total label followed by the number of files.
		LabelCount.Text = TableMess.Table ["GridTotal"] + ": " + TextForm.SetInteger (n);
		if (n != 0) {
			PushDelete.Enabled = true;
			PushDefault.Enabled = true;
			PushOK.Enabled = true;
			PushCancel.Enabled = true;
		} else {
			PushCancel.Enabled = true;
		}
	}

	void ShowFile (int k) {
		FileListItem f = (FileListItem) Items [k];
		// Grid row for Items index k. With one heading row, item 0 sits on row 2.
		int p = k + (GridList.HeadingSize + 1);
		bool found = false;
		if (CanDef) {
			if (string.Compare (DefName, f.FileName, true) == 0) {
				found = true;
			}
		}
		if (found) {
			// A 12-point grid font gives a 9 by 9 check glyph.
			int w = GridList.FontSize - 3;
			int h = GridList.FontSize - 3;
			GridList.SetImage (1, p, AutoGlyph.Check (1.0f, w, h));
		} else {
			GridList.SetImage (1, p, null);
		}
		for (int i = 0; i < f.ColData.Length; i++) {
			string text = f.ColData [i];
			int align = f.ColAlign [i];
			// Alignment 2 comes from numeric masks and gets five trailing spaces. CellAlignX is
			// set before each cell is written.
			if (align == 2) {
				text += "     ";
			}
			GridList.CellAlignX = align;
			GridList [i + 2, p] = text;
		}
		// Row height is recomputed from the content just written.
		GridList.YSize (p, GridList.YAuto (p));
	}

	/// <summary>
	/// Linear, case-insensitive search by display name that returns the first match or -1, so
	/// DefName must use spaces where file names use underscores.
	/// </summary>
	int FindFile (string f_name) {
		int i = -1;
		int n = Items.Count;
		for (int x = 0; x < n; x++) {
			FileListItem f = (FileListItem) Items [x];
			if (string.Compare (f_name, f.FileName, true) == 0) {
				i = x;
				break;
			}
		}
		return (i);
	}

	protected override void Dispose (bool disposing) {
		if (disposing && (components != null)) {
			components.Dispose ();
		}
		base.Dispose (disposing);
	}

	private void InitializeComponent ()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FormFileList ) );
		this.PanelSelect = new System.Windows.Forms.Panel();
		this.PanelPush = new System.Windows.Forms.Panel();
		this.PushCancel = new System.Windows.Forms.Button();
		this.PushOK = new System.Windows.Forms.Button();
		this.LabelCount = new System.Windows.Forms.Label();
		this.GridList = new Library.CtrlLedger();
		this.PushDelete = new System.Windows.Forms.Button();
		this.LangDocument = new Library.CtrlLangDocument();
		this.TableMess = new Library.CtrlStringTable();
		this.PushDefault = new System.Windows.Forms.Button();
		this.PanelSelect.SuspendLayout();
		this.PanelPush.SuspendLayout();
		this.SuspendLayout();
		// 
		// PanelSelect
		// 
		this.PanelSelect.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
            | System.Windows.Forms.AnchorStyles.Left ) 
            | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.PanelSelect.Controls.Add( this.PanelPush );
		this.PanelSelect.Controls.Add( this.LabelCount );
		this.PanelSelect.Controls.Add( this.GridList );
		this.PanelSelect.Location = new System.Drawing.Point( 4, 4 );
		this.PanelSelect.Name = "PanelSelect";
		this.PanelSelect.Size = new System.Drawing.Size( 185, 180 );
		this.PanelSelect.TabIndex = 0;
		// 
		// PanelPush
		// 
		this.PanelPush.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.PanelPush.Controls.Add( this.PushCancel );
		this.PanelPush.Controls.Add( this.PushOK );
		this.PanelPush.Location = new System.Drawing.Point( 16, 156 );
		this.PanelPush.Name = "PanelPush";
		this.PanelPush.Size = new System.Drawing.Size( 156, 24 );
		this.PanelPush.TabIndex = 2;
		// 
		// PushCancel
		// 
		this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.PushCancel.Location = new System.Drawing.Point( 80, 0 );
		this.PushCancel.Name = "PushCancel";
		this.PushCancel.Size = new System.Drawing.Size( 75, 23 );
		this.PushCancel.TabIndex = 1;
		this.PushCancel.Text = "Cancel";
		this.PushCancel.UseVisualStyleBackColor = true;
		// 
		// PushOK
		// 
		this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.PushOK.Location = new System.Drawing.Point( 0, 0 );
		this.PushOK.Name = "PushOK";
		this.PushOK.Size = new System.Drawing.Size( 75, 23 );
		this.PushOK.TabIndex = 0;
		this.PushOK.Text = "OK";
		this.PushOK.UseVisualStyleBackColor = true;
		// 
		// LabelCount
		// 
		this.LabelCount.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) 
            | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.LabelCount.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.LabelCount.Location = new System.Drawing.Point( 4, 136 );
		this.LabelCount.Name = "LabelCount";
		this.LabelCount.Size = new System.Drawing.Size( 177, 16 );
		this.LabelCount.TabIndex = 1;
		// 
		// GridList
		// 
		this.GridList.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
            | System.Windows.Forms.AnchorStyles.Left ) 
            | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.GridList.AutoSelect = Library.LedgerAutoSelect.None;
		this.GridList.CanScrollH = true;
		this.GridList.CanScrollV = true;
		this.GridList.CellAlignX = 0;
		this.GridList.CellAlignY = 0;
		this.GridList.Effects = false;
		this.GridList.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
		this.GridList.FootnoteSize = 0;
		this.GridList.GridLines = Library.LedgerGridLines.None;
		this.GridList.HeadingSize = 0;
		this.GridList.HotTracking = false;
		this.GridList.Location = new System.Drawing.Point( 4, 4 );
		this.GridList.Name = "GridList";
		this.GridList.SelectedX = -1;
		this.GridList.SelectedY = -1;
		this.GridList.Size = new System.Drawing.Size( 177, 128 );
		this.GridList.TabIndex = 0;
		this.GridList.TabStop = false;
		this.GridList.TipActive = false;
		this.GridList.UseVisualStyleBackColor = false;
		this.GridList.DoubleClick += new System.EventHandler( this.GridList_DoubleClick );
		this.GridList.MouseMove += new System.Windows.Forms.MouseEventHandler( this.GridList_MouseMove );
		this.GridList.MouseLeave += new System.EventHandler( this.GridList_MouseLeave );
		// 
		// PushDelete
		// 
		this.PushDelete.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.PushDelete.Location = new System.Drawing.Point( 193, 4 );
		this.PushDelete.Name = "PushDelete";
		this.PushDelete.Size = new System.Drawing.Size( 75, 23 );
		this.PushDelete.TabIndex = 1;
		this.PushDelete.Text = "Delete";
		this.PushDelete.UseVisualStyleBackColor = true;
		this.PushDelete.Click += new System.EventHandler( this.PushDelete_Click );
		// 
		// LangDocument
		// 
		this.LangDocument.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.LangDocument.Location = new System.Drawing.Point( 216, 164 );
		this.LangDocument.Name = "LangDocument";
		this.LangDocument.Size = new System.Drawing.Size( 52, 16 );
		this.LangDocument.TabIndex = 3;
		this.LangDocument.TabStop = false;
		this.LangDocument.Visible = false;
		// 
		// TableMess
		// 
		this.TableMess.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.TableMess.Location = new System.Drawing.Point( 216, 144 );
		this.TableMess.Name = "TableMess";
		this.TableMess.Size = new System.Drawing.Size( 52, 16 );
		this.TableMess.TabIndex = 2;
		// The message table comes from resources. Its keys (HintCreate, HintUpdate, AskHeading,
		// AskDelete, ErrHeading, ErrDeleteFail, ErrSelect, GridTotal) are read by the handlers
		// above.
		this.TableMess.Table = new Library.StringTable( resources.GetString( "TableMess.Table" ) );
		this.TableMess.TabStop = false;
		this.TableMess.Visible = false;
		// 
		// PushDefault
		// 
		this.PushDefault.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
		this.PushDefault.Location = new System.Drawing.Point( 192, 76 );
		this.PushDefault.Name = "PushDefault";
		this.PushDefault.Size = new System.Drawing.Size( 75, 23 );
		this.PushDefault.TabIndex = 2;
		this.PushDefault.Text = "Default";
		this.PushDefault.UseVisualStyleBackColor = true;
		this.PushDefault.Click += new System.EventHandler( this.PushDefault_Click );
		// 
		// FormFileList
		// 
        this.AcceptButton = this.PushOK;
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.CancelButton = this.PushCancel;
		this.ClientSize = new System.Drawing.Size( 272, 186 );
		// There are no title-bar buttons, so the dialog closes through OK or Cancel, which Enter
		// and Esc also trigger through AcceptButton and CancelButton.
		this.ControlBox = false;
		this.Controls.Add( this.PushDefault );
		this.Controls.Add( this.LangDocument );
		this.Controls.Add( this.TableMess );
		this.Controls.Add( this.PushDelete );
		this.Controls.Add( this.PanelSelect );
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size( 280, 180 );
		this.Name = "FormFileList";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		this.Text = "Open a File";
		this.Load += new System.EventHandler( this.FormFileList_Load );
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.FormFileList_FormClosing );
		this.PanelSelect.ResumeLayout( false );
		this.PanelPush.ResumeLayout( false );
		this.ResumeLayout( false );
	}
}

/// <summary>
/// One listed file: its path, display name, file system times, and one text and alignment code per
/// column spec.
/// </summary>
public class FileListItem {

	public string FilePath;
	public string FileName;
	public DateTime DateCreate;
	public DateTime DateWrite;
	public string [] ColData;
	public int [] ColAlign;

	public FileListItem (string f_path, string f_name, ArrayList col_list) {
		FilePath = f_path;
		FileName = f_name;
		DateCreate = File.GetCreationTime (f_path);
		DateWrite = File.GetLastWriteTime (f_path);
		int i, k, n;
		n = col_list.Count;
		// With column specs, the whole file is read as UTF-8 and parsed with XmlResolver null, so
		// external resources are not fetched. A parse error goes up to Load, which skips the file.
		if (n > 0) {
			ColData = new string [n];
			ColAlign = new int [n];
			for (k = 0; k < n; k++) {
				ColData [k] = string.Empty;
				ColAlign [k] = 0;
			}
			FileStream fs = new FileStream (f_path, FileMode.Open, FileAccess.Read);
			int length = (int) fs.Length;
			byte [] buf = new byte [length];
			fs.Read (buf, 0, length);
			fs.Close ();
			UTF8Encoding encoder = new UTF8Encoding ();
			string xml = encoder.GetString (buf, 0, length);
			if (xml.Length > 0 && xml [0] == '\uFEFF') {
				xml = xml.Substring (1);
			}
			XmlDocument d = new XmlDocument ();
			d.XmlResolver = null;
			d.LoadXml (xml);
			// Values come only from a root element named Data. Otherwise every path column stays
			// empty.
			XmlElement de = d ["Data"];
			for (k = 0; k < n; k++) {
				string col = (string) col_list [k];
				string [] parts = col.Split ('\t');
				// A spec with more than three parts is ignored, and its column stays empty with
				// alignment 0.
				if (parts.Length == 1 || parts.Length == 2 || parts.Length == 3) {
					string name = parts [0].Trim ();
                    string path = string.Empty;
					if (parts.Length > 1) {
						path = parts [1].Trim ();
					}
                    string mask = string.Empty;
					if (parts.Length > 2) {
						mask = parts [2].Trim ();
					}
                    // A spec with no path shows the file name in that column.
                    if (path.Length > 0) {
                        if (de != null) {
						    // The path walks child elements by name, taking the first match at
						    // each level, and the value is the Data attribute of the last element.
						    // For example, "A/B" reads de["A"]["B"]. A missing step or attribute
						    // leaves the column empty.
						    string [] names = path.Split ('/');
						    XmlElement one = de;
						    for (i = 0; i < names.Length; i++) {
							    XmlElement two = one [names [i]];
							    if (two == null) {
								    break;
							    }
							    if (i == names.Length - 1) {
								    if (two.HasAttribute ("Data")) {
									    string temp = two.GetAttribute ("Data");
									    int join = 0;
									    if (mask.Length > 0) {
										    if (mask.StartsWith ("I")
											    || mask.StartsWith ("i")
										    ) {
											    temp =
												    TextForm.SetInteger (
												    MyConvert.ToInt32 (temp)
												    );
											    join = 2;
										    } else if (mask.StartsWith ("D")
											    || mask.StartsWith ("d")
										    ) {
											    int e = 0;
											    if (mask.Length > 1) {
												    e = MyConvert.ToInt32 (
													    mask.Substring (1)
												    );
											    }
											    temp =
												    TextForm.SetReal (
												    MyConvert.ToDecimal (temp),
												    e
												    );
											    join = 2;
										    } else if (mask.StartsWith ("$")) {
											    int e = 0;
											    if (mask.Length > 1) {
												    e = MyConvert.ToInt32 (
													    mask.Substring (1)
												    );
											    }
											    temp =
												    TextForm.SetDollar (
												    MyConvert.ToDecimal (temp),
												    e
												    );
											    join = 2;
										    } else if (mask.StartsWith ("%")) {
											    int e = 0;
											    if (mask.Length > 1) {
												    e = MyConvert.ToInt32 (
													    mask.Substring (1)
												    );
											    }
											    temp =
												    TextForm.SetPercent (
												    MyConvert.ToDecimal (temp),
												    e
												    );
											    join = 2;
										    } else if (mask.StartsWith ("#")) {
											    string e = "d";
											    if (mask.Length > 1) {
												    e = mask.Substring (1);
											    }
											    temp =
												    MyConvert.ToDateTime (temp)
												    .ToString (e);
											    join = 1;
										    }
									    }
                                        ColData [k] = temp;
									    ColAlign [k] = join;
								    }
							    } else {
								    one = two;
							    }
						    }
					    }
                    } else {
						    ColData [k] = f_name;
						    ColAlign [k] = 0;
					    }
				} /* 1, 2, 3 */
			}
		} else {
			// Without column specs the file is never opened, so its only column is the display
			// name.
			ColData = new string [1];
			ColAlign = new int [1];
			ColData [0] = f_name;
			ColAlign [0] = 0;
		}
	}

	/// <summary>
	/// Compares column texts in order, ignoring case, and the first difference decides. When all
	/// shared columns are equal it returns 0.
	/// </summary>
	public int Compare (FileListItem that) {
		int i = 0;
		int j, n;
		n = Math.Min (ColData.Length, that.ColData.Length);
		for (j = 0; j < n; j++) {
			i = string.Compare (ColData [j], that.ColData [j], true);
			if (i != 0) {
				break;
			}
		}
		return (i);
	}
}
}
