/*
 * Lets the user pick which existing client record, if any, matches an imported one. Candidate
 * Packets are drawn into GridList as five-row blocks, each with a hidden key column, a check box,
 * a photo and two text lines. Every method that maps between a list index and grid rows uses the
 * same row formula. The check boxes behave as a single choice, and the caller reads Guid after
 * closing to get the chosen record's key.
 */
using System;
using System.Xml;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using Library;
using DataNetCommon;

namespace DataNetTool
{
	public class FormImpPersonExist : System.Windows.Forms.Form
	{
		#region FormImpPerson - Init
		////////////////////////////////////////////////////////////////////////////
		// controls
		////////////////////////////////////////////////////////////////////////////
		private string IName;
		public Library.InitFile Init;
		private Library.Sizer TheSizer;
		private float FontScale;
		private Packet DataPerson;
		/// <summary>
		/// Each entry is a Packet whose Tag holds the record key as a string. Entry n is drawn in
		/// grid block n.
		/// </summary>
		private ArrayList ListPerson;
		/// <summary>
		/// A counter rather than a flag. It is raised while SetSelect runs, so QueryCheck lets
		/// those changes through, and nested calls still return it to zero.
		/// </summary>
		private int lock_check;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LabelAsk;
		private System.Windows.Forms.Button PushYes;
		private System.Windows.Forms.Button PushNo;
		private System.Windows.Forms.Label LabelYes;
		private System.Windows.Forms.Label label1;
		private Library.CtrlLedger GridList;
		private Library.CtrlStringTable TableMess;
		public FormImpPersonExist(System.Xml.XmlElement e)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			LangManager.PushControl(e,this);
		}
		public FormImpPersonExist(
			float font_scale,
			Packet data_person,
			ArrayList list_person
			)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			IName = "FormImpPersonExist.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);

