/*
 * Shows a Yes/No confirmation dialog filled from two TableBasic records: the agent's code and
 * name, and the client's photo, name, sex, birth date and age. The working constructor stores the
 * font scale and both tables. The Load handler then sizes the form, loads the saved window
 * settings under one key and fills the labels. FormClosing saves the settings back under the same
 * key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetTool
{
	public class FormConfirmPerson : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private GroupBox GroupAgent;
		private Label LabelAsk;
		private GroupBox GroupClient;
		private Label TextClientAge;
		private Label TextClientDOB;
		private Label TextClientSex;
		private Label TextClientName;
		private Label LabelClientAge;
		private Label LabelClientDOB;
		private Label LabelClientSex;
		private Label LabelClientName;
		public Label LabelClientPhoto;
		private CtrlStringTable TableMess;
		private Label TextAgentName;
		private Label LabelAgentName;
		private Label TextAgentCode;
		private Label LabelAgentCode;
		private Panel PanelPush;
		private Button PushNo;
		private Button PushYes;
		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
		private float FontScale;
		private TableBasic TableAgent;
		private TableBasic TableClient;
		
		//construction, destruction, initialization
		protected override void Dispose(bool disposing)
		// overrides dispose to clean up the component list
		{
			if(disposing)
			{
				Image photo = LabelClientPhoto.Image;
				LabelClientPhoto.Image = null;
				if(photo != null) photo.Dispose();
				if(components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}
		// designer section
		private void InitializeComponent()
		{
			GroupAgent = new System.Windows.Forms.GroupBox();
			TextAgentName = new System.Windows.Forms.Label();
			LabelAgentName = new System.Windows.Forms.Label();
			TextAgentCode = new System.Windows.Forms.Label();
			LabelAgentCode = new System.Windows.Forms.Label();
			LabelAsk = new System.Windows.Forms.Label();
			GroupClient = new System.Windows.Forms.GroupBox();
			TextClientAge = new System.Windows.Forms.Label();
			TextClientDOB = new System.Windows.Forms.Label();
			TextClientSex = new System.Windows.Forms.Label();
			TextClientName = new System.Windows.Forms.Label();
			LabelClientAge = new System.Windows.Forms.Label();
			LabelClientDOB = new System.Windows.Forms.Label();
			LabelClientSex = new System.Windows.Forms.Label();
			LabelClientName = new System.Windows.Forms.Label();
			LabelClientPhoto = new System.Windows.Forms.Label();
			TableMess = new CtrlStringTable();
			PanelPush = new System.Windows.Forms.Panel();
			PushNo = new System.Windows.Forms.Button();
			PushYes = new System.Windows.Forms.Button();
			GroupAgent.SuspendLayout();
			GroupClient.SuspendLayout();
			PanelPush.SuspendLayout();
			this.SuspendLayout();
			//
			//GroupAgent
			//
			GroupAgent.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)) | System.Windows.Forms.AnchorStyles.Right);
			GroupAgent.Controls.Add(TextAgentName);
			GroupAgent.Controls.Add(LabelAgentName);
			GroupAgent.Controls.Add(TextAgentCode);
			GroupAgent.Controls.Add(LabelAgentCode);
			GroupAgent.Location = new System.Drawing.Point(4, 8);
			GroupAgent.Name = "GroupAgent";
			GroupAgent.Size = new System.Drawing.Size(408, 68);
			GroupAgent.TabIndex = 0;
			GroupAgent.TabStop = false;
			GroupAgent.Text = "Agent";
			//
			//TextAgentName
			//
			TextAgentName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextAgentName.Location = new System.Drawing.Point(200, 40);
			TextAgentName.Name = "TextAgentName";
			TextAgentName.Size = new System.Drawing.Size(200, 20);
			TextAgentName.TabIndex = 3;
			TextAgentName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//LabelAgentName
			//
			LabelAgentName.Location = new System.Drawing.Point(96, 44);
			LabelAgentName.Name = "LabelAgentName";
			LabelAgentName.Size = new System.Drawing.Size(104, 16);
			LabelAgentName.TabIndex = 2;
			LabelAgentName.Text = "Name";
			//
			//TextAgentCode
			//
			TextAgentCode.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextAgentCode.Location = new System.Drawing.Point(200, 20);
			TextAgentCode.Name = "TextAgentCode";
			TextAgentCode.Size = new System.Drawing.Size(160, 20);
			TextAgentCode.TabIndex = 1;
			TextAgentCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//LabelAgentCode
			//
			LabelAgentCode.Location = new System.Drawing.Point(96, 24);
			LabelAgentCode.Name = "LabelAgentCode";
			LabelAgentCode.Size = new System.Drawing.Size(104, 16);
			LabelAgentCode.TabIndex = 0;
			LabelAgentCode.Text = "Code";
			//
			//LabelAsk
			//
			LabelAsk.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)) | System.Windows.Forms.AnchorStyles.Right);
			LabelAsk.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, (System.Drawing.FontStyle)(System.Drawing.FontStyle.Regular), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			LabelAsk.Location = new System.Drawing.Point(4, 220);
			LabelAsk.Name = "LabelAsk";
			LabelAsk.Size = new System.Drawing.Size(408, 24);
			LabelAsk.TabIndex = 2;
			LabelAsk.Text = "Continue?";
			LabelAsk.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			//GroupClient
			//
			GroupClient.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)) | System.Windows.Forms.AnchorStyles.Right);
			GroupClient.Controls.Add(TextClientAge);
			GroupClient.Controls.Add(TextClientDOB);
			GroupClient.Controls.Add(TextClientSex);
			GroupClient.Controls.Add(TextClientName);
			GroupClient.Controls.Add(LabelClientAge);
			GroupClient.Controls.Add(LabelClientDOB);
			GroupClient.Controls.Add(LabelClientSex);
			GroupClient.Controls.Add(LabelClientName);
			GroupClient.Controls.Add(LabelClientPhoto);
			GroupClient.Location = new System.Drawing.Point(4, 84);
			GroupClient.Name = "GroupClient";
			GroupClient.Size = new System.Drawing.Size(408, 128);
			GroupClient.TabIndex = 1;
			GroupClient.TabStop = false;
			GroupClient.Text = "Client";
			//
			//TextClientAge
			//
			TextClientAge.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextClientAge.Location = new System.Drawing.Point(200, 80);
			TextClientAge.Name = "TextClientAge";
			TextClientAge.Size = new System.Drawing.Size(32, 20);
			TextClientAge.TabIndex = 8;
			TextClientAge.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//TextClientDOB
			//
			TextClientDOB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextClientDOB.Location = new System.Drawing.Point(200, 60);
			TextClientDOB.Name = "TextClientDOB";
			TextClientDOB.Size = new System.Drawing.Size(92, 20);
			TextClientDOB.TabIndex = 6;
			TextClientDOB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//TextClientSex
			//
			TextClientSex.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextClientSex.Location = new System.Drawing.Point(200, 40);
			TextClientSex.Name = "TextClientSex";
			TextClientSex.Size = new System.Drawing.Size(92, 20);
			TextClientSex.TabIndex = 4;
			TextClientSex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//TextClientName
			//
			TextClientName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			TextClientName.Location = new System.Drawing.Point(200, 20);
			TextClientName.Name = "TextClientName";
			TextClientName.Size = new System.Drawing.Size(200, 20);
			TextClientName.TabIndex = 2;
			TextClientName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//LabelClientAge
			//
			LabelClientAge.Location = new System.Drawing.Point(96, 84);
			LabelClientAge.Name = "LabelClientAge";
			LabelClientAge.Size = new System.Drawing.Size(104, 16);
			LabelClientAge.TabIndex = 7;
			LabelClientAge.Text = "Age";
			//
			//LabelClientDOB
			//
			LabelClientDOB.Location = new System.Drawing.Point(96, 64);
			LabelClientDOB.Name = "LabelClientDOB";
			LabelClientDOB.Size = new System.Drawing.Size(104, 16);
			LabelClientDOB.TabIndex = 5;
			LabelClientDOB.Text = "Date of Birth";
			//
			//LabelClientSex
			//
			LabelClientSex.Location = new System.Drawing.Point(96, 44);
			LabelClientSex.Name = "LabelClientSex";
			LabelClientSex.Size = new System.Drawing.Size(104, 16);
			LabelClientSex.TabIndex = 3;
			LabelClientSex.Text = "Sex";
			//
			//LabelClientName
			//
			LabelClientName.Location = new System.Drawing.Point(96, 24);
			LabelClientName.Name = "LabelClientName";
			LabelClientName.Size = new System.Drawing.Size(104, 16);
			LabelClientName.TabIndex = 1;
			LabelClientName.Text = "Name";
			//
			//LabelClientPhoto
			//
			LabelClientPhoto.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			LabelClientPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, (System.Drawing.FontStyle)(System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			LabelClientPhoto.Location = new System.Drawing.Point(8, 20);
			LabelClientPhoto.Name = "LabelClientPhoto";
			LabelClientPhoto.Size = new System.Drawing.Size(80, 100);
			LabelClientPhoto.TabIndex = 0;
			LabelClientPhoto.Tag = "";
			LabelClientPhoto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			//TableMess
			//
			TableMess.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			TableMess.Location = new System.Drawing.Point(360, 252);
			TableMess.Name = "TableMess";
			TableMess.Size = new System.Drawing.Size(52, 16);
			TableMess.TabIndex = 4;
			TableMess.Table = new StringTable("<StringTable><BlankPhoto Text=\"Photo\" /><SexFemale Text=\"Female\" /><SexMale T" +
					"ext=\"Male\" /></StringTable>");
			TableMess.TabStop = false;
			TableMess.Visible = false;
			//
			//PanelPush
			//
			PanelPush.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			PanelPush.Controls.Add(PushNo);
			PanelPush.Controls.Add(PushYes);
			PanelPush.Location = new System.Drawing.Point(132, 248);
			PanelPush.Name = "PanelPush";
			PanelPush.Size = new System.Drawing.Size(152, 24);
			PanelPush.TabIndex = 3;
			//
			//PushNo
			//
			PushNo.DialogResult = System.Windows.Forms.DialogResult.No;
			PushNo.Location = new System.Drawing.Point(76, 0);
			PushNo.Name = "PushNo";
			PushNo.Size = new System.Drawing.Size(73, 23);
			PushNo.TabIndex = 1;
			PushNo.Text = "No";
			//
			//PushYes
			//
			PushYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			PushYes.Location = new System.Drawing.Point(0, 0);
			PushYes.Name = "PushYes";
			PushYes.Size = new System.Drawing.Size(73, 23);
			PushYes.TabIndex = 0;
			PushYes.Text = "Yes";
			//
			//FormConfirmPerson
			//
			this.AcceptButton = PushYes;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = PushNo;
			this.ClientSize = new System.Drawing.Size(418, 276);
			this.ControlBox = false;
			this.Controls.Add(PanelPush);
			this.Controls.Add(TableMess);
			this.Controls.Add(GroupAgent);
			this.Controls.Add(LabelAsk);
			this.Controls.Add(GroupClient);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConfirmPerson";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Confirmation";
			this.Load += new System.EventHandler(this.FormConfirmPerson_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormConfirmPerson_FormClosing);
			this.GroupAgent.ResumeLayout(false);
			this.GroupClient.ResumeLayout(false);
			this.PanelPush.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Builds the controls and passes them with the element to LangManager.PushControl; the
		/// settings, sizer and data fields stay unset here.
		/// </summary>
		public FormConfirmPerson(XmlElement e)
		{
			InitializeComponent();
			LangManager.PushControl(e, this);
		}
		public FormConfirmPerson(float font_scale, TableBasic t_agent, TableBasic t_client)
		{
			InitializeComponent();
			// The same key is used by Init.FileLoad in Load and Init.FileSave in FormClosing, so
			// the settings that are saved are the ones loaded next time.
			IName = "FormConfirmPerson.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			FontScale = font_scale;
			TableAgent = t_agent;
			TableClient = t_client;
		}
		private void FormConfirmPerson_Load(object sender, System.EventArgs e)
		{
			// initialize
			// size the form
			TheSizer.Update(FontScale);
			// Sizing runs before the saved settings are loaded and applied to the form.
			TheSizer.FormSize(FontScale);
			// load the data
			Init.FileLoad(IName);
			Init.FormLoad(this);
			TextAgentCode.Text = TableAgent["CompanyNumber"].GetString();
			TextAgentName.Text = TableAgent["Node"].GetString();
			// Any failure in reading, decoding or scaling the photo falls back to the BlankPhoto
			// text from TableMess ("Photo"); an empty string is sent to the same path by throwing.
			try
			{
				string photo = TableClient["Photo"].GetString();
				if (photo.Length > 0)
				{
					Bitmap bitmap_decode = Picture.FromBase64(photo);
					// Scales the decoded image to the label's current size, for example 80 by 100
					// as designed; the decoded original is disposed and only the scaled copy stays
					// on the label.
					Bitmap bitmap_scale = new Bitmap(bitmap_decode, LabelClientPhoto.Width, LabelClientPhoto.Height);
					LabelClientPhoto.Image = bitmap_scale;
					bitmap_decode.Dispose();
				}
				else
				{
					throw new Exception("Photo not found");
				}
			}
			catch
			{
				LabelClientPhoto.Text = TableMess.Table["BlankPhoto"];
			}
			TextClientName.Text = TableClient["Node"].GetString();
			string sex = "Male";
			// Any nonzero Sex value gives Female and zero gives Male; the word completes the
			// TableMess key, SexMale or SexFemale.
			if (TableClient["Sex"].GetInt64() != 0) sex = "Female";
			TextClientSex.Text = TableMess.Table["Sex" + sex];
			// If the record has a birth date, the age is computed from it and today's date;
			// otherwise the date stays blank and the stored Age is shown.
			if (TableClient["HasDOB"].GetInt64() != 0)
			{
				DateTime today = DateTime.Today;
				DateTime dob = TableClient["DateBirth"].GetDateTime();
				int age = PersonAge.CalcAgeLast(dob, today);
				TextClientDOB.Text = dob.ToString("d");
				TextClientAge.Text = age.ToString();
			}
			else
			{
				TextClientDOB.Text = string.Empty;
				TextClientAge.Text = TableClient["Age"].GetInt64().ToString();
			}
		}	
		private void FormConfirmPerson_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Settings are written only when no earlier handler has cancelled the close.
			if (e.Cancel == false)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}	
	}
}
