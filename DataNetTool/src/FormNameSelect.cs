/*
 * Shows a pick list of people and returns the id of the chosen one. The second constructor takes a
 * font scale and a list of tab-separated person records. On Load the form is scaled, its saved
 * size and position are restored, and ShowList fills the ledger grid. Each person's id goes into
 * column 1, which is given zero width, so IDPerson can read the selected row's hidden id. Closing
 * without a cancel writes the placement back under the same init name.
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
	/// Select a name.
	/// </summary>
	public class FormNameSelect : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel PanelPush;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private Library.CtrlStringTable TableMess;
		private Library.CtrlLedger GridList;

		/// <summary>
		/// The same key is used by FileLoad in Load and by FileSave in FormClosing, so the
		/// placement saved on close is the one restored next time.
		/// </summary>
		private string IName;
		public Library.InitFile Init;
		private Library.Sizer TheSizer;
		private float FontScale;
		/// <summary>
		/// Each item is a tab-separated string: field 0 is the id, 4 the name, 5 the sex flag, 6
		/// the birth date and 7 a fallback age.
		/// </summary>
		private ArrayList ListPerson;
		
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
		this.PanelPush = new System.Windows.Forms.Panel();
				this.PushCancel = new System.Windows.Forms.Button();
				this.PushOK = new System.Windows.Forms.Button();
				this.TableMess = new Library.CtrlStringTable();
				this.GridList = new Library.CtrlLedger();
				this.PanelPush.SuspendLayout();
				this.SuspendLayout();
				// 
				// PanelPush
				// 
				this.PanelPush.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
				this.PanelPush.Controls.Add(this.PushCancel);
				this.PanelPush.Controls.Add(this.PushOK);
				this.PanelPush.Location = new System.Drawing.Point(100, 180);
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
				this.TableMess.Location = new System.Drawing.Point(296, 184);
				this.TableMess.Name = "TableMess";
				this.TableMess.Size = new System.Drawing.Size(52, 16);
				this.TableMess.TabIndex = 2;
				this.TableMess.Table = new Library.StringTable("<StringTable><GridAge Text=\"Age\" /><GridDOB Text=\"Date of Birth\" /><GridName Text=" +
					"\"Name\" /><GridSex Text=\"Sex\" /><SexFemale Text=\"Female\" /><SexMale Text=\"Male\" /></StringTa" +
					"ble>");
				this.TableMess.TabStop = false;
				this.TableMess.Visible = false;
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
				this.GridList.Size = new System.Drawing.Size(344, 172);
				this.GridList.TabIndex = 0;
				this.GridList.TabStop = false;
				this.GridList.TipActive = false;
				this.GridList.UseVisualStyleBackColor = false;
				this.GridList.CellDoubleClick += new Library.EventLedgerDoubleClick(this.GridList_CellDoubleClick);
				// 
				// FormNameSelect
				// 
				this.AcceptButton = this.PushOK;
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
				this.CancelButton = this.PushCancel;
				this.ClientSize = new System.Drawing.Size(352, 206);
				this.ControlBox = false;
				this.Controls.Add(this.GridList);
				this.Controls.Add(this.PanelPush);
				this.Controls.Add(this.TableMess);
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.MinimumSize = new System.Drawing.Size(360, 200);
				this.Name = "FormNameSelect";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				this.Text = "Select a Name";
				this.Load += new System.EventHandler(this.FormNameSelect_Load);
				this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormNameSelect_FormClosing);
				this.PanelPush.ResumeLayout(false);
				this.ResumeLayout(false);

		}
		#endregion
		
		public FormNameSelect(System.Xml.XmlElement e)
		{
			InitializeComponent();
			Library.LangManager.PushControl(e, this);
		}
		
		public FormNameSelect(float font_scale, ArrayList list_person)
		{
			InitializeComponent();

			IName = "FormNameSelect.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			FontScale = font_scale;
			ListPerson = list_person;
		}

		public string IDPerson
		{
			get {
				string reply = String.Empty;
				
				if (GridList.Enabled) {
					int y = GridList.SelectedY;
					if (y != -1) {
						int x = 1;
						// SelectedY counts data rows from zero, while grid rows start at 1 under
						// the heading rows. With HeadingSize 1, SelectedY 0 maps to row 2. The
						// result is empty when the list was empty, which disables the grid, or
						// when nothing is selected.
						int row = y + (GridList.HeadingSize + 1);
						reply = GridList[x, row];
					}
				}
				return reply;
			}
		}

		//-------------------------------------------------------------------------------
		//					FormNameSelect:	event handler
		//-------------------------------------------------------------------------------

		private void FormNameSelect_Load(object sender, System.EventArgs e)
		{
			// Scaling and the saved placement are applied before the grid is filled.
			TheSizer.Update(FontScale);
			TheSizer.FormMin(FontScale);
			Init.FileLoad(IName);
			Init.FormLoad(this);
			ShowList();
		}
		
		private void FormNameSelect_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Placement is saved only when no other handler has cancelled the close.
			if (e.Cancel == false) {
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		private void GridList_CellDoubleClick(int x, int y)
		{
			// PushOK is disabled when the list is empty, so a double-click then does nothing.
			if (PushOK.Enabled) {
				PushOK.PerformClick();
			}
		}

		private void ShowList()
		{
			int i;
			string[] rec;
			
			// Reset clears earlier content, and all grid changes sit between Suspend and Resume.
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
			// The heading font is 1.25 times the base size, truncated to an integer, so 12 becomes
			// 15.
			GridList.FontSize = (int)(GridList.Font.Size * 1.25F);
			GridList.FontBold = true;
			GridList.FontItalic = false;
			GridList.FontUnder = false;
			
			// CellAlignX applies to the cells assigned after it, so it is set again before each
			// column that needs a different alignment.
			GridList.CellAlignX = 0;
			GridList[2,1] = TableMess.Table["GridName"];
			GridList[3,1] = TableMess.Table["GridSex"];
			GridList.CellAlignX = 1;
			GridList[4,1] = TableMess.Table["GridDOB"];
			GridList.CellAlignX = 2;
			GridList[5,1] = TableMess.Table["GridAge"];
			GridList.YSize(1,GridList.YAuto(1)); // Heading
			
			GridList.FontName = GridList.Font.Name;
			GridList.FontSize = (int)(GridList.Font.Size * 1.00F);
			GridList.FontBold = false;
			GridList.FontItalic = false;
			GridList.FontUnder = false;

			int	lines = ListPerson.Count;
			if (lines > 0) {
				GridList.Enabled = true;
				for (i = 0; i < lines; i++) {
					string result;
					string sex;
					string dob;
					string age_string;
					string birth;
					string death;
					DateTime d;
					int age;
					//
					result = (string)ListPerson[i];
					// Each record needs at least eight tab-separated fields, because indexes up to
					// 7 are read.
					rec = result.Split(new char[]{'\t'});
					
					int row = i + (GridList.HeadingSize + 1);
					GridList.CellAlignX = 0;
					GridList[1,row] = rec[0];
					GridList[2,row] = rec[4];
					sex = "Male";
					// Any nonzero flag gives Female and zero gives Male, and the label is looked
					// up as SexFemale or SexMale.
					if (MyConvert.ToInt32(rec[5]) != 0) {
						sex = "Female";
					}
					GridList[3,row] = TableMess.Table["Sex" + sex];

					dob = String.Empty;
					age_string = String.Empty;
					birth = rec[6];
					death = rec[7];
					// With a birth date, the age is computed from it and the date is shown in
					// short date format. Without one, field 7 is shown as the age and the date
					// cell stays blank.
					if (birth.Length > 0) {
						d = MyConvert.ToDateTime(birth);
						age = PersonAge.CalcAgeLast(d);
						dob = d.ToString("d");
						age_string = age.ToString();
					}
					else {
						age = MyConvert.ToInt32(death);
						age_string = age.ToString();
					}
					GridList.CellAlignX = 1;
					GridList[4,row] = dob;
					GridList.CellAlignX = 2;
					GridList[5,row] = age_string;
					GridList.YSize(row,GridList.YAuto(row));
				}
				// The first row is preselected so that OK returns an id straight away.
				GridList.SelectedY = 0;
				PushOK.Enabled = true;
			}
			else {
				GridList.Enabled = false;
				PushOK.Enabled = false;
			}

			// Column 1 gets zero width to hide the id. The other columns fit their content plus
			// one font size of padding, for example 12 extra for a 12-point font.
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
