#pragma warning disable 1591

namespace DataNetTool
{
    partial class FormDetailContract
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && LabelClientPhoto.Image != null)
            {
                System.Drawing.Image photo = LabelClientPhoto.Image;
                LabelClientPhoto.Image = null;
                photo.Dispose();
            }
            if (disposing && (components != null))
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDetailContract));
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
            this.GroupContract = new System.Windows.Forms.GroupBox();
            this.TextBalance = new System.Windows.Forms.Label();
            this.LabelBalance = new System.Windows.Forms.Label();
            this.TextPremium = new System.Windows.Forms.Label();
            this.LabelPremium = new System.Windows.Forms.Label();
            this.TextMode = new System.Windows.Forms.Label();
            this.LabelMode = new System.Windows.Forms.Label();
            this.TextBenefit = new System.Windows.Forms.Label();
            this.LabelBenefit = new System.Windows.Forms.Label();
            this.TextStatus = new System.Windows.Forms.Label();
            this.LabelStatus = new System.Windows.Forms.Label();
            this.TextProduct = new System.Windows.Forms.Label();
            this.LabelProduct = new System.Windows.Forms.Label();
            this.TextCompany = new System.Windows.Forms.Label();
            this.LabelCompany = new System.Windows.Forms.Label();
            this.TextNumber = new System.Windows.Forms.Label();
            this.LabelNumber = new System.Windows.Forms.Label();
            this.GroupAgent.SuspendLayout();
            this.GroupClient.SuspendLayout();
            this.GroupContract.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupAgent
            // 
            this.GroupAgent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GroupAgent.Controls.Add(this.TextAgentName);
            this.GroupAgent.Controls.Add(this.LabelAgentName);
            this.GroupAgent.Controls.Add(this.TextAgentCode);
            this.GroupAgent.Controls.Add(this.LabelAgentCode);
            this.GroupAgent.Location = new System.Drawing.Point(4, 8);
            this.GroupAgent.Name = "GroupAgent";
            this.GroupAgent.Size = new System.Drawing.Size(424, 68);
            this.GroupAgent.TabIndex = 0;
            this.GroupAgent.TabStop = false;
            this.GroupAgent.Text = "Agent";
            // 
            // TextAgentName
            // 
            this.TextAgentName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextAgentName.Location = new System.Drawing.Point(200, 40);
            this.TextAgentName.Name = "TextAgentName";
            this.TextAgentName.Size = new System.Drawing.Size(216, 20);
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
            this.GroupClient.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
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
            this.GroupClient.Size = new System.Drawing.Size(424, 128);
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
            this.TextClientName.Size = new System.Drawing.Size(216, 20);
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
            this.LabelClientPhoto.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelClientPhoto.Location = new System.Drawing.Point(8, 20);
            this.LabelClientPhoto.Name = "LabelClientPhoto";
            this.LabelClientPhoto.Size = new System.Drawing.Size(80, 100);
            this.LabelClientPhoto.TabIndex = 0;
            this.LabelClientPhoto.Tag = "";
            this.LabelClientPhoto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TableMess
            // 
            this.TableMess.Location = new System.Drawing.Point(372, 420);
            this.TableMess.Name = "TableMess";
            this.TableMess.Size = new System.Drawing.Size(52, 16);
            this.TableMess.TabIndex = 4;
            this.TableMess.Table = new Library.StringTable(resources.GetString("TableMess.Table"));
            this.TableMess.TabStop = false;
            this.TableMess.Visible = false;
            // 
            // PushClose
            // 
            this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.PushClose.Location = new System.Drawing.Point(172, 416);
            this.PushClose.Name = "PushClose";
            this.PushClose.Size = new System.Drawing.Size(73, 23);
            this.PushClose.TabIndex = 3;
            this.PushClose.Text = "Close";
            // 
            // GroupContract
            // 
            this.GroupContract.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GroupContract.Controls.Add(this.TextBalance);
            this.GroupContract.Controls.Add(this.LabelBalance);
            this.GroupContract.Controls.Add(this.TextPremium);
            this.GroupContract.Controls.Add(this.LabelPremium);
            this.GroupContract.Controls.Add(this.TextMode);
            this.GroupContract.Controls.Add(this.LabelMode);
            this.GroupContract.Controls.Add(this.TextBenefit);
            this.GroupContract.Controls.Add(this.LabelBenefit);
            this.GroupContract.Controls.Add(this.TextStatus);
            this.GroupContract.Controls.Add(this.LabelStatus);
            this.GroupContract.Controls.Add(this.TextProduct);
            this.GroupContract.Controls.Add(this.LabelProduct);
            this.GroupContract.Controls.Add(this.TextCompany);
            this.GroupContract.Controls.Add(this.LabelCompany);
            this.GroupContract.Controls.Add(this.TextNumber);
            this.GroupContract.Controls.Add(this.LabelNumber);
            this.GroupContract.Location = new System.Drawing.Point(4, 220);
            this.GroupContract.Name = "GroupContract";
            this.GroupContract.Size = new System.Drawing.Size(424, 188);
            this.GroupContract.TabIndex = 2;
            this.GroupContract.TabStop = false;
            this.GroupContract.Text = "Contract";
            // 
            // TextBalance
            // 
            this.TextBalance.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextBalance.Location = new System.Drawing.Point(200, 160);
            this.TextBalance.Name = "TextBalance";
            this.TextBalance.Size = new System.Drawing.Size(92, 20);
            this.TextBalance.TabIndex = 15;
            this.TextBalance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelBalance
            // 
            this.LabelBalance.Location = new System.Drawing.Point(96, 164);
            this.LabelBalance.Name = "LabelBalance";
            this.LabelBalance.Size = new System.Drawing.Size(104, 16);
            this.LabelBalance.TabIndex = 14;
            this.LabelBalance.Text = "Balance";
            // 
            // TextPremium
            // 
            this.TextPremium.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextPremium.Location = new System.Drawing.Point(200, 140);
            this.TextPremium.Name = "TextPremium";
            this.TextPremium.Size = new System.Drawing.Size(92, 20);
            this.TextPremium.TabIndex = 13;
            this.TextPremium.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelPremium
            // 
            this.LabelPremium.Location = new System.Drawing.Point(96, 144);
            this.LabelPremium.Name = "LabelPremium";
            this.LabelPremium.Size = new System.Drawing.Size(104, 16);
            this.LabelPremium.TabIndex = 12;
            this.LabelPremium.Text = "Premium";
            // 
            // TextMode
            // 
            this.TextMode.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextMode.Location = new System.Drawing.Point(200, 120);
            this.TextMode.Name = "TextMode";
            this.TextMode.Size = new System.Drawing.Size(92, 20);
            this.TextMode.TabIndex = 11;
            this.TextMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LabelMode
            // 
            this.LabelMode.Location = new System.Drawing.Point(96, 124);
            this.LabelMode.Name = "LabelMode";
            this.LabelMode.Size = new System.Drawing.Size(104, 16);
            this.LabelMode.TabIndex = 10;
            this.LabelMode.Text = "Mode";
            // 
            // TextBenefit
            // 
            this.TextBenefit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextBenefit.Location = new System.Drawing.Point(200, 100);
            this.TextBenefit.Name = "TextBenefit";
            this.TextBenefit.Size = new System.Drawing.Size(92, 20);
            this.TextBenefit.TabIndex = 9;
            this.TextBenefit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LabelBenefit
            // 
            this.LabelBenefit.Location = new System.Drawing.Point(96, 104);
            this.LabelBenefit.Name = "LabelBenefit";
            this.LabelBenefit.Size = new System.Drawing.Size(104, 16);
            this.LabelBenefit.TabIndex = 8;
            this.LabelBenefit.Text = "Benefit";
            // 
            // TextStatus
            // 
            this.TextStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextStatus.Location = new System.Drawing.Point(200, 80);
            this.TextStatus.Name = "TextStatus";
            this.TextStatus.Size = new System.Drawing.Size(216, 20);
            this.TextStatus.TabIndex = 7;
            this.TextStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LabelStatus
            // 
            this.LabelStatus.Location = new System.Drawing.Point(96, 84);
            this.LabelStatus.Name = "LabelStatus";
            this.LabelStatus.Size = new System.Drawing.Size(104, 16);
            this.LabelStatus.TabIndex = 6;
            this.LabelStatus.Text = "Status";
            // 
            // TextProduct
            // 
            this.TextProduct.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextProduct.Location = new System.Drawing.Point(200, 60);
            this.TextProduct.Name = "TextProduct";
            this.TextProduct.Size = new System.Drawing.Size(216, 20);
            this.TextProduct.TabIndex = 5;
            this.TextProduct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LabelProduct
            // 
            this.LabelProduct.Location = new System.Drawing.Point(96, 64);
            this.LabelProduct.Name = "LabelProduct";
            this.LabelProduct.Size = new System.Drawing.Size(104, 16);
            this.LabelProduct.TabIndex = 4;
            this.LabelProduct.Text = "Product";
            // 
            // TextCompany
            // 
            this.TextCompany.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextCompany.Location = new System.Drawing.Point(200, 40);
            this.TextCompany.Name = "TextCompany";
            this.TextCompany.Size = new System.Drawing.Size(216, 20);
            this.TextCompany.TabIndex = 3;
            this.TextCompany.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LabelCompany
            // 
            this.LabelCompany.Location = new System.Drawing.Point(96, 44);
            this.LabelCompany.Name = "LabelCompany";
            this.LabelCompany.Size = new System.Drawing.Size(104, 16);
            this.LabelCompany.TabIndex = 2;
            this.LabelCompany.Text = "Company";
            // 
            // TextNumber
            // 
            this.TextNumber.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextNumber.Location = new System.Drawing.Point(200, 20);
            this.TextNumber.Name = "TextNumber";
            this.TextNumber.Size = new System.Drawing.Size(120, 20);
            this.TextNumber.TabIndex = 1;
            this.TextNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LabelNumber
            // 
            this.LabelNumber.Location = new System.Drawing.Point(96, 24);
            this.LabelNumber.Name = "LabelNumber";
            this.LabelNumber.Size = new System.Drawing.Size(104, 16);
            this.LabelNumber.TabIndex = 0;
            this.LabelNumber.Text = "Number";
            // 
            // FormDetailContract
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(434, 444);
            this.ControlBox = false;
            this.Controls.Add(this.GroupContract);
            this.Controls.Add(this.PushClose);
            this.Controls.Add(this.TableMess);
            this.Controls.Add(this.GroupAgent);
            this.Controls.Add(this.GroupClient);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDetailContract";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Details";
            this.Load += new System.EventHandler(this.FormDetailContract_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDetailContract_FormClosing);
            this.GroupAgent.ResumeLayout(false);
            this.GroupClient.ResumeLayout(false);
            this.GroupContract.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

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
        public System.Windows.Forms.Label LabelClientPhoto;
        private Library.CtrlStringTable TableMess;
        private System.Windows.Forms.Label TextAgentName;
        private System.Windows.Forms.Label LabelAgentName;
        private System.Windows.Forms.Label TextAgentCode;
        private System.Windows.Forms.Label LabelAgentCode;
        private System.Windows.Forms.Button PushClose;
        private System.Windows.Forms.GroupBox GroupContract;
        private System.Windows.Forms.Label TextStatus;
        private System.Windows.Forms.Label LabelStatus;
        private System.Windows.Forms.Label TextProduct;
        private System.Windows.Forms.Label LabelProduct;
        private System.Windows.Forms.Label TextCompany;
        private System.Windows.Forms.Label LabelCompany;
        private System.Windows.Forms.Label TextNumber;
        private System.Windows.Forms.Label LabelNumber;
        private System.Windows.Forms.Label TextPremium;
        private System.Windows.Forms.Label LabelPremium;
        private System.Windows.Forms.Label TextMode;
        private System.Windows.Forms.Label LabelMode;
        private System.Windows.Forms.Label TextBenefit;
        private System.Windows.Forms.Label LabelBenefit;
        private System.Windows.Forms.Label TextBalance;
        private System.Windows.Forms.Label LabelBalance;
    }
}

#pragma warning restore 1591
