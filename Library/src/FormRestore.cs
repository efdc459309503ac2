/*
 * Shows every file in one backup archive with a check box, its name and how the local copy
 * compares, and reports which files the user ticked. ShowList builds a heading row and then one
 * row per ArchiveItem. ShowFile compares each local file's last write time under FileDir with the
 * item's DateWrite. Ticking a box or pressing All On/All Off rewrites the "n of total" counter
 * through ShowText. Selected returns one flag per archive item, in archive order. Init saves only
 * the form's layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
namespace Library
{
public class FormRestore : Form
{
  private IContainer components;
  private Button PushAllOn;
  private Panel PanelSelect;
  private Label LabelCount;
  private CtrlLedger GridList;
  private Button PushAllOff;
  private Panel PanelPush;
  private Button PushCancel;
  private Button PushOK;
  private CtrlStringTable TableMess;
  private String IName;
  public InitFile Init;
  private Sizer TheSizer;
  private Single GrowRate;
  private String FileDir;
  private ArchivePack TheArchive;

  protected override void Dispose(Boolean disposing)
  {
    if (disposing && (this.components != null)){
      this.components.Dispose();}
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    ComponentResourceManager a = new ComponentResourceManager(typeof(FormRestore));
    this.PushAllOn = new Button();
    this.PanelSelect = new Panel();
    this.PanelPush = new Panel();
    this.PushCancel = new Button();
    this.PushOK = new Button();
    this.LabelCount = new Label();
    this.GridList = new CtrlLedger();
    this.PushAllOff = new Button();
    this.TableMess = new CtrlStringTable();
    this.PanelSelect.SuspendLayout();
    this.PanelPush.SuspendLayout();
    this.SuspendLayout();
    this.PushAllOn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    this.PushAllOn.Location = new Point(194, 4);
    this.PushAllOn.Name = "PushAllOn";
    this.PushAllOn.Size = new Size(75, 23);
    this.PushAllOn.TabIndex = 1;
    this.PushAllOn.Text = "All On";
    this.PushAllOn.UseVisualStyleBackColor = true;
    this.PushAllOn.Click += new EventHandler(this.PushAllOn_Click);
    this.PanelSelect.Anchor = ((((AnchorStyles) AnchorStyles.Top) | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
    this.PanelSelect.Controls.Add(this.PanelPush);
    this.PanelSelect.Controls.Add(this.LabelCount);
    this.PanelSelect.Controls.Add(this.GridList);
    this.PanelSelect.Location = new Point(4, 4);
    this.PanelSelect.Name = "PanelSelect";
    this.PanelSelect.Size = new Size(188, 180);
    this.PanelSelect.TabIndex = 0;
    this.PanelPush.Anchor = AnchorStyles.Bottom;
    this.PanelPush.Controls.Add(this.PushCancel);
    this.PanelPush.Controls.Add(this.PushOK);
    this.PanelPush.Location = new Point(17, 156);
    this.PanelPush.Name = "PanelPush";
    this.PanelPush.Size = new Size(156, 24);
    this.PanelPush.TabIndex = 2;
    this.PushCancel.DialogResult = DialogResult.Cancel;
    this.PushCancel.Location = new Point(80, 0);
    this.PushCancel.Name = "PushCancel";
    this.PushCancel.Size = new Size(75, 23);
    this.PushCancel.TabIndex = 1;
    this.PushCancel.Text = "Cancel";
    this.PushCancel.UseVisualStyleBackColor = true;
    this.PushOK.DialogResult = DialogResult.OK;
    this.PushOK.Location = new Point(0, 0);
    this.PushOK.Name = "PushOK";
    this.PushOK.Size = new Size(75, 23);
    this.PushOK.TabIndex = 0;
    this.PushOK.Text = "OK";
    this.PushOK.UseVisualStyleBackColor = true;
    this.LabelCount.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
    this.LabelCount.BorderStyle = BorderStyle.Fixed3D;
    this.LabelCount.Location = new Point(4, 136);
    this.LabelCount.Name = "LabelCount";
    this.LabelCount.Size = new Size(180, 16);
    this.LabelCount.TabIndex = 1;
    this.GridList.Anchor = (((AnchorStyles) AnchorStyles.Top) | AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right;
    this.GridList.AutoSelect = (LedgerAutoSelect) 0;
    this.GridList.CanScrollH = true;
    this.GridList.CanScrollV = true;
    this.GridList.CellAlignX = 0;
    this.GridList.CellAlignY = 0;
    this.GridList.Effects = false;
    this.GridList.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, (Byte) 0);
    this.GridList.FootnoteSize = 0;
    this.GridList.GridLines = (LedgerGridLines) 0;
    this.GridList.HeadingSize = 0;
    this.GridList.HotTracking = false;
    this.GridList.Location = new Point(4, 4);
    this.GridList.Name = "GridList";
    this.GridList.SelectedX = -1;
    this.GridList.SelectedY = -1;
    this.GridList.Size = new Size(180, 128);
    this.GridList.TabIndex = 0;
    this.GridList.TabStop = false;
    this.GridList.TipActive = false;
    this.GridList.UseVisualStyleBackColor = false;
    this.GridList.CheckChange += new EventLedgerCheckChange(this.GridList_CheckChange);
    this.PushAllOff.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    this.PushAllOff.Location = new Point(194, 32);
    this.PushAllOff.Name = "PushAllOff";
    this.PushAllOff.Size = new Size(75, 23);
    this.PushAllOff.TabIndex = 2;
    this.PushAllOff.Text = "All Off";
    this.PushAllOff.UseVisualStyleBackColor = true;
    this.PushAllOff.Click += new EventHandler(this.PushAllOff_Click);
    this.TableMess.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    this.TableMess.Location = new Point(216, 164);
    this.TableMess.Name = "TableMess";
    this.TableMess.Size = new Size(52, 16);
    this.TableMess.TabIndex = 3;
    this.TableMess.Table = new StringTable(a.GetString("TableMess.Table"));
    this.TableMess.TabStop = false;
    this.TableMess.Visible = false;
    this.AcceptButton = this.PushOK;
    this.AutoScaleMode = AutoScaleMode.None;
    this.CancelButton = this.PushCancel;
    this.ClientSize = new Size(272, 186);
    this.ControlBox = false;
    this.Controls.Add(this.TableMess);
    this.Controls.Add(this.PushAllOff);
    this.Controls.Add(this.PushAllOn);
    this.Controls.Add(this.PanelSelect);
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.MinimumSize = new Size(280, 180);
    this.Name = "FormRestore";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.StartPosition = FormStartPosition.Manual;
    this.Text = "Choose File(s)";
    this.Load += new EventHandler(this.FormRestore_Load);
    this.FormClosing += new FormClosingEventHandler(this.FormRestore_FormClosing);
    this.PanelSelect.ResumeLayout(false);
    this.PanelPush.ResumeLayout(false);
    base.ResumeLayout(false);
  }

    /// <summary>
    /// Only builds the controls for LangManager.PushControl; TheArchive, Init and TheSizer are set
    /// only by the other constructor.
    /// </summary>
    public FormRestore(XmlElement e)
  {
    this.InitializeComponent();
    LangManager.PushControl(e, this);
  }

    public FormRestore(Single grow_rate, String f_dir, ArchivePack the_archive)
  {
    this.InitializeComponent();
    this.IName = "FormRestore.Init";
    this.Init = new InitFile();
    this.TheSizer = new Sizer(this);
    this.GrowRate = grow_rate;
    this.FileDir = f_dir;
    this.TheArchive = the_archive;
  }
  /// <summary>
  /// Array index c matches TheArchive.List.Items[c] and reads the check box in column 1 of grid row
  /// c+HeadingSize+1.
  /// </summary>
  public Boolean[] Selected
  {
    get
    {
      Int32 a = this.TheArchive.List.Items.Count;
      Boolean[] b = new Boolean[a];
      for (Int32 c = 0;c < a; ++ c)
      {
        Int32 d = c + (this.GridList.HeadingSize + 1);
        b[c] = this.GridList.GetCheck(1, d);
      }
      return b;
    }
  }

  private void FormRestore_Load(Object sender, EventArgs e)
  {
    this.TheSizer.Update(this.GrowRate);
    this.TheSizer.FormMin(this.GrowRate);
    this.Init.FileLoad(this.IName);
    this.ShowList();
    Size a = new Size(SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
    a.Width += this.GridList.GetXSize(0);
    Int32 b;
    // Sizes the form the same way as the backup list: room for up to eight rows plus scrollbars,
    // never below the previous minimum.
    for (b = 0; b < Math.Min(8, this.GridList.HeadingSize + this.TheArchive.List.Items.Count); ++ b)
    {
      a.Height += this.GridList.GetYSize(b + 1);
    }
    {
      Size c = Size.Empty;
      c.Width = Math.Max(this.MinimumSize.Width, this.Size.Width + (a.Width - this.GridList.Width) + 4);
      c.Height = Math.Max(this.MinimumSize.Height, this.Size.Height + (a.Height - this.GridList.Height) + 4);
      this.MinimumSize = c;
    }
    this.Init.FormLoad(this);
  }

  private void FormRestore_FormClosing(Object sender, FormClosingEventArgs e)
  {
    if (! e.Cancel)
    {
      this.Init.FormSave(this);
      this.Init.FileSave(this.IName);
    }
  }

  private void GridList_CheckChange(Int32 x, Int32 y)
  {
    this.ShowText();
  }

  private void PushAllOn_Click(Object sender, EventArgs e)
  {
    this.GridList.Suspend();
    // Loops over the item count rather than grid rows, so the heading row is never ticked;
    // Suspend/Resume batch the redraw.
    for (Int32 a = this.TheArchive.List.Items.Count, b = 0;b < a; ++ b)
    {
      Int32 c = b + (this.GridList.HeadingSize + 1);
      this.GridList.SetCheck(1, c, true);
    }
    this.GridList.Resume();
    this.ShowText();
  }

  private void PushAllOff_Click(Object sender, EventArgs e)
  {
    this.GridList.Suspend();
    for (Int32 a = this.TheArchive.List.Items.Count, b = 0;b < a; ++ b)
    {
      Int32 c = b + (this.GridList.HeadingSize + 1);
      this.GridList.SetCheck(1, c, false);
    }
    this.GridList.Resume();
    this.ShowText();
  }

  private void ShowList()
  {
    this.GridList.Suspend();
    this.GridList.Reset();
    this.GridList.CanScrollV = true;
    this.GridList.CanScrollH = true;
    this.GridList.HotTracking = false;
    this.GridList.TipActive = false;
    this.GridList.Effects = true;
    Int32 a = this.TheArchive.List.Items.Count;
    if (a != 0)
    {
      this.GridList.HeadingSize = 1;
      this.GridList.FontName = this.GridList.Font.Name;
      this.GridList.FontSize = (Int32) (this.GridList.Font.Size * 1.25F);
      this.GridList.FontBold = true;
      this.GridList.FontItalic = false;
      this.GridList.FontUnder = false;
      this.GridList.YSize(1, this.GridList.FontSize * 120 / 100);
      this.GridList.CellAlignX = 0;
      // Column 1 holds only check boxes, so its heading cell is empty.
      this.GridList[1, 1] = "";
      this.GridList[2, 1] = this.TableMess.Table["GridFile"];
      this.GridList[3, 1] = this.TableMess.Table["GridExisting"];
      this.GridList.FontName = this.GridList.Font.Name;
      this.GridList.FontSize = (Int32) (this.GridList.Font.Size * 1.0F);
      this.GridList.FontBold = false;
      this.GridList.FontItalic = false;
      this.GridList.FontUnder = false;
      for (Int32 b = 0;b < a; ++ b)
      {
        this.ShowFile(b);
      }
      this.GridList.XSize(1, this.GridList.XAuto(1) + (Int32) (this.GridList.Font.Size * 1.0F));
      this.GridList.XSize(2, this.GridList.XAuto(2) + (Int32) (this.GridList.Font.Size * 1.0F));
      this.GridList.XSize(3, this.GridList.XAuto(3) + (Int32) (this.GridList.Font.Size * 1.0F));
    }
    this.GridList.Resume();
    this.ShowText();
  }

  private void ShowFile(Int32 k)
  {
    ArchiveItem a = (ArchiveItem) this.TheArchive.List.Items[k];
    String b = this.TableMess.Table["GridStatSame"];
    String c = this.TableMess.Table["GridStatNewer"];
    String d = this.TableMess.Table["GridStatOlder"];
    String e = this.TableMess.Table["GridStatMissing"];
    Int32 f = k + (this.GridList.HeadingSize + 1);
    this.GridList.YSize(f, this.GridList.FontSize * 120 / 100);
    this.GridList.CellAlignX = 0;
    // Displays the name without its extension and with underscores shown as spaces.
    this.GridList[2, f] = Path.GetFileNameWithoutExtension(a.Name).Replace('_', ' ');
    // Plain concatenation, so FileDir must already end with a directory separator.
    String g = this.FileDir + a.Name;
    String h = String.Empty;
    if (File.Exists(g))
    {
      DateTime i = MyConvert.ToDateTime(MyConvert.ToString(File.GetLastWriteTime(g)));
      // A local file written later than the archived copy is "newer" and an earlier one "older";
      // equal times leave h empty, which shows the "same" text.
      if (i > a.DateWrite)
      {
        h = c;
      }
      if (i < a.DateWrite)
      {
        h = d;
      }
    }
    else
    {
      h = e;
    }
    // Only the non-matching statuses are drawn bold; the font is reset right after so later cells
    // stay regular.
    if (h.Length > 0)
    {
      this.GridList.FontBold = true;
    }
    this.GridList[3, f] = h.Length > 0 ? h : b;
    this.GridList.FontBold = false;
    // Adds a check box to column 1 of this row; Selected and ShowText read it back.
    this.GridList.HasCheck(1, f, true);
  }

  private void ShowText()
  {
    Int32 a = 0;
    Int32 b = this.TheArchive.List.Items.Count;
    for (Int32 c = 0;c < b; ++ c)
    {
      Int32 d = c + (this.GridList.HeadingSize + 1);
      if (this.GridList.GetCheck(1, d))
      {
        ++ a;
      }
    }
    // Produces text such as "3 of 5", with the middle word taken from the GridOf table entry.
    this.LabelCount.Text = TextForm.SetInteger(a) + " " + this.TableMess.Table["GridOf"] + " " + TextForm.SetInteger(b);
  }
}
}
