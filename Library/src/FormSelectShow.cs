/*
 * Shows a list of presentations in a grid and lets the user pick one. The constructor keeps the
 * show list. Load scales the form to the font scale, restores its placement and fills the grid
 * through DrawList. Closing with OK is refused until a row is selected, and placement is saved
 * only when the close goes ahead.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	public class FormSelectShow : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private Library.CtrlStringTable TableMess;
		private Library.CtrlLangDocument LangDocument;
		private System.Windows.Forms.Panel PanelPush;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private Library.CtrlLedger GridList;

		protected override void Dispose(bool disposing)
		{
			if (disposing &&(components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			TableMess = new Library.CtrlStringTable();
			LangDocument = new Library.CtrlLangDocument();
			PanelPush = new System.Windows.Forms.Panel();
			PushCancel = new System.Windows.Forms.Button();
			PushOK = new System.Windows.Forms.Button();
			GridList = new Library.CtrlLedger();
			PanelPush.SuspendLayout();
			SuspendLayout();
			// 
			// TableMess
			// 
			TableMess.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom|System.Windows.Forms.AnchorStyles.Right));
			TableMess.Location = new System.Drawing.Point(256, 212);
			TableMess.Name = "TableMess";
			TableMess.Size = new System.Drawing.Size(52, 16);
			TableMess.TabIndex = 1;
			TableMess.Table = new Library.StringTable("<StringTable><ErrHeading Text=\"Error\" /><ErrSelect Text=\"Select a presentation.\" /><GridPresent "+
				"Text=\"Presentation\" /></StringTable>");
			TableMess.TabStop = false;
			TableMess.Visible = false;
			// 
			// LangDocument
			// 
			LangDocument.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom|System.Windows.Forms.AnchorStyles.Right));
			LangDocument.Location = new System.Drawing.Point(256, 228);
			LangDocument.Name = "LangDocument";
			LangDocument.Size = new System.Drawing.Size(52, 16);
			LangDocument.TabIndex = 3;
			LangDocument.TabStop = false;
			LangDocument.Visible = false;
			// 
			// PanelPush
			// 
			PanelPush.Anchor =(System.Windows.Forms.AnchorStyles.Bottom);
			PanelPush.Controls.Add(PushCancel);
			PanelPush.Controls.Add(PushOK);
			PanelPush.Location = new System.Drawing.Point(80, 220);
			PanelPush.Name = "PanelPush";
			PanelPush.Size = new System.Drawing.Size(156, 24);
			PanelPush.TabIndex = 1;
			// 
			// PushCancel
			// 
			PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			PushCancel.Location = new System.Drawing.Point(80, 0);
			PushCancel.Name = "PushCancel";
			PushCancel.Size = new System.Drawing.Size(75, 23);
			PushCancel.TabIndex = 1;
			PushCancel.TabStop = false;
			PushCancel.Text = "Cancel";
			PushCancel.UseVisualStyleBackColor = true;
			// 
			// PushOK
			// 
			PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			PushOK.Location = new System.Drawing.Point(0, 0);
			PushOK.Name = "PushOK";
			PushOK.Size = new System.Drawing.Size(75, 23);
			PushOK.TabIndex = 0;
			PushOK.TabStop = false;
			PushOK.Text = "OK";
			PushOK.UseVisualStyleBackColor = true;
			// 
			// GridList
			// 
			GridList.Anchor =(System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			GridList.AutoSelect = Library.LedgerAutoSelect.None;
			GridList.CanScrollH = true;
			GridList.CanScrollV = true;
			GridList.CellAlignX = 0;
			GridList.CellAlignY = 0;
			GridList.Effects = false;
			GridList.FootnoteSize = 0;
			GridList.GridLines = Library.LedgerGridLines.None;
			GridList.HeadingSize = 0;
			GridList.HotTracking = false;
			GridList.Location = new System.Drawing.Point(4, 4);
			GridList.Name = "GridList";
			GridList.SelectedX = -1;
			GridList.SelectedY = -1;
			GridList.Size = new System.Drawing.Size(304, 204);
			GridList.TabIndex = 0;
			GridList.TabStop = false;
			GridList.TipActive = false;
			GridList.UseVisualStyleBackColor = false;
			// 
			// FormSelectShow
			// 
			AcceptButton = this.PushOK;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			CancelButton = this.PushCancel;
			ClientSize = new System.Drawing.Size(312, 246);
			ControlBox = false;
			Controls.Add(GridList);
			Controls.Add(TableMess);
			Controls.Add(LangDocument);
			Controls.Add(PanelPush);
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new System.Drawing.Size(320, 240);
			Name = "FormSelectShow";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Text = "Select a Presentation";
			Load += new System.EventHandler(this.FormSelectShow_Load);
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSelectShow_FormClosing);
			PanelPush.ResumeLayout(false);
			ResumeLayout(false);
		}

		public FormSelectShow(System.Xml.XmlElement e)
		{
			InitializeComponent();
			LangDocument.Add(typeof(FormMessageBox));
			LangManager.PushControl(e,this);
		}

		private readonly string IName;
		public InitFile Init;
		private Sizer TheSizer;

		private float FontScale;
		private ArrayList TheList;

		public FormSelectShow(float font_scale,ArrayList show_list)
		{
			InitializeComponent();
			LangDocument.Add(typeof(FormMessageBox));

			IName = "FormSelectShow.Init";
			Init = new InitFile();

			TheSizer = new Sizer(this);
			FontScale = font_scale;
			TheList = show_list;
		}

		private void FormSelectShow_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(FontScale);
			TheSizer.FormMin(FontScale);

			Init.FileLoad(IName);
			Init.FormLoad(this);
			DrawList();
		}

		private void FormSelectShow_FormClosing(object sender,
			System.Windows.Forms.FormClosingEventArgs e)
		{
			// Selected is -1 when no row is chosen; cancelling the close keeps the dialog open
			// after the message is shown.
			if ((DialogResult == DialogResult.OK) &&(Selected == -1))
			{
				string tm = TableMess.Table["ErrHeading"];
				string tc = TableMess.Table["ErrSelect"];
				MessageBox.Show(this,tc,tm,
					MessageBoxButtons.OK,MessageBoxIcon.Exclamation
					);
				e.Cancel = true;
			}

			// Skipped when the close was cancelled, so nothing is saved for a dialog that stays
			// open.
			if (!e.Cancel)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		/// <summary>
		/// Row 1 holds the heading at 1.25 times the grid font, truncated to an int, so 8.25 gives
		/// 10. Each item's title goes in row HeadingSize + 1 + i, so the first item sits in row 2.
		/// With an empty list OK is disabled and the dialog can only be cancelled.
		/// </summary>
		private void DrawList()
		{
			GridList.Reset();
			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;

			GridList.HeadingSize = 1;
			GridList.FontName = GridList.Font.Name;
			GridList.FontSize = (int)(GridList.Font.Size * 1.25f);
			GridList.FontBold = true;
			GridList.FontItalic = false;
			GridList.FontUnder = false;
			GridList.CellAlignX = 0;
			GridList[1,1] = TableMess.Table["GridPresent"];
			GridList.YSize(1,GridList.YAuto(1));

			int n = TheList.Count;
			if (n == 0)
			{
				PushOK.Enabled = false;
			}
			else
			{
				PushOK.Enabled = true;

				GridList.FontName = GridList.Font.Name;
				GridList.FontSize = (int)(GridList.Font.Size * 1.0f);
				GridList.FontBold = false;
				GridList.FontItalic = false;
				GridList.FontUnder = false;
				for (int i = 0;i < n;i++)
				{
					ShowItem item = (ShowItem)TheList[i];;

					int y = GridList.HeadingSize + 1 + i;
					GridList[1,y] = item.the_title;
					GridList.YSize(y,GridList.YAuto(y));
				}
				// Mouse selection is turned on only when there are items to pick.
				GridList.AutoSelect = LedgerAutoSelect.MouseSingle;
				GridList.SelectedY = -1;
			}

			// Column 1 is widened past its auto width by the current font size as a margin.
			int s = GridList.FontSize;
			GridList.XSize(1,s + GridList.XAuto(1));
		}

		public int Selected
		{
			get {return GridList.SelectedY;}
			set {GridList.SelectedY = value;}
		}
	}
}
