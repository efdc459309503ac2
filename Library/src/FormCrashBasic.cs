/*
 * A dialog that shows two conflicting change histories side by side and lets the user choose which
 * to keep. It takes a CrashBasic, sets the radio buttons from its mode_resolve and fills the
 * ledger grid with entries from the first difference onwards. On closing, it writes the chosen
 * mode back into the same CrashBasic, which is how the caller receives the answer. Window settings
 * are loaded from and saved to a file under the assembly path. Clicking a View link opens
 * FormBasicLog on one full log, marked with the conflict index and colour.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library {
	/// <summary>
	/// Summary description for FormCrashBasic.
	/// </summary>
	public class FormCrashBasic : System.Windows.Forms.Form {
		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
		private float GrowRate;
		private CrashBasic TheCrash;
		private System.Windows.Forms.Button PushOK;
		private Library.CtrlLedger GridCrash;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Label LabelNote;
		private System.Windows.Forms.RadioButton RadioKeepOther;
		private System.Windows.Forms.RadioButton RadioKeepMy;
		private Library.CtrlLangDocument LangDocument;
		private Library.CtrlStringTable TableMess;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Leaves TheCrash, TheSizer and Init unset. It only adds the FormBasicLog type to
		/// LangDocument and passes e with this form to LangManager.PushControl.
		/// </summary>
		public FormCrashBasic(XmlElement e)
		{
			InitializeComponent();
			LangDocument.Add(new Type[]{typeof(FormBasicLog)});
			//
			LangManager.PushControl(e, this);
		}

		public FormCrashBasic(float grow_rate, CrashBasic the_crash)
		{
			InitializeComponent();
			LangDocument.Add(new Type[]{typeof(FormBasicLog)});
			AssemblyInfo AI = new AssemblyInfo();
			// Settings file path built from AI.RPath; Load reads it and FormClosing writes it
			// back.
			IName = AI.RPath + "FormCrashBasic.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
			TheCrash = the_crash;
			// When that log holds locked entries, the user may only keep the other changes, which
			// matches the KeepThat that Conflict has already set.
			if (!TheCrash.can_replace) RadioKeepMy.Enabled = false;
			PictureIcon.Image = SystemIcons.Question.ToBitmap();
		}

		private void FormCrashBasic_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);
			Init.FileLoad(IName);
			Init.FormLoad(this);
			// Modes other than KeepThis and KeepThat leave both buttons unchecked.
			switch (TheCrash.mode_resolve) {
				case CrashModeResolve.KeepThis : RadioKeepMy.Checked = true; break;
				case CrashModeResolve.KeepThat : RadioKeepOther.Checked = true; break;
			}
			Populate(GridCrash, TheCrash);
		}

		/// <summary>
		/// Copies the checked choice into TheCrash.mode_resolve, leaving the mode as it was if
		/// neither button is checked, and then saves the settings.
		/// </summary>
		private void FormCrashBasic_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (RadioKeepMy.Checked) TheCrash.mode_resolve = CrashModeResolve.KeepThis;
			if (RadioKeepOther.Checked) TheCrash.mode_resolve = CrashModeResolve.KeepThat;
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private void GridCrash_LinkClick(int x, int y, System.Windows.Forms.MouseButtons mouse_button)
		{
			// Cells (1,2) and (4,2) are the View links set in Populate. Only this log's viewer
			// receives the pending action and signature.
			if (x == 1 && y == 2) {
				FormBasicLog F =new FormBasicLog(GrowRate, TheCrash.this_log);
				LangManager.PullControl(LangDocument.Document.DocumentElement, F);
				F.Text = this.Text + " - " + TableMess.Table["GridThis"];
				F.Init.Parent = Init;
				F.CrashIndex = TheCrash.index;
				F.CrashColor = Crash.ColorThis;
				F.PendingAction = TheCrash.p_action;
				F.PendingSignature = TheCrash.p_signature;
				F.ShowDialog(this);
				F.Dispose();
			}
			if (x == 4 && y == 2) {
				FormBasicLog F =new FormBasicLog(GrowRate, TheCrash.that_log);
				LangManager.PullControl(LangDocument.Document.DocumentElement, F);
				F.Text = this.Text + " - " + TableMess.Table["GridThat"];
				F.Init.Parent = Init;
				F.CrashIndex = TheCrash.index;
				F.CrashColor = Crash.ColorThat;
				F.ShowDialog(this);
				F.Dispose();
			}
		}
		/// <summary>
		/// Rows 1 and 2 hold the captions and View links, row 3 the column headings, and entries
		/// start at row 4. Columns 1 to 3 show this log and columns 4 to 6 show that log.
		/// </summary>
		private void Populate(CtrlLedger grid, CrashBasic crash)
		{
			int y;
			//
			grid.Suspend();
			grid.Reset();
			grid.CanScrollH = true;
			grid.CanScrollV = true;
			grid.TipActive = true;
			grid.HeadingSize = 3;
			// Headings
			grid.CellAlignX = 0;
			grid.FontName = grid.Font.Name;
			grid.FontSize = (int)(grid.Font.Size * 1.00);
			grid.FontItalic = false;
			grid.FontBold = true;
			// This log headings
			grid.ColorOfText = Crash.ColorThis;
			grid[1, 3] = TableMess.Table["GridDate"];
			grid[2, 3] = TableMess.Table["GridAction"];
			grid[3, 3] = TableMess.Table["GridSignature"];
			// That log headings
			grid.ColorOfText = Crash.ColorThat;
			grid[4, 3] = TableMess.Table["GridDate"];
			grid[5, 3] = TableMess.Table["GridAction"];
			grid[6, 3] = TableMess.Table["GridSignature"];
			// All headings are full height
			grid.YSize(3, grid.YAuto(3));
			// Body
			grid.CellAlignX = 0;
			grid.FontName = grid.Font.Name;
			grid.FontSize = (int)(grid.Font.Size * 1.00);
			grid.FontItalic = false;
			grid.FontBold = false;
			// This body
			grid.ColorOfText = Crash.ColorThis;
			// Entries from the first difference onwards
			int count = crash.this_log.EntryCount;
			// Runs one step past the last entry so that a pending action, if there is one, appears
			// as an extra row. With HeadingSize 3 and index 2, entry 2 goes to row 4 and entry 3
			// to row 5.
			for (int i = crash.index; i <= count; ++i) {
				y = grid.HeadingSize + i - crash.index + 1;
				if (i == count) {
					// Optional pending entry
					if (crash.p_action.Length <= 0) {
						break;
					}
					grid[1, y] = TableMess.Table["GridNow"];
					grid[2, y] = TableMess.Table["GridPending"] + " " + TransAction(crash.p_action);
					grid[3, y] = crash.p_signature;
				} else {
					BasicLogEntry E = crash.this_log[i];
					grid[1, y] = TransDate(E.TheDate);
					grid[2, y] = TransAction(E.TheAction);
					grid[3, y] = E.TheSignature;
				}
				grid.YSize(y, grid.YAuto(y));
			}
			// Each column gets 16 units beyond its automatic width.
			grid.XSize(1, grid.XAuto(1) + 16);
			grid.XSize(2, grid.XAuto(2) + 16);
			grid.XSize(3, grid.XAuto(3) + 16);
			// That body
			grid.ColorOfText = Crash.ColorThat;
			// Entries from the first difference onwards
			count = crash.that_log.EntryCount;
			// Uses the same row formula as this log, so entries at the same position line up
			// across both sides.
			for (int i = crash.index; i < count; ++i) {
				y = grid.HeadingSize + i - crash.index + 1;
				BasicLogEntry E = crash.that_log[i];
				grid[4, y] = TransDate(E.TheDate);
				grid[5, y] = TransAction(E.TheAction);
				grid[6, y] = E.TheSignature;
				grid.YSize(y, grid.YAuto(y));
			}
			grid.XSize(4, grid.XAuto(4) + 16);
			grid.XSize(5, grid.XAuto(5) + 16);
			grid.XSize(6, grid.XAuto(6) + 16);
			// Caption row (1)
			grid.CellAlignX = 1;
			grid.FontName = grid.Font.Name;
			grid.FontSize = (int)(grid.Font.Size * 1.45);
			grid.FontItalic = false;
			grid.FontBold = true;
			// This
			grid.ColorOfText = Crash.ColorThis;
			grid[1, 1] = TableMess.Table["GridThis"];
			// That
			grid.ColorOfText = Crash.ColorThat;
			grid[4, 1] = TableMess.Table["GridThat"];
			// Load link (2)
			grid.FontName = grid.Font.Name;
			grid.FontSize = (int)(grid.Font.Size * 0.85);
			grid.FontItalic = true;
			grid.FontBold = false;
			grid.ColorOfText = System.Drawing.Color.FromKnownColor(KnownColor.ControlText);
			// This and that links
			grid.SetAsLink(1, 2, TableMess.Table["LinkView"]);
			grid.SetAsLink(4, 2, TableMess.Table["LinkView"]);
			// Caption and link sizes
			grid.YSize(1, grid.YAuto(1));
			grid.YSize(2, grid.YAuto(2));
			// Span caption
			grid.SetSpan(1, 1, new Size(3, 1));
			grid.SetSpan(1, 2, new Size(3, 1));
			grid.SetSpan(4, 1, new Size(3, 1));
			grid.SetSpan(4, 2, new Size(3, 1));
			grid.Resume();
		}
		/// <summary>
		/// Shows the date in the general short format "g" when it converts to a positive tick
		/// count; otherwise the stored text is shown unchanged.
		/// </summary>
		private string TransDate(string my_date)
		{
			string answer = my_date;
			DateTime dt = MyConvert.ToDateTime(my_date);
			if (dt.Ticks > 0) {
				answer = dt.ToString("g");
			}
			return answer;
		}
		/// <summary>
		/// Looks up a translated label under "Action" plus the action name, for example
		/// ActionWrite, and falls back to the raw action text when the table has no such key.
		/// </summary>
		private string TransAction(string my_action)
		{
			string answer = my_action;
			string temp = "Action"+my_action;
			if (TableMess.Table.Exists(temp)) answer = TableMess.Table[temp];
			return answer;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCrashBasic));
			this.PushOK = new System.Windows.Forms.Button();
			this.GridCrash = new Library.CtrlLedger();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.LabelNote = new System.Windows.Forms.Label();
			this.RadioKeepOther = new System.Windows.Forms.RadioButton();
			this.RadioKeepMy = new System.Windows.Forms.RadioButton();
			this.LangDocument = new Library.CtrlLangDocument();
			this.TableMess = new Library.CtrlStringTable();
			((System.ComponentModel.ISupportInitialize)(this.PictureIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// PushOK
			// 
			this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(260, 235);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 6;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			// 
			// GridCrash
			// 
			this.GridCrash.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.GridCrash.AutoSelect = Library.LedgerAutoSelect.Mouse;
			this.GridCrash.CanScrollH = true;
			this.GridCrash.CanScrollV = true;
			this.GridCrash.CellAlignX = 0;
			this.GridCrash.CellAlignY = 0;
			this.GridCrash.Effects = false;
			this.GridCrash.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GridCrash.FootnoteSize = 0;
			this.GridCrash.GridLines = Library.LedgerGridLines.None;
			this.GridCrash.HeadingSize = 0;
			this.GridCrash.HotTracking = false;
			this.GridCrash.Location = new System.Drawing.Point(4, 64);
			this.GridCrash.Name = "GridCrash";
			this.GridCrash.SelectedX = -1;
			this.GridCrash.SelectedY = -1;
			this.GridCrash.Size = new System.Drawing.Size(586, 167);
			this.GridCrash.TabIndex = 5;
			this.GridCrash.TabStop = false;
			this.GridCrash.TipActive = false;
			this.GridCrash.UseVisualStyleBackColor = false;
			this.GridCrash.LinkClick += new Library.EventLedgerLinkClick(this.GridCrash_LinkClick);
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(56, 16);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(156, 28);
			this.LabelMessage.TabIndex = 1;
			this.LabelMessage.Text = "Storage Conflict";
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(12, 12);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 7;
			this.PictureIcon.TabStop = false;
			// 
			// LabelNote
			// 
			this.LabelNote.Location = new System.Drawing.Point(212, 8);
			this.LabelNote.Name = "LabelNote";
			this.LabelNote.Size = new System.Drawing.Size(240, 52);
			this.LabelNote.TabIndex = 2;
			this.LabelNote.Text = "This record has been modified concurrently from another source (see details belo" +
				"w).  What would you like to do?";
			// 
			// RadioKeepOther
			// 
			this.RadioKeepOther.Location = new System.Drawing.Point(452, 32);
			this.RadioKeepOther.Name = "RadioKeepOther";
			this.RadioKeepOther.Size = new System.Drawing.Size(140, 20);
			this.RadioKeepOther.TabIndex = 4;
			this.RadioKeepOther.TabStop = true;
			this.RadioKeepOther.Text = "Keep other changes";
			this.RadioKeepOther.UseVisualStyleBackColor = true;
			// 
			// RadioKeepMy
			// 
			this.RadioKeepMy.Location = new System.Drawing.Point(452, 12);
			this.RadioKeepMy.Name = "RadioKeepMy";
			this.RadioKeepMy.Size = new System.Drawing.Size(140, 20);
			this.RadioKeepMy.TabIndex = 3;
			this.RadioKeepMy.TabStop = true;
			this.RadioKeepMy.Text = "Keep my changes";
			this.RadioKeepMy.UseVisualStyleBackColor = true;
			// 
			// LangDocument
			// 
			this.LangDocument.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.LangDocument.Location = new System.Drawing.Point(536, 240);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 8;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// TableMess
			// 
			this.TableMess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.TableMess.Location = new System.Drawing.Point(484, 240);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(48, 16);
			this.TableMess.TabIndex = 7;
			this.TableMess.Table = new Library.StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// FormCrashBasic
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(592, 262);
			this.ControlBox = false;
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.LangDocument);
			this.Controls.Add(this.RadioKeepOther);
			this.Controls.Add(this.RadioKeepMy);
			this.Controls.Add(this.LabelNote);
			this.Controls.Add(this.LabelMessage);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.GridCrash);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(600, 256);
			this.Name = "FormCrashBasic";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Collision";
			this.Load += new System.EventHandler(this.FormCrashBasic_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCrashBasic_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.PictureIcon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
