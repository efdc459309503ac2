
namespace Library
{
	partial class FormContactList
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormContactList));
			this.PushAdd = new System.Windows.Forms.Button();
			this.PushEdit = new System.Windows.Forms.Button();
			this.PushDelete = new System.Windows.Forms.Button();
			this.PushBackup = new System.Windows.Forms.Button();
			this.PushRestore = new System.Windows.Forms.Button();
			this.PanelList = new System.Windows.Forms.Panel();
			this.GridList = new CtrlLedger();
			this.PanelPush = new System.Windows.Forms.Panel();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LangDocument = new CtrlLangDocument();
			this.TableMess = new CtrlStringTable();
			this.PanelList.SuspendLayout();
			this.PanelPush.SuspendLayout();
			this.SuspendLayout();
			//
			// PushAdd
			//
			this.PushAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushAdd.Location = new System.Drawing.Point(504, 4);
			this.PushAdd.Name = "PushAdd";
			this.PushAdd.Size = new System.Drawing.Size(75, 23);
			this.PushAdd.TabIndex = 1;
			this.PushAdd.Text = "Add";
			this.PushAdd.UseVisualStyleBackColor = true;
			this.PushAdd.Click += new System.EventHandler(this.PushAdd_Click);
			//
			// PushEdit
			//
			this.PushEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushEdit.Location = new System.Drawing.Point(504, 28);
			this.PushEdit.Name = "PushEdit";
			this.PushEdit.Size = new System.Drawing.Size(75, 23);
			this.PushEdit.TabIndex = 2;
			this.PushEdit.Text = "Edit";
			this.PushEdit.UseVisualStyleBackColor = true;
			this.PushEdit.Click += new System.EventHandler(this.PushEdit_Click);
			//
			// PushDelete
			//
			this.PushDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushDelete.Location = new System.Drawing.Point(504, 52);
			this.PushDelete.Name = "PushDelete";
			this.PushDelete.Size = new System.Drawing.Size(75, 23);
			this.PushDelete.TabIndex = 3;
			this.PushDelete.Text = "Delete";
			this.PushDelete.UseVisualStyleBackColor = true;
			this.PushDelete.Click += new System.EventHandler(this.PushDelete_Click);
			//
			// PushBackup
			//
			this.PushBackup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushBackup.Location = new System.Drawing.Point(504, 96);
			this.PushBackup.Name = "PushBackup";
			this.PushBackup.Size = new System.Drawing.Size(75, 23);
			this.PushBackup.TabIndex = 4;
			this.PushBackup.Text = "Backup";
			this.PushBackup.UseVisualStyleBackColor = true;
			this.PushBackup.Click += new System.EventHandler(this.PushBackup_Click);
			//
			// PushRestore
			//
			this.PushRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.PushRestore.Location = new System.Drawing.Point(504, 120);
			this.PushRestore.Name = "PushRestore";
			this.PushRestore.Size = new System.Drawing.Size(75, 23);
			this.PushRestore.TabIndex = 5;
			this.PushRestore.Text = "Restore";
			this.PushRestore.UseVisualStyleBackColor = true;
			this.PushRestore.Click += new System.EventHandler(this.PushRestore_Click);
			//
			// PanelList
			//
			this.PanelList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.PanelList.Controls.Add(this.GridList);
			this.PanelList.Controls.Add(this.PanelPush);
			this.PanelList.Location = new System.Drawing.Point(4, 4);
			this.PanelList.Name = "PanelList";
			this.PanelList.Size = new System.Drawing.Size(496, 232);
			this.PanelList.TabIndex = 0;
			//
			// GridList
			//
			this.GridList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.GridList.AutoSelect = LedgerAutoSelect.jumpFirst;
			this.GridList.CanScrollH = true;
			this.GridList.CanScrollV = true;
			this.GridList.CellAlignX = LedgerCellAlignX.general;
			this.GridList.CellAlignY = LedgerCellAlignY.top;
			this.GridList.Effects = false;
			this.GridList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GridList.FootnoteSize = 0;
			this.GridList.GridLines = LedgerGridLines.none;
			this.GridList.HeadingSize = 0;
			this.GridList.HotTracking = false;
			this.GridList.Location = new System.Drawing.Point(4, 4);
			this.GridList.Name = "GridList";
			this.GridList.SelectedX = -1;
			this.GridList.SelectedY = -1;
			this.GridList.Size = new System.Drawing.Size(488, 196);
			this.GridList.TabIndex = 0;
			this.GridList.TabStop = false;
			this.GridList.TipActive = false;
			this.GridList.UseVisualStyleBackColor = false;
			this.GridList.CellDoubleClick += new EventLedgerDoubleClick(this.GridList_CellDoubleClick);
			//
			// PanelPush
			//
			this.PanelPush.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PanelPush.Controls.Add(this.PushCancel);
			this.PanelPush.Controls.Add(this.PushOK);
			this.PanelPush.Location = new System.Drawing.Point(172, 204);
			this.PanelPush.Name = "PanelPush";
			this.PanelPush.Size = new System.Drawing.Size(156, 24);
			this.PanelPush.TabIndex = 1;
			//
			// PushCancel
			//
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(80, 0);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(75, 23);
			this.PushCancel.TabIndex = 1;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			//
			// PushOK
			//
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(0, 0);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 0;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			//
			// LangDocument
			//
			this.LangDocument.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.LangDocument.Location = new System.Drawing.Point(528, 220);
			this.LangDocument.Name = "LangDocument";
			this.LangDocument.Size = new System.Drawing.Size(52, 16);
			this.LangDocument.TabIndex = 7;
			this.LangDocument.TabStop = false;
			this.LangDocument.Visible = false;
			//
			// TableMess
			//
			this.TableMess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.TableMess.Location = new System.Drawing.Point(528, 200);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 6;
			this.TableMess.Table = new StringTable(resources.GetString("TableMess.Table"));
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			//
			// FormContactList
			//
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(584, 241);
			this.ControlBox = false;
			this.Controls.Add(this.LangDocument);
			this.Controls.Add(this.TableMess);
			this.Controls.Add(this.PanelList);
			this.Controls.Add(this.PushRestore);
			this.Controls.Add(this.PushBackup);
			this.Controls.Add(this.PushDelete);
			this.Controls.Add(this.PushEdit);
			this.Controls.Add(this.PushAdd);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(600, 240);
			this.Name = "FormContactList";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Contact List";
			this.Load += new System.EventHandler(this.FormContactList_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormContactList_FormClosing);
			this.PanelList.ResumeLayout(false);
			this.PanelPush.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button PushAdd;
		private System.Windows.Forms.Button PushEdit;
		private System.Windows.Forms.Button PushDelete;
		private System.Windows.Forms.Button PushBackup;
		private System.Windows.Forms.Button PushRestore;
		private System.Windows.Forms.Panel PanelList;
		private System.Windows.Forms.Panel PanelPush;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlLedger GridList;
		private CtrlLangDocument LangDocument;
		private CtrlStringTable TableMess;
	}
}
