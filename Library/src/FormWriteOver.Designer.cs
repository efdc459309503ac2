namespace Library
{
	partial class FormWriteOver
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
			this.RadioRestore = new System.Windows.Forms.RadioButton();
			this.RadioUpdate = new System.Windows.Forms.RadioButton();
			this.RadioAlways = new System.Windows.Forms.RadioButton();
			this.RadioNever = new System.Windows.Forms.RadioButton();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.RadioChoose = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			//
			// RadioRestore
			//
			this.RadioRestore.Location = new System.Drawing.Point(8, 72);
			this.RadioRestore.Name = "RadioRestore";
			this.RadioRestore.Size = new System.Drawing.Size(168, 20);
			this.RadioRestore.TabIndex = 3;
			this.RadioRestore.TabStop = true;
			this.RadioRestore.Text = "Restore (Newer files only)";
			this.RadioRestore.UseVisualStyleBackColor = true;
			//
			// RadioUpdate
			//
			this.RadioUpdate.Location = new System.Drawing.Point(8, 52);
			this.RadioUpdate.Name = "RadioUpdate";
			this.RadioUpdate.Size = new System.Drawing.Size(168, 20);
			this.RadioUpdate.TabIndex = 2;
			this.RadioUpdate.TabStop = true;
			this.RadioUpdate.Text = "Update (Older files only)";
			this.RadioUpdate.UseVisualStyleBackColor = true;
			//
			// RadioAlways
			//
			this.RadioAlways.Location = new System.Drawing.Point(8, 32);
			this.RadioAlways.Name = "RadioAlways";
			this.RadioAlways.Size = new System.Drawing.Size(168, 20);
			this.RadioAlways.TabIndex = 1;
			this.RadioAlways.TabStop = true;
			this.RadioAlways.Text = "Always";
			this.RadioAlways.UseVisualStyleBackColor = true;
			//
			// RadioNever
			//
			this.RadioNever.Location = new System.Drawing.Point(8, 12);
			this.RadioNever.Name = "RadioNever";
			this.RadioNever.Size = new System.Drawing.Size(168, 20);
			this.RadioNever.TabIndex = 0;
			this.RadioNever.TabStop = true;
			this.RadioNever.Text = "Never";
			this.RadioNever.UseVisualStyleBackColor = true;
			//
			// PushCancel
			//
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(96, 120);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(75, 23);
			this.PushCancel.TabIndex = 6;
			this.PushCancel.Text = "Cancel";
			this.PushCancel.UseVisualStyleBackColor = true;
			//
			// PushOK
			//
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(16, 120);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(75, 23);
			this.PushOK.TabIndex = 5;
			this.PushOK.Text = "OK";
			this.PushOK.UseVisualStyleBackColor = true;
			//
			// RadioChoose
			//
			this.RadioChoose.Location = new System.Drawing.Point(8, 92);
			this.RadioChoose.Name = "RadioChoose";
			this.RadioChoose.Size = new System.Drawing.Size(168, 20);
			this.RadioChoose.TabIndex = 4;
			this.RadioChoose.TabStop = true;
			this.RadioChoose.Text = "Let me choose...";
			this.RadioChoose.UseVisualStyleBackColor = true;
			//
			// FormWriteOver
			//
			this.AcceptButton = this.PushOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(182, 148);
			this.ControlBox = false;
			this.Controls.Add(this.RadioChoose);
			this.Controls.Add(this.RadioRestore);
			this.Controls.Add(this.RadioUpdate);
			this.Controls.Add(this.RadioAlways);
			this.Controls.Add(this.RadioNever);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormWriteOver";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Write-Over Existing Copy";
			this.Load += new System.EventHandler(this.FormWriteOver_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormWriteOver_FormClosing);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.RadioButton RadioRestore;
		private System.Windows.Forms.RadioButton RadioUpdate;
		private System.Windows.Forms.RadioButton RadioAlways;
		private System.Windows.Forms.RadioButton RadioNever;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.RadioButton RadioChoose;
	}
}
