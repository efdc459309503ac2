/*
 * Edits one contact record through a fixed dialog. The Data property moves the record in and out
 * as a Packet of named strings. On the way out it trims every box and derives the full name, the
 * reversed name and the full office address. The float constructor prepares Init and TheSizer, and
 * the Load handler applies them before the form shows. The closing handler refuses OK while all
 * three name parts are blank, and once the close stands it saves through Init under the same
 * IName.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using Library;

namespace Library
{
public class FormContact : Form
	{

	/// <summary>
	/// Key passed to both Init.FileLoad and Init.FileSave, so the load and save handlers read and
	/// write the same entry; only the float constructor sets it.
	/// </summary>
	private string		IName;
	public InitFile	Init;
	private Sizer		TheSizer;
	private float		GrowRate;




	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Button PushCancel;
	private System.Windows.Forms.Button PushOK;
	private Library.CtrlLangDocument LangDocument;
	private Library.CtrlStringTable TableMess;
	private TextBox TextCompanyNumber;
	private Label LabelCompanyNumber;
	private TextBox TextOfficeEMail;
	private Label LabelOfficeEMail;
	private TextBox TextOfficePhone;
	private Label LabelOfficePhone;
	private TextBox TextOfficeZip;
	private ComboBox DropOfficeState;
	private Label LabelOfficeZip;
	private Label LabelOfficeState;
	private TextBox TextOfficeCity;
	private Label LabelOfficeCity;
	private TextBox TextOfficeAddress;
	private Label LabelOfficeAddress;
	private TextBox TextOfficeName;
	private Label LabelOfficeName;
	private TextBox TextNameLast;
	private Label LabelNameLast;
	private TextBox TextNameMiddle;
	private Label LabelNameMiddle;
	private TextBox TextNameFirst;
	private Label LabelName;
	private Label LabelNameFirst;




	/// <summary>
	/// Builds the controls and hands them, with e, to LangManager.PushControl; it sets none of
	/// IName, Init, TheSizer or GrowRate.
	/// </summary>
	public FormContact(XmlElement e)
		{
		InitializeComponent();
		LangDocument.Add(typeof(FormMessageBox));
		LangManager.PushControl(e,this);
		}




	/// <summary>
	/// grow_rate is passed to the sizer in the Load handler and to MyMessageBox when a close is
	/// refused; s_list fills the state drop-down, whose items the Data property casts to StateItem.
	/// </summary>
	public FormContact(float grow_rate,StateList s_list)
		{
		InitializeComponent();
		LangDocument.Add(typeof(FormMessageBox));

		IName		= "FormContact.Init";

		Init			= new InitFile();
		TheSizer		= new Sizer(this);
		GrowRate		= grow_rate;

		s_list.DropFill(DropOfficeState);
		}




	public Packet Data
		{
		get
			{
			Packet	pack		= new Packet();

			string	name_first		= TextNameFirst.Text.Trim();
			string	name_middle		= TextNameMiddle.Text.Trim();
			string	name_last		= TextNameLast.Text.Trim();
			string	name			= PersonName.NameFull(name_first,name_middle,name_last);
			string	name_reverse	= PersonName.NameFullReverse(name_first,name_middle,name_last);

			pack["NameFirst"]		= name_first;
			pack["NameMiddle"]		= name_middle;
			pack["NameLast"]		= name_last;
			pack["Name"]			= name;
			pack["NameReverse"]		= name_reverse;
			// Node carries the same reversed name as NameReverse.
			pack["Node"]			= name_reverse;

			pack["OfficeName"]		= TextOfficeName.Text.Trim();

			string	office_address		= TextOfficeAddress.Text.Trim();
			// No box exists for a second address line, so this is always stored empty and passed
			// empty into AddressFull.Assemble.
			string	office_address2		= string.Empty;
			string	office_city			= TextOfficeCity.Text.Trim();
			// The drop-down is a DropDownList, so any selection is one of the StateItems added
			// from s_list.
			StateItem	state			= (StateItem)DropOfficeState.SelectedItem;
			string	office_zip			= TextOfficeZip.Text.Trim();

			pack["OfficeAddress"]		= office_address;
			pack["OfficeAddress2"]		= office_address2;
			pack["OfficeCity"]			= office_city;
			pack["OfficeStateCode"]		= state.StateCode;
			pack["OfficeStateName"]		= state.StateName;
			pack["OfficeZip"]			= office_zip;

			pack["OfficeAddressFull"]	= AddressFull.Assemble(office_address,office_address2,office_city,state.StateCode,string.Empty,office_zip);

			pack["OfficePhone"]		= TextOfficePhone.Text.Trim();
			pack["OfficeEMail"]		= TextOfficeEMail.Text.Trim();

			pack["CompanyNumber"]	= TextCompanyNumber.Text.Trim();

			return pack;
			}

		set
			{
			Packet	pack		= value;

			TextNameFirst.Text		= pack.GetString("NameFirst");
			TextNameMiddle.Text		= pack.GetString("NameMiddle");
			TextNameLast.Text		= pack.GetString("NameLast");

			TextOfficeName.Text		= pack.GetString("OfficeName");
			TextOfficeAddress.Text	= pack.GetString("OfficeAddress");
			TextOfficeCity.Text		= pack.GetString("OfficeCity");

			// The loop below picks the first item whose code matches without regard to case, so a
			// stored "ca" selects an item coded "CA". When nothing matches, or the packet has no
			// code, index stays 0 and the first item is selected.
			string	state_code	= pack.GetString("OfficeStateCode");
			int		index		= 0;

			for (int i=0;i<DropOfficeState.Items.Count;i++)
				{
				if (string.Compare(((StateItem)DropOfficeState.Items[i]).StateCode,state_code,true) == 0)
					{
					index = i;
					break;
					}
				}

			DropOfficeState.SelectedIndex	= index;
			TextOfficeZip.Text				= pack.GetString("OfficeZip");
			TextOfficePhone.Text			= pack.GetString("OfficePhone");
			TextOfficeEMail.Text			= pack.GetString("OfficeEMail");
			TextCompanyNumber.Text			= pack.GetString("CompanyNumber");
			}
		}




	private void FormContact_Load(object sender, EventArgs e)
		{
		TheSizer.Update(GrowRate);
		TheSizer.FormSize(GrowRate);
		Init.FileLoad(IName);
		Init.FormLoad(this);
		}




	/// <summary>
	/// Validation runs only when DialogResult is OK, so Cancel always closes.
	/// </summary>
	private void FormContact_FormClosing(object sender, FormClosingEventArgs e)
		{
		if (this.DialogResult == DialogResult.OK)
			{
			string	errheading	= string.Empty;
			string	errmess		= string.Empty;

			string	name_first	= TextNameFirst.Text.Trim();
			string	name_middle	= TextNameMiddle.Text.Trim();
			string	name_last	= TextNameLast.Text.Trim();

			// Only a name whose three parts are all blank after trimming fails, so boxes holding
			// just spaces count as empty, while a middle name alone passes.
			if (name_first.Length == 0 && name_middle.Length == 0 && name_last.Length == 0)
				{
				errheading	= TableMess.Table["ErrHeading"];
				errmess		= TableMess.Table["ErrName"];

				MyMessageBox.Show(this,errmess,errheading,MessageBoxButtons.OK,MessageBoxIcon.Exclamation,GrowRate,LangDocument.Document.DocumentElement);

				TextNameFirst.Focus();

				// Refusing the close keeps the dialog open, with focus on the first name box.
				e.Cancel	= true;
				}
			}

		// The layout is saved on every close that stands, Cancel included, but not on a refused
		// OK.
		if (!e.Cancel)
			{
			Init.FormSave(this);
			Init.FileSave(IName);
			}
		}




	protected override void Dispose(bool disposing)
		{
		if (disposing && (components != null))
			{
			components.Dispose();
			}
		base.Dispose(disposing);
		}



		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LangDocument = new Library.CtrlLangDocument();
			this.TableMess = new Library.CtrlStringTable();
			this.TextCompanyNumber = new System.Windows.Forms.TextBox();
			this.LabelCompanyNumber = new System.Windows.Forms.Label();
			this.TextOfficeEMail = new System.Windows.Forms.TextBox();
			this.LabelOfficeEMail = new System.Windows.Forms.Label();
			this.TextOfficePhone = new System.Windows.Forms.TextBox();
			this.LabelOfficePhone = new System.Windows.Forms.Label();
			this.TextOfficeZip = new System.Windows.Forms.TextBox();
			this.DropOfficeState = new System.Windows.Forms.ComboBox();
			this.LabelOfficeZip = new System.Windows.Forms.Label();
			this.LabelOfficeState = new System.Windows.Forms.Label();
			this.TextOfficeCity = new System.Windows.Forms.TextBox();
			this.LabelOfficeCity = new System.Windows.Forms.Label();
			this.TextOfficeAddress = new System.Windows.Forms.TextBox();
			this.LabelOfficeAddress = new System.Windows.Forms.Label();
			this.TextOfficeName = new System.Windows.Forms.TextBox();
			this.LabelOfficeName = new System.Windows.Forms.Label();
			this.TextNameLast = new System.Windows.Forms.TextBox();
			this.LabelNameLast = new System.Windows.Forms.Label();
			this.TextNameMiddle = new System.Windows.Forms.TextBox();
			this.LabelNameMiddle = new System.Windows.Forms.Label();
			this.TextNameFirst = new System.Windows.Forms.TextBox();
			this.LabelName = new System.Windows.Forms.Label();
			this.LabelNameFirst = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(264, 204);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(75, 23);
			this.PushCancel.TabIndex = 24;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(184, 204);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 23;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			// 
			// LangDocument
			// 
			this.LangDocument.Location = new System.Drawing.Point(464, 212);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 26;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// TableMess
			// 
			this.TableMess.Location = new System.Drawing.Point(464, 192);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 25;
			this.TableMess.Table = new Library.StringTable("<StringTable><ErrHeading Text=\"Error\" /><ErrName Text=\"Enter the name.\" /></StringTable>");
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// TextCompanyNumber
			// 
			this.TextCompanyNumber.Location = new System.Drawing.Point(112, 172);
			this.TextCompanyNumber.Name = "TextCompanyNumber";
			this.TextCompanyNumber.Size = new System.Drawing.Size(248, 20);
			this.TextCompanyNumber.TabIndex = 22;
			// 
			// LabelCompanyNumber
			// 
			this.LabelCompanyNumber.Location = new System.Drawing.Point(8, 176);
			this.LabelCompanyNumber.Name = "LabelCompanyNumber";
			this.LabelCompanyNumber.Size = new System.Drawing.Size(100, 16);
			this.LabelCompanyNumber.TabIndex = 21;
			this.LabelCompanyNumber.Text = "Number";
			// 
			// TextOfficeEMail
			// 
			this.TextOfficeEMail.Location = new System.Drawing.Point(112, 148);
			this.TextOfficeEMail.Name = "TextOfficeEMail";
			this.TextOfficeEMail.Size = new System.Drawing.Size(248, 20);
			this.TextOfficeEMail.TabIndex = 20;
			// 
			// LabelOfficeEMail
			// 
			this.LabelOfficeEMail.Location = new System.Drawing.Point(8, 152);
			this.LabelOfficeEMail.Name = "LabelOfficeEMail";
			this.LabelOfficeEMail.Size = new System.Drawing.Size(100, 16);
			this.LabelOfficeEMail.TabIndex = 19;
			this.LabelOfficeEMail.Text = "E-Mail";
			// 
			// TextOfficePhone
			// 
			this.TextOfficePhone.Location = new System.Drawing.Point(112, 124);
			this.TextOfficePhone.Name = "TextOfficePhone";
			this.TextOfficePhone.Size = new System.Drawing.Size(248, 20);
			this.TextOfficePhone.TabIndex = 18;
			// 
			// LabelOfficePhone
			// 
			this.LabelOfficePhone.Location = new System.Drawing.Point(8, 128);
			this.LabelOfficePhone.Name = "LabelOfficePhone";
			this.LabelOfficePhone.Size = new System.Drawing.Size(100, 16);
			this.LabelOfficePhone.TabIndex = 17;
			this.LabelOfficePhone.Text = "Phone";
			// 
			// TextOfficeZip
			// 
			this.TextOfficeZip.Location = new System.Drawing.Point(436, 100);
			this.TextOfficeZip.Name = "TextOfficeZip";
			this.TextOfficeZip.Size = new System.Drawing.Size(80, 20);
			this.TextOfficeZip.TabIndex = 16;
			// 
			// DropOfficeState
			// 
			this.DropOfficeState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DropOfficeState.FormattingEnabled = true;
			this.DropOfficeState.Location = new System.Drawing.Point(320, 100);
			this.DropOfficeState.Name = "DropOfficeState";
			this.DropOfficeState.Size = new System.Drawing.Size(40, 21);
			this.DropOfficeState.TabIndex = 14;
			// 
			// LabelOfficeZip
			// 
			this.LabelOfficeZip.Location = new System.Drawing.Point(364, 104);
			this.LabelOfficeZip.Name = "LabelOfficeZip";
			this.LabelOfficeZip.Size = new System.Drawing.Size(72, 16);
			this.LabelOfficeZip.TabIndex = 15;
			this.LabelOfficeZip.Text = "Zip Code";
			// 
			// LabelOfficeState
			// 
			this.LabelOfficeState.Location = new System.Drawing.Point(248, 104);
			this.LabelOfficeState.Name = "LabelOfficeState";
			this.LabelOfficeState.Size = new System.Drawing.Size(72, 16);
			this.LabelOfficeState.TabIndex = 13;
			this.LabelOfficeState.Text = "State";
			// 
			// TextOfficeCity
			// 
			this.TextOfficeCity.Location = new System.Drawing.Point(112, 100);
			this.TextOfficeCity.Name = "TextOfficeCity";
			this.TextOfficeCity.Size = new System.Drawing.Size(132, 20);
			this.TextOfficeCity.TabIndex = 12;
			// 
			// LabelOfficeCity
			// 
			this.LabelOfficeCity.Location = new System.Drawing.Point(8, 104);
			this.LabelOfficeCity.Name = "LabelOfficeCity";
			this.LabelOfficeCity.Size = new System.Drawing.Size(100, 16);
			this.LabelOfficeCity.TabIndex = 11;
			this.LabelOfficeCity.Text = "City";
			// 
			// TextOfficeAddress
			// 
			this.TextOfficeAddress.Location = new System.Drawing.Point(112, 76);
			this.TextOfficeAddress.Name = "TextOfficeAddress";
			this.TextOfficeAddress.Size = new System.Drawing.Size(404, 20);
			this.TextOfficeAddress.TabIndex = 10;
			// 
			// LabelOfficeAddress
			// 
			this.LabelOfficeAddress.Location = new System.Drawing.Point(8, 80);
			this.LabelOfficeAddress.Name = "LabelOfficeAddress";
			this.LabelOfficeAddress.Size = new System.Drawing.Size(100, 16);
			this.LabelOfficeAddress.TabIndex = 9;
			this.LabelOfficeAddress.Text = "Address";
			// 
			// TextOfficeName
			// 
			this.TextOfficeName.Location = new System.Drawing.Point(112, 52);
			this.TextOfficeName.Name = "TextOfficeName";
			this.TextOfficeName.Size = new System.Drawing.Size(404, 20);
			this.TextOfficeName.TabIndex = 8;
			// 
			// LabelOfficeName
			// 
			this.LabelOfficeName.Location = new System.Drawing.Point(8, 56);
			this.LabelOfficeName.Name = "LabelOfficeName";
			this.LabelOfficeName.Size = new System.Drawing.Size(100, 16);
			this.LabelOfficeName.TabIndex = 7;
			this.LabelOfficeName.Text = "Office";
			// 
			// TextNameLast
			// 
			this.TextNameLast.Location = new System.Drawing.Point(384, 28);
			this.TextNameLast.Name = "TextNameLast";
			this.TextNameLast.Size = new System.Drawing.Size(132, 20);
			this.TextNameLast.TabIndex = 6;
			// 
			// LabelNameLast
			// 
			this.LabelNameLast.Location = new System.Drawing.Point(384, 8);
			this.LabelNameLast.Name = "LabelNameLast";
			this.LabelNameLast.Size = new System.Drawing.Size(100, 16);
			this.LabelNameLast.TabIndex = 5;
			this.LabelNameLast.Text = "Last";
			// 
			// TextNameMiddle
			// 
			this.TextNameMiddle.Location = new System.Drawing.Point(248, 28);
			this.TextNameMiddle.Name = "TextNameMiddle";
			this.TextNameMiddle.Size = new System.Drawing.Size(132, 20);
			this.TextNameMiddle.TabIndex = 4;
			// 
			// LabelNameMiddle
			// 
			this.LabelNameMiddle.Location = new System.Drawing.Point(248, 8);
			this.LabelNameMiddle.Name = "LabelNameMiddle";
			this.LabelNameMiddle.Size = new System.Drawing.Size(100, 16);
			this.LabelNameMiddle.TabIndex = 3;
			this.LabelNameMiddle.Text = "Middle";
			// 
			// TextNameFirst
			// 
			this.TextNameFirst.Location = new System.Drawing.Point(112, 28);
			this.TextNameFirst.Name = "TextNameFirst";
			this.TextNameFirst.Size = new System.Drawing.Size(132, 20);
			this.TextNameFirst.TabIndex = 2;
			// 
			// LabelName
			// 
			this.LabelName.Location = new System.Drawing.Point(8, 32);
			this.LabelName.Name = "LabelName";
			this.LabelName.Size = new System.Drawing.Size(100, 16);
			this.LabelName.TabIndex = 0;
			this.LabelName.Text = "Name";
			// 
			// LabelNameFirst
			// 
			this.LabelNameFirst.Location = new System.Drawing.Point(112, 8);
			this.LabelNameFirst.Name = "LabelNameFirst";
			this.LabelNameFirst.Size = new System.Drawing.Size(100, 16);
			this.LabelNameFirst.TabIndex = 1;
			this.LabelNameFirst.Text = "First";
			// 
			// FormContact
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(521, 232);
			this.ControlBox = false;
			this.Controls.Add(this.TextCompanyNumber);
			this.Controls.Add(this.LabelCompanyNumber);
			this.Controls.Add(this.TextOfficeEMail);
			this.Controls.Add(this.LabelOfficeEMail);
			this.Controls.Add(this.TextOfficePhone);
			this.Controls.Add(this.LabelOfficePhone);
			this.Controls.Add(this.TextOfficeZip);
			this.Controls.Add(this.DropOfficeState);
			this.Controls.Add(this.LabelOfficeZip);
			this.Controls.Add(this.LabelOfficeState);
			this.Controls.Add(this.TextOfficeCity);
			this.Controls.Add(this.LabelOfficeCity);
			this.Controls.Add(this.TextOfficeAddress);
			this.Controls.Add(this.LabelOfficeAddress);
			this.Controls.Add(this.TextOfficeName);
			this.Controls.Add(this.LabelOfficeName);
			this.Controls.Add(this.TextNameLast);
			this.Controls.Add(this.LabelNameLast);
			this.Controls.Add(this.TextNameMiddle);
			this.Controls.Add(this.LabelNameMiddle);
			this.Controls.Add(this.TextNameFirst);
			this.Controls.Add(this.LabelName);
			this.Controls.Add(this.LabelNameFirst);
			this.Controls.Add(this.LangDocument);
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormContact";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Contact Information";
			this.Load += new System.EventHandler(this.FormContact_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormContact_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}

}