			FontScale = font_scale;
			DataPerson = data_person;
			ListPerson = list_person;
			lock_check = 0;
		}
		#endregion

		/// <summary>
		/// Returns the Tag of the first checked entry, or an empty string when no box is checked,
		/// as with an empty list.
		/// </summary>
		public string Guid { get {
				string guid = string.Empty;
				int index = GetSelect();
				if(index != -1)
				{
					guid = (string)((Packet)ListPerson[index]).Tag;
				}
				return guid;
		} }

		#region FormImpPersonExist - Window Controls
		////////////////////////////////////////////////////////////////////////////
		// window implementation
		////////////////////////////////////////////////////////////////////////////
		private void FormImpPersonExist_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(FontScale);
			TheSizer.FormMin(FontScale);
			Init.FileLoad(IName);
			Init.FormLoad(this);
			ShowList();
		}

		private void FormImpPersonExist_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private void GridList_CellClick(int x, int y, Rectangle cell_rectangle, Point mouse_offset, MouseButtons mouse_button)
		{
			// Inverts the block formula used in ShowList. With HeadingSize 1, block n starts at
			// row 5n+2, so a click on row 9 gives (9-2)/5 = 1. A row past the last block gives an
			// index that matches no entry, and SetSelect then clears every box.
			int index = (y-GridList.HeadingSize-1)/5;
			SetSelect(index);
		}

		/// <summary>
		/// Outside SetSelect, checking a box first clears all boxes and then allows the new check.
		/// A request to uncheck returns false, so the choice can move between boxes but the checked
		/// box cannot simply be cleared.
		/// </summary>
		private bool GridList_QueryCheck(int x, int y, bool check)
		{
			bool ok = true;
			if(lock_check == 0)
			{
				if(check)
				{
					SetSelect(-1);
				}
				else
				{
					ok = false;
				}
			}
			return ok;
		}
		private int GetSelect()
		{
			int index = -1;
			int top = ListPerson.Count;
			for(int loop=0;loop<top;loop++)
			{
				int y = GridList.HeadingSize+loop*5+1;
				// Block n keeps its check box two rows down, in column 2, matching ShowList.
				if(GridList.GetCheck(2,y+2))
				{
					index = loop;
					break;
				}
			}
			return index;
		}
		private void SetSelect(int index)
		{
			lock_check++;
			int top = ListPerson.Count;
			for(int loop=0;loop<top;loop++)
			{
				int y = GridList.HeadingSize+loop*5+1;
				GridList.SetCheck(2,y+2,loop==index);
			}
			lock_check--;
		}

		private void ShowList()
		{
			GridList.Suspend();
			GridList.Reset();

			GridList.CanScrollV = true;
			GridList.CanScrollH = true;
			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = false;
			GridList.FontName = GridList.Font.Name;
			// Heading text uses a bold font 1.35 times the grid font, truncated to an int, so a
			// 12-point font gives 16. The body font is reset further down.
			GridList.FontSize = (int)(GridList.Font.Size*1.35F);
			GridList.FontBold = true;
			GridList.FontItalic = false;
			GridList.FontUnder = false;

			GridList.CellAlignX = 0;
			GridList[3,1] = TableMess.Table["GridPhoto"];
			GridList[4,1] = TableMess.Table["GridInformation"];

			GridList.YSize(1,GridList.YAuto(1));
			// Set before the loop, because each block's first row is computed from HeadingSize.
			GridList.HeadingSize = 1;

			GridList.FontName = GridList.Font.Name;
			GridList.FontSize = (int)(GridList.Font.Size*1.0F);
			GridList.FontBold = false;
			GridList.FontItalic = false;
			GridList.FontUnder = false;

			string photo_default = TableMess.Table["BlankPhoto"];
			float scale_photo = FontScale*0.3F;

			int top = ListPerson.Count;
			int loop;
			for(loop=0;loop<top;loop++)
			{
				int y = GridList.HeadingSize+loop*5+1;

				Packet packet = (Packet)ListPerson[loop];

				GridList.CellAlignX = 0;
				GridList[1,y] = (string)packet.Tag;

				GridList.CellAlignX = 1;
				GridList.HasCheck(2,y+2,true);

				byte [] dib = packet.GetFile("ClientPhoto");
				Bitmap map = DataNetPhoto.MakeBitmap(dib,photo_default,scale_photo);
				GridList.SetImage(3,y,map);
				GridList.SetSpan(3,y,1,5);

				GridList.CellAlignX = 0;
				GridList[4,y] = packet.GetString("ClientNameReverse");

				string text_sex = string.Empty;
				if(packet.GetInt32("ClientSex")==0)
				{
					text_sex = TableMess.Table["GridSexMale"];
				}
				else
				{
					text_sex = TableMess.Table["GridSexFemale"];
				}

				string text_age_dob = string.Empty;
				if(packet.TestValue("ClientDOB"))
				{
					text_age_dob = TableMess.Table["GridAge"] + " " + packet.GetInt32("ClientAge") + ", " + TableMess.Table["GridDateBirth"] + " " + packet.GetDateTime("ClientDOB").ToString("d");
				}
				else
				{
					text_age_dob = TableMess.Table["GridAge"] + " " + packet.GetInt32("ClientAge");
				}
				GridList[4,y+1] = text_sex+", "+text_age_dob;

				for(int dy=0;dy<5;dy++)
				{
					// Each row in the block gets 120 percent of the body font size, which is 14
					// for a 12-point font in integer arithmetic.
					GridList.YSize(y+dy,GridList.FontSize*120/100);
				}
			}

			// Preselects the first match so Guid has a value if Yes is pressed straight away. With
			// an empty list no box is checked.
			SetSelect(0);

			int font_size = (int)(GridList.Font.Size*1.0F);
			// Column 1 holds the keys and gets zero width so they stay out of view. The other
			// columns get their automatic width plus one font size of padding.
			GridList.XSize(1,0);
			GridList.XSize(2,GridList.XAuto(2)+font_size);
			GridList.XSize(3,GridList.XAuto(3)+font_size);
			GridList.XSize(4,GridList.XAuto(4)+font_size);

			GridList.Resume();
		}
		#endregion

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
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImpPersonExist));
			this.LabelAsk = new System.Windows.Forms.Label();
			this.PushYes = new System.Windows.Forms.Button();
			this.PushNo = new System.Windows.Forms.Button();
			this.LabelYes = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.GridList = new Library.CtrlLedger();
			this.TableMess = new Library.CtrlStringTable();
			this.SuspendLayout();
			// 
			// LabelAsk
			// 
			this.LabelAsk.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelAsk.Location = new System.Drawing.Point(4, 4);
			this.LabelAsk.Name = "LabelAsk";
			this.LabelAsk.Size = new System.Drawing.Size(360, 28);
			this.LabelAsk.TabIndex = 0;
			this.LabelAsk.Text = "Does the client already exist?";
			// 
			// PushYes
			// 
			this.PushYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.PushYes.Location = new System.Drawing.Point(32, 36);
			this.PushYes.Name = "PushYes";
			this.PushYes.Size = new System.Drawing.Size(73, 23);
			this.PushYes.TabIndex = 1;
			this.PushYes.Text = "Yes";
			this.PushYes.UseVisualStyleBackColor = true;
			// 
			// PushNo
			// 
			this.PushNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.PushNo.Location = new System.Drawing.Point(32, 60);
			this.PushNo.Name = "PushNo";
			this.PushNo.Size = new System.Drawing.Size(73, 23);
			this.PushNo.TabIndex = 3;
			this.PushNo.Text = "No";
			this.PushNo.UseVisualStyleBackColor = true;
			// 
			// LabelYes
			// 
			this.LabelYes.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelYes.Location = new System.Drawing.Point(108, 40);
			this.LabelYes.Name = "LabelYes";
			this.LabelYes.Size = new System.Drawing.Size(200, 16);
			this.LabelYes.TabIndex = 2;
			this.LabelYes.Text = "Use the record selected below.";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(108, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Create a new record.";
			// 
			// GridList
			// 
			this.GridList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.GridList.AutoSelect = Library.LedgerAutoSelect.None;
			this.GridList.CanScrollH = true;
			this.GridList.CanScrollV = true;
			this.GridList.CellAlignX = 0;
			this.GridList.CellAlignY = 0;
			this.GridList.Effects = false;
			this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.GridList.FootnoteSize = 0;
			this.GridList.GridLines = Library.LedgerGridLines.None;
			this.GridList.HeadingSize = 0;
			this.GridList.HotTracking = false;
			this.GridList.Location = new System.Drawing.Point(4, 96);
			this.GridList.Name = "GridList";
			this.GridList.SelectedX = -1;
			this.GridList.SelectedY = -1;
			this.GridList.Size = new System.Drawing.Size(364, 216);
			this.GridList.TabIndex = 5;
			this.GridList.TabStop = false;
			this.GridList.TipActive = false;
			this.GridList.UseVisualStyleBackColor = false;
			this.GridList.CellClick += new Library.EventLedgerCellClick(this.GridList_CellClick);
			this.GridList.QueryCheck += new Library.EventLedgerQueryCheck(this.GridList_QueryCheck);
			// 
			// TableMess
			// 
			this.TableMess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.TableMess.Location = new System.Drawing.Point(312, 64);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 6;
			this.TableMess.Table = new Library.StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// FormImpPersonExist
			// 
			this.AcceptButton = this.PushYes;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushNo;
			this.ClientSize = new System.Drawing.Size(372, 314);
			this.ControlBox = false;
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.GridList);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.LabelYes);
			this.Controls.Add(this.PushNo);
			this.Controls.Add(this.PushYes);
			this.Controls.Add(this.LabelAsk);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(380, 308);
			this.Name = "FormImpPersonExist";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Possible Matches";
			this.Load += new System.EventHandler(this.FormImpPersonExist_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormImpPersonExist_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
