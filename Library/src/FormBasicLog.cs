/*
 * Shows a table's logbook in a grid: a heading row, one row per logbook entry, and an optional
 * last row for an action that has not been applied yet. The two-argument constructor takes the
 * logbook and resets the crash fields. Callers may set CrashIndex, CrashColor, PendingAction and
 * PendingSignature before the form loads, because Load builds the grid from them once. Load
 * restores the saved window state from the init file and Closing writes it back. Ctrl+F1 opens a
 * read-only window with the raw logbook markup.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
/// <summary>
/// A form for viewing the log of a table.
/// </summary>
public class FormBasicLog : System.Windows.Forms.Form
{
	// {Private}
	private string IName;
	private Sizer  TheSizer;
	private float  GrowRate;

	// {Private, Saved}
	private BasicLogBook TheLog;

	// {Public, Saved}
	/// <summary>
	/// Records the index in the logbook of a crashing entry.
	/// </summary>
	public int CrashIndex;

	/// <summary>
	/// Records the color of a crashing entry.
	/// </summary>
	public Color CrashColor;

	/// <summary>
	/// Records the io action that caused a crash.
	/// </summary>
	public string PendingAction;

	/// <summary>
	/// Records the signature of the io action that caused a crash.
	/// </summary>
	public string PendingSignature;

	// {Public}
	/// <summary>
	/// The initialization state of this form, formatted as a standard xml initialization file.
	/// </summary>
	public InitFile Init;

#region Windows Form Designer generated code
	private System.ComponentModel.Container components = null;
	private CtrlLedger GridLog;
	private System.Windows.Forms.Button PushClose;
	private CtrlStringTable TableMess;
	private CtrlLangDocument LangDocument;

	/// <summary>
	/// Initializes a new instance of this class with the specified language element.
	/// </summary>
	public FormBasicLog(XmlElement e)
	{
		InitializeComponent();

		// Registers FormEditNotes with the language document so the Ctrl+F1 handler can apply that
		// document to the notes window it opens.
		LangDocument.Add(new Type [] {typeof(Library.FormEditNotes)});

		// This constructor only applies the language element to the controls; it leaves the
		// logbook, sizer and init file unset.
		LangManager.PushControl(e, this);
	}

	/// <summary>
	/// Initializes a new instance of this class.
	/// </summary>
	public FormBasicLog(float grow_rate, BasicLogBook the_log)
	{
		InitializeComponent();

		LangDocument.Add(new Type [] {typeof(Library.FormEditNotes)});

		AssemblyInfo my_assembly = new AssemblyInfo();
		IName        = my_assembly.RPath + "FormBasicLog.Init";
		Init         = new Library.InitFile();

		TheSizer = new Sizer(this);
		GrowRate = grow_rate;

		TheLog       = the_log;
		// -1 matches no entry index, so by default no row is recoloured.
		CrashIndex   = -1;
		CrashColor   = Color.FromKnownColor(KnownColor.GrayText);
		PendingAction    = string.Empty;
		PendingSignature = string.Empty;
	}

	private void FormBasicLog_Load(object sender, System.EventArgs e)
	{
		TheSizer.Update(GrowRate);
		TheSizer.FormMin(GrowRate);

		// The file must be loaded before FormLoad restores state from it; Closing saves in the
		// reverse order, form state first and then the file.
		Init.FileLoad(IName);
		Init.FormLoad(this);

		Populate(GridLog, TheLog, PendingAction, PendingSignature, CrashIndex, CrashColor);
	}

	private void FormBasicLog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		Init.FormSave(this);
		Init.FileSave(IName);
	}

	private void FormBasicLog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		switch (e.KeyCode)
		{
			case Keys.F1:
			{
				if (e.Control)
				{
					FormEditNotes my_form = new FormEditNotes(GrowRate);
					LangManager.PullControl(LangDocument.Document.DocumentElement, my_form);
					my_form.Init.Parent = Init;

					// The notes window shows the logbook's markup rather than the translated grid
					// text.
					my_form.TheNotes    = TheLog.MarkupOut();
					my_form.ReadOnly    = true;
					my_form.ShowDialog(this);
					my_form.Dispose();

					e.Handled = true;
				}

				break;
			}
		}
	}
#endregion
	/// <summary>
	/// Rebuilds the grid between Suspend and Resume. Headings use a bold font at 1.25 times the
	/// control's size, and entry i goes to row i + 2. The loop runs one step past the last entry.
	/// On that step a non-empty p_action adds the pending row, and an empty one ends the loop. With
	/// 3 entries, rows 2 to 4 hold the entries and row 5 holds the pending action.
	/// </summary>
	private void Populate(CtrlLedger grid, BasicLogBook log, string p_action, string p_signature, int c_index, Color c_color)
	{
		grid.Suspend();
		grid.Reset();
		grid.CanScrollH = true;
		grid.CanScrollV = true;
		grid.TipActive  = true;
		grid.HeadingSize = 1;

		grid.CellAlignX = LedgerAlignX.Left;
		grid.FontName   = grid.Font.Name;
		grid.FontSize   = (int)(grid.Font.Size * 1.25);
		grid.FontItalic = false;
		grid.FontBold   = true;

		grid[1, 1] = TableMess.Table["GridDate"];
		grid[2, 1] = TableMess.Table["GridAction"];
		grid[3, 1] = TableMess.Table["GridSignature"];
		grid[4, 1] = TableMess.Table["GridReason"];

		grid.YSize(1, grid.YAuto(1));

		grid.CellAlignX = LedgerAlignX.Left;
		grid.FontName   = grid.Font.Name;
		grid.FontSize   = (int)(grid.Font.Size);
		grid.FontItalic = false;
		grid.FontBold   = false;

		int count = log.EntryCount;
		int row;

		for (int entry = 0; entry <= count; entry ++)
		{
			// The colour is switched when the loop reaches c_index, and nothing here switches it
			// back. A c_index equal to the entry count targets the pending row.
			if (entry == c_index) grid.ColorOfText = c_color;

			row = grid.HeadingSize + entry + 1;

			if (entry == count)
			{
				if (p_action.Length > 0)
				{
					grid[1, row] = TableMess.Table["GridNow"];
					grid[2, row] = TableMess.Table["GridPending"] + " " + TransAction(p_action);
					grid[3, row] = p_signature;
				}
				else break;
			}
			else
			{
				BasicLogEntry an_entry = log[entry];

				grid[1, row] = TransDate(an_entry.TheDate);
				grid[2, row] = TransAction(an_entry.TheAction);
				grid[3, row] = an_entry.TheSignature;
				grid[4, row] = an_entry.TheReason;
			}

			grid.YSize(row, grid.YAuto(row));
		}

		grid.XSize(1, grid.XAuto(1) + 16);
		grid.XSize(2, grid.XAuto(2) + 16);
		grid.XSize(3, grid.XAuto(3) + 16);
		grid.XSize(4, grid.XAuto(4) + 16);

		grid.Resume();
	}

	/// <summary>
	/// Formats the date with the short "g" pattern. If the converted value has zero ticks, the
	/// stored text is shown unchanged.
	/// </summary>
	private string TransDate(string my_date)
	{
		string result = my_date;

		DateTime my_datetime = MyConvert.ToDateTime(my_date);

		if (my_datetime.Ticks > 0) result = my_datetime.ToString("g");

		return result;
	}

	/// <summary>
	/// Looks up "Action" plus the action name, so "Delete" uses the key "ActionDelete"; an action
	/// with no key is shown as stored.
	/// </summary>
	private string TransAction(string my_action)
	{
		string result = my_action;

		string key = "Action" + my_action;

		if (TableMess.Table.Exists(key)) result = TableMess.Table[key];

		return result;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// KeyPreview lets the form's KeyDown see Ctrl+F1 before the grid does, and PushClose closes
	/// the dialog with OK.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBasicLog));
		this.GridLog = new Library.CtrlLedger();
		this.PushClose = new System.Windows.Forms.Button();
		this.TableMess = new Library.CtrlStringTable();
		this.LangDocument = new Library.CtrlLangDocument();
		this.SuspendLayout();
		// 
		// GridLog
		// 
		this.GridLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.GridLog.AutoSelect = Library.LedgerAutoSelect.None;
		this.GridLog.CanScrollH = true;
		this.GridLog.CanScrollV = true;
		this.GridLog.CellAlignX = Library.LedgerAlignX.Left;
		this.GridLog.CellAlignY = Library.LedgerAlignY.Middle;
		this.GridLog.Effects = false;
		this.GridLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		this.GridLog.FootnoteSize = 0;
		this.GridLog.GridLines = Library.LedgerGridLines.None;
		this.GridLog.HeadingSize = 0;
		this.GridLog.HotTracking = false;
		this.GridLog.Location = new System.Drawing.Point(4, 4);
		this.GridLog.Name = "GridLog";
		this.GridLog.SelectedX = -1;
		this.GridLog.SelectedY = -1;
		this.GridLog.Size = new System.Drawing.Size(426, 151);
		this.GridLog.TabIndex = 0;
		this.GridLog.TabStop = false;
		this.GridLog.TipActive = false;
		this.GridLog.UseVisualStyleBackColor = false;
		// 
		// PushClose
		// 
		this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.PushClose.Location = new System.Drawing.Point(180, 159);
		this.PushClose.Name = "PushClose";
		this.PushClose.Size = new System.Drawing.Size(75, 23);
		this.PushClose.TabIndex = 1;
		this.PushClose.Text = "Close";
		this.PushClose.UseVisualStyleBackColor = true;
		// 
		// TableMess
		// 
		this.TableMess.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.TableMess.Location = new System.Drawing.Point(324, 164);
		this.TableMess.Name = "TableMess";
		this.TableMess.Size = new System.Drawing.Size(48, 16);
		this.TableMess.TabIndex = 2;
		this.TableMess.Table = new Library.StringTable(((string)(resources.GetObject("TableMess.Table"))));
		this.TableMess.TabStop = false;
		this.TableMess.Visible = false;
		// 
		// LangDocument
		// 
		this.LangDocument.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.LangDocument.Location = new System.Drawing.Point(376, 164);
		this.LangDocument.Name = "LangDocument";
		this.LangDocument.Size = new System.Drawing.Size(52, 16);
		this.LangDocument.TabIndex = 3;
		this.LangDocument.TabStop = false;
		this.LangDocument.Visible = false;
		// 
		// FormBasicLog
		// 
		this.AcceptButton = this.PushClose;
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.ClientSize = new System.Drawing.Size(432, 186);
		this.ControlBox = false;
		this.Controls.Add(this.LangDocument);
		this.Controls.Add(this.TableMess);
		this.Controls.Add(this.GridLog);
		this.Controls.Add(this.PushClose);
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(440, 180);
		this.Name = "FormBasicLog";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		this.Text = "Logbook";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBasicLog_FormClosing);
		this.Load += new System.EventHandler(this.FormBasicLog_Load);
		this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormBasicLog_KeyDown);
		this.ResumeLayout(false);
	}
}

}
