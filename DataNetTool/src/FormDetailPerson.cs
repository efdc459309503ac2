/*
 * Shows one agent and one client side by side in a fixed dialog. The Init constructor only stores
 * the font scale and the two TableBasic records. All reading happens in the Load handler, which
 * sizes the form, restores what was saved under IName, and then fills the labels from named
 * columns. A close that is not cancelled writes back under the same IName, so Load and FormClosing
 * must keep using one key.
 */
using System;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;
using DataNetCommon;

////////////////////////////////////////////////////////////////////////////////

namespace DataNetTool
{
	public class FormDetailPerson : System.Windows.Forms.Form
	{




		////////////////////////////////////////////////////////////////////////////
		// controls
		////////////////////////////////////////////////////////////////////////////
		private string IName;
		/// <summary>
		/// Only the table constructor assigns Init, IName and TheSizer. It is public, so callers
		/// can reach the same InitFile that Load fills and FormClosing saves.
		/// </summary>
		public Library.InitFile Init;
		private Library.Sizer TheSizer;
		/// <summary>
		/// Set once by the table constructor and passed to both TheSizer calls at the start of
		/// FormDetailPerson_Load.
		/// </summary>
		private float FontScale;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox GroupAgent;
		private System.Windows.Forms.GroupBox GroupClient;
		private System.Windows.Forms.Label TextClientAge;
		private System.Windows.Forms.Label TextClientDOB;
		private System.Windows.Forms.Label TextClientSex;
		private System.Windows.Forms.Label TextClientName;
		private System.Windows.Forms.Label LabelClientAge;
		private System.Windows.Forms.Label LabelClientDOB;
		private System.Windows.Forms.Label LabelClientSex;
		private System.Windows.Forms.Label LabelClientName;
		/// <summary>
		/// Its Image is replaced by a resized copy in Load and disposed in Dispose. When no photo
		/// is available, its italic centred Text shows the BlankPhoto string instead.
		/// </summary>
		public System.Windows.Forms.Label LabelClientPhoto;
		/// <summary>
		/// Hidden control whose string table supplies the BlankPhoto, SexMale and SexFemale texts
		/// that Load looks up by key.
		/// </summary>
		private Library.CtrlStringTable TableMess;
		private System.Windows.Forms.Label TextAgentName;
		private System.Windows.Forms.Label LabelAgentName;
		private System.Windows.Forms.Label TextAgentCode;
		private System.Windows.Forms.Label LabelAgentCode;
		/// <summary>
		/// Its DialogResult of OK closes a modal dialog without a close handler. That close raises
		/// FormClosing, where the state is saved.
		/// </summary>
		private System.Windows.Forms.Button PushClose;
		////////////////////////////////////////////////////////////////////////////
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// The image is detached from the label before it is disposed, so the label does
				// not keep a disposed bitmap while base.Dispose tears down the controls.
				Image photo = LabelClientPhoto.Image;
				LabelClientPhoto.Image = null;
				// Null when Load showed the BlankPhoto text or never ran.
				if(photo != null) photo.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// AutoScaleMode None leaves scaling to TheSizer, which Load calls with FontScale.
		/// StartPosition Manual uses the form's Location rather than a system default.
		/// </summary>
		private void InitializeComponent()
		{
			this.GroupAgent = new System.Windows.Forms.GroupBox();
			this.TextAgentName = new System.Windows.Forms.Label();
			this.LabelAgentName = new System.Windows.Forms.Label();
			this.TextAgentCode = new System.Windows.Forms.Label();
			this.LabelAgentCode = new System.Windows.Forms.Label();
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
			this.TableMess = new Library.CtrlStringTable();
			this.PushClose = new System.Windows.Forms.Button();
			this.GroupAgent.SuspendLayout();
			this.GroupClient.SuspendLayout();
			this.SuspendLayout();
			// 
			// GroupAgent
			// 
			this.GroupAgent.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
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
			this.TextAgentName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextAgentName.Location = new System.Drawing.Point(200, 40);
			this.TextAgentName.Name = "TextAgentName";
			this.TextAgentName.Size = new System.Drawing.Size(200, 20);
			this.TextAgentName.TabIndex = 3;
			this.TextAgentName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
			this.TextAgentCode.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextAgentCode.Location = new System.Drawing.Point(200, 20);
			this.TextAgentCode.Name = "TextAgentCode";
			this.TextAgentCode.Size = new System.Drawing.Size(160, 20);
			this.TextAgentCode.TabIndex = 1;
			this.TextAgentCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelAgentCode
			// 
			this.LabelAgentCode.Location = new System.Drawing.Point(96, 24);
			this.LabelAgentCode.Name = "LabelAgentCode";
			this.LabelAgentCode.Size = new System.Drawing.Size(104, 16);
			this.LabelAgentCode.TabIndex = 0;
			this.LabelAgentCode.Text = "Code";
			// 
			// GroupClient
			// 
			this.GroupClient.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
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
			this.TextClientAge.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientAge.Location = new System.Drawing.Point(200, 80);
			this.TextClientAge.Name = "TextClientAge";
			this.TextClientAge.Size = new System.Drawing.Size(32, 20);
			this.TextClientAge.TabIndex = 8;
			this.TextClientAge.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientDOB
			// 
			this.TextClientDOB.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientDOB.Location = new System.Drawing.Point(200, 60);
			this.TextClientDOB.Name = "TextClientDOB";
			this.TextClientDOB.Size = new System.Drawing.Size(92, 20);
			this.TextClientDOB.TabIndex = 6;
			this.TextClientDOB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientSex
			// 
			this.TextClientSex.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientSex.Location = new System.Drawing.Point(200, 40);
			this.TextClientSex.Name = "TextClientSex";
			this.TextClientSex.Size = new System.Drawing.Size(92, 20);
			this.TextClientSex.TabIndex = 4;
			this.TextClientSex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextClientName
			// 
			this.TextClientName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextClientName.Location = new System.Drawing.Point(200, 20);
			this.TextClientName.Name = "TextClientName";
			this.TextClientName.Size = new System.Drawing.Size(200, 20);
			this.TextClientName.TabIndex = 2;
			this.TextClientName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
			this.LabelClientPhoto.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LabelClientPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelClientPhoto.Location = new System.Drawing.Point(8, 20);
			this.LabelClientPhoto.Name = "LabelClientPhoto";
			this.LabelClientPhoto.Size = new System.Drawing.Size(80, 100);
			this.LabelClientPhoto.TabIndex = 0;
			this.LabelClientPhoto.Tag = "";
			this.LabelClientPhoto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TableMess
			// 
			this.TableMess.Location = new System.Drawing.Point(360, 224);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 3;
			this.TableMess.Table = new Library.StringTable("<StringTable><BlankPhoto Text=\"Photo\" /><SexFemale Text=\"Female\" /><SexMale Text=\"Male\" /></" +
				"StringTable>");
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// PushClose
			// 
			this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushClose.Location = new System.Drawing.Point(172, 220);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(73, 23);
			this.PushClose.TabIndex = 2;
			this.PushClose.Text = "Close";
			// 
			// FormDetailPerson
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(418, 248);
			this.ControlBox = false;
			this.Controls.Add(this.PushClose);
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.GroupAgent);
			this.Controls.Add(this.GroupClient);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDetailPerson";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Details";
			this.Load += new System.EventHandler(this.FormDetailPerson_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDetailPerson_FormClosing);
			this.GroupAgent.ResumeLayout(false);
			this.GroupClient.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion






		////////////////////////////////////////////////////////////////////////////
		// constructor

		#region FormDetailPerson - XML
		////////////////////////////////////////////////////////////////////////////
		public FormDetailPerson(System.Xml.XmlElement e)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent, so every designer control exists when the element
			// and the form are passed to LangManager.
			LangManager.PushControl(e,this);
		}
		#endregion

		#region FormDetailPerson - Init
		/// <summary>
		/// Nothing is read from the tables here. They are kept for FormDetailPerson_Load, so they
		/// must still be usable when the dialog is shown.
		/// </summary>
		public FormDetailPerson(
			float font_scale,
			TableBasic t_agent
			,TableBasic t_client
			)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This key is a fixed string, so every dialog built this way loads and saves the same
			// stored state.
			IName = "FormDetailPerson.Init";
			Init = new InitFile();
			// Built after InitializeComponent, so the Sizer is given a form whose controls already
			// exist.
			TheSizer = new Sizer(this);

			FontScale = font_scale;

			TableAgent = t_agent;
			TableClient = t_client;
		}
		#endregion






		#region Control -> FormDetailPerson :Form
		////////////////////////////////////////////////////////////////////////////
		// control
		////////////////////////////////////////////////////////////////////////////
		private TableBasic TableAgent;
		/// <summary>
		/// Both tables are read only in FormDetailPerson_Load, by the column names CompanyNumber,
		/// Node, Photo, Sex, HasDOB, DateBirth and Age.
		/// </summary>
		private TableBasic TableClient;
		////////////////////////////////////////////////////////////////////////////
		// event
		#region event FormDetailPerson_Load
		////////////////////////////////////////////////////////////////////////////
		private void FormDetailPerson_Load(object sender, System.EventArgs e)
		{
			string file_photo;
			Bitmap image_photo;

			// Both calls run before the saved state is loaded, so FormLoad acts on the already
			// scaled form.
			TheSizer.Update(FontScale);
			TheSizer.FormSize(FontScale);

			// FileLoad with IName comes before FormLoad, and FormClosing mirrors the pair in
			// reverse order: FormSave, then FileSave.
			Init.FileLoad(IName);
			Init.FormLoad(this);

			// The agent's Node column is what the Name box shows, and the client's Node is used
			// the same way below.
			TextAgentCode.Text = TableAgent["CompanyNumber"].GetString();
			TextAgentName.Text = TableAgent["Node"].GetString();

			try
			{
				// Any exception in this block lands in the catch, whether it comes from the column
				// lookup, the Base64 decode or the resize.
				file_photo = TableClient["Photo"].GetString();
				// An empty Photo value is thrown on purpose, so it lands in the same catch as a
				// failed decode and both show the BlankPhoto text instead of an image.
				if(file_photo.Length==0) {throw new Exception("Photo not found");}
				image_photo = Picture.FromBase64(file_photo);
				// The decoded image is redrawn at the label's current size (80 by 100 in the
				// designer), so the source bitmap is no longer needed and is disposed next.
				LabelClientPhoto.Image = new Bitmap(image_photo,LabelClientPhoto.Width,LabelClientPhoto.Height);
				image_photo.Dispose();
			}
			catch
			{
				// The Image is left unset here, so the label shows only this text.
				LabelClientPhoto.Text = TableMess.Table["BlankPhoto"];
			}
			TextClientName.Text = TableClient["Node"].GetString();
			// A Sex of 0 builds the key SexMale and any other value builds SexFemale, so a Sex of
			// 2 shows the Female text.
			TextClientSex.Text = TableMess.Table["Sex" + (TableClient["Sex"].GetInt64()==0 ? "Male": "Female")];
			// A nonzero HasDOB shows DateBirth in the culture's short date form with the age
			// worked out against today. Otherwise the date stays blank and the stored Age column
			// is shown as it is.
			if(TableClient["HasDOB"].GetInt64() != 0)
			{
				DateTime date_update = DateTime.Today;
				DateTime date_birth = TableClient["DateBirth"].GetDateTime();
				int age_last = PersonAge.CalcAgeLast(date_birth,date_update);

				TextClientDOB.Text = date_birth.ToString("d");
				TextClientAge.Text = age_last.ToString();
			}
			else
			{
				TextClientDOB.Text = string.Empty;
				// The stored Age is read as a 64-bit integer and shown as a plain number, for
				// example 42.
				TextClientAge.Text = TableClient["Age"].GetInt64().ToString();
			}
		}
		#endregion

		#region event FormDetailPerson_FormClosing
		////////////////////////////////////////////////////////////////////////////
		private void FormDetailPerson_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Skipped when an earlier handler has already cancelled the close, so a cancelled
			// close saves nothing.
			if(!e.Cancel)
			{
				// The form state is captured into Init first, and FileSave then writes it under
				// IName. This is the reverse of the load order in FormDetailPerson_Load.
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}
		#endregion
		#endregion

	}
}
