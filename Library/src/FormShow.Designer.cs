using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Library;

namespace Library
{
	// variable inits
	public partial class FormShow
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private FormShow.MyPanel PanelShow;
		private CtrlLangDocument LangDocument;
		private CtrlStringTable TableMess;
		private System.Windows.Forms.Timer TimerAnim;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormShow));
			this.PanelShow = new FormShow.MyPanel();
			this.LangDocument = new CtrlLangDocument();
			this.TableMess = new CtrlStringTable();
			this.TimerAnim = new System.Windows.Forms.Timer(this.components);
			this.PanelShow.SuspendLayout();
			this.SuspendLayout();
			// 
			// PanelShow
			// 
			this.PanelShow.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right;
			this.PanelShow.BackColor = SystemColors.AppWorkspace;
			this.PanelShow.Controls.Add(this.LangDocument);
			this.PanelShow.Controls.Add(this.TableMess);
			this.PanelShow.Location = new Point(4,4);
			this.PanelShow.Name = "PanelShow";
			this.PanelShow.Size = new System.Drawing.Size(512,424);
			this.PanelShow.TabIndex = 0;
			this.PanelShow.SizeChanged += new EventHandler(this.PanelShow_SizeChanged);
			this.PanelShow.MouseDown += new MouseEventHandler(this.PanelShow_MouseDown);
			this.PanelShow.Paint += new PaintEventHandler(this.PanelShow_Paint);
			this.PanelShow.MouseUp += new MouseEventHandler(this.PanelShow_MouseUp);
			this.PanelShow.MouseMove += new MouseEventHandler(this.PanelShow_MouseMove);
			this.PanelShow.MouseLeave += new EventHandler(this.PanelShow_MouseLeave);
			// 
			// LangDocument
			// 
			this.LangDocument.Anchor = AnchorStyles.Bottom
				| AnchorStyles.Right;
			this.LangDocument.Location = new Point(452,400);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52,16);
			this.LangDocument.TabIndex = 1;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			// 
			// TableMess
			// 
			this.TableMess.Anchor = AnchorStyles.Bottom
				| AnchorStyles.Right;
			this.TableMess.Location = new Point(392,400);
			this.TableMess.Name = "TableMess";
			this.TableMess.Table = new StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.Size = new System.Drawing.Size(52,16);
			this.TableMess.TabIndex = 0;
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// TimerAnim
			// 
			this.TimerAnim.Interval = 50;
			this.TimerAnim.Tick += new EventHandler(this.TimerAnim_Tick);
			// 
			// FormShow
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(520,434);
			this.Controls.Add(this.PanelShow);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(528,428);
			this.Name = "FormShow";
			this.ShowInTaskbar = false;
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Presentation";
			this.Activated += new EventHandler(this.FormShow_Activated);
			this.Deactivate += new EventHandler(this.FormShow_Deactivate);
			this.Load += new EventHandler(this.FormShow_Load);
			this.FormClosing += new FormClosingEventHandler(this.FormShow_FormClosing);
			this.KeyDown += new KeyEventHandler(this.FormShow_KeyDown);
			this.PanelShow.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
