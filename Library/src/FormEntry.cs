/*
 * Runs one paper-style form in a modal window and lists its attachment forms in a grid on the
 * left. Pages from TheForm are drawn into bitmaps and shown in PreviewEntry. Mouse and key input
 * is hit-tested in 1/1440-inch units and passed to the form's data items. Each attachment is
 * itself a FormEntry held in ChildForms, with MyParent pointing back up, so DataIn/DataOut,
 * printing, status and freeing all recurse through the tree. GetStatus recomputes completion,
 * signatures and CanLock after every load or change, and TheForm's Status callback reaches it
 * through MyStatus. Scripts run through MyExecute, whose commands walk the same tree by
 * '|'-separated names.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	public class FormEntry : Form
	{
		private System.ComponentModel.IContainer components;
		private Panel PanelAttach;
		private Splitter SplitMain;
		private Panel PanelEdit;
		private MenuStrip MenuMain;
		private ToolStripMenuItem MainFile;
		private ToolStripMenuItem MainFilePrint;
		private ToolStripMenuItem MainTrack;
		private ToolStripMenuItem MainTrackOff;
		private ToolStripMenuItem MainTrackLow;
		private CtrlLedger GridAttach;
		private CtrlPreview PreviewEntry;
		public Label LabelDetail;
		public Label LabelStatus;
		private CtrlStringTable TableMess;
		private CtrlLangDocument LangDocument;
		private Panel PanelPush;
		private Button PushCancel;
		private Button PushOK;
		private ToolStripMenuItem MainTrackHigh;
		private Label LabelJump;
		private Timer TimerMain;
		private ToolStripMenuItem MainFilePrintForm;
		private ToolStripMenuItem MainFilePrintFormAttach;
		private ToolStripMenuItem MainFilePrintPackage;
		private ToolStripSeparator MainFileLine0;
		private ToolStripMenuItem MainFileExport;
		private ToolStripMenuItem MainFileExportPDF;

		public string VNum;
		public string Comment;
		public string RPath;
		private string IName;
		public InitFile Init;
		public IFormsForm TheForm;
		public Packet ThePacket;
		/// <summary>
		/// A non-empty ProcStat makes the window read-only: scripts are skipped, clicks show
		/// ErrReadOnly, OK is disabled, and the status line shows ProcStat in place of the form's
		/// own status.
		/// </summary>
		public string ProcStat;
		/// <summary>
		/// Recomputed by GetStatus. It becomes true only when the form is complete, SignatureStatus
		/// is neither 0 nor 1, and every child already has CanLock set, so a parent's value depends
		/// on its children being resolved first.
		/// </summary>
		public bool CanLock;
		/// <summary>
		/// The first incomplete item reported by TheForm.DataStatus, or null when everything is
		/// filled in; its pnum/dnum are what LabelJump_Click scrolls to.
		/// </summary>
		private IFormsStatus StatObject;
		/// <summary>
		/// Empty means the form counts as complete; otherwise it holds the message shown in
		/// LabelDetail, from either StatObject or the Status script.
		/// </summary>
		private string StatData;
		/// <summary>
		/// Taken from TheForm.SignatureStatus; editing and the Setup/Entry/Exit scripts are allowed
		/// only while it is -1 or 0.
		/// </summary>
		private int StatSign;
		public FormEntry MyParent;
		/// <summary>
		/// Holds FormEntry instances, one per attachment. AttachOrder sorts it, and hit_target and
		/// MyMenuItem.Target are indexes into it.
		/// </summary>
		private ArrayList ChildForms;
		/// <summary>
		/// Counter rather than flag: every modal step and each deactivation adds one, so mouse
		/// handlers act only when all of them have been undone and the count is back to 0.
		/// </summary>
		private int MouseLock;
		/// <summary>
		/// Page and data item under the mouse, or -1 when none; PageOn/PageOff use them to redraw
		/// the tracking highlight.
		/// </summary>
		private int PFocus;
		private int DFocus;
		/// <summary>
		/// Page and data item whose input box is open, or -1 when no input is open; nearly every
		/// handler closes or cancels the box through these before doing anything else.
		/// </summary>
		private int PInput;
		private int DInput;
		/// <summary>
		/// Hover tip for page and field titles; the offset is the pixel distance from the cursor,
		/// and the on/off pair is passed to TipPopup.DisplayTimer.
		/// </summary>
		private TipPopup t_popup;
		private int t_offset;
		private int t_on;
		private int t_off;
		/// <summary>
		/// Second popup used only for the attachment grid, so its hints can be shown and hidden
		/// apart from the page tips.
		/// </summary>
		private TipPopup a_popup;
		private int a_offset;
		private int a_on;
		private int a_off;
		/// <summary>
		/// Last grid mouse position, so repeated MouseMove events at the same point do not redo the
		/// hit test and restart the hint.
		/// </summary>
		private int hit_x;
		private int hit_y;
		/// <summary>
		/// Index into ChildForms of the highlighted grid row, or -1 when none.
		/// </summary>
		private int hit_target;
		/// <summary>
		/// Pixels per inch of the rendered pages. Form geometry is in 1/1440 inch, so pixel = unit
		/// * resolution / 1440, and the reverse is unit = pixel * 1440 / resolution.
		/// </summary>
		private int resolution;
		/// <summary>
		/// Margin in inches kept around a field when scrolling it into view; pad * 1440 converts it
		/// to form units.
		/// </summary>
		private decimal pad;
		/// <summary>
		/// Tracking level: 0 off, 1 low, 2 high. It picks the hilite bits passed to DrawView and
		/// which Tracking menu item is checked.
		/// </summary>
		private int track_mode;
		private Color track_color;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the attachment grid docked left, the splitter, and an editing panel holding the
		/// status labels, preview and OK/Cancel. TimerMain ticks every 50 ms for the jump flash.
		/// KeyPreview lets FormEntry_KeyDown see Tab, Return and Escape before the focused control
		/// does.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEntry));
			this.PanelAttach = new System.Windows.Forms.Panel();
			this.GridAttach = new Library.CtrlLedger();
			this.SplitMain = new System.Windows.Forms.Splitter();
			this.PanelEdit = new System.Windows.Forms.Panel();
			this.LabelJump = new System.Windows.Forms.Label();
			this.PanelPush = new System.Windows.Forms.Panel();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LangDocument = new Library.CtrlLangDocument();
			this.TableMess = new Library.CtrlStringTable();
			this.PreviewEntry = new Library.CtrlPreview();
			this.LabelDetail = new System.Windows.Forms.Label();
			this.LabelStatus = new System.Windows.Forms.Label();
			this.MenuMain = new System.Windows.Forms.MenuStrip();
			this.MainFile = new System.Windows.Forms.ToolStripMenuItem();
			this.MainFilePrint = new System.Windows.Forms.ToolStripMenuItem();
			this.MainFilePrintForm = new System.Windows.Forms.ToolStripMenuItem();
			this.MainFilePrintFormAttach = new System.Windows.Forms.ToolStripMenuItem();
			this.MainFilePrintPackage = new System.Windows.Forms.ToolStripMenuItem();
			this.MainTrack = new System.Windows.Forms.ToolStripMenuItem();
			this.MainTrackOff = new System.Windows.Forms.ToolStripMenuItem();
			this.MainTrackLow = new System.Windows.Forms.ToolStripMenuItem();
			this.MainTrackHigh = new System.Windows.Forms.ToolStripMenuItem();
			this.TimerMain = new System.Windows.Forms.Timer(this.components);
			this.MainFileLine0 = new System.Windows.Forms.ToolStripSeparator();
			this.MainFileExport = new System.Windows.Forms.ToolStripMenuItem();
			this.MainFileExportPDF = new System.Windows.Forms.ToolStripMenuItem();
			this.PanelAttach.SuspendLayout();
			this.PanelEdit.SuspendLayout();
			this.PanelPush.SuspendLayout();
			this.MenuMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelAttach
			// 
			this.PanelAttach.Controls.Add(this.GridAttach);
			this.PanelAttach.Dock = System.Windows.Forms.DockStyle.Left;
			this.PanelAttach.Location = new System.Drawing.Point(0, 24);
			this.PanelAttach.Name = "PanelAttach";
			this.PanelAttach.Size = new System.Drawing.Size(160, 278);
			this.PanelAttach.TabIndex = 0;
			// 
			// GridAttach
			// 
			this.GridAttach.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.GridAttach.AutoSelect = Library.LedgerAutoSelect.None;
			this.GridAttach.CanScrollH = true;
			this.GridAttach.CanScrollV = true;
			this.GridAttach.CellAlignX = 0;
			this.GridAttach.CellAlignY = 0;
			this.GridAttach.Effects = false;
			this.GridAttach.FootnoteSize = 0;
			this.GridAttach.GridLines = Library.LedgerGridLines.None;
			this.GridAttach.HeadingSize = 0;
			this.GridAttach.HotTracking = false;
			this.GridAttach.Location = new System.Drawing.Point(4, 4);
			this.GridAttach.Name = "GridAttach";
			this.GridAttach.SelectedX = -1;
			this.GridAttach.SelectedY = -1;
			this.GridAttach.Size = new System.Drawing.Size(152, 272);
			this.GridAttach.TabIndex = 1;
			this.GridAttach.TabStop = false;
			this.GridAttach.TipActive = false;
			this.GridAttach.UseVisualStyleBackColor = false;
			this.GridAttach.MouseLeave += new System.EventHandler(this.GridAttach_MouseLeave);
			this.GridAttach.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GridAttach_MouseMove);
			this.GridAttach.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GridAttach_MouseDown);
			// 
			// SplitMain
			// 
			this.SplitMain.BorderStyle = BorderStyle.Fixed3D;
			this.SplitMain.Location = new System.Drawing.Point(160, 24);
			this.SplitMain.MinExtra = 600;
			this.SplitMain.MinSize = 148;
			this.SplitMain.Name = "SplitMain";
			this.SplitMain.Size = new System.Drawing.Size(8, 278);
			this.SplitMain.TabIndex = 2;
			this.SplitMain.TabStop = false;
			// 
			// PanelEdit
			// 
			this.PanelEdit.Controls.Add(this.LabelJump);
			this.PanelEdit.Controls.Add(this.PanelPush);
			this.PanelEdit.Controls.Add(this.LangDocument);
			this.PanelEdit.Controls.Add(this.TableMess);
			this.PanelEdit.Controls.Add(this.PreviewEntry);
			this.PanelEdit.Controls.Add(this.LabelDetail);
			this.PanelEdit.Controls.Add(this.LabelStatus);
			this.PanelEdit.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelEdit.Location = new System.Drawing.Point(168, 24);
			this.PanelEdit.Name = "PanelEdit";
			this.PanelEdit.Size = new System.Drawing.Size(604, 278);
			this.PanelEdit.TabIndex = 3;
			this.PanelEdit.SizeChanged += new System.EventHandler(this.PanelEdit_SizeChanged);
			// 
			// LabelJump
			// 
			this.LabelJump.BackColor = System.Drawing.Color.Transparent;
			this.LabelJump.Cursor = System.Windows.Forms.Cursors.Hand;
			this.LabelJump.Location = new System.Drawing.Point(92, 4);
			this.LabelJump.Name = "LabelJump";
			this.LabelJump.Size = new System.Drawing.Size(24, 16);
			this.LabelJump.TabIndex = 1;
			this.LabelJump.Click += new System.EventHandler(this.LabelJump_Click);
			// 
			// PanelPush
			// 
			this.PanelPush.Anchor = (AnchorStyles)(AnchorStyles.Bottom);
			this.PanelPush.Controls.Add(this.PushCancel);
			this.PanelPush.Controls.Add(this.PushOK);
			this.PanelPush.Location = new System.Drawing.Point(224, 252);
			this.PanelPush.Name = "PanelPush";
			this.PanelPush.Size = new System.Drawing.Size(156, 24);
			this.PanelPush.TabIndex = 4;
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(80, 0);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(75, 23);
			this.PushCancel.TabIndex = 1;
			this.PushCancel.TabStop = false;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(0, 0);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 0;
			this.PushOK.TabStop = false;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			// 
			// LangDocument
			// 
			this.LangDocument.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
			this.LangDocument.Location = new System.Drawing.Point(548, 256);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 6;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// TableMess
			// 
			this.TableMess.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);			this.TableMess.Location = new System.Drawing.Point(492, 256);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.Table = new Library.StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.TabIndex = 5;
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// PreviewEntry
			// 
			this.PreviewEntry.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);			this.PreviewEntry.DrawBorder = false;
			this.PreviewEntry.DrawPaper = false;
			this.PreviewEntry.DrawShadow = true;
			this.PreviewEntry.Location = new System.Drawing.Point(4, 24);
			this.PreviewEntry.Name = "PreviewEntry";
			this.PreviewEntry.Size = new System.Drawing.Size(596, 224);
			this.PreviewEntry.TabIndex = 3;
			this.PreviewEntry.TabStop = false;
			this.PreviewEntry.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.PreviewEntry.UseVisualStyleBackColor = false;
			this.PreviewEntry.ImageClick += new Library.EventPreviewImageClick(this.PreviewEntry_ImageClick);
			this.PreviewEntry.Scrolled += new Library.EventPreviewScrolled(this.PreviewEntry_Scrolled);
			this.PreviewEntry.SizeChanged += new System.EventHandler(this.PreviewEntry_SizeChanged);
			this.PreviewEntry.ImageOver += new Library.EventPreviewImageOver(this.PreviewEntry_ImageOver);
			// 
			// LabelDetail
			// 
			this.LabelDetail.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);			this.LabelDetail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LabelDetail.Location = new System.Drawing.Point(116, 4);
			this.LabelDetail.Name = "LabelDetail";
			this.LabelDetail.Size = new System.Drawing.Size(484, 20);
			this.LabelDetail.TabIndex = 2;
			// 
			// LabelStatus
			// 
			this.LabelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LabelStatus.Location = new System.Drawing.Point(4, 4);
			this.LabelStatus.Name = "LabelStatus";
			this.LabelStatus.Size = new System.Drawing.Size(88, 20);
			this.LabelStatus.TabIndex = 0;
			// 
			// MenuMain
			// 
			this.MenuMain.Items.AddRange(new ToolStripItem[] {
            this.MainFile,
            this.MainTrack});
			this.MenuMain.Location = new System.Drawing.Point(0, 0);
			this.MenuMain.Name = "MenuMain";
			this.MenuMain.Size = new System.Drawing.Size(772, 24);
			this.MenuMain.TabIndex = 0;
			// 
			// MainFile
			// 
			this.MainFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.MainFilePrint,
			this.MainFileLine0,
			this.MainFileExport});
			this.MainFile.Name = "MainFile";
			this.MainFile.Size = new System.Drawing.Size(37, 20);
			this.MainFile.Text = "File";
			// 
			// MainFilePrint
			// 
			this.MainFilePrint.DropDownItems.AddRange(new ToolStripItem[] {
            this.MainFilePrintForm,
            this.MainFilePrintFormAttach,
            this.MainFilePrintPackage});
			this.MainFilePrint.Name = "MainFilePrint";
			this.MainFilePrint.Size = new System.Drawing.Size(152, 22);			this.MainFilePrint.Text = "Print";
			// 
			// MainFilePrintForm
			// 
			this.MainFilePrintForm.Name = "MainFilePrintForm";
			this.MainFilePrintForm.Size = new System.Drawing.Size(196, 22);
			this.MainFilePrintForm.Text = "Form";
			this.MainFilePrintForm.Click += new System.EventHandler(this.MainFilePrintForm_Click);
			// 
			// MainFilePrintFormAttach
			// 
			this.MainFilePrintFormAttach.Name = "MainFilePrintFormAttach";
			this.MainFilePrintFormAttach.Size = new System.Drawing.Size(196, 22);
			this.MainFilePrintFormAttach.Text = "Form and Attachments";
			this.MainFilePrintFormAttach.Click += new System.EventHandler(this.MainFilePrintFormAttach_Click);
			// 
			// MainFilePrintPackage
			// 
			this.MainFilePrintPackage.Enabled = false;
			this.MainFilePrintPackage.Name = "MainFilePrintPackage";
			this.MainFilePrintPackage.Size = new System.Drawing.Size(196, 22);
			this.MainFilePrintPackage.Text = "Package";
			// 
			// MainTrack
			// 
			this.MainTrack.DropDownItems.AddRange(new ToolStripItem[] {
            this.MainTrackOff,
            this.MainTrackLow,
            this.MainTrackHigh});
			this.MainTrack.Name = "MainTrack";
			this.MainTrack.Size = new System.Drawing.Size(65, 20);
			this.MainTrack.Text = "Tracking";
			// 
			// MainTrackOff
			// 
			this.MainTrackOff.Name = "MainTrackOff";
			this.MainTrackOff.Size = new System.Drawing.Size(100, 22);
			this.MainTrackOff.Text = "Off";
			this.MainTrackOff.Click += new System.EventHandler(this.MainTrackOff_Click);
			// 
			// MainTrackLow
			// 
			this.MainTrackLow.Name = "MainTrackLow";
			this.MainTrackLow.Size = new System.Drawing.Size(100, 22);
			this.MainTrackLow.Text = "Low";
			this.MainTrackLow.Click += new System.EventHandler(this.MainTrackLow_Click);
			// 
			// MainTrackHigh
			// 
			this.MainTrackHigh.Name = "MainTrackHigh";
			this.MainTrackHigh.Size = new System.Drawing.Size(100, 22);
			this.MainTrackHigh.Text = "High";
			this.MainTrackHigh.Click += new System.EventHandler(this.MainTrackHigh_Click);
			// 
			// TimerMain
			// 
			this.TimerMain.Interval = 50;
			this.TimerMain.Tick += new System.EventHandler(this.TimerMain_Tick);
			// 
			// MainFileLine0
			// 
			this.MainFileLine0.Name = "MainFileLine0";
			this.MainFileLine0.Size = new System.Drawing.Size(149, 6);
			// 
			// MainFileExport
			// 
			this.MainFileExport.DropDownItems.AddRange(new ToolStripItem[] {
            this.MainFileExportPDF});
			this.MainFileExport.Name = "MainFileExport";
			this.MainFileExport.Size = new System.Drawing.Size(152, 22);
			this.MainFileExport.Text = "Export";
			// 
			// MainFileExportPDF
			// 
			this.MainFileExportPDF.Name = "MainFileExportPDF";
			this.MainFileExportPDF.Size = new System.Drawing.Size(152, 22);
			this.MainFileExportPDF.Text = "PDF";
			this.MainFileExportPDF.Click += new System.EventHandler(this.MainFileExportPDF_Click);
			// 
			// FormEntry
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;			this.ClientSize = new System.Drawing.Size(772, 302);
			this.ControlBox = false;
			this.Controls.Add(this.PanelEdit);
			this.Controls.Add(this.SplitMain);
			this.Controls.Add(this.PanelAttach);
			this.Controls.Add(this.MenuMain);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(788, 300);
			this.Name = "FormEntry";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Form";
			this.Deactivate += new System.EventHandler(this.FormEntry_Deactivate);
			this.Load += new System.EventHandler(this.FormEntry_Load);
			this.Activated += new System.EventHandler(this.FormEntry_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormEntry_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormEntry_KeyDown);
			this.PanelAttach.ResumeLayout(false);
			this.PanelEdit.ResumeLayout(false);
			this.PanelPush.ResumeLayout(false);
			this.MenuMain.ResumeLayout(false);
			this.MenuMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public FormEntry(XmlElement e)
		{
			InitializeComponent();
			// Registers the dialog types that later handlers build and fill from
			// LangDocument.Document through LangManager.PullControl.
			LangDocument.Add(new Type[] { typeof(FormTrackColor), typeof(FormMessageBox), typeof(FormCertify), typeof(FormSignature), typeof(FormPrinter), typeof(FormCanvas) });
			LangManager.PushControl(e, (Control)this);
		}

		public FormEntry()
		{
			InitializeComponent();
			LangDocument.Add(new Type[] { typeof(FormTrackColor), typeof(FormMessageBox), typeof(FormCertify), typeof(FormSignature), typeof(FormPrinter), typeof(FormCanvas) });

			// Version, description and resource path come from the assembly; RPath is the folder
			// where FormEntry_Load finds the init file.
			AssemblyInfo ownAssembly = new AssemblyInfo();
			VNum = ownAssembly.Version.ToString();
			Comment = ownAssembly.Description;
			RPath = ownAssembly.RPath;

			VNum = "1";
			Init = new InitFile();
			// TheForm calls back into this window for status changes, script execution, signature
			// capture, message strings, the language element and the init file, so it must be
			// wired before any form file is loaded.
			TheForm = new IFormsForm();
				TheForm.Status += new CallbackStatus(MyStatus);
				TheForm.Execute += new CallbackExecute(MyExecute);
				TheForm.Signature += new CallbackSignature(MySignature);
				TheForm.GetString += new CallbackGetString(MyGetString);
				TheForm.GetElement += new CallbackGetElement(MyGetElement);
				TheForm.GetInit += new CallbackGetInit(MyGetInit);
			ThePacket = new Packet();
			ProcStat = string.Empty;
			CanLock = false;
			StatObject = null;
			StatData = string.Empty;
			StatSign = 0;
			MyParent = null;
			ChildForms = new ArrayList();

			// Draws the arrow glyph at the label's own size, 24 by 16 pixels as laid out.
			LabelJump.Image = GlyphJump(1.0F, LabelJump.Width, LabelJump.Height);
			// Starts locked at 1, so hover and click handlers stay inert until the first Activated
			// event brings the count to 0.
			MouseLock = 0;
			MouseLock++;
			PFocus = -1;
			DFocus = -1;
			PInput = -1;
			DInput = -1;
			t_popup = new TipPopup();
			t_offset = 24;
			t_on = 10;
			t_off = 200;
			a_popup = new TipPopup();
			a_offset = 24;
			a_on = 10;
			a_off = 200;
			hit_x = -1;
			hit_y = -1;
			hit_target = -1;
			resolution = 0;
			// Evaluates to 1, so fields are brought into view with one inch (1440 form units) of
			// margin on each side.
			pad = 100 / new decimal(100);
			track_mode = 0;
			track_color = Color.Black;
		}

		/// <summary>
		/// Recursive teardown: Free calls FreeChild, which calls Free on every attachment, so the
		/// whole subtree is released.
		/// </summary>
		public void Free()
		{
			TheForm.Free();
			FreeChild();
		}

		/// <summary>
		/// Frees children without removing them from ChildForms; DataIn clears the list itself
		/// right after calling this.
		/// </summary>
		public void FreeChild()
		{
			int lc = ChildForms.Count;
			for (int count = 0; count < lc; count++)
			{
				((FormEntry)ChildForms[count]).Free();
			}
		}

		/// <summary>
		/// Resets the attachment list for a blank form. GetStatus then redraws the grid as empty
		/// and recomputes status.
		/// </summary>
		public void DataNew()
		{
			ChildForms.Clear();
			GetStatus();
		}

		/// <summary>
		/// Rebuilds this form and its attachments from XML written by DataOut. Child "Form"
		/// elements become new FormEntry children, filled by calling DataIn on them in turn, and
		/// "Data" elements fill named items. Element names are matched case-insensitively and any
		/// other element is ignored.
		/// </summary>
		public void DataIn(XmlElement the_data)
		{
			// Old children are freed and dropped before the new set is built, so calling this
			// twice does not duplicate attachments.
			FreeChild();
			ChildForms.Clear();
			XmlNodeList list = the_data.ChildNodes;
			int lc = list.Count;
			for (int count = 0; count < lc; count++)
			{
				if (list[count].NodeType == XmlNodeType.Element)
				{
					XmlElement el = (XmlElement)list[count];
					switch (el.Name.Trim().ToUpper())
					{
						case "FORM":

							if (el.HasAttribute("Name"))
							{
								string name = el.GetAttribute("Name");
								if (name.Length > 0)
								{
									// Version defaults to "1" when the element has none.
									string ver = "1";
									if (el.HasAttribute("Version"))
									{
										ver = el.GetAttribute("Version");
									}
									// When a CanLock attribute is present and not "true" in any
									// case, the version is cleared, so FormLib.GetFile is asked
									// for the form by name with an empty version.
									if (el.HasAttribute("CanLock") && (string.Compare(el.GetAttribute("CanLock"), "true", true) != 0))
									{
										ver = string.Empty;
									}
									// An empty path means no form file matched, and the whole load
									// is aborted with an exception naming the form and version.
									string file = FormLib.GetFile(TheForm.Path, name, ver);
									if (file.Length == 0)
									{
										throw new Exception("Cannot find form \"" + name + "\"" + (ver.Length == 0 ? string.Empty : (" version \"" + ver + "\"")));
									}
									FormEntry newform = new FormEntry();
									// Builds a new language document, pushes this window's
									// language data into it and pulls it into the child, so the
									// attachment shows the same language.
									XmlDocument xdoc = LangManager.NewDocument;
									LangManager.PushControl(xdoc.DocumentElement, this);
									LangManager.PullControl(xdoc.DocumentElement, newform);
									newform.RPath = RPath;
									// The child gets this form's resource path, init parent,
									// packet contents and ProcStat, so a read-only parent always
									// yields read-only attachments.
									newform.Init.Parent = Init;
									newform.ThePacket.Import(ThePacket);
									newform.ProcStat = ProcStat;
									newform.MyParent = this;
									// Number and date formats are cloned so the child uses this
									// form's culture settings without sharing the same instances.
									newform.TheForm.InfoNumber = (NumberFormatInfo)TheForm.InfoNumber.Clone();
									newform.TheForm.InfoDateTime = (DateTimeFormatInfo)TheForm.InfoDateTime.Clone();
									newform.TheForm.FileIn(file);
									// Index, AutoRecur and custom values are applied after FileIn,
									// on the form just loaded.
									if (el.HasAttribute("Index"))
									{
										newform.TheForm.Index = el.GetAttribute("Index");
									}
									if (el.HasAttribute("AutoRecur"))
									{
										newform.TheForm.AutoRecur = MyConvert.ToBoolean(el.GetAttribute("AutoRecur"));
									}
									// Only the custom keys the loaded form defines are read back;
									// extra attributes on the element are ignored.
									string[] custom = newform.TheForm.Custom.ListValue();
									foreach (string c in custom)
									{
										if (el.HasAttribute(c))
										{
											newform.TheForm.Custom[c] = AutoType.Data(el.GetAttribute(c));
										}
									}
									newform.DataIn(el);
									ChildForms.Add(newform);
								}
							}
							break;
						case "DATA":
							if (el.HasAttribute("Name"))
							{
								string name = el.GetAttribute("Name");
							if (name.Length > 0)
							{
								// Data elements whose name matches no item in the form are skipped
								// silently.
								IFormsData data = TheForm.GetData(name);
								if (data != null)
								{
									data.DataIn(el);
								}
							}
							}
							break;
					}
				}
			}

			// Runs after all children are loaded, because GetStatus reads each child's CanLock to
			// compute this form's value.
			GetStatus();
		}

		/// <summary>
		/// Writes the form's identity attributes, then one "Form" element per attachment, then one
		/// "Data" element per named item across all pages. DataIn reads the same layout back, and
		/// AttachEdit uses it as an undo snapshot.
		/// </summary>
		public void DataOut(XmlElement the_data)
		{
			// Clears any earlier content and attributes so the element can be reused for a fresh
			// snapshot.
			the_data.RemoveAll();
			the_data.SetAttribute("Title", TheForm.Title);
			the_data.SetAttribute("Name", TheForm.Name);
			the_data.SetAttribute("Version", TheForm.Ver);
			the_data.SetAttribute("Index", TheForm.Index);
			the_data.SetAttribute("AutoRecur", MyConvert.ToString(TheForm.AutoRecur));
			string[] custom = TheForm.Custom.ListValue();
			foreach (string c in custom)
			{
				the_data.SetAttribute(c, AutoType.Text(TheForm.Custom[c]));
			}
			the_data.SetAttribute("CanLock", CanLock.ToString());
			foreach (FormEntry node in ChildForms)
			{
				XmlElement e = the_data.OwnerDocument.CreateElement("Form");
				node.DataOut(e);
				the_data.AppendChild(e);
			}
			int lp = TheForm.List.Count;
			for (int pcount = 0; pcount < lp; pcount++)
			{
				IFormsPage p = (IFormsPage)TheForm.List[pcount];
				int ld = p.List.Count;
				for (int dcount = 0; dcount < ld; dcount++)
				{
					IFormsData d = (IFormsData)p.List[dcount];
				// Unnamed items are skipped because DataIn can only match Data elements back by
				// name.
				if (d.Name.Length > 0)
				{
					XmlElement e = the_data.OwnerDocument.CreateElement("Data");
					d.DataOut(e);
					the_data.AppendChild(e);
				}
			}
			}
		}

		/// <summary>
		/// Draws this form onto the canvas and, when attachment is true, each child in ChildForms
		/// order, depth first, so nested attachments follow their parent.
		/// </summary>
		public void ToCanvas(Canvas c, bool attachment)
		{
			TheForm.ToCanvas(c);
			if (attachment)
			{
				int lc = ChildForms.Count;
				for (int count = 0; count < lc; count++)
				{
					((FormEntry)ChildForms[count]).ToCanvas(c, attachment);
				}
			}
		}

		/// <summary>
		/// done becomes true as soon as any Print call returns true. Children are tried only when
		/// this form's own TheForm.Print returns false, and the loop stops at the first child that
		/// returns true.
		/// </summary>
		public bool Print(string printer, bool attachment)
		{
			bool done = false;
			if (TheForm.Print(printer))
			{
				done = true;
			}
			else if (attachment)
			{
				int lc = ChildForms.Count;
				for (int count = 0; count < lc; count++)
				{
					if (((FormEntry)ChildForms[count]).Print(printer, attachment))
					{
						done = true;
						break;
					}
				}
			}
			return done;
		}

		/// <summary>
		/// Runs the Setup script only for editable forms (ProcStat empty and StatSign -1 or 0).
		/// Clean is called after the script so any changes it made are taken up.
		/// </summary>
		public void DoSetup()
		{
			if (ProcStat.Length == 0)
			{
				if ((StatSign == -1) || (StatSign == 0))
				{
					TheForm.DoScript(TheForm.OnSetup, "Setup");
					TheForm.Clean();
				}
			}
		}

		/// <summary>
		/// Shows the window modally and returns how it ended. In the editable case the Entry script
		/// runs first, and a true result aborts before the window appears; the Exit script runs
		/// after the dialog closes. In the read-only case the window is still shown, but the result
		/// is always Ignore.
		/// </summary>
		public DialogResult DoEntry()
		{
			DialogResult result = DialogResult.None;

			if (ProcStat.Length == 0)
			{
			if ((StatSign == -1) || (StatSign == 0))
			{
				object abort = TheForm.DoScript(TheForm.OnEntry, "Entry");
				TheForm.Clean();
				// Only a boolean true counts as an abort; null or any other value from the script
				// lets entry go on.
				if ((abort is bool) && ((bool)abort))
				{
					result = DialogResult.Abort;
				}
			}
			if (result == DialogResult.None)
			{
				result = ShowDialog();
				// StatSign is checked again because edits made during the dialog can change the
				// signature state, and Exit runs only if the form is still editable.
				if ((StatSign == -1) || (StatSign == 0))
				{
					TheForm.DoScript(TheForm.OnExit, "Exit");
					TheForm.Clean();
				}
				}
			}
			else
			{
				ShowDialog();
				result = DialogResult.Ignore;
			}
			// After the dialog the preview is reset and every page's bitmaps are dropped;
			// FormEntry_Load rebuilds them through MyMakePage the next time the window is shown.
			PreviewEntry.Reset();
			int lc = TheForm.List.Count;
			for (int count = 0; count < lc; count++)
			{
				IFormsPage p = (IFormsPage)TheForm.List[count];
				p.BPage = null;
				p.BData = null;
				p.BView = null;
			}
			return result;
		}

		/// <summary>
		/// Restores layout and tracking settings before the pages are built, so the first
		/// MyMakePage already draws with the chosen track_mode.
		/// </summary>
		private void FormEntry_Load(object sender, System.EventArgs e)
		{
			// Every FormEntry, top-level or attachment, reads and writes the same init file name
			// under RPath.
			IName = RPath + "LibIForms.Init";
			Init.FileLoad(IName);
			// When no saved size exists the window opens at 80% of the available width and height,
			// going by the relative FormSize passed here.
			Init.FormLoad(this, new FormSize(FormSizeMode.Relative, 0.8F, FormSizeMode.Relative, 0.8F));
			SplitMain.SplitPosition = Init.GetInt32("SplitPos");
			if (MyParent == null)
			{
				// Tracking is a top-level setting: a saved value is clamped to 0..2, for example 5
				// becomes 2, and a missing value means Low (1).
				if (Init.Exists("TrackMode"))
				{
					track_mode = Init.GetInt32("TrackMode");
					if (track_mode < 0)
					{
						track_mode = 0;
					}
					if (track_mode > 2)
					{
						track_mode = 2;
					}
				}
				else
				{
					track_mode = 1;
				}
				TrackMode();
				// The top-level window always starts with this fixed highlight colour.
				track_color = Color.FromArgb(255, 80, 80);
				}
			else
				{
					// Attachments have no Tracking menu of their own and take the parent's mode
					// and colour, so every window in the tree highlights the same way.
					MenuMain.Items.Remove(MainTrack);
				track_mode = MyParent.track_mode;
				track_color = MyParent.track_color;
				}
			PreviewEntry.Reset();
			MyMakePage();
			if (TheForm.Title.Length > 0)
			{
				Text = TheForm.Title;
			}
			else
			{
				Text = TheForm.Name;
		}
			if (TheForm.NoPrint)
			{
				MainFilePrint.Enabled = false;
		}
		else
		{
				MainFilePrint.Enabled = true;
	}
			// OK is enabled only for editable forms; read-only windows can only be dismissed.
			if (ProcStat.Length == 0)
			{
				PushOK.Enabled = true;
			}
			else
			{
				PushOK.Enabled = false;
			}
		}

		/// <summary>
		/// Checks the closing request against the form's completion rules, then saves the window
		/// layout unless the close was cancelled.
		/// </summary>
		private void FormEntry_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (ProcStat.Length == 0)
			{
			switch (DialogResult)
			{
				case DialogResult.OK:
					// A NoPartial form may only be accepted when CanLock is true, that is
					// complete, signed as required, and with all attachments lockable.
					if (TheForm.NoPartial && (!(CanLock)))
					{
						// Trap bad attempt at dialog OK when Incomplete and not LockAttachments
						string hed1 = TableMess.Table["ErrHeading"];
						string mss1 = string.Empty;
						// StatSign -1 picks the plain incomplete message; any other value picks
						// the message about an incomplete signature.
						if (StatSign == -1)
						{
							mss1 = TableMess.Table["ErrIncomplete"];
						}
						else
						{
							mss1 = TableMess.Table["ErrIncompleteSign"];
						}
						MyMessageBox.Show(this, mss1, hed1, MessageBoxButtons.OK, MessageBoxIcon.Information, 1.0F, LangDocument.Document.DocumentElement);
						e.Cancel = true;
						}
						break;
				case DialogResult.Cancel:
					// NoPartial forms only offer discard or stay; answering No keeps the window
					// open.
					if (TheForm.NoPartial)
					{
						string title = TableMess.Table["AskHeading"];
						string askdiscard = TableMess.Table["AskDiscard"];
						if (MyMessageBox.Show(this, askdiscard, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, 1.0F, LangDocument.Document.DocumentElement) == DialogResult.No)
						{
							e.Cancel = true;
						}
						}
						else
						{
						// Other forms ask to save: Yes turns the cancel into an OK result, No
						// keeps Cancel, and Cancel aborts the close.
						string title = TableMess.Table["AskHeading"];
						string asksave = TableMess.Table["AskSave"];
						switch (MyMessageBox.Show(this, asksave, title, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, 1.0F, LangDocument.Document.DocumentElement))
						{
							case DialogResult.No:
								break;
							case DialogResult.Yes:
								DialogResult = DialogResult.OK;
								break;
							case DialogResult.Cancel:
								e.Cancel = true;
								break;
						}
					}
							break;
			}
			}

			// Layout is saved only when the window really closes. The tracking mode and colour are
			// written only by the top-level window, because attachments inherit them.
			if (e.Cancel == false)
			{
				Init.FormSave(this);
				Init.TokenSet("SplitPos", SplitMain.SplitPosition);
				if (MyParent == null)
				{
					Init.TokenSet("TrackMode", track_mode);
					Init.TokenSet("TrackColor", track_color);
				}
				Init.FileSave(IName);
			}
		}

		/// <summary>
		/// Paired with Deactivate and the constructor's initial increment; only while active does
		/// MouseLock reach 0.
		/// </summary>
		private void FormEntry_Activated(object sender, System.EventArgs e)
		{
			MouseLock--;
		}

		/// <summary>
		/// Hides both tip popups so none stays on screen over another window.
		/// </summary>
		private void FormEntry_Deactivate(object sender, System.EventArgs e)
		{
			MouseLock++;
			t_popup.DisplayOff();
			a_popup.DisplayOff();
		}

		/// <summary>
		/// Steps the flash started by LabelJump_Click. Each tick first restores the saved page
		/// image in tag.bview, and odd steps then paint the highlight over it. Step 10 ends the
		/// run, about 500 ms at the 50 ms interval: five on/off blinks, finishing on the clean
		/// image.
		/// </summary>
		private void TimerMain_Tick(object sender, EventArgs e)
		{
			bool done = false;
			// A tick with no tag just stops the timer.
			if (TimerMain.Tag == null)
			{
				done = true;
			}
			if (TimerMain.Tag is TimerTagFlash)
			{
				TimerTagFlash tag = (TimerTagFlash)TimerMain.Tag;
				Bitmap image = PreviewEntry.GetAt(tag.pnum);
				Graphics g = Graphics.FromImage(image);
				g.DrawImage(tag.bview, 0, 0);
				tag.step++;
				// Odd steps fill each saved outline with a vertical gradient, nearly clear at the
				// top and half opaque at the bottom, and stroke its edge.
				if ((tag.step % 2) == 1)
				{
					Color  basecol = Color.FromArgb(255, 160, 32);
					Color  edgecol = Color.FromArgb(160, basecol.R, basecol.G, basecol.B);
					Color  upcol   = Color.FromArgb(8, basecol.R, basecol.G, basecol.B);
					Color  downcol = Color.FromArgb(128, basecol.R, basecol.G, basecol.B);
					Pen p = new Pen(edgecol);
					foreach (System.Drawing.Drawing2D.GraphicsPath area in tag.path)
					{
						Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(area.GetBounds(), upcol, downcol, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
						g.FillPath(b, area);
						g.DrawPath(p, area);
						b.Dispose();
					}
					p.Dispose();
				}
				g.Dispose();
				PreviewEntry.UpdateAt(tag.pnum);
				// bview was copied for the flash alone and is released once the last, clean frame
				// has been drawn.
				if (tag.step == 10)
				{
					tag.bview.Dispose();
					done = true;
		}
		}
		// Clearing Enabled is what lets Wait() return.
		if (done)
		{
				TimerMain.Enabled = false;
				TimerMain.Tag = null;
		}
		}

		/// <summary>
		/// Prints this form alone, without attachments, to the printer chosen in FormPrinter; any
		/// failure in setup or printing shows the ErrPrinter message.
		/// </summary>
		private void MainFilePrintForm_Click(object sender, EventArgs e)
		{
			Form parent = this;
			InitFile init = Init;
			FormPrinter form = new FormPrinter(1.0F);
			LangManager.PullControl(LangDocument.Document.DocumentElement, form);
			form.Init.Parent = init;
			if (form.CanOpen(parent))
			{
			if (form.ShowDialog(parent) == DialogResult.OK)
			{
					// Print
					string printer = form.Printer;
					Cursor = Cursors.WaitCursor;
					try
					{
						Canvas c = new Canvas();
						c.Reset(printer);
						// A true Status after Reset is turned into an exception, so it reaches the
						// same error message as a print failure.
						if (c.Status()) { throw new Exception("Status Error"); }
						ToCanvas(c, false);
						c.Print(TheForm.Title, parent, LangDocument.Document.DocumentElement);
						c.Reset();
					}
					catch
					{
						// Report Error
						string heading2 = TableMess.Table["ErrHeading"];
						string message2 = TableMess.Table["ErrPrinter"];
						MyMessageBox.Show(parent, message2, heading2, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
					}
					Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Same flow as Print Form, but ToCanvas is called with attachment true, so every nested
		/// attachment follows this form on the canvas.
		/// </summary>
		private void MainFilePrintFormAttach_Click(object sender, EventArgs e)
		{
			Form parent = this;
			InitFile init = Init;
			FormPrinter form = new FormPrinter(1.0F);
			LangManager.PullControl(LangDocument.Document.DocumentElement, form);
			form.Init.Parent = init;
			if (form.CanOpen(parent))
			{
			if (form.ShowDialog(parent) == DialogResult.OK)
			{
					// Print
					string printer = form.Printer;
					Cursor = Cursors.WaitCursor;
					try
					{
						Canvas c = new Canvas();
						c.Reset(printer);
						if (c.Status()) { throw new Exception("Status Error"); }
						ToCanvas(c, true);
						c.Print(TheForm.Title, parent, LangDocument.Document.DocumentElement);
						c.Reset();
					}
					catch
					{
						// Report Error
						string heading2 = TableMess.Table["ErrHeading"];
						string message2 = TableMess.Table["ErrPrinter"];
						MyMessageBox.Show(parent, message2, heading2, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
					}
					Cursor = Cursors.Default;
				}
					}
				}

		/// <summary>
		/// Exports this form, without attachments, to a PDF file. The last used path is recalled
		/// from and stored back to the init token "ExportPDF".
		/// </summary>
		private void MainFileExportPDF_Click(object sender, EventArgs e)
				{
			Form parent = this;
			InitFile init = Init;
			string name = "PDF";
			string filter = "Adobe PDF Files (*.PDF)|*.PDF";
			SaveFileDialog save = new SaveFileDialog();
			save.Filter = filter;
			save.FileName = init.GetString("Export" + name);
			// Overwrite confirmation is done in the loop below, so the prompt can use the window's
			// own language strings.
			save.OverwritePrompt = false;
			save.RestoreDirectory = true;
			string file = string.Empty;
			bool accept = false;
			// The save dialog reopens until the user picks a new file name or agrees to overwrite
			// an existing one; closing the dialog leaves accept false and nothing is exported.
			while (save.ShowDialog(parent) == DialogResult.OK)
			{
				file = save.FileName;
				if (!(File.Exists(file)))
				{
					accept = true;
					break;
				}
				string heading1 = TableMess.Table["AskHeading"];
				string mess1 = TableMess.Table["AskOverwrite"];
				if (MyMessageBox.Show(parent, mess1, heading1, MessageBoxButtons.YesNo, MessageBoxIcon.Question, 1.0F, LangDocument.Document.DocumentElement) == DialogResult.Yes)
				{
					// A read-only file that the user agreed to overwrite has that attribute
					// cleared so ExportToPDF can write over it.
					if ((File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
					}
					accept = true;
					break;
				}
			}
			if (accept)
			{
				init.TokenSet("Export" + name, file);
				Canvas c = new Canvas();
				// Zero margins, where printing keeps the printer's own.
				c.MarginLeft = 0;
				c.MarginRight = 0;
				c.MarginTop = 0;
				c.MarginBottom = 0;
				ToCanvas(c, false);
				// Lets the closed save dialog repaint before the wait cursor and export begin.
				Application.DoEvents();
				Cursor = Cursors.WaitCursor;
				try
				{
					c.ExportToPDF(file);
				}
				catch
				{
					// Report Error
					string heading2 = TableMess.Table["ErrHeading"];
					string message2 = TableMess.Table["ErrExport"];
					MyMessageBox.Show(parent, message2, heading2, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
				}
				Cursor = Cursors.Default;
				c.Reset();
			}
				}

		/// <summary>
		/// Each tracking item sets the mode, updates the check marks and redraws the focused page
		/// at once.
		/// </summary>
		private void MainTrackOff_Click(object sender, EventArgs e)
		{
			track_mode = 0;
			TrackMode();
			PageOn();
		}

		private void MainTrackLow_Click(object sender, EventArgs e)
		{
			track_mode = 1;
			TrackMode();
			PageOn();
		}

		private void MainTrackHigh_Click(object sender, EventArgs e)
		{
			track_mode = 2;
			TrackMode();
			PageOn();
		}

		/// <summary>
		/// Tab and Shift+Tab move between input fields, Return accepts the open field, Escape
		/// cancels it; all three are marked handled so the focused control does not act on them as
		/// well.
		/// </summary>
		private void FormEntry_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Tab:
					{
						e.Handled = true;
						// Tab does nothing unless an input box is open, and it stops if DoInputOff
						// returns true, which keeps the current field open.
						if (PInput == -1) { break; }
						int press = PInput;
						int pdata = DInput;
						if (DoInputOff(false)) { break; }
						IFormsPage p = (IFormsPage)TheForm.List[press];
						IFormsData d = (IFormsData)p.List[pdata];
						int pt = press;
						int pd = pdata;
						bool done = false;
						bool move = false;
						// Walks item by item forward, or backward with Shift, across page
						// boundaries and wrapping around. It stops at the first enabled item with
						// Mode 2 (input). Example: on a page with 3 items at pd 2, Tab gives pd 3,
						// equal to the count, so pd becomes 0 on the next page.
						do
						{
							if (e.Shift)
							{
								// Going back from item 0 steps to the last item of the previous
								// page, wrapping from page 0 to the last page.
								while (pd == 0)
			{
									if (pt == 0)
									{
										done = true;
										pt = TheForm.List.Count;
									}
									pt--;
									p = (IFormsPage)TheForm.List[pt];
									pd = p.List.Count;
								}
								pd--;
								}
							else
							{
								pd++;
								while (pd == p.List.Count)
				{
									pd = 0;
									pt++;
									if (pt == TheForm.List.Count)
									{
										done = true;
										pt = 0;
									}
									p = (IFormsPage)TheForm.List[pt];
								}
							}
							d = (IFormsData)p.List[pd];
							// The search ends after one wrap-around, or on returning to the
							// starting field, so a form with no other input field does not loop
							// forever.
							if ((done) || ((pt == press) && (pd == pdata))) { break; }
							if ((d.Enable) && (d.Mode == 2)) { move = true; }
						}
						while (move == false);
						// When no other field qualifies, the old box stays closed and nothing new
						// opens.
						if (move == false) { break; }
						// Move to data item
			int xc = (d.Area.X * resolution) / 1440;
			int yc = (d.Area.Y * resolution) / 1440;
						// Bounds are the field widened by pad on each side and clamped to the
						// paper, then turned into pixels. Example at 96 ppi: Left 720 minus 1440
						// clamps to 0, so xa is 0; Right 2880 plus 1440 is 4320, and 4320 * 96 /
						// 1440 gives xb 288.
						int xa = (System.Math.Max(0, d.Area.Left - (int)(pad * 1440)) * resolution) / 1440;
						int ya = (System.Math.Max(0, d.Area.Top - (int)(pad * 1440)) * resolution) / 1440;
						int xb = (System.Math.Min(p.Paper.Width, d.Area.Right + (int)(pad * 1440)) * resolution) / 1440;
						int yb = (System.Math.Min(p.Paper.Height, d.Area.Bottom + (int)(pad * 1440)) * resolution) / 1440;
						int xsiz = (xb - xa);
						int ysiz = (yb - ya);
			// The padded rectangle is brought into view first, then the field's top-left; the
			// second call returns the on-screen offset where the input box is placed.
			PreviewEntry.BringIntoView(pt, new Rectangle(xa, ya, xsiz, ysiz));
			Point off = PreviewEntry.BringIntoView(pt, new Point(xc, yc));
			DoInputOn(pt, pd, p, d, off.X, off.Y);
			}
					break;
				case Keys.Return:
					e.Handled = true;
					if (PInput == -1) { break; }
					// A multi-line text box keeps Return for a new line; for any other input
					// Return accepts and closes it.
					Control t = InputFind();
					if ((t is TextBox) && ((TextBox)t).AcceptsReturn)
					{
						// Return key passed to text box
						e.Handled = false;
						return;
		}
					// Accept text box
					DoInputOff(false);
					break;
				case Keys.Escape:
					e.Handled = true;
					if (PInput != -1)
					{
						// Cancel text box
						DoInputOff(true);
					}
					break;
			}
		}

		/// <summary>
		/// Rehit-tests only when the pointer really moved, so a repeated event at the same spot
		/// does not restart the hint timer.
		/// </summary>
		private void GridAttach_MouseMove(object sender, MouseEventArgs e)
		{
			if (MouseLock == 0)
			{
				if ((hit_x != e.X) || (hit_y != e.Y))
				{
					AttachMouse(e.X, e.Y);
					AttachHintOn();
				}
			}
		}

		/// <summary>
		/// Left click opens the attachment under the pointer for editing. Right click on a
		/// repeatable attachment offers Add and, when more than one copy with the same name and
		/// index exists, Delete, so the last copy cannot be removed here.
		/// </summary>
		private void GridAttach_MouseDown(object sender, MouseEventArgs e)
		{
			if (MouseLock == 0)
			{
				AttachMouse(e.X, e.Y);
				if (hit_target != -1)
				{
					// Locks hover handling while the nested form or menu is up, so grid events
					// raised meanwhile are ignored.
					MouseLock++;
					FormEntry target = (FormEntry)ChildForms[hit_target];
					switch (e.Button)
					{
						case MouseButtons.Left:
							AttachEdit(target);
							break;
						case MouseButtons.Right:
							if (target.TheForm.AutoRecur)
							{
								ContextMenuStrip menu = new ContextMenuStrip();
								menu.Items.Add(new MyMenuItem(new EventHandler(AutoAdd), "Add", hit_target));
								if (AttachCount(target.TheForm.Name, target.TheForm.Index) > 1)
								{
									menu.Items.Add(new MyMenuItem(new EventHandler(AutoDelete), "Delete", hit_target));
								}
								Point p = PointToClient(Cursor.Position);
								menu.Show(this, p);
								Application.DoEvents();
							}
							break;
					}
					MouseLock--;
					bool redo = false;
					// After the modal step the pointer may be elsewhere, so the hover state is
					// rebuilt from where it is now, or cleared when it has left the grid or is
					// over a child control.
					Point check = GridAttach.PointToClient(Cursor.Position);
					if (GridAttach.ClientRectangle.Contains(check)
						&& GridAttach.GetChildAtPoint(check) == null)
					{
						redo = true;
					}
					if (redo)
					{
						AttachMouse(check.X, check.Y);
						AttachHintOn();
					}
					else
					{
						AttachMouse(-1, -1);
					}
				}
			}
		}

		private void GridAttach_MouseLeave(object sender, EventArgs e)
		{
			if (MouseLock == 0)
			{
				AttachMouse(-1, -1);
			}
		}

		private void PanelEdit_SizeChanged(object sender, EventArgs e)
		{
			SplitMain.SplitPosition = SplitMain.SplitPosition; // Keep within panel bounds
		}

		/// <summary>
		/// First tries to close any open input; if the field refuses to close, nothing else
		/// happens. Otherwise it scrolls to the first incomplete item in StatObject, then either
		/// flashes it (click items) or opens its input box (input items).
		/// </summary>
		private void LabelJump_Click(object sender, EventArgs e)
		{
			bool move = false;
			if (PInput != -1)
			{
				move = DoInputOff(false);
			}
			if (!(move))
			{
				// Move to object with error condition
			if (StatObject != null)
			{
				// StatObject indexes page and item the same way TheForm.List and page.List do.
				int pt = StatObject.pnum;
				int pd = StatObject.dnum;
				MouseLock++;
					IFormsPage p = (IFormsPage)TheForm.List[pt];
					IFormsData d = (IFormsData)p.List[pd];
				int xc = (d.Area.X * resolution) / 1440;
				int yc = (d.Area.Y * resolution) / 1440;
					int xa = (System.Math.Max(0, d.Area.Left - (int)(pad * 1440)) * resolution) / 1440;
					int ya = (System.Math.Max(0, d.Area.Top - (int)(pad * 1440)) * resolution) / 1440;
					int xb = (System.Math.Min(p.Paper.Width, d.Area.Right + (int)(pad * 1440)) * resolution) / 1440;
					int yb = (System.Math.Min(p.Paper.Height, d.Area.Bottom + (int)(pad * 1440)) * resolution) / 1440;
					int xsiz = (xb - xa);
					int ysiz = (yb - ya);
				PreviewEntry.BringIntoView(pt, new Rectangle(xa, ya, xsiz, ysiz));
					Point off = PreviewEntry.BringIntoView(pt, new Point(xc, yc));
					switch (d.Mode)
				{
					// Click items cannot hold an input box, so the item's outline is flashed
					// instead.
					case 1:
							// Flash object to indicate position
							TimerTagFlash tag = new TimerTagFlash();
							tag.pnum = pt;
							int gx = resolution;
							int gy = resolution;
							tag.path.Add(d.GetPathRounded(gx, gy));
							// For a multi-select check item, every multi check on the same page in
							// the same group, compared case-insensitively, flashes along with it,
							// so the whole group is shown as incomplete.
							if (d is IFormsDataCheck)
						{
								IFormsDataCheck by = (IFormsDataCheck)d;
								if (by.Multi)
						{
									int dc = p.List.Count;
									for (int dx = 0; dx < dc; dx++)
							{
										IFormsData du = (IFormsData)p.List[dx];
										if (du is IFormsDataCheck)
								{
											IFormsDataCheck cu = (IFormsDataCheck)du;
											if (cu.Multi)
									{
												if (String.Compare(by.Group, cu.Group, true) == 0)
										{
													tag.path.Add(du.GetPathRounded(gx, gy));
										}
									}
								}
							}
						}
					}
							// Copies the current page image so the timer can restore it between
							// blinks.
							tag.bview = new Bitmap(PreviewEntry.GetAt(tag.pnum));
							TimerMain.Tag = tag;
							TimerMain.Enabled = true;
							// Blocks until the flash ends, pumping events, so nothing redraws the
							// page mid-flash.
							Wait();
							break;
					case 2:
							// Open text box
							DoInputOn(pt, pd, p, d, off.X, off.Y);
							break;
				}
				MouseLock--;
			}
		}
		}

		/// <summary>
		/// A resize cancels any open input, since its box was placed for the old layout, and pages
		/// are rebuilt only when the fitted resolution actually changes.
		/// </summary>
		private void PreviewEntry_SizeChanged(object sender, EventArgs e)
		{
			if (IsHandleCreated)
			{
				if (PInput != -1)
				{
					DoInputOff(true);
				}
			int res_new = TheForm.GetResolution(PreviewEntry);
				if (resolution != res_new) { MyMakePage(); }
		}
			}

		/// <summary>
		/// Hover handler: shows the title of the field under the pointer, or the page title over
		/// empty paper, and moves the tracking focus; pnum -1 means the pointer is off every page.
		/// </summary>
		private void PreviewEntry_ImageOver(int pnum, Point i_target, Point c_target)
		{
			if (MouseLock == 0)
			{
				if (pnum == -1)
				{
					// Not over placeholder
					MouseFocus(-1, -1);
					t_popup.DisplayOff();
					return;
				}
				IFormsPage p = (IFormsPage)TheForm.List[pnum];
				// Converts the image pixel back into form units for HitTest. Example at 96 ppi:
				// pixel 48 gives 48 * 1440 / 96 = 720.
				int x = (i_target.X * 1440) / resolution;
				int y = (i_target.Y * 1440) / resolution;
				int d = p.HitTest(x, y);
				string hint = string.Empty;
				if (d == -1)
				{
					if (p.Title.Length > 0)
					{
						// The hint text is in TipPopup's inline markup; page titles use size 16
						// and field titles size 14.
						hint += "~XTab,0~~YTab,-1~~Font,Microsoft Sans Serif,16,false,false,false~" + p.Title;
					}
				}
				else
				{
					IFormsData i = (IFormsData)p.List[d];
					if (i.Title.Length > 0)
					{
						hint += "~XTab,0~~YTab,-1~~Font,Microsoft Sans Serif,14,false,false,false~" + i.Title;
					}
				}
				if (hint.Length > 0)
				{
					t_popup.DisplayTimer(true, this, hint, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off);
				}
				else
				{
					t_popup.DisplayOff();
				}
				MouseFocus(pnum, d);
			}
		}

		/// <summary>
		/// Left click on an enabled page: background closes any input, a field opens or acts only
		/// if the open input closes and editing rules allow it. Right click does nothing.
		/// </summary>
		private void PreviewEntry_ImageClick(int pnum, Point i_target, Point c_target, MouseButtons m_button)
		{
			if (MouseLock == 0)
			{
				IFormsPage p = (IFormsPage)TheForm.List[pnum];
				if (p.Enable)
				{
					int x = (i_target.X * 1440) / resolution;
					int y = (i_target.Y * 1440) / resolution;
					int d = p.HitTest(x, y);
					switch (m_button)
					{
						case MouseButtons.Left:
							{
								// Read-only windows only show ErrReadOnly for any click.
								if (ProcStat.Length == 0)
								{
									if (d == -1)
									{
										// Click background
										if (PInput != -1)
										{
											// Turn off data input mode
											DoInputOff(false);
										}
										return;
									}
									bool stop = false;
									if (PInput != -1)
									{
										stop = DoInputOff(false);
									}
									if (!(stop))
									{
										IFormsData dp = (IFormsData)p.List[d];
										if (!(dp.Enable))
										{
											return;
										}
										bool canedit = false;
										// A completed signature field may be changed only while
										// the form has no outstanding incomplete message.
										if ((dp is IFormsDataSig) && (((IFormsDataSig)dp).Complete))
										{
											// sig
											if (StatData.Length == 0)
											{
												canedit = true;
											}
											else
											{
												string heading = TableMess.Table["ErrHeading"];
												string message = TableMess.Table["ErrCannotSign"];
												MyMessageBox.Show(this, message, heading, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
											}
										}
										else
										{
											// Other fields are always editable while the form is
											// incomplete; once complete, only while StatSign is -1
											// or 0, so a signed complete form is guarded.
											if (StatData.Length == 0)
											{
												if ((StatSign == -1) || (StatSign == 0))
												{
													canedit = true;
												}
												else
												{
													string heading = TableMess.Table["ErrHeading"];
													string message = TableMess.Table["ErrCannotEdit"];
													MyMessageBox.Show(this, message, heading, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
												}
											}
											else
											{
												canedit = true;
											}
										}
										if (!(canedit))
										{
											return;
										}
										int xc = (dp.Area.X * resolution) / 1440;
										int yc = (dp.Area.Y * resolution) / 1440;
										int xa = (System.Math.Max(0, dp.Area.Left - (int)(pad * 1440)) * resolution) / 1440;
										int ya = (System.Math.Max(0, dp.Area.Top - (int)(pad * 1440)) * resolution) / 1440;
										int xb = (System.Math.Min(p.Paper.Width, dp.Area.Right + (int)(pad * 1440)) * resolution) / 1440;
										int yb = (System.Math.Min(p.Paper.Height, dp.Area.Bottom + (int)(pad * 1440)) * resolution) / 1440;
										int xsiz = (xb - xa);
										int ysiz = (yb - ya);
										PreviewEntry.BringIntoView(pnum, new Rectangle(xa, ya, xsiz, ysiz));
										Point off = PreviewEntry.BringIntoView(pnum, new Point(xc, yc));
										switch (dp.Mode)
										{
											case 0:
												// None
												break;
											case 1:
												// Click
												DoClick(pnum, d, p, dp, off.X, off.Y, x - dp.Area.X, y - dp.Area.Y);
												break;
											case 2:
												// Input
												DoInputOn(pnum, d, p, dp, off.X, off.Y);
												break;
										}
									}
								}
								else
								{
									string heading = TableMess.Table["ErrHeading"];
									string message = TableMess.Table["ErrReadOnly"];
									MyMessageBox.Show(this, message, heading, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
								}
								break;
							}
						case MouseButtons.Right:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Scrolling hides the hover tip and cancels any open input, since its box was placed at
		/// the old scroll offset.
		/// </summary>
		private void PreviewEntry_Scrolled()
		{
			if (IsHandleCreated)
			{
				t_popup.DisplayOff();
				if (PInput != -1)
				{
					DoInputOff(true);
				}
			}
		}

		/// <summary>
		/// Adds another copy of the clicked attachment after asking first. The copy has the same
		/// name, version and index, starts blank and runs its Setup script.
		/// </summary>
		private void AutoAdd(object sender, EventArgs e)
		{
			MyMenuItem i = (MyMenuItem)sender;
			FormEntry target = (FormEntry)ChildForms[i.Target];
			string heading = TableMess.Table["AttachHeading"];
			string message = TableMess.Table["AttachAdd"];
			if (MyMessageBox.Show(this, message + " \"" + target.TheForm.RootTitle + "\"", heading, MessageBoxButtons.YesNo, MessageBoxIcon.Question, 1.0F, LangDocument.Document.DocumentElement) == DialogResult.Yes)
			{
				string name = target.TheForm.Name;
				string ver = target.TheForm.Ver;
				string index = target.TheForm.Index;
				string file = FormLib.GetFile(TheForm.Path, name, ver);
				if (file.Length == 0)
				{
					throw new Exception("Library.FormEntry.AutoAdd - Cannot find form \"" + name + "\" version \"" + ver + "\"");
				}
				FormEntry newform = new FormEntry();
				XmlDocument xdoc = LangManager.NewDocument;
				LangManager.PushControl(xdoc.DocumentElement, this);
				LangManager.PullControl(xdoc.DocumentElement, newform);
				newform.RPath = RPath;
				newform.Init.Parent = Init;
				newform.ThePacket.Import(ThePacket);
				newform.ProcStat = ProcStat;
				newform.MyParent = this;
				newform.TheForm.InfoNumber = (NumberFormatInfo)TheForm.InfoNumber.Clone();
				newform.TheForm.InfoDateTime = (DateTimeFormatInfo)TheForm.InfoDateTime.Clone();
				newform.TheForm.FileIn(file);
				// Index and AutoRecur are copied after FileIn, on the form just loaded; AutoOrder
				// numbers the copies later.
				newform.TheForm.Index = index;
				newform.DataNew();
				newform.DoSetup();
				ChildForms.Add(newform);
				newform.TheForm.AutoRecur = true;
				// Dirty followed by Clean is how the form is asked to refresh its status and
				// attachment list.
				TheForm.Dirty = true;
				TheForm.Clean();
			}
		}

		/// <summary>
		/// Removes the clicked attachment after asking; the menu only offers this when AttachCount
		/// shows more than one copy.
		/// </summary>
		private void AutoDelete(object sender, EventArgs e)
		{
			MyMenuItem i = (MyMenuItem)sender;
			FormEntry target = (FormEntry)ChildForms[i.Target];
			string heading = TableMess.Table["AttachHeading"];
			string message = TableMess.Table["AttachDelete"];
			if (MyMessageBox.Show(this, message + " \"" + target.TheForm.FullTitle + "\"", heading, MessageBoxButtons.YesNo, MessageBoxIcon.Question, 1.0F, LangDocument.Document.DocumentElement) == DialogResult.Yes)
			{
				ChildForms.Remove(target);
				target.Free();
				TheForm.Dirty = true;
				TheForm.Clean();
			}
		}

		/// <summary>
		/// Draws a right-pointing arrow centred in an x by y bitmap. Example for the 24 by 16
		/// label: size 16, ofx 4, ofy 0, pen about 2.67 wide; a shaft from (5.6,8) to (18.4,8) and
		/// two strokes from (12,1.6) and (12,14.4) meeting at the tip.
		/// </summary>
		private Bitmap GlyphJump(float scale, int x, int y)
		{
			int xx = (int)(scale * x);
			int yy = (int)(scale * y);
			Bitmap surface = new Bitmap(xx, yy);
			Graphics g = Graphics.FromImage(surface);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

			int size = System.Math.Min(xx, yy);
			int ofx = (xx - size) / 2;
			int ofy = (yy - size) / 2;

			float width = size / 6.0F;
			Pen p = new Pen(Color.Black, width);
			g.DrawLine(p, ofx + ((1.0F / 10.0F) * size), ofy + ((5.0F / 10.0F) * size), ofx + ((9.0F / 10.0F) * size), ofy + ((5.0F / 10.0F) * size));
			g.DrawLine(p, ofx + ((5.0F / 10.0F) * size), ofy + ((1.0F / 10.0F) * size), ofx + ((9.0F / 10.0F) * size), ofy + ((5.0F / 10.0F) * size));
			g.DrawLine(p, ofx + ((5.0F / 10.0F) * size), ofy + ((9.0F / 10.0F) * size), ofx + ((9.0F / 10.0F) * size), ofy + ((5.0F / 10.0F) * size));
			p.Dispose();

			g.Dispose();
			return surface;
		}

		/// <summary>
		/// Pumps events until TimerMain is turned off, so callers can wait for the flash without
		/// freezing the window.
		/// </summary>
		public void Wait()
		{
			while (TimerMain.Enabled)
			{
				AnimWait.DoEvents();
		}
		}

		/// <summary>
		/// Recomputes completion, signature state and CanLock, then updates the status labels.
		/// AttachResolve runs first so the grid shows each child's current CanLock.
		/// </summary>
		private void GetStatus()
		{
			AttachResolve();
			CanLock = false;
			StatObject = null;
			StatData = string.Empty;
			StatSign = 0;
			// Editable forms ask DataStatus first. Only when no item is incomplete does the Status
			// script run; a string it returns becomes the incomplete message.
			if (ProcStat.Length == 0)
			{
				StatObject = TheForm.DataStatus();
				if (StatObject == null)
				{
					LabelJump.Visible = false;
					StatData = string.Empty;
					object mess = TheForm.DoScript(TheForm.OnStatus, "Status");
					if (mess is string)
					{
						StatData = (string)mess;
					}
				}
				else
					{
					LabelJump.Visible = true;
					StatData = StatObject.text;
					}
				StatSign = TheForm.SignatureStatus();
				if (StatData.Length == 0)
				{
					LabelStatus.Text = TableMess.Table["StatusComplete"];
					// Complete form: StatSign 0 or 1 asks for a signature, while other values
					// allow locking if every child is lockable, otherwise the attachment message
					// is shown.
					switch (StatSign)
			{
						case 0:
						case 1:
							LabelDetail.Text = TableMess.Table["StatusRequireSig"];
							break;
						default:
							CanLock = true;
							foreach (FormEntry form in ChildForms)
							{
								if (form.CanLock == false)
								{
									CanLock = false;
									break;
								}
							}
							if (CanLock)
							{
								LabelDetail.Text = string.Empty;
							}
							else
							{
								LabelDetail.Text = TableMess.Table["StatusAttach"];
							}
							break;
					}
				}
				else
				{
					LabelStatus.Text = TableMess.Table["StatusIncomplete"];
					LabelDetail.Text = StatData;
					// A form that became incomplete while signed (StatSign 1 or 2) has its
					// signatures cleared with a warning, so a signature never covers changed data.
					switch (StatSign)
					{
						case 1:
						case 2:
							{
								string heding8 = TableMess.Table["ErrHeading"];
								string mesa8 = TableMess.Table["ErrMustRemove"];
								MyMessageBox.Show(this, mesa8, heding8, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0F, LangDocument.Document.DocumentElement);
								TheForm.SignatureClear();
								StatSign = 0;
								break;
							}
					}
				}
			}
			else
			{
				// Read-only forms always show as complete, with ProcStat as the detail text.
				LabelStatus.Text = TableMess.Table["StatusComplete"];
				LabelJump.Visible = false;
				LabelDetail.Text = ProcStat;
			}
		}

		/// <summary>
		/// Counts children whose name and index both match, case-insensitively; used to decide
		/// whether Delete may be offered.
		/// </summary>
		private int AttachCount(string name, string index)
		{
			int found = 0;
			int rc = ChildForms.Count;
			for (int count = 0; count < rc; count++)
			{
				FormEntry a = (FormEntry)ChildForms[count];
				if ((String.Compare(name, a.TheForm.Name, true) == 0) && (String.Compare(index, a.TheForm.Index, true) == 0))
				{
					found++;
				}
			}
			return found;
		}

		/// <summary>
		/// Sorts ChildForms by SortBy, case-insensitively, and numbers repeatable copies. The
		/// strings are swapped in a parallel array in step with the list so each key stays with its
		/// form.
		/// </summary>
		private void AttachOrder()
		{
			int rc = ChildForms.Count;
			if (rc > 0)
			{
				string[] by = new string[rc];
				int r;
				int d;
				r = 0;
		while (r < rc)
		{
					by[r] = ((FormEntry)ChildForms[r]).TheForm.SortBy;
					r++;
		}
				r = rc - 1;
				string swap;
				object move;
		while (r > 0)
		{ 
					// Bubble sort: each pass moves the largest remaining key to position r, and
					// equal keys never swap, so their order is kept.
					for (d = 0; d < r; d++)
			{
						if (String.Compare(by[d], by[d + 1], true) > 0)
				{
							swap = by[d];
							by[d] = by[d + 1];
							by[d + 1] = swap;
							move = ChildForms[d];
							ChildForms[d] = ChildForms[d + 1];
							ChildForms[d + 1] = move;
				}
			}
					r--;
				}

				FormEntry that;
				FormEntry last = null;
				r = 0;
				while (r < rc)
				{ 
					that = (FormEntry)ChildForms[r];

					// Repeatable forms count up within a run of neighbours with the same name and
					// index; others get 0. Example: two AutoRecur "A" forms with index "x" and
					// then "B" give 1, 2, then 0 for B if it is not repeatable, or 1 if it is.
					if (that.TheForm.AutoRecur)
			{ 
						if (r == 0)
						{
							that.TheForm.Number = 1;
				}
						else if ((String.Compare(that.TheForm.Name, last.TheForm.Name, true) == 0) && (String.Compare(that.TheForm.Index, last.TheForm.Index, true) == 0))
						{
							that.TheForm.Number = last.TheForm.Number + 1;
						}
						else
						{
							that.TheForm.Number = 1;
			}
					}
					else
					{
						that.TheForm.Number = 0;
					}
					last = that;
					r++;
			}
		}
		}

		/// <summary>
		/// Redraws the whole attachment grid: row 1 is the heading, child rows follow from
		/// HeadingSize + 1, and an empty list shows AttachNone and disables the grid.
		/// </summary>
		private void AttachDrawAll()
		{
			GridAttach.Suspend();
			GridAttach.ColorOfBack = Color.FromKnownColor(KnownColor.Control);
			GridAttach.ColorOfText = Color.FromKnownColor(KnownColor.ControlText);
			GridAttach.FontName = GridAttach.Font.Name;
			GridAttach.FontSize = 13;
			GridAttach.FontBold = true;
			GridAttach.YSize(1, 16);
			GridAttach[1, 1] = TableMess.Table["AttachHeading"];
			GridAttach.HeadingSize = 1;
			GridAttach.FontSize = 11;
			GridAttach.FontBold = false;
			int br = GridAttach.HeadingSize + 1;
			int rc = ChildForms.Count;
			if (rc > 0)
			{
				for (int a = 0; a < rc; a++)
				{
					FormEntry node = (FormEntry)ChildForms[a];
					GridAttach.YSize(br, 14);
					bool highlight = false;
			if (a == hit_target)
			{
						highlight = true;
			}
					AttachDraw(node, br, highlight);
					br++;
				}
			}
			else
			{
				GridAttach.YSize(br, 14);
				GridAttach[2, br] = TableMess.Table["AttachNone"];
				br++;
			}
			// Rows left over from a longer list are blanked until an empty second column is
			// reached.
			while (GridAttach[2, br].Length > 0)
			{
				GridAttach[1, br] = string.Empty;
				GridAttach[2, br] = string.Empty;
				br++;
			}
			GridAttach.XSize(1, 12);
			GridAttach.XSize(2, GridAttach.XAuto(2));
			GridAttach.Resume();
			if (rc == 0)
			{
				GridAttach.Enabled = false;
			}
			else
			{
				GridAttach.Enabled = true;
			}
		}

		/// <summary>
		/// Writes one child row: a dot in column 1 when that child can be locked, and its full
		/// title in column 2. The highlight swaps the back colour only while these cells are
		/// written.
		/// </summary>
		private void AttachDraw(FormEntry f, int i, bool highlight)
		{
			if (highlight)
			{
				GridAttach.ColorOfBack = Color.FromKnownColor(KnownColor.Window);
		}
			string text = string.Empty;
			if (f.CanLock)
	{
				text += '●';
			}
			GridAttach[1, i] = text;
			string text2 = f.TheForm.FullTitle;
			GridAttach[2, i] = text2;
			if (highlight)
			{
				GridAttach.ColorOfBack = Color.FromKnownColor(KnownColor.Control);
			}
		}

		/// <summary>
		/// Sort comes before drawing, so grid row positions match ChildForms indexes.
		/// </summary>
		private void AttachResolve()
		{
			AttachOrder();
			AttachDrawAll();
		}

		/// <summary>
		/// Shows the hovered child's status and detail text in a popup next to the cursor.
		/// </summary>
		private void AttachHintOn()
		{
			if (hit_target != -1)
			{
				FormEntry f = (FormEntry)ChildForms[hit_target];
				string hint
				= "~Font,Microsoft Sans Serif,14,true,false,false~"
				+ f.LabelStatus.Text + "~XTab,92~~Font,Microsoft Sans Serif,14,false,false,true~"
				+ f.LabelDetail.Text;
				if (hint.Length > 0)
				{
					a_popup.DisplayTimer(true, this, hint, Cursor.Position.X + a_offset, Cursor.Position.Y + a_offset, a_on, a_off);
				}
			}
		}

		private void AttachHintOff()
		{
			a_popup.DisplayOff();
		}

		/// <summary>
		/// Maps a grid point to a ChildForms index. Example with a one-row heading: grid row 2
		/// gives element 0, and row 1 gives -1, meaning no target.
		/// </summary>
		private void AttachMouse(int x, int y)
		{
			AttachHintOff();
			hit_x = x;
			hit_y = y;
			int cx = 0;
			int cy = 0;
			GridAttach.HitTest(x, y, ref cx, ref cy);
			int element = cy - (GridAttach.HeadingSize + 1);
			if ((element < 0) || (element > (ChildForms.Count - 1)))
			{
				AttachTarget(-1);
			}
			else
			{
				AttachTarget(element);
			}
		}

		/// <summary>
		/// Only a change of target redraws: the old row loses its highlight and the hand cursor,
		/// the new one gains both.
		/// </summary>
		private void AttachTarget(int t)
		{
			if (hit_target != t)
			{
				if (hit_target != -1)
				{
					FormEntry f = (FormEntry)ChildForms[hit_target];
					AttachDraw(f, (GridAttach.HeadingSize + 1) + hit_target, false);
					GridAttach.Cursor = Cursors.Default;
				}
				hit_target = t;
				if (hit_target != -1)
				{
					FormEntry f = (FormEntry)ChildForms[hit_target];
					AttachDraw(f, (GridAttach.HeadingSize + 1) + hit_target, true);
					GridAttach.Cursor = Cursors.Hand;
				}
			}
		}

		/// <summary>
		/// Returns the direct child of form_parent whose FullName matches, case-insensitively and
		/// ignoring surrounding spaces, or null; a blank name always gives null.
		/// </summary>
		private FormEntry AttachFindName(string name, FormEntry form_parent)
		{
			FormEntry result = null;
			string my_name = name.Trim();
			if (my_name.Length > 0)
			{
				int rc = form_parent.ChildForms.Count;
				for (int r = 0; r < rc; r++)
				{
					FormEntry check = (FormEntry)form_parent.ChildForms[r];
					if (String.Compare(my_name, check.TheForm.FullName, true) == 0)
					{
						result = check;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks '|'-separated names from this window down through nested attachments, for example
		/// "A|B" gives child B of child A. A blank path gives this window itself, and a null result
		/// means some step did not match.
		/// </summary>
		private FormEntry AttachFindPath(string path)
		{
			FormEntry current = this;
			string my_path = path.Trim();
			if (my_path.Length > 0)
			{
				string[] org = my_path.Split('|');
				int oc = org.Length;
				for (int or = 0; or < oc; or++)
				{
					current = AttachFindName(org[or], current);
					if (current == null) { break; }
				}
			}
			return current;
		}

		/// <summary>
		/// True when the path leads to an attachment; a blank path always counts as existing,
		/// because it gives this window itself.
		/// </summary>
		private bool AttachExist(string path)
		{
			bool result = true;
			FormEntry found = AttachFindPath(path);
			if (found == null)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Reports CanLock of the attachment at the path, and throws when the path does not match.
		/// </summary>
		private bool AttachLock(string path)
		{
			FormEntry f = AttachFindPath(path);
			if (f == null)
			{
				throw new Exception("Attachment \"" + path + "\" not found");
			}
			return f.CanLock;
		}

		/// <summary>
		/// Splits "Name(Index)" into its parts, both trimmed. Example: "Sched (A) " gives name
		/// "Sched" and index "A". A second '(' or a stray ')' throws, as does anything but
		/// whitespace after ')', or a blank name. A '(' with no ')' is accepted, and the rest of
		/// the text becomes the index.
		/// </summary>
		private void AttachParse(string name, ref string the_name, ref string the_index)
		{
			bool bad = false;
			the_name = string.Empty;
			the_index = string.Empty;
			int state = 0;
			int count = name.Length;
			for (int c = 0; c < count; c++)
			{
				char ch = name[c];
				if (ch == '(')
				{
					if (state == 0)
					{
						state = 1;
					}
					else
					{
						bad = true;
						break;
					}
				}
				else if (ch == ')')
				{
					if (state == 1)
					{
						state = -1;
					}
					else
					{
						bad = true;
						break;
					}
				}
				else if (state == 0)
				{
					the_name += ch;
				}
				else if (state == 1)
				{
					the_index += ch;
				}
				else
				{
					if ((ch != '\r') && (ch != '\n') && (ch != '\t') && (ch != ' '))
					{
						bad = true;
						break;
					}
				}
			}
			the_name = the_name.Trim();
			the_index = the_index.Trim();
			if (the_name.Length == 0) { bad = true; }
			if (bad)
			{
				throw new Exception("Invalid attachment name \"" + name + "\"");
			}
		}

		/// <summary>
		/// Takes a ';'-separated list. Each entry is an optional parent path, then '|', then
		/// "Name(Index)". A new blank attachment is created under the parent the path names and its
		/// Setup script runs. Any bad entry throws, and entries before it are already added.
		/// </summary>
		private void AttachInsert(string path)
		{
			string[] files = path.Split(';');
			foreach (string p in files)
			{
				string pp = p.Trim();
				if (pp.Length > 0)
				{
					string pa = string.Empty;
					string pn = string.Empty;
					// The last '|' divides the parent path from the new form's name, so
					// "A|B|Sched(1)" inserts under child B of A.
					int pi = pp.LastIndexOf('|');
					if (pi == -1)
					{
						pn = pp;
					}
					else
					{
						pa = pp.Substring(0, pi).Trim();
						pn = pp.Substring(pi + 1).Trim();
					}
					FormEntry f = AttachFindPath(pa);
					if (f == null)
					{
						throw new Exception("Attachment \"" + pa + "\" not found");
					}
					string name = string.Empty;
					string index = string.Empty;
					AttachParse(pn, ref name, ref index);
					// An empty version asks FormLib for the form by name without a fixed version.
					string file = FormLib.GetFile(TheForm.Path, name, string.Empty);
					if (file.Length == 0)
					{
						throw new Exception("Library.FormEntry.AttachInsert - Cannot find form \"" + name + "\"");
					}
					FormEntry newform = new FormEntry();
					XmlDocument xdoc = LangManager.NewDocument;
					LangManager.PushControl(xdoc.DocumentElement, this);
					LangManager.PullControl(xdoc.DocumentElement, newform);
					newform.RPath = RPath;
					newform.Init.Parent = Init;
					newform.ThePacket.Import(ThePacket);
					newform.ProcStat = ProcStat;
					// The parent and the number and date formats come from the form the path
					// names, not necessarily this one.
					newform.MyParent = f;
					newform.TheForm.InfoNumber = (NumberFormatInfo)f.TheForm.InfoNumber.Clone();
					newform.TheForm.InfoDateTime = (DateTimeFormatInfo)f.TheForm.InfoDateTime.Clone();
					newform.TheForm.FileIn(file);
					newform.TheForm.Index = index;
					newform.DataNew();
					newform.DoSetup();
					f.ChildForms.Add(newform);
					f.TheForm.Dirty = true;
				}
			}
		}

		/// <summary>
		/// Takes the same ';'-separated entries as AttachInsert and removes every child of the
		/// named parent whose RootName or FullName matches, case-insensitively.
		/// </summary>
		private void AttachDelete(string path)
		{
			string[] files = path.Split(';');
			foreach (string p in files)
			{
				string pp = p.Trim();
				if (pp.Length > 0)
				{
					string pa = string.Empty;
					string pn = string.Empty;
					int pi = pp.LastIndexOf('|');
					if (pi == -1)
					{
						pn = pp;
					}
					else
					{
						pa = pp.Substring(0, pi).Trim();
						pn = pp.Substring(pi + 1).Trim();
					}
					FormEntry f = AttachFindPath(pa);
					if (f == null)
					{
						throw new Exception("Attachment \"" + pa + "\" not found");
					}
					int rc = f.ChildForms.Count;
					// Walks the list backwards so removing an item does not skip the one after it.
					for (int r = rc; r > 0; r--)
					{
						FormEntry a = (FormEntry)f.ChildForms[r - 1];
						if ((String.Compare(pn, a.TheForm.RootName, true) == 0) || (String.Compare(pn, a.TheForm.FullName, true) == 0))
						{
							f.ChildForms.Remove(a);
							a.Free();
							f.TheForm.Dirty = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Scripts may edit only this window's direct attachments, so a name with '|' is rejected.
		/// </summary>
		private void AttachEdit(string name)
		{
			if (name.IndexOf('|') != -1)
			{
				throw new Exception("Immediate attachments only");
			}
			FormEntry fe = AttachFindName(name, this);
			if (fe == null)
			{
				throw new Exception("Attachment \"" + name + "\" not found");
			}
			AttachEdit(fe);
		}

		/// <summary>
		/// Opens an attachment in its own window. Its data is saved to XML first; OK refreshes this
		/// window's status, and any other result restores the saved data, which undoes the edits.
		/// </summary>
		private void AttachEdit(FormEntry f)
		{
			Cursor = Cursors.WaitCursor;
			XmlDocument xdoc = new XmlDocument();
			XmlElement next;

			next = xdoc.CreateElement("Form");
			xdoc.AppendChild(next);
			f.DataOut(next);
			if (f.DoEntry() == DialogResult.OK)
			{
				GetStatus();
			}
			else
			{
				f.DataIn(next);
			}
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Replaces this window's form with another form file by name, in place: it is loaded
		/// blank, redrawn if visible, and Setup runs. The Entry script then runs only if the window
		/// is showing, and can abort it.
		/// </summary>
		private void RunForm(string f)
		{
			// Input, focus and popups are cleared first, because their page and item indexes refer
			// to the form being replaced.
			if (this.Visible)
			{
				if (PInput != -1)
				{
					DoInputOff(true);
				}
				MouseFocus(-1, -1);
				t_popup.DisplayOff();
				a_popup.DisplayOff();
		}
			string file = FormLib.GetFile(TheForm.Path, f, string.Empty);
			if (file.Length == 0)
				{
				throw new Exception("Library.FormEntry.RunForm - Cannot find form \"" + f + "\"");
				}
			TheForm.FileIn(file);
			DataNew();
			if (this.Visible)
			{
				PreviewEntry.Reset();
				MyMakePage();
			}
			DoSetup();
			if (this.Visible)
			{
				object abort = TheForm.DoScript(TheForm.OnEntry, "Entry");
				TheForm.Clean();
				if ((abort is bool) && ((bool)abort))
				{
					DialogResult = DialogResult.Abort;
		}
			}
		}

		/// <summary>
		/// Puts the check mark on the menu item that matches track_mode; values outside 0..2 leave
		/// the checks as they were.
		/// </summary>
		private void TrackMode()
		{
		switch (track_mode)
		{
				case 0:
					MainTrackOff.Checked = true;
					MainTrackLow.Checked = false;
					MainTrackHigh.Checked = false;
					break;
				case 1:
					MainTrackOff.Checked = false;
					MainTrackLow.Checked = true;
					MainTrackHigh.Checked = false;
					break;
				case 2:
					MainTrackOff.Checked = false;
					MainTrackLow.Checked = false;
					MainTrackHigh.Checked = true;
					break;
	}
		}

		/// <summary>
		/// Lets the user choose the highlight colour in FormTrackColor and redraws the focused page
		/// with it.
		/// </summary>
		private void TrackColor()
		{
			FormTrackColor f = new FormTrackColor();
			LangManager.PullControl(LangDocument.Document.DocumentElement, f);
			f.Init.Parent = Init;
			f.TheColor = track_color;
			if (f.ShowDialog(this) == DialogResult.OK)
			{
				track_color = f.TheColor;
				PageOn();
			}
		}

		/// <summary>
		/// Redraws the focused page with no highlight bits and no focused item, removing tracking
		/// from a page the pointer has left.
		/// </summary>
		private void PageOff()
		{
			if (PFocus != -1)
			{
				IFormsPage ip = (IFormsPage)TheForm.List[PFocus];
				int gx = resolution;
				int gy = resolution;
				Bitmap bv = PreviewEntry.GetAt(PFocus);
				ip.DrawView(ip.BData, bv, gx, gy, 0, -1, track_color, Color.Black);
				PreviewEntry.UpdateAt(PFocus);
			}
		}

		/// <summary>
		/// Redraws the focused page from its stored data bitmap with the current mode's hilite bits
		/// (2 for Low, 3 for High, 0 for Off) and the hovered item.
		/// </summary>
		private void PageOn()
		{
				if (PFocus != -1)
				{
					IFormsPage ip = (IFormsPage)TheForm.List[PFocus];
					int hilite = 0;
					switch (track_mode)
					{
						case 1:
							hilite |= 2;
							break;
						case 2:
							hilite |= 3;
							break;
					}
					int gx = resolution;
					int gy = resolution;
					Bitmap bv = PreviewEntry.GetAt(PFocus);
					ip.DrawView(ip.BData, bv, gx, gy, hilite, DFocus, track_color, Color.Black);
					PreviewEntry.UpdateAt(PFocus);
				}
			}

		/// <summary>
		/// Moves hover focus to a new page or item. The old item's hover ends, the old page's
		/// highlight is cleared when tracking is on, the new state is drawn, and the cursor becomes
		/// a hand when the new item's HoverOn returns true.
		/// </summary>
		private void MouseFocus(int pnum, int dnum)
		{
			if ((PFocus != pnum) || (DFocus != dnum))
			{
				// Exit old focus
				if ((PFocus != -1) && (DFocus != -1))
				{
					IFormsData d = (IFormsData)((IFormsPage)TheForm.List[PFocus]).List[DFocus];
					d.HoverOff();
					Cursor = null;
				}
				// The page redraw to clear tracking happens only on a page change; moving between
				// items on one page is covered by the PageOn below.
				if (PFocus != pnum)
				{
					if ((track_mode > 0))
				{
						PageOff();
					}
					}
				PFocus = pnum;
				DFocus = dnum;
				if (track_mode > 0)
				{
					PageOn();
				}
				// Enter new focus
				if ((PFocus != -1) && (DFocus != -1))
				{
					IFormsData d = (IFormsData)((IFormsPage)TheForm.List[PFocus]).List[DFocus];
					if (d.HoverOn())
					{
						Cursor = Cursors.Hand;
			}
		}
	}
}

		/// <summary>
		/// Renders every page at a resolution fitted to the preview width. BPage holds the paper
		/// and fixed content, BData adds the field data, and the view bitmap adds tracking
		/// highlights; the view fills an existing preview slot or a new one.
		/// </summary>
		private void MyMakePage()
		{
			int lp = TheForm.List.Count;
			if (lp > 0)
			{
				Cursor = Cursors.WaitCursor;
				// resolution is set here; every unit-to-pixel conversion in this window depends on
				// this having run after the last resize.
				resolution = PreviewEntry.PixelPerInch(TheForm.MeasureWidth());
				int gx = resolution;
				int gy = resolution;
				int pcount = 0;
				while (pcount < lp)
				{
					IFormsPage p = (IFormsPage)TheForm.List[pcount];
					p.BPage = p.MakePage(gx, gy);
					// Store bitmap data - page background (i.e. paper with fixed text/graphics)
					int w = p.BPage.Size.Width;
					int h = p.BPage.Size.Height;
					p.BData = new Bitmap(w, h);
					p.DrawData(p.BPage, p.BData, gx, gy);
					// Create view from bitmap data (i.e. paper + display data)
					Bitmap bv = new Bitmap(w, h);
					int hilite = 0;
					if (PFocus == pcount)
					{
						switch (track_mode)
						{
							case 1:
								hilite |= 2;
								break;
							case 2:
								hilite |= 3;
								break;
						}
						p.DrawView(p.BData, bv, gx, gy, hilite, DFocus, track_color, Color.Black);
					}
					else
					{
						p.DrawView(p.BData, bv, gx, gy, hilite, -1, track_color, Color.Black);
					}
					if (pcount < PreviewEntry.Count)
					{
						PreviewEntry[pcount] = bv;
					}
					else
					{
						PreviewEntry.TitleSet(PreviewEntry.Add(bv), p.Title);
					}
					pcount++;
				}
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Redraws field data and highlights into the existing bitmaps without rebuilding the
		/// paper; MyStatus uses this after data changes.
		/// </summary>
		private void MyMakeData()
		{
			int lp = TheForm.List.Count;
			if (lp > 0)
			{
				int gx = resolution;
				int gy = resolution;
				int pcount = 0;
				while (pcount < lp)
				{
					IFormsPage p = (IFormsPage)TheForm.List[pcount];
					p.DrawData(p.BPage, p.BData, gx, gy);
					Bitmap bv = PreviewEntry.GetAt(pcount);
					int hilite = 0;
					if (PFocus == pcount)
					{
						switch (track_mode)
						{
							case 1:
								hilite |= 2;
								break;
							case 2:
								hilite |= 3;
								break;
						}
						p.DrawView(p.BData, bv, gx, gy, hilite, DFocus, track_color, Color.Black);
					}
					else
					{
						p.DrawView(p.BData, bv, gx, gy, hilite, -1, track_color, Color.Black);
					}
					PreviewEntry.UpdateAt(pcount);
					pcount++;
		}
		}
		}

		/// <summary>
		/// State of one flash run: the page, the outlines to fill, a copy of the clean page image,
		/// and the tick count.
		/// </summary>
		public class TimerTagFlash
		{
			public int pnum;
			public ArrayList path;
			public Bitmap bview;
			public int step;
			public TimerTagFlash()
			{
				pnum = 0;
				path = new ArrayList();
				bview = null;
				step = 0;
			}
		}

		/// <summary>
		/// Finds the control named "input" on the preview, searching from the last-added control,
		/// that is, the box opened by DoInputOn.
		/// </summary>
		private Control InputFind()
		{
			Control result = null;
			int rc = PreviewEntry.Controls.Count;
			for (int r = rc; r > 0; r--)
			{
				int c = r - 1;
				if (String.Compare(PreviewEntry.Controls[c].Name, "input", true) == 0)
				{
					result = PreviewEntry.Controls[c];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Passes a click to the item at the current resolution, with both the on-screen offset and
		/// the click point inside the item in form units.
		/// </summary>
		private void DoClick(int pnum, int dnum, IFormsPage p, IFormsData d, int cx, int cy, int ax, int ay)
		{
			int gx = resolution;
			int gy = resolution;
			d.Click(gx, gy, PreviewEntry, cx, cy, ax, ay);
		}

		/// <summary>
		/// Asks the item to close its box, accepting or cancelling. A false result means it closed
		/// and the input indexes are cleared; a true result keeps the field open and callers stop
		/// what they were doing.
		/// </summary>
		private bool DoInputOff(bool cancel)
		{
			Control t = InputFind();
			IFormsPage p = (IFormsPage)TheForm.List[PInput];
			IFormsData d = (IFormsData)p.List[DInput];
			bool off = d.InputOff(t, cancel);
			if (off == false)
				{
				PInput = -1;
				DInput = -1;
			}
				return off;
			}

		/// <summary>
		/// Asks the item to open its box at the given offset; the open-input indexes are recorded
		/// only when InputOn returns false.
		/// </summary>
		private bool DoInputOn(int pnum, int dnum, IFormsPage p, IFormsData d, int cx, int cy)
		{
			int gx = resolution;
			int gy = resolution;
			bool on = d.InputOn(gx, gy, PreviewEntry, cx, cy);
				if (on == false)
				{
				PInput = pnum;
				DInput = dnum;
			}
			return on;
		}

		/// <summary>
		/// TheForm's status callback. Children are cleaned too, and any change from this form or a
		/// child redraws the data, when visible, and recomputes status.
		/// </summary>
		private bool MyStatus(bool dirty)
		{
			bool changed = dirty;
			foreach (FormEntry child in ChildForms)
			{
				if (child.TheForm.Clean())
				{
					changed = true;
				}
			}
			if (changed)
			{
				if (this.Visible)
				{
					MyMakeData();
				}
				GetStatus();
			}
			return changed;
		}

		/// <summary>
		/// Runs one form script, giving the engine commands for properties, attachments, Run and
		/// External, each bound back to this window. Errors come back with the script name and the
		/// form's full name added.
		/// </summary>
		private object MyExecute(string s, string n)
		{
			object result = null;
			MyGetProp getprop = new MyGetProp();
			getprop.GetProp += new CallbackGetProp(GetProp);
			MySetProp setprop = new MySetProp();
			setprop.SetProp += new CallbackSetProp(SetProp);
			MyAttachExist attachexist = new MyAttachExist();
			attachexist.AttachExist += new CallbackAttachExist(AttachExist);
			MyAttachLock attachlock = new MyAttachLock();
			attachlock.AttachLock += new CallbackAttachLock(AttachLock);
			MyAttachInsert attachinsert = new MyAttachInsert();
			attachinsert.AttachInsert += new CallbackAttachInsert(AttachInsert);
			MyAttachEdit attachedit = new MyAttachEdit();
			attachedit.AttachEdit += new CallbackAttachEdit(AttachEdit);
			MyAttachDelete attachdelete = new MyAttachDelete();
			attachdelete.AttachDelete += new CallbackAttachDelete(AttachDelete);
			MyAttachInsertXML attachinsertxml = new MyAttachInsertXML();
			attachinsertxml.RPath = TheForm.Path;
			attachinsertxml.AttachInsert += new CallbackAttachInsert(AttachInsert);
			MyAttachDeleteXML attachdeletexml = new MyAttachDeleteXML();
			attachdeletexml.RPath = TheForm.Path;
			attachdeletexml.AttachDelete += new CallbackAttachDelete(AttachDelete);
			MyRunForm runform = new MyRunForm();
			runform.RunForm += new CallbackRunForm(RunForm);
			MyExternal external = new MyExternal();
			external.APath = TheForm.Path;
			ScriptEngine engine = new ScriptEngine();
			engine.Command(getprop);
			engine.Command(setprop);
			engine.Command(attachexist);
			engine.Command(attachlock);
			engine.Command(attachinsert);
			engine.Command(attachedit);
			engine.Command(attachdelete);
			engine.Command(attachinsertxml);
			engine.Command(attachdeletexml);
			engine.Command(runform);
			engine.Command(external);
			// The script works on a new Packet that imports ThePacket, not on ThePacket itself.
			Packet bank = new Packet();
			bank.Import(ThePacket);
			try
			{
				result = engine.Process(s, bank);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message + " of script " + n + " in form " + TheForm.FullName);
			}
			return result;
		}

		/// <summary>
		/// Opens the signature pad with the given ratio and base and the form's signature colour;
		/// it returns null when the pad cannot open or is cancelled.
		/// </summary>
		private Bitmap MySignature(float r, float b)
		{
			Bitmap result = null;
			FormSignature form = new FormSignature();
			LangManager.PullControl(LangDocument.Document.DocumentElement, form);
			form.Init.Parent = Init;
			form.Ratio = r;
			form.Base = b;
			form.CPen = TheForm.ColorOfSig;
			if (form.CanOpen(this) && (form.ShowDialog(this) == DialogResult.OK))
			{
				result = form.Signature;
			}
			return result;
		}

		private string MyGetString(string n)
		{
			return TableMess.Table[n];
		}

		private XmlElement MyGetElement()
		{
			return LangDocument.Document.DocumentElement;
		}

		private InitFile MyGetInit()
		{
			return Init;
		}

		/// <summary>
		/// Path format is attachment names, then a target, then a property, all '|'-separated. The
		/// target "FORM" means the form itself; otherwise a page with that name is tried before a
		/// data item. Example: "A|Total|Value" reads Value of item Total in child A. Fewer than two
		/// parts throws.
		/// </summary>
		private object GetProp(string path)
		{
			object result = null;
			string[] part = path.Split('|');
			int pc = part.Length;
			if (pc < 2)
			{
				throw new Exception("Invalid property path");
			}
			FormEntry fe = this;
			for (int pr = 0; pr < pc - 2; pr++)
			{
				fe = AttachFindName(part[pr], fe);
				if (fe == null)
				{
					throw new Exception("Attachment item \"" + part[pr] + "\" not found");
				}
			}
			if (part[pc - 2].Trim().ToUpper() == "FORM")
			{
				result = fe.TheForm.PropGet(part[pc - 1]);
			}
			else
			{
				IFormsPage p = fe.TheForm.GetPage(part[pc - 2]);
				if (p == null)
				{
					IFormsData d = fe.TheForm.GetData(part[pc - 2]);
					if (d == null)
					{
						throw new Exception("Data item \"" + part[pc - 2] + "\" not found");
					}
					result = d.PropGet(part[pc - 1]);
				}
				else
				{
					result = p.PropGet(part[pc - 1]);
				}
			}
			return result;
		}

		/// <summary>
		/// Same path rules as GetProp, but the property is written.
		/// </summary>
		private bool SetProp(string path, object data)
		{
			bool result = false;
			string[] part = path.Split('|');
			int pc = part.Length;
			if (pc < 2)
			{
				throw new Exception("Invalid property path");
			}
			FormEntry fe = this;
			for (int pr = 0; pr < pc - 2; pr++)
			{
				fe = AttachFindName(part[pr], fe);
				if (fe == null)
				{
					throw new Exception("Attachment item \"" + part[pr] + "\" not found");
				}
			}
			// Writing to a complete, signed form first clears its signatures with a message naming
			// the form, so a signature never stays on changed data.
			if ((fe.StatData.Length == 0) && (fe.StatSign > 0))
			{
				string heading = TableMess.Table["MessHeading"];
				string message = TableMess.Table["MessFormModified"];
				message = message.Replace("$FormTitle", fe.TheForm.Title);
				MyMessageBox.Show(this, message, heading, MessageBoxButtons.OK, MessageBoxIcon.Information, 1.0F, LangDocument.Document.DocumentElement);
				fe.TheForm.SignatureClear();
				fe.StatSign = 0;
			}
			if (part[pc - 2].Trim().ToUpper() == "FORM")
			{
				result = fe.TheForm.PropSet(part[pc - 1], data);
			}
			else
			{
				IFormsPage p = fe.TheForm.GetPage(part[pc - 2]);
				if (p == null)
				{
					IFormsData d = fe.TheForm.GetData(part[pc - 2]);
					if (d == null)
					{
						throw new Exception("Data item \"" + part[pc - 2] + "\" not found");
					}
					result = d.PropSet(part[pc - 1], data);
				}
				else
				{
					result = p.PropSet(part[pc - 1], data);
				}
			}
			return result;
		}

		/// <summary>
		/// Context menu item carrying the ChildForms index it acts on, for AutoAdd and AutoDelete.
		/// </summary>
		private class MyMenuItem : ToolStripMenuItem
		{
			public int Target;
			public MyMenuItem(EventHandler Click, string Text, int Target)
			{
				this.Click += Click;
				this.Text = Text;
				this.Target = Target;
			}
		}

		/// <summary>
		/// Callback shapes that bind the script commands below to this window's attachment,
		/// property and Run methods.
		/// </summary>
		protected delegate bool CallbackAttachExist(string path);
		protected delegate bool CallbackAttachLock(string path);
		protected delegate void CallbackAttachInsert(string path);
		protected delegate void CallbackAttachEdit(string name);
		protected delegate void CallbackAttachDelete(string path);
		protected delegate object CallbackGetProp(string path);
		protected delegate bool CallbackSetProp(string path, object data);
		protected delegate void CallbackRunForm(string name);

		/// <summary>
		/// Script command GetProperty: takes a path string and a variable, and stores the property
		/// value in the variable.
		/// </summary>
		protected class MyGetProp : ScriptCommand
		{
			public CallbackGetProp GetProp;
			public override string Keyword
			{
				get
				{
					return "GetProperty";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 2)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						SetVariable((TextParseWord)words[1], bank, GetProp((string)t1));
				}
				else
				{
						throw new Exception("Property path - string expected");
				}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command SetProperty: takes a path string and a value; the boolean result of
		/// SetProp is not passed back to the script.
		/// </summary>
		protected class MySetProp : ScriptCommand
		{
			public CallbackSetProp SetProp;
			public override string Keyword
			{
				get
				{
					return "SetProperty";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 2)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						object t2 = GetObject((TextParseWord)words[1], bank);
						SetProp((string)t1, t2);
					}
					else
					{
						throw new Exception("Property path - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentExist: stores whether the path matches an attachment; a blank
		/// path counts as existing.
		/// </summary>
		protected class MyAttachExist : ScriptCommand
		{
			public CallbackAttachExist AttachExist;
			public override string Keyword
			{
				get
				{
					return "AttachmentExist";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 2)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						SetVariable((TextParseWord)words[1], bank, AttachExist((string)t1));
				}
				else
				{
						throw new Exception("Attachment name - string expected");
				}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentLock: stores CanLock of the attachment, and throws if the path
		/// does not match.
		/// </summary>
		protected class MyAttachLock : ScriptCommand
		{
			public CallbackAttachLock AttachLock;
			public override string Keyword
			{
				get
				{
					return "AttachmentLock";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 2)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						SetVariable((TextParseWord)words[1], bank, AttachLock((string)t1));
					}
					else
					{
						throw new Exception("Attachment name - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentInsert: takes one ';'-separated entry list, as AttachInsert
		/// expects.
		/// </summary>
		protected class MyAttachInsert : ScriptCommand
		{
			public CallbackAttachInsert AttachInsert;
			public override string Keyword
			{
				get
				{
					return "AttachmentInsert";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 1)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						AttachInsert((string)t1);
					}
					else
					{
						throw new Exception("Attachment name - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentDelete: takes one ';'-separated entry list, as AttachDelete
		/// expects.
		/// </summary>
		protected class MyAttachDelete : ScriptCommand
		{
			public CallbackAttachDelete AttachDelete;
			public override string Keyword
			{
				get
				{
					return "AttachmentDelete";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 1)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						AttachDelete((string)t1);
					}
					else
					{
						throw new Exception("Attachment name - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentEdit: opens one direct attachment by its full name.
		/// </summary>
		protected class MyAttachEdit : ScriptCommand
		{
			public CallbackAttachEdit AttachEdit;
			public override string Keyword
			{
				get
				{
					return "AttachmentEdit";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 1)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						AttachEdit((string)t1);
					}
					else
					{
						throw new Exception("Attachment name - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentInsertFromXML: reads an XML file or resource relative to RPath
		/// and finds the root's child element named by the key. Each element under it must carry a
		/// "Data" attribute, which is passed to AttachInsert. The third word receives true if any
		/// insert ran.
		/// </summary>
		protected class MyAttachInsertXML : ScriptCommand
		{
			public string RPath;
			public CallbackAttachInsert AttachInsert;
			public override string Keyword
			{
				get
				{
					return "AttachmentInsertFromXML";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 3)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						object t2 = GetObject((TextParseWord)words[1], bank);
						if (t2 is string)
						{
							bool done = false;
							string cont = string.Empty;
							string file = (string)t1;
							// A '|' in the name means the file is loaded through ResLoad instead
							// of read from disk; only plain file names are checked for existence
							// first.
							int keep = file.IndexOf('|');
							if (keep == -1)
							{
								if (File.Exists(RPath + file))
								{
									cont = TextFile.Read(RPath + file);
				}
				else
				{
									throw new Exception("File \"" + file + "\" not found");
								}
							}
							else
							{
								ResLoad r = new ResLoad();
								cont = r.LoadString(RPath + file);
							}
							if (cont.Length > 0)
							{
								XmlDocument xdoc = new XmlDocument();
								// With no resolver, XmlDocument does not fetch any external
								// resource named in the document.
								xdoc.XmlResolver = null;
								try
								{
									xdoc.LoadXml(cont);
		}
								catch
		{
			throw new Exception("Cannot parse XML document");
		}
								XmlElement eroot = xdoc.DocumentElement;
								if (eroot != null)
				{
									XmlElement enode = eroot[(string)t2];
									if (enode != null)
					{
										foreach (XmlNode next in enode.ChildNodes)
						{
											if (next.NodeType == XmlNodeType.Element)
							{
												XmlElement ebase = (XmlElement)next;
												// An element without "Data" stops the command with
												// an error, and inserts before it stay in place.
												if (ebase.HasAttribute("Data"))
								{
													string name = ebase.GetAttribute("Data");
													AttachInsert(name);
													done = true;
					}
					else
					{
														throw new Exception("XML document {Element \"" + next.Name + "\" missing attribute \"Data\"}");
											}
										}
									}
				}
				else
				{
										throw new Exception("XML document {Element \"" + (string)t2 + "\" not found}");
								}
							}
							else
							{
									throw new Exception("XML document {Root element not found}");
						}
					}
							SetVariable((TextParseWord)words[2], bank, done);
						}
				else
				{
							throw new Exception("XML key (String expected}");
						}
		}
					else
					{
						throw new Exception("XML file {String expected}");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
		/// <summary>
		/// Script command AttachmentDeleteFromXML: reads the same XML layout as the insert command,
		/// but passes each "Data" value to AttachDelete.
		/// </summary>
		protected class MyAttachDeleteXML : ScriptCommand
		{
			public string RPath;
			public CallbackAttachDelete AttachDelete;
			public override string Keyword
			{
				get
				{
					return "AttachmentDeleteFromXML";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 3)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						object t2 = GetObject((TextParseWord)words[1], bank);
						if (t2 is string)
						{
							bool done = false;
							string cont = string.Empty;
							string file = (string)t1;
							int keep = file.IndexOf('|');
							if (keep == -1)
							{
								if (File.Exists(RPath + file))
								{
									cont = TextFile.Read(RPath + file);
		}
		else
		{
									throw new Exception("File \"" + file + "\" not found");
								}
							}
							else
							{
								ResLoad r = new ResLoad();
								cont = r.LoadString(RPath + file);
							}
							if (cont.Length > 0)
							{
								XmlDocument xdoc = new XmlDocument();
								xdoc.XmlResolver = null;
								try
								{
									xdoc.LoadXml(cont);
								}
								catch
								{
									throw new Exception("Cannot parse XML document");
								}
								XmlElement eroot = xdoc.DocumentElement;
								if (eroot != null)
								{
									XmlElement enode = eroot[(string)t2];
									if (enode != null)
				{
										foreach (XmlNode next in enode.ChildNodes)
						{
											if (next.NodeType == XmlNodeType.Element)
							{
												XmlElement ebase = (XmlElement)next;
												if (ebase.HasAttribute("Data"))
								{
													string name = ebase.GetAttribute("Data");
										// An entry that fails to delete is skipped, and done
										// reports whether at least one delete finished.
										try
										{
											AttachDelete(name);
															done = true;
										}
										catch
										{
										}
									}
									else
									{
														throw new Exception("XML document {Element \"" + next.Name + "\" missing attribute \"Data\"}");
									}
								}
							}
						}
					else
					{
										throw new Exception("XML document {Element \"" + (string)t2 + "\" not found}");
								}
		}
		else
		{
									throw new Exception("XML document {Root element not found}");
						}
						}
							SetVariable((TextParseWord)words[2], bank, done);
		}
	else
	{
							throw new Exception("XML key (String expected}");
						}
					}
	else
	{
						throw new Exception("XML file {String expected}");
					}
				}
						else
						{
					throw new Exception("Wrong number of parameters");
							}
				return null;
			}
		}
		/// <summary>
		/// Script command Run: replaces the running form with the named one through RunForm.
		/// </summary>
		protected class MyRunForm : ScriptCommand
		{
			public CallbackRunForm RunForm;
			public override string Keyword
			{
				get
				{
					return "Run";
				}
			}
			public override object Process(Packet bank, ArrayList words)
			{
				if (words.Count == 1)
				{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						RunForm((string)t1);
					}
					else
					{
						throw new Exception("Form name - string expected");
					}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				// Returns a NullReturn object, unlike the other commands, which return null.
				return new NullReturn();
			}
		}
		/// <summary>
		/// Script command External: loads a module from the form's folder through ExternalLoad,
		/// with the script's Packet.
		/// </summary>
		protected class MyExternal : ScriptCommand
		{
			public string APath;
			public override string Keyword
			{
				get
				{
					return "External";
				}
			}
			public override object Process(Packet bank, ArrayList words)
				{
				if (words.Count == 1)
					{
					object t1 = GetObject((TextParseWord)words[0], bank);
					if (t1 is string)
					{
						string op = (string)t1;
						string on = string.Empty;
						string oo = string.Empty;
						// "module|options" is split at the first '|'; without one the whole text
						// is the module name and the options are empty.
						int oi = op.IndexOf('|');
						if (oi == -1)
						{
							on = op;
				}
				else
				{
							on = op.Substring(0, oi).Trim();
							oo = op.Substring(oi + 1).Trim();
				}
						ExternalLoad.Invoke(APath, on, bank, oo);
				}
				else
				{
						throw new Exception("External module - string expected");
				}
				}
				else
				{
					throw new Exception("Wrong number of parameters");
				}
				return null;
			}
		}
	}
}
