/*
 * Asks whether to print and how many slides go on each page, using four radio buttons for 1, 2, 4
 * or 8 per page, with Yes and No returning DialogResult.Yes or No. On Load the form is scaled by
 * the grow rate and its saved placement is restored from an InitFile. A stored PerPage value then
 * replaces the default of 8 set in the constructor. On closing, the current choice and placement
 * are written back. PerPage maps between the checked radio button and a number through each
 * button's Tag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	public class FormShowPrint : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LabelAsk;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Button PushNo;
		private System.Windows.Forms.Button PushYes;
		private System.Windows.Forms.RadioButton Radio1PP;
		private System.Windows.Forms.RadioButton Radio2PP;
		private System.Windows.Forms.RadioButton Radio4PP;
		private System.Windows.Forms.RadioButton Radio8PP;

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
			LabelAsk = new System.Windows.Forms.Label();
			PictureIcon = new System.Windows.Forms.PictureBox();
			PushNo = new System.Windows.Forms.Button();
			PushYes = new System.Windows.Forms.Button();
			Radio1PP = new System.Windows.Forms.RadioButton();
			Radio2PP = new System.Windows.Forms.RadioButton();
			Radio4PP = new System.Windows.Forms.RadioButton();
			Radio8PP = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(PictureIcon)).BeginInit();
			SuspendLayout();
			// 
			// LabelAsk
			// 
			LabelAsk.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			LabelAsk.Location = new System.Drawing.Point(56, 16);
			LabelAsk.Name = "LabelAsk";
			LabelAsk.Size = new System.Drawing.Size(204, 28);
			LabelAsk.TabIndex = 0;
			LabelAsk.Text = "Print the Presentation?";
			// 
			// PictureIcon
			// 
			PictureIcon.Location = new System.Drawing.Point(12, 12);
			PictureIcon.Name = "PictureIcon";
			PictureIcon.Size = new System.Drawing.Size(32, 32);
			PictureIcon.TabIndex = 8;
			PictureIcon.TabStop = false;
			// 
			// PushNo
			// 
			PushNo.DialogResult = System.Windows.Forms.DialogResult.No;
			PushNo.Location = new System.Drawing.Point(136, 140);
			PushNo.Name = "PushNo";
			PushNo.Size = new System.Drawing.Size(75, 23);
			PushNo.TabIndex = 6;
			PushNo.Text = "No";
			PushNo.UseVisualStyleBackColor = true;
			// 
			// PushYes
			// 
			PushYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			PushYes.Location = new System.Drawing.Point(56, 140);
			PushYes.Name = "PushYes";
			PushYes.Size = new System.Drawing.Size(75, 23);
			PushYes.TabIndex = 5;
			PushYes.Text = "Yes";
			PushYes.UseVisualStyleBackColor = true;
			// 
			// Radio1PP
			// 
			Radio1PP.Location = new System.Drawing.Point(80, 52);
			Radio1PP.Name = "Radio1PP";
			Radio1PP.Size = new System.Drawing.Size(116, 20);
			Radio1PP.TabIndex = 1;
			Radio1PP.Tag = "1";
			Radio1PP.TabStop = true;
			Radio1PP.Text = "1 Slide Per Page";
			Radio1PP.UseVisualStyleBackColor = true;
			// 
			// Radio2PP
			// 
			Radio2PP.Location = new System.Drawing.Point(80, 72);
			Radio2PP.Name = "Radio2PP";
			Radio2PP.Size = new System.Drawing.Size(116, 20);
			Radio2PP.TabIndex = 2;
			Radio2PP.Tag = "2";
			Radio2PP.TabStop = true;
			Radio2PP.Text = "2 Slides Per Page";
			Radio2PP.UseVisualStyleBackColor = true;
			// 
			// Radio4PP
			// 
			Radio4PP.Location = new System.Drawing.Point(80, 92);
			Radio4PP.Name = "Radio4PP";
			Radio4PP.Size = new System.Drawing.Size(116, 20);
			Radio4PP.TabIndex = 3;
			Radio4PP.Tag = "4";
			Radio4PP.TabStop = true;
			Radio4PP.Text = "4 Slides Per Page";
			Radio4PP.UseVisualStyleBackColor = true;
			// 
			// Radio8PP
			// 
			Radio8PP.Location = new System.Drawing.Point(80, 112);
			Radio8PP.Name = "Radio8PP";
			Radio8PP.Size = new System.Drawing.Size(116, 20);
			Radio8PP.TabIndex = 4;
			Radio8PP.Tag = "8";
			Radio8PP.TabStop = true;
			Radio8PP.Text = "8 Slides Per Page";
			Radio8PP.UseVisualStyleBackColor = true;
			// 
			// FormShowPrint
			// 
			AcceptButton = this.PushYes;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = this.PushNo;
			ControlBox = false;
			Controls.Add(this.Radio8PP);
			Controls.Add(this.Radio4PP);
			Controls.Add(this.Radio2PP);
			Controls.Add(this.Radio1PP);
			Controls.Add(this.LabelAsk);
			Controls.Add(this.PictureIcon);
			Controls.Add(this.PushNo);
			Controls.Add(this.PushYes);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormShowPrint";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Print";
			ClientSize = new System.Drawing.Size(266, 168); // after Text: under Mono a Text set later does not grow the form for its caption
			Load += new System.EventHandler(this.FormOutputAsk_Load);
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormOutputAsk_FormClosing);
			((System.ComponentModel.ISupportInitialize)(PictureIcon)).EndInit();
			ResumeLayout(false);
		}

		public FormShowPrint(System.Xml.XmlElement e)
		{
			InitializeComponent();
			LangManager.PushControl(e,this);
		}

		private readonly string IName;
		public InitFile Init;


		private Sizer TheSizer;
		private float GrowRate;

		public FormShowPrint(float grow_rate)
		{
			InitializeComponent();

			IName = "LibFormShowPrint.Init";
			Init = new InitFile();

			TheSizer = new Sizer(this);
			GrowRate = grow_rate;

			// Default choice, set before Load so that a saved value can replace it.
			PerPage = 8;

			PictureIcon.Image = SystemIcons.Question.ToBitmap();
		}

		private void FormOutputAsk_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);

			Init.FileLoad(IName);
			Init.FormLoad(this);
			if (Init.Exists("PerPage"))
			{
				PerPage = Init.GetInt32("PerPage");
			}
		}

		private void FormOutputAsk_FormClosing(object sender,
			System.Windows.Forms.FormClosingEventArgs e)
		{
			// The choice is stored before FormSave so that both reach the file in one FileSave.
			Init.TokenSet("PerPage",PerPage);

			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private ArrayList ControlList()
		{
			ArrayList C = new ArrayList();
			C.Add(Radio1PP);
			C.Add(Radio2PP);
			C.Add(Radio4PP);
			C.Add(Radio8PP);
			return C;
		}

		/// <summary>
		/// Reads the Tag of the first checked button in list order, or -1 when none is checked;
		/// setting checks the first button whose Tag converts to the value, and leaves the
		/// selection unchanged when none matches.
		/// </summary>
		public int PerPage
		{
			get
			{
				ArrayList a = ControlList();
				int X = -1;
				for (int i = 0,ic = a.Count;i < ic;i++)
				{
					RadioButton o = (RadioButton)a[i];
					if (o.Checked)
					{
						X = MyConvert.ToInt32(o.Tag);
						break;
					}
				}
				return X;
			}
			set
			{
				ArrayList a = ControlList();
				for (int i = 0,ic = a.Count;i < ic;i++)
				{
					RadioButton o = (RadioButton)a[i];
					if (MyConvert.ToInt32(o.Tag) == value)
					{
						o.Checked = true;
						break;
					}
				}
			}
		}
	}
}
