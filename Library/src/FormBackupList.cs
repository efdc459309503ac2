/*
 * Lets the user choose a saved backup archive for one build, or delete one. On load, every
 * *.NETRes file in BackDir is loaded as an ArchivePack, and only those whose List.ID matches
 * TheBuild (ignoring case) are kept in Items. Items is sorted oldest to newest and drawn into
 * GridList, where a row's SelectedY is used directly as its Items index. The Init file remembers
 * the form layout and the file name of the archive last accepted with OK, and that archive is
 * preselected the next time the dialog opens.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
namespace Library
{
public class FormBackupList : Form
{
  private IContainer components;
  private Button PushDelete;
  private Panel PanelSelect;
  private Label LabelCount;
  private CtrlLedger GridList;
  private Panel PanelPush;
  private Button PushCancel;
  private Button PushOK;
  private CtrlStringTable TableMess;
  private CtrlLangDocument LangDocument;
  /// <summary>
  /// Key under which Init loads and saves this dialog's settings.
  /// </summary>
  private String IName;
  public InitFile Init;
  private Sizer TheSizer;
  /// <summary>
  /// Scale factor passed to the Sizer and to every message box.
  /// </summary>
  private Single GrowRate;
  /// <summary>
  /// ArchivePack objects in display order, oldest DateCreate first; grid selection indexes into it.
  /// </summary>
  private ArrayList Items;
  private String BackDir;
  private String TheBuild;

  protected override void Dispose(Boolean disposing)
  {
    if (disposing && (this.components != null)){
      this.components.Dispose();}
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    ComponentResourceManager a = new ComponentResourceManager(typeof(FormBackupList));
    this.PushDelete = new Button();
    this.PanelSelect = new Panel();
    this.PanelPush = new Panel();
    this.PushCancel = new Button();
    this.PushOK = new Button();
    this.LabelCount = new Label();
    this.GridList = new CtrlLedger();
    this.TableMess = new CtrlStringTable();
    this.LangDocument = new CtrlLangDocument();
    this.PanelSelect.SuspendLayout();
    this.PanelPush.SuspendLayout();
    this.SuspendLayout();
    this.PushDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    this.PushDelete.Location = new Point(194, 4);
    this.PushDelete.Name = "PushDelete";
    this.PushDelete.Size = new Size(75, 23);
    this.PushDelete.TabIndex = 1;
    this.PushDelete.Text = "Delete";
    this.PushDelete.UseVisualStyleBackColor = true;
    this.PushDelete.Click += new EventHandler(this.PushDelete_Click);
    this.PanelSelect.Anchor = ((((AnchorStyles) AnchorStyles.Top) | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
    this.PanelSelect.Controls.Add(this.PanelPush);
    this.PanelSelect.Controls.Add(this.LabelCount);
    this.PanelSelect.Controls.Add(this.GridList);
    this.PanelSelect.Location = new Point(4, 4);
    this.PanelSelect.Name = "PanelSelect";
    this.PanelSelect.Size = new Size(190, 181);
    this.PanelSelect.TabIndex = 0;
    this.PanelPush.Anchor = AnchorStyles.Bottom;
    this.PanelPush.Controls.Add(this.PushCancel);
    this.PanelPush.Controls.Add(this.PushOK);
    this.PanelPush.Location = new Point(16, 156);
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
    this.LabelCount.Location = new Point(4, 137);
    this.LabelCount.Name = "LabelCount";
    this.LabelCount.Size = new Size(182, 16);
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
    this.GridList.Size = new Size(182, 129);
    this.GridList.TabIndex = 0;
    this.GridList.TabStop = false;
    this.GridList.TipActive = false;
    this.GridList.UseVisualStyleBackColor = false;
    this.GridList.DoubleClick += new EventHandler(this.GridList_DoubleClick);
    this.TableMess.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    this.TableMess.Location = new Point(212, 144);
    this.TableMess.Name = "TableMess";
    this.TableMess.Size = new Size(52, 16);
    this.TableMess.TabIndex = 2;
    this.TableMess.Table = new StringTable(a.GetString("TableMess.Table"));
    this.TableMess.TabStop = false;
    this.TableMess.Visible = false;
    this.LangDocument.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    this.LangDocument.Location = new Point(212, 164);
    this.LangDocument.Name = "LangDocument";
    this.LangDocument.Size = new Size(52, 16);
    this.LangDocument.TabIndex = 3;
    this.LangDocument.TabStop = false;
    this.LangDocument.Visible = false;
    this.AcceptButton = this.PushOK;
    this.AutoScaleMode = AutoScaleMode.None;
    this.CancelButton = this.PushCancel;
    this.ClientSize = new Size(272, 186);
    this.ControlBox = false;
    this.Controls.Add(this.LangDocument);
    this.Controls.Add(this.TableMess);
    this.Controls.Add(this.PushDelete);
    this.Controls.Add(this.PanelSelect);
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.MinimumSize = new Size(280, 180);
    this.Name = "FormBackupList";
    this.ShowIcon = false;
    this.ShowInTaskbar = false;
    this.StartPosition = FormStartPosition.Manual;
    this.Text = "Restore";
    this.Load += new EventHandler(this.FormBackupList_Load);
    this.FormClosing += new FormClosingEventHandler(this.FormBackupList_FormClosing);
    this.PanelSelect.ResumeLayout(false);
    this.PanelPush.ResumeLayout(false);
    base.ResumeLayout(false);
  }

    /// <summary>
    /// Only builds the controls and hands them to LangManager.PushControl; the fields the Load
    /// handler reads are set only by the other constructor.
    /// </summary>
    public FormBackupList(XmlElement e)
  {
    this.InitializeComponent();
    this.LangDocument.Add(new Type[]{ typeof (FormMessageBox) });
    LangManager.PushControl(e, this);
  }

    public FormBackupList(Single grow_rate, String b_dir, String the_build)
  {
    this.InitializeComponent();
    this.LangDocument.Add(new Type[]{ typeof (FormMessageBox) });
    this.IName = "FormBackupList.Init";
    this.Init = new InitFile();
    this.TheSizer = new Sizer(this);
    this.GrowRate = grow_rate;
    this.Items = new ArrayList();
    this.BackDir = b_dir;
    this.TheBuild = the_build;
  }
  /// <summary>
  /// Returns the archive at the grid's selected index, or null when SelectedY is -1 (nothing
  /// selected).
  /// </summary>
  public ArchivePack Selected
  {
    get
    {
      ArchivePack a = null;
      Int32 b = this.GridList.SelectedY;
      if (b != -1)
      {
        a = (ArchivePack) this.Items[b];
      }
      return a;
    }
  }

  private void FormBackupList_Load(Object sender, EventArgs e)
  {
    this.TheSizer.Update(this.GrowRate);
    this.TheSizer.FormMin(this.GrowRate);
    this.Init.FileLoad(this.IName);
    String a = this.Init.GetString("AutoSelect");
    this.Items.Clear();
    Int32 b;
    Int32 c;
    // An archive that fails to load is skipped silently by the empty catch, so unreadable files
    // simply don't appear.
    String[] d = Directory.GetFiles(this.BackDir, "*.NETRes");
    b = d.Length;
    c = 0;
    for (; c < b; ++ c)
    {
      try
      {
        ArchivePack f = new ArchivePack();
        f.Load(d[c]);
        if (String.Compare(f.List.ID, this.TheBuild, true) == 0)
        {
          this.Items.Add(f);
        }
      }
      catch
      {
      }
    }
    // Bubble sort by DateCreate, ascending; for example dates 3,1,2 become 1,3,2 after the first
    // pass and 1,2,3 after the second, so the newest ends last.
    b = this.Items.Count - 1;
    for (; b > 0; -- b)
    {
      c = 0;
      for (; c < b; ++ c)
      {
        ArchivePack g = (ArchivePack) this.Items[c];
        ArchivePack h = (ArchivePack) this.Items[c + 1];
        if (g.List.DateCreate > h.List.DateCreate)
        {
          this.Items[c] = h;
          this.Items[c + 1] = g;
        }
      }
    }
    this.ShowList(a);
    // Adds scrollbar sizes to the grid's column extent and up to eight row heights to find the
    // grid size needed for the list.
    Size i = new Size(SystemInformation.VerticalScrollBarWidth, SystemInformation.HorizontalScrollBarHeight);
    i.Width += this.GridList.GetXSize(0);
    Int32 j;
    for (j = 0; j < Math.Min(8, this.GridList.HeadingSize + this.Items.Count); ++ j)
    {
      i.Height += this.GridList.GetYSize(j + 1);
    }
    {
      Size k = Size.Empty;
      // Grows the form by the gap between needed and current grid size plus 4 pixels, never below
      // the old minimum; a grid 182 wide needing 250 on a 280 form gives 280+68+4 = 352.
      k.Width = Math.Max(this.MinimumSize.Width, this.Size.Width + (i.Width - this.GridList.Width) + 4);
      k.Height = Math.Max(this.MinimumSize.Height, this.Size.Height + (i.Height - this.GridList.Height) + 4);
      this.MinimumSize = k;
    }
    // Runs after MinimumSize is raised so saved bounds are applied against the new minimum.
    this.Init.FormLoad(this);
  }

  private void FormBackupList_FormClosing(Object sender, FormClosingEventArgs e)
  {
    if (! e.Cancel)
    {
      if (this.DialogResult == DialogResult.OK)
      {
        // Only an OK close stores the chosen file name; OK is enabled only when the list has rows
        // and a row was selected.
        this.Init.TokenSet("AutoSelect", Path.GetFileName(this.Selected.Name));
      }
      this.Init.FormSave(this);
      this.Init.FileSave(this.IName);
    }
  }

  private void GridList_DoubleClick(Object sender, EventArgs e)
  {
    Point a = Cursor.Position;
    Point b = this.GridList.PointToScreen(Point.Empty);
    // Converts the screen cursor position to grid-relative coordinates for HitTest, which returns
    // column f and row g.
    Int32 c = a.X - b.X;
    Int32 d = a.Y - b.Y;
    Int32 f = 0;
    Int32 g = 0;
    this.GridList.HitTest(c, d, ref f, ref g);
    // A row result of 0 is ignored, and a disabled OK (empty list) blocks the shortcut.
    if ((g != 0) && this.PushOK.Enabled)
    {
      this.PushOK.PerformClick();
    }
  }

  private void PushDelete_Click(Object sender, EventArgs e)
  {
    String a = String.Empty;
    String b = String.Empty;
    Int32 c = this.GridList.SelectedY;
    if (c != -1)
    {
      a = this.TableMess.Table["AskHeading"];
      b = this.TableMess.Table["AskDelete"];
      if (MyMessageBox.Show(this, b, a, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this.GrowRate, this.LangDocument.Document.DocumentElement) == DialogResult.Yes)
      {
        try
        {
          // The file is deleted before the item is removed, so if File.Delete throws, Items and
          // the grid stay unchanged.
          File.Delete(((ArchivePack) this.Items[c]).Name);
          this.Items.RemoveAt(c);
          // Redraws with no auto name, so the selection falls back to the first row.
          this.ShowList();
        }
        catch
        {
          a = this.TableMess.Table["ErrHeading"];
          b = this.TableMess.Table["ErrDeleteFail"];
          MyMessageBox.Show(this, b, a, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, this.GrowRate, this.LangDocument.Document.DocumentElement);
        }
      }
    }
    else
    {
      a = this.TableMess.Table["ErrHeading"];
      b = this.TableMess.Table["ErrSelect"];
      MyMessageBox.Show(this, b, a, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, this.GrowRate, this.LangDocument.Document.DocumentElement);
    }
  }

  private void ShowList()
  {
    this.ShowList(String.Empty);
  }

  /// <summary>
  /// Rebuilds the grid from Items; auto is a file name to select, compared case-insensitively, and
  /// row 0 is selected when nothing matches.
  /// </summary>
  private void ShowList(String auto)
  {
    // All buttons stay disabled during the rebuild; afterwards only Cancel is enabled if the list
    // is empty.
    this.PushDelete.Enabled = false;
    this.PushOK.Enabled = false;
    this.PushCancel.Enabled = false;
    this.GridList.Suspend();
    this.GridList.Reset();
    this.GridList.CanScrollV = true;
    this.GridList.CanScrollH = true;
    this.GridList.HotTracking = false;
    this.GridList.TipActive = false;
    this.GridList.Effects = true;
    this.GridList.AutoSelect = (LedgerAutoSelect) 1;
    Int32 a = this.Items.Count;
    if (a != 0)
    {
      this.GridList.HeadingSize = 1;
      this.GridList.FontName = this.GridList.Font.Name;
      // The heading uses 1.25 times the grid font, bold; with a 12-point font that gives size 15
      // and a heading row height of 15*120/100 = 18.
      this.GridList.FontSize = (Int32) (this.GridList.Font.Size * 1.25F);
      this.GridList.FontBold = true;
      this.GridList.FontItalic = false;
      this.GridList.FontUnder = false;
      this.GridList.YSize(1, this.GridList.FontSize * 120 / 100);
      this.GridList.CellAlignX = 0;
      this.GridList[1, 1] = this.TableMess.Table["GridDate"];
      this.GridList[2, 1] = this.TableMess.Table["GridDescription"];
      this.GridList.FontName = this.GridList.Font.Name;
      this.GridList.FontSize = (Int32) (this.GridList.Font.Size * 1.0F);
      this.GridList.FontBold = false;
      this.GridList.FontItalic = false;
      this.GridList.FontUnder = false;
      Int32 b;
      Int32 c = 0;
      for (b = 0; b < a; ++ b)
      {
        this.ShowFile(b);
        if (String.Compare(auto, Path.GetFileName(((ArchivePack) this.Items[b]).Name), true) == 0)
        {
          c = b;
        }
      }
      // Each column gets its automatic width plus one font size of padding.
      this.GridList.XSize(1, this.GridList.XAuto(1) + (Int32) (this.GridList.Font.Size * 1.0F));
      this.GridList.XSize(2, this.GridList.XAuto(2) + (Int32) (this.GridList.Font.Size * 1.0F));
      this.GridList.SelectedY = c;
    }
    this.GridList.Resume();
    this.LabelCount.Text = this.TableMess.Table["GridTotal"] + ": " + TextForm.SetInteger(a);
    if (a == 0)
    {
      this.PushCancel.Enabled = true;
      return;
    }
    this.PushDelete.Enabled = true;
    this.PushOK.Enabled = true;
    this.PushCancel.Enabled = true;
  }

  private void ShowFile(Int32 k)
  {
    ArchivePack a = (ArchivePack) this.Items[k];
    // Grid row for item k; with a one-row heading, item 0 lands on row 2.
    Int32 b = k + (this.GridList.HeadingSize + 1);
    this.GridList.YSize(b, this.GridList.FontSize * 120 / 100);
    this.GridList.CellAlignX = 0;
    // "G" gives the general date and long time in the current culture.
    this.GridList[1, b] = a.List.DateCreate.ToString("G");
    this.GridList[2, b] = a.List.Description;
  }
}
}
