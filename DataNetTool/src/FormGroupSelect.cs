/*
 * Shows a pick list of groups and returns the id of the chosen one. The second constructor takes a
 * font scale and tab-separated group records. On Load the form is scaled, its saved placement is
 * restored, and ShowList fills the grid. Each group's id goes into column 1, which has zero width,
 * and IDGroup reads it back for the selected row. A double-click acts as OK, and a close that is
 * not cancelled saves the placement under the same init name.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using Library;

namespace DataNetTool
{
	/// <summary>
	/// Select a group.
	/// </summary>
	public class FormGroupSelect : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private Library.CtrlLedger GridList;
		private System.Windows.Forms.Panel PanelPush;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private Library.CtrlStringTable TableMess;

		/// <summary>
		/// The same key is used for loading the placement in Load and saving it in FormClosing.
		/// </summary>
		private string IName;
		public Library.InitFile Init;
		private Library.Sizer TheSizer;
		private float FontScale;
		/// <summary>
		/// Each item is tab-separated: field 0 is the id, 1 the number, 2 the name, 3 the payer, 4
		/// a fallback payer, and 5 an XML fragment holding the member count.
		/// </summary>
		private ArrayList ListGroup;
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
		this.GridList = new Library.CtrlLedger();
				this.PanelPush = new System.Windows.Forms.Panel();
				this.PushCancel = new System.Windows.Forms.Button();
				this.PushOK = new System.Windows.Forms.Button();
				this.TableMess = new Library.CtrlStringTable();
				this.PanelPush.SuspendLayout();
				this.SuspendLayout();
				// 
				// GridList
				// 
				this.GridList.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
					| System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right;
				this.GridList.AutoSelect = Library.LedgerAutoSelect.All;
				this.GridList.CanScrollH = true;
				this.GridList.CanScrollV = true;
				this.GridList.CellAlignX = 0;
				this.GridList.CellAlignY = 0;
				this.GridList.Effects = false;
				this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
				this.GridList.FootnoteSize = 0;
				this.GridList.GridLines = Library.LedgerGridLines.All;
				this.GridList.HeadingSize = 0;
				this.GridList.HotTracking = false;
				this.GridList.Location = new System.Drawing.Point(4, 4);
				this.GridList.Name = "GridList";
				this.GridList.SelectedX = -1;
				this.GridList.SelectedY = -1;
				this.GridList.Size = new System.Drawing.Size(336, 168);
				this.GridList.TabIndex = 0;
				this.GridList.TabStop = false;
				this.GridList.TipActive = false;
				this.GridList.UseVisualStyleBackColor = false;
				this.GridList.CellDoubleClick += new Library.EventLedgerDoubleClick(this.GridList_CellDoubleClick);
				// 
				// PanelPush
				// 
				this.PanelPush.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
				this.PanelPush.Controls.Add(this.PushCancel);
				this.PanelPush.Controls.Add(this.PushOK);
				this.PanelPush.Location = new System.Drawing.Point(98, 176);
				this.PanelPush.Name = "PanelPush";
				this.PanelPush.Size = new System.Drawing.Size(152, 24);
				this.PanelPush.TabIndex = 1;
				// 
				// PushCancel
				// 
				this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.PushCancel.Location = new System.Drawing.Point(76, 0);
				this.PushCancel.Name = "PushCancel";
				this.PushCancel.Size = new System.Drawing.Size(73, 23);
				this.PushCancel.TabIndex = 1;
				this.PushCancel.Text = "Cancel";
				// 
				// PushOK
				// 
				this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.PushOK.Location = new System.Drawing.Point(0, 0);
				this.PushOK.Name = "PushOK";
				this.PushOK.Size = new System.Drawing.Size(73, 23);
				this.PushOK.TabIndex = 0;
				this.PushOK.Text = "OK";
				// 
				// TableMess
				// 
				this.TableMess.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
				this.TableMess.Location = new System.Drawing.Point(287, 180);
				this.TableMess.Name = "TableMess";
				this.TableMess.Size = new System.Drawing.Size(52, 16);
				this.TableMess.TabIndex = 2;
				this.TableMess.Table = new Library.StringTable("<StringTable><GridCount Text=\"Members\" /><GridName Text=\"Name\" /><GridNumber Tex" +
					"t=\"Number\" /><GridPayer Text=\"Payer\" /></StringTable>");
				this.TableMess.TabStop = false;
				this.TableMess.Visible = false;
				// 
				// FormGroupSelect
				// 
				this.AcceptButton = this.PushOK;
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
				this.CancelButton = this.PushCancel;
				this.ClientSize = new System.Drawing.Size(344, 202);
				this.ControlBox = false;
				this.Controls.Add(this.GridList);
				this.Controls.Add(this.PanelPush);
				this.Controls.Add(this.TableMess);
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.MinimumSize = new System.Drawing.Size(360, 200);
				this.Name = "FormGroupSelect";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				this.Text = "Select a Group";
				this.Load += new System.EventHandler(this.FormGroupSelect_Load);
				this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormGroupSelect_FormClosing);
				this.PanelPush.ResumeLayout(false);
				this.ResumeLayout(false);

		}
		#endregion
		
		public FormGroupSelect(System.Xml.XmlElement e)
		{
			InitializeComponent();
			Library.LangManager.PushControl(e, this);
		}
		
		public FormGroupSelect(float font_scale, ArrayList list_group)
		{
			InitializeComponent();

			IName = "FormGroupSelect.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			FontScale = font_scale;
			ListGroup = list_group;
		}

		public string IDGroup
		{
			get {
				string reply = String.Empty;
				
				if (GridList.Enabled) {
					int y = GridList.SelectedY;
					if (y != -1) {
						int x = 1;
						// SelectedY is zero-based over data rows, so with one heading row,
						// SelectedY 0 reads grid row 2. The result is empty if the grid is
						// disabled or nothing is selected.
						int row = y + (GridList.HeadingSize + 1);
						reply = GridList[x, row];
					}
				}
				return reply;
			}
		}

		//-------------------------------------------------------------------------------
		//					FormGroupSelect:	event handler
		//-------------------------------------------------------------------------------

		private void FormGroupSelect_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(FontScale);
			TheSizer.FormMin(FontScale);
			Init.FileLoad(IName);
			Init.FormLoad(this);
			ShowList();
		}
		
		private void FormGroupSelect_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Placement is saved only when the close has not been cancelled.
			if (e.Cancel == false) {
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		private void GridList_CellDoubleClick(int x, int y)
		{
			// OK is disabled for an empty list, so a double-click then has no effect.
			if (PushOK.Enabled) {
				PushOK.PerformClick();
			}
		}

		private void ShowList()
		{
			int i;
			string[] rec;
			
			GridList.Suspend();
			GridList.Reset();
			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = true;
			GridList.AutoSelect = LedgerAutoSelect.Row;
			GridList.HeadingSize = 1;
			GridList.FontName = GridList.Font.Name;
			// The heading uses a bold font 1.25 times the base size, truncated, so 12 becomes 15.
			GridList.FontSize = (int)(GridList.Font.Size * 1.25F);
			GridList.FontBold = true;
			GridList.FontItalic = false;
			GridList.FontUnder = false;
			
			GridList.CellAlignX = 0;
			GridList[2,1] = TableMess.Table["GridNumber"];
			GridList[3,1] = TableMess.Table["GridName"];
			GridList.CellAlignX = 1;
			GridList[4,1] = TableMess.Table["GridCount"];
			GridList.CellAlignX = 0;
			GridList[5,1] = TableMess.Table["GridPayer"];
			GridList.YSize(1,GridList.YAuto(1)); // Heading
			
			GridList.FontName = GridList.Font.Name;
			GridList.FontSize = (int)(GridList.Font.Size * 1.00F);
			GridList.FontBold = false;
			GridList.FontItalic = false;
			GridList.FontUnder = false;

			int	lines = ListGroup.Count;
			if (lines > 0) {
				GridList.Enabled = true;
				for (i = 0; i < lines; i++) {
					string result;
					string count;
					string s;
					XmlDocument doc;
					XmlElement list;
					XmlElement e;
					//
					result = (string)ListGroup[i];
					rec = result.Split(new char[]{'\t'});
					
					doc = new XmlDocument();
					// With no resolver, loading the fragment fetches no external resources.
					doc.XmlResolver = null;
					// A fragment that fails to parse is ignored. DocumentElement is then null and
					// the count cell stays blank.
					try {
						doc.LoadXml(rec[5]);
					}
					catch {}
					list = doc.DocumentElement;
					
					int row = i + (GridList.HeadingSize + 1);
					GridList.CellAlignX = 0;
					GridList[1,row] = rec[0];
					GridList[2,row] = rec[1];
					GridList[3,row] = rec[2];

					GridList.CellAlignX = 2;
					count = String.Empty;
					if (list != null) {
						e = list["Count"];
						if (e != null) {
							// The count is shown only when a Count element has a Total attribute,
							// and it is formatted through TextForm.SetInteger.
							if (e.HasAttribute("Total")) {
								count = TextForm.SetInteger(MyConvert.ToInt32(e.GetAttribute("Total")));
							}
						}
					}
					GridList[4,row] = count;
					GridList.CellAlignX = 0;
					// When the payer field is blank after trimming, field 4 is shown instead.
					s = rec[3].Trim();
					if (s.Length == 0) {
						s = rec[4].Trim();
					}
					GridList[5,row] = s;
					GridList.YSize(row,GridList.YAuto(row));
				}
				// The first row is preselected so that OK has an id to return.
				GridList.SelectedY = 0;
				PushOK.Enabled = true;
			}
			else {
				GridList.Enabled = false;
				PushOK.Enabled = false;
			}

			// The id column is hidden with zero width, and the others fit their content plus one
			// font size of padding.
			int space = GridList.FontSize;
			GridList.XSize(1, 0);
			GridList.XSize(2, GridList.XAuto(2) + space);
			GridList.XSize(3, GridList.XAuto(3) + space);
			GridList.XSize(4, GridList.XAuto(4) + space);
			GridList.XSize(5, GridList.XAuto(5) + space);
			GridList.Resume();
		}
	}
}
