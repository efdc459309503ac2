/*
 * Shows a client and their contracts, and asks the user to confirm one of them. The main
 * constructor stores the agent table, the client table and the contract list. The Load handler
 * applies font scaling, restores saved form state from Init and fills the agent and client labels,
 * then ShowList builds the contract grid. ShowList puts each contract's MyGuid in a hidden first
 * column, and IDContract reads the selected row's guid back from it. IDDefault must be set before
 * Load runs if a row other than the first should be preselected.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;
using DataNetUtil;

namespace DataNetTool
{
	public class FormConfirmContract : System.Windows.Forms.Form
	{
		// EDIT
		private string RPath;
		private string	  IName;
		public	  InitFile Init;
		private   Sizer  TheSizer;
		private   float  FontScale;
		private TableBasic TableAgent;
		private TableBasic TableClient;
		private ArrayList  ListContract;
		//
		public	 string IDDefault;

		// FORM

		private System.Windows.Forms.GroupBox GroupContract;
		private System.Windows.Forms.Panel PanelPush;
		private System.Windows.Forms.Button PushNo;
		private System.Windows.Forms.Button PushYes;
		private Library.CtrlStringTable TableMess;
		private System.Windows.Forms.GroupBox GroupAgent;
		private System.Windows.Forms.Label TextAgentName;
		private System.Windows.Forms.Label LabelAgentName;
		private System.Windows.Forms.Label TextAgentCode;
		private System.Windows.Forms.Label LabelAgentCode;
		private System.Windows.Forms.Label LabelAsk;
		private System.Windows.Forms.GroupBox GroupClient;
		private System.Windows.Forms.Label TextClientAge;
		private System.Windows.Forms.Label TextClientDOB;
		private System.Windows.Forms.Label TextClientSex;
		private System.Windows.Forms.Label TextClientName;
		private System.Windows.Forms.Label LabelClientAge;
		private System.Windows.Forms.Label LabelClientDOB;
		private System.Windows.Forms.Label LabelClientSex;
		private System.Windows.Forms.Label LabelClientName;
		public System.Windows.Forms.Label LabelClientPhoto;
		private Library.CtrlLedger GridList;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only builds the controls and passes them with e to LangManager.PushControl; none of the
		/// working fields are set by this constructor.
		/// </summary>
		public FormConfirmContract(XmlElement e)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LangManager.PushControl(e, this);
		}

		public FormConfirmContract(string r_path, float font_scale, TableBasic t_agent, TableBasic t_client, ArrayList list_contract)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Initialize
			RPath = r_path;
			// The same key is given to Init.FileLoad in Load and to Init.FileSave in FormClosing,
			// so saved state is read back under one name.
			IName = "FormConfirmContract.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			FontScale = font_scale;
			TableAgent  = t_agent;
			TableClient = t_client;
			ListContract = list_contract;
			// No guid equals an empty id, so ShowList selects the first row unless the caller sets
			// this before Load.
			IDDefault = string.Empty;
		}

		public string IDContract
		{
			get
			{
				string res = string.Empty;

				// The grid is disabled only when the list is empty, so this returns empty in that
				// case.
				if (GridList.Enabled)
				{
					int y = GridList.SelectedY;
					if (y != -1)
					{
						// Column 1 is the zero-width column where ShowList stores each contract's
						// MyGuid.
						int x = 1;
						// SelectedY is a zero-based data index, and data starts below the heading
						// row: with HeadingSize 1, index 0 maps to grid row 2.
						int gy = y + (GridList.HeadingSize + 1);
						res = GridList[x, gy];
					}
				}

				return res;
			}
		}

		/////////
		// GUI //
		/////////

		private void FormFindConfirm_Load(object sender, System.EventArgs e)
		{
			// Font Scale
			TheSizer.Update(FontScale);

			// Min Size
			TheSizer.FormMin(FontScale);

			// Load Ini
			Init.FileLoad(IName);
			// The saved state is applied after the Sizer has scaled fonts and set the minimum
			// size.
			Init.FormLoad(this);

			// Agent
			TextAgentCode.Text = TableAgent["CompanyNumber"].GetString();
			TextAgentName.Text = TableAgent["Node"].GetString();

			// Client
			try
			{
				string photo = TableClient["Photo"].GetString();
				if (photo.Length > 0)
				{
					Bitmap bmp1 = Picture.FromBase64(photo);
					LabelClientPhoto.Image = new Bitmap(bmp1, LabelClientPhoto.Width, LabelClientPhoto.Height);
					// The scaled copy is a separate Bitmap, so the decoded original can be
					// disposed here.
					bmp1.Dispose();
				}
				else
				{
					// Thrown so that an empty photo and a decode failure both reach the catch,
					// which shows the BlankPhoto text.
					throw new Exception("Photo not found");
				}
			}
			catch
			{
				LabelClientPhoto.Text = TableMess.Table["BlankPhoto"];
			}

			TextClientName.Text = TableClient["Node"].GetString();

			string sex = "Male";
			// Any nonzero value counts as female; the message key becomes "SexMale" or
			// "SexFemale".
			if (TableClient["Sex"].GetInt64() != 0)
			{
				sex = "Female";
			}
			TextClientSex.Text = TableMess.Table["Sex" + sex];


			// With a birth date, the age is computed against today. Otherwise the stored Age is
			// shown and the date-of-birth label is left blank.
			if (TableClient["HasDOB"].GetInt64() != 0L)
			{
				DateTime today = DateTime.Today;
				DateTime dt = TableClient["DateBirth"].GetDateTime();
				int age = PersonAge.CalcAgeLast(dt, today);
				TextClientDOB.Text = dt.ToString("d");
				TextClientAge.Text = age.ToString();
			}
			else
			{
				TextClientDOB.Text = string.Empty;
				TextClientAge.Text = TableClient["Age"].GetInt64().ToString();
			}

			// Grid
			ShowList(IDDefault);
		}

		private void FormFindConfirm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Form state is saved only when the close has not been cancelled.
			if (!e.Cancel)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

		private void GridList_CellDoubleClick(int x, int y)
		{
			// Yes is enabled only when contracts are listed, so a double-click on an empty grid
			// does nothing.
			if (PushYes.Enabled)
			{
				PushYes.PerformClick();
			}
		}

		//////////
		// Grid //
		//////////

		private void ShowList(string id)
		{
			GridList.Suspend();
			GridList.Reset();

			GridList.CanScrollV = true;
			GridList.CanScrollH = true;

			GridList.HotTracking = false;
			GridList.TipActive = false;
			GridList.Effects = true;
			GridList.AutoSelect = LedgerAutoSelect.Data;

			// The font is set to bold at 1.25 times the base size before the headings are written,
			// then reset before the data rows. For example, size 12 becomes (int)15.0 = 15.
			GridList.HeadingSize = 1;
			GridList.FontName  = GridList.Font.Name;
			GridList.FontSize  = (int)(GridList.Font.Size * 1.25F);
			GridList.FontBold  = true;
			GridList.FontItalic = false;
			GridList.FontUnder  = false;
			GridList.CellAlignX = 0;

			GridList[2, 1] = TableMess.Table["GridNumber"];
			GridList[3, 1] = TableMess.Table["GridProduct"];
			GridList[4, 1] = TableMess.Table["GridStatus"];

			GridList.YSize(1, GridList.YAuto(1));

			GridList.FontName  = GridList.Font.Name;
			GridList.FontSize  = (int)(GridList.Font.Size);
			GridList.FontBold  = false;
			GridList.FontItalic = false;
			GridList.FontUnder  = false;

			int DefaultIndex = 0;
			int listsize = ListContract.Count;
			if (listsize > 0)
			{
				GridList.Enabled = true;

				for (int i=0; i<listsize; i++)
				{
					TableBasic tb = (TableBasic)ListContract[i];
					string tbtype = tb["Type"].GetString();
					// Contract index i goes to grid row i + 2; for example, index 3 goes to row 5.
					int y = i + (GridList.HeadingSize + 1);
					GridList.CellAlignX = 0;
					GridList[1, y] = tb.MyGuid;
					GridList[2, y] = tb["PolicyNumber"].GetString();
					GridList[3, y] = tb["ProductName"].GetString();
					string statusid = DataNetUtil.UtilityContract.GetStatus(RPath, tb).ToString();
					GridList[4, y] = TableMess.Table["Status" + statusid];

					// The guid match ignores case. If several rows match, the last one wins. If
					// none match, the default stays at index 0.
					if (string.Compare(id, tb.MyGuid, true) == 0)
					{
						DefaultIndex = i;
					}

					GridList.YSize(y, GridList.YAuto(y));
				}

				// This takes the zero-based data index, which IDContract converts back to a grid
				// row.
				GridList.SelectedY = DefaultIndex;

				PushYes.Enabled = true;
			}
			else
			{
                // Leaves only No available, and IDContract returns empty.
                GridList.Enabled = false;
				PushYes.Enabled = false;
			}

			// The padding equals the data font size, for example 12 for a 12-point grid font.
			int pad = GridList.FontSize;
			// A width of zero hides the guids while IDContract can still read them.
			GridList.XSize(1, 0); // Hide GUIDs
			GridList.XSize(2, GridList.XAuto(2) + pad);
			GridList.XSize(3, GridList.XAuto(3) + pad);
			GridList.XSize(4, GridList.XAuto(4) + pad);

			GridList.Resume();
		}

		/////////////
		// Windows //
		/////////////

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && LabelClientPhoto != null && LabelClientPhoto.Image != null)
			{
				Image img = LabelClientPhoto.Image;
				LabelClientPhoto.Image = null;
				img.Dispose();
			}
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(FormConfirmContract));
			this.GroupContract = new System.Windows.Forms.GroupBox();
			this.GridList = new Library.CtrlLedger();
			this.PanelPush = new System.Windows.Forms.Panel();
			this.PushNo = new System.Windows.Forms.Button();
			this.PushYes = new System.Windows.Forms.Button();
			this.TableMess = new Library.CtrlStringTable();
			this.GroupAgent = new System.Windows.Forms.GroupBox();
			this.TextAgentName = new System.Windows.Forms.Label();
			this.LabelAgentName = new System.Windows.Forms.Label();
			this.TextAgentCode = new System.Windows.Forms.Label();
			this.LabelAgentCode = new System.Windows.Forms.Label();
			this.LabelAsk = new System.Windows.Forms.Label();
			this.GroupClient = new System.Windows.Forms.GroupBox();
			this.TextClientAge = new System.Windows.Forms.Label();
			this.TextClientDOB = new System.Windows.Forms.Label();
			this.TextClientSex = new System.Windows.Forms.Label();
			this.TextClientName = new System.Windows.Forms.Label();
			this.LabelClientAge = new System.Windows.Forms.Label();
			this.LabelClientDOB = new System.Windows.Forms.Label();
			this.LabelClientSex = new System.Windows.Forms.Label();
			this.LabelClientName = new System.Windows.Forms.Label();
			this.LabelClientPhoto = new System.Windows.Forms.Label();
			this.GroupContract.SuspendLayout();
			this.PanelPush.SuspendLayout();
			this.GroupAgent.SuspendLayout();
			this.GroupClient.SuspendLayout();
			this.SuspendLayout();
			// 
			// GroupContract
			// 
			this.GroupContract.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.GroupContract.Controls.Add(this.GridList);
			this.GroupContract.Location = new System.Drawing.Point(4, 220);
			this.GroupContract.Name = "GroupContract";
			this.GroupContract.Size = new System.Drawing.Size(408, 144);
			this.GroupContract.TabIndex = 2;
			this.GroupContract.TabStop = false;
			this.GroupContract.Text = "Contract";
			// 
			// GridList
			// 
			this.GridList.Anchor=((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.GridList.AutoSelect=Library.LedgerAutoSelect.X;
			this.GridList.CanScrollH=true;
			this.GridList.CanScrollV=true;
			this.GridList.CellAlignX=0;
			this.GridList.CellAlignY=0;
			this.GridList.Effects=false;
			this.GridList.Font=new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.GridList.FootnoteSize=0;
			this.GridList.GridLines=Library.LedgerGridLines.None;
			this.GridList.HeadingSize=0;
			this.GridList.HotTracking=false;
			this.GridList.Location = new System.Drawing.Point(8, 20);
			this.GridList.Name = "GridList";
			this.GridList.SelectedX=-1;
			this.GridList.SelectedY=-1;
			this.GridList.Size = new System.Drawing.Size(396, 120);
			this.GridList.TabIndex = 0;
			this.GridList.TabStop = false;
			this.GridList.TipActive=false;
			this.GridList.UseVisualStyleBackColor=false;
			this.GridList.CellDoubleClick+=new Library.EventLedgerDoubleClick(this.GridList_CellDoubleClick);
			// 
			// PanelPush
			// 
			this.PanelPush.Anchor=System.Windows.Forms.AnchorStyles.Bottom;
			this.PanelPush.Controls.Add(this.PushNo);
			this.PanelPush.Controls.Add(this.PushYes);
			this.PanelPush.Location = new System.Drawing.Point(132, 398);
			this.PanelPush.Name = "PanelPush";
			this.PanelPush.Size = new System.Drawing.Size(152, 24);
			this.PanelPush.TabIndex = 4;
			// 
			// PushNo
			// 
			this.PushNo.DialogResult=System.Windows.Forms.DialogResult.No;
			this.PushNo.Location = new System.Drawing.Point(76, 0);
			this.PushNo.Name = "PushNo";
			this.PushNo.Size = new System.Drawing.Size(73, 23);
			this.PushNo.TabIndex = 1;
			this.PushNo.Text = "No";
			// 
			// PushYes
			// 
			this.PushYes.DialogResult=System.Windows.Forms.DialogResult.Yes;
			this.PushYes.Location = new System.Drawing.Point(0, 0);
			this.PushYes.Name = "PushYes";
			this.PushYes.Size = new System.Drawing.Size(73, 23);
			this.PushYes.TabIndex = 0;
			this.PushYes.Text = "Yes";
			// 
			// TableMess
			// 
			this.TableMess.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.TableMess.Location = new System.Drawing.Point(356, 404);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.Table=new Library.StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.TabIndex = 5;
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// GroupAgent
			// 
			this.GroupAgent.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.GroupAgent.Controls.Add(this.TextAgentName);
			this.GroupAgent.Controls.Add(this.LabelAgentName);
			this.GroupAgent.Controls.Add(this.TextAgentCode);
			this.GroupAgent.Controls.Add(this.LabelAgentCode);
			this.GroupAgent.Location = new System.Drawing.Point(4, 8);
			this.GroupAgent.Name = "GroupAgent";
			this.GroupAgent.Size = new System.Drawing.Size(408, 68);
			this.GroupAgent.TabIndex = 0;
			this.GroupAgent.TabStop = false;
			this.GroupAgent.Text = "Agent";
			// 
			// TextAgentName
			// 
			this.TextAgentName.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextAgentName.Location = new System.Drawing.Point(200, 40);
			this.TextAgentName.Name = "TextAgentName";
			this.TextAgentName.Size = new System.Drawing.Size(200, 20);
			this.TextAgentName.TabIndex = 3;
			this.TextAgentName.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelAgentName
			// 
			this.LabelAgentName.Location = new System.Drawing.Point(96, 44);
			this.LabelAgentName.Name = "LabelAgentName";
			this.LabelAgentName.Size = new System.Drawing.Size(104, 16);
			this.LabelAgentName.TabIndex = 2;
			this.LabelAgentName.Text = "Name";
			// 
			// TextAgentCode
			// 
			this.TextAgentCode.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextAgentCode.Location = new System.Drawing.Point(200, 20);
			this.TextAgentCode.Name = "TextAgentCode";
			this.TextAgentCode.Size = new System.Drawing.Size(160, 20);
			this.TextAgentCode.TabIndex = 1;
			this.TextAgentCode.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelAgentCode
			// 
			this.LabelAgentCode.Location = new System.Drawing.Point(96, 24);
			this.LabelAgentCode.Name = "LabelAgentCode";
			this.LabelAgentCode.Size = new System.Drawing.Size(104, 16);
			this.LabelAgentCode.TabIndex = 0;
			this.LabelAgentCode.Text = "Code";
			// 
			// LabelAsk
			// 
			this.LabelAsk.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.LabelAsk.Font=new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelAsk.Location = new System.Drawing.Point(4, 370);
			this.LabelAsk.Name = "LabelAsk";
			this.LabelAsk.Size = new System.Drawing.Size(408, 24);
			this.LabelAsk.TabIndex = 3;
			this.LabelAsk.Text = "Continue?";
			this.LabelAsk.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// GroupClient
			// 
			this.GroupClient.Anchor=((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.GroupClient.Controls.Add(this.TextClientAge);
			this.GroupClient.Controls.Add(this.TextClientDOB);
			this.GroupClient.Controls.Add(this.TextClientSex);
			this.GroupClient.Controls.Add(this.TextClientName);
			this.GroupClient.Controls.Add(this.LabelClientAge);
			this.GroupClient.Controls.Add(this.LabelClientDOB);
			this.GroupClient.Controls.Add(this.LabelClientSex);
			this.GroupClient.Controls.Add(this.LabelClientName);
			this.GroupClient.Controls.Add(this.LabelClientPhoto);
			this.GroupClient.Location = new System.Drawing.Point(4, 84);
			this.GroupClient.Name = "GroupClient";
			this.GroupClient.Size = new System.Drawing.Size(408, 128);
			this.GroupClient.TabIndex = 1;
			this.GroupClient.TabStop = false;
			this.GroupClient.Text = "Client";
			// 
			// TextClientAge
			// 
			this.TextClientAge.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientAge.Location = new System.Drawing.Point(200, 80);
			this.TextClientAge.Name = "TextClientAge";
			this.TextClientAge.Size = new System.Drawing.Size(32, 20);
			this.TextClientAge.TabIndex = 8;
			this.TextClientAge.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientDOB
			// 
			this.TextClientDOB.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientDOB.Location = new System.Drawing.Point(200, 60);
			this.TextClientDOB.Name = "TextClientDOB";
			this.TextClientDOB.Size = new System.Drawing.Size(92, 20);
			this.TextClientDOB.TabIndex = 6;
			this.TextClientDOB.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientSex
			// 
			this.TextClientSex.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientSex.Location = new System.Drawing.Point(200, 40);
			this.TextClientSex.Name = "TextClientSex";
			this.TextClientSex.Size = new System.Drawing.Size(92, 20);
			this.TextClientSex.TabIndex = 4;
			this.TextClientSex.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientName
			// 
			this.TextClientName.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientName.Location = new System.Drawing.Point(200, 20);
			this.TextClientName.Name = "TextClientName";
			this.TextClientName.Size = new System.Drawing.Size(200, 20);
			this.TextClientName.TabIndex = 2;
			this.TextClientName.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelClientAge
			// 
			this.LabelClientAge.Location = new System.Drawing.Point(96, 84);
			this.LabelClientAge.Name = "LabelClientAge";
			this.LabelClientAge.Size = new System.Drawing.Size(104, 16);
			this.LabelClientAge.TabIndex = 7;
			this.LabelClientAge.Text = "Age";
			// 
			// LabelClientDOB
			// 
			this.LabelClientDOB.Location = new System.Drawing.Point(96, 64);
			this.LabelClientDOB.Name = "LabelClientDOB";
			this.LabelClientDOB.Size = new System.Drawing.Size(104, 16);
			this.LabelClientDOB.TabIndex = 5;
			this.LabelClientDOB.Text = "Date of Birth";
			// 
			// LabelClientSex
			// 
			this.LabelClientSex.Location = new System.Drawing.Point(96, 44);
			this.LabelClientSex.Name = "LabelClientSex";
			this.LabelClientSex.Size = new System.Drawing.Size(104, 16);
			this.LabelClientSex.TabIndex = 3;
			this.LabelClientSex.Text = "Sex";
			// 
			// LabelClientName
			// 
			this.LabelClientName.Location = new System.Drawing.Point(96, 24);
			this.LabelClientName.Name = "LabelClientName";
			this.LabelClientName.Size = new System.Drawing.Size(104, 16);
			this.LabelClientName.TabIndex = 1;
			this.LabelClientName.Text = "Name";
			// 
			// LabelClientPhoto
			// 
			this.LabelClientPhoto.BorderStyle=System.Windows.Forms.BorderStyle.Fixed3D;
			this.LabelClientPhoto.Font=new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelClientPhoto.Location = new System.Drawing.Point(8, 20);
			this.LabelClientPhoto.Name = "LabelClientPhoto";
			this.LabelClientPhoto.Size = new System.Drawing.Size(80, 100);
			this.LabelClientPhoto.TabIndex = 0;
			this.LabelClientPhoto.Tag = "";
			this.LabelClientPhoto.TextAlign=System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormConfirmContract
			// 
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(416, 426);
			this.ControlBox = false;
			this.Controls.Add(this.PanelPush);
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.GroupAgent);
			this.Controls.Add(this.LabelAsk);
			this.Controls.Add(this.GroupClient);
			this.Controls.Add(this.GroupContract);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(424, 420);
			this.Name = "FormConfirmContract";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Confirmation";
			this.Load+=new System.EventHandler(this.FormFindConfirm_Load);
			this.FormClosing+=new System.Windows.Forms.FormClosingEventHandler(this.FormFindConfirm_FormClosing);
			this.GroupContract.ResumeLayout(false);
			this.PanelPush.ResumeLayout(false);
			this.GroupAgent.ResumeLayout(false);
			this.GroupClient.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
