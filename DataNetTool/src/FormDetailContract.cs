/*
 * Fills the dialog's read-only labels from the agent, client, app and contract tables passed to
 * the constructor. On load it scales the form, restores saved form settings, shows the client
 * photo, and then sends packets to the contract's plug-in to get client and premium figures. The
 * premium is converted to a gross amount, and the money fields are formatted in the contract's
 * currency. Settings are saved again on close. Load and FormClosing use fields that only the
 * six-argument constructor sets.
 */
#pragma warning disable 1591

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

using Library;

using DataNetCommon;

namespace DataNetTool
{
    public partial class FormDetailContract : Form
    {
        private string RPath;
        private string IName;
        public InitFile Init;
        private Sizer TheSizer;
        private float FontScale;

        private TableBasic TableAgent;
        private TableBasic TableClient;
        private TableBasic TableApp;
        private TableBasic TableContract;

        /// <summary>
        /// Builds the controls and passes the element and the form to LangManager.PushControl; it
        /// sets none of the fields.
        /// </summary>
        public FormDetailContract(XmlElement e)
        {
            InitializeComponent();
            LangManager.PushControl(e, this);
        }

        public FormDetailContract(string r_path, float font_scale,
            TableBasic t_agent, TableBasic t_client, TableBasic t_app, TableBasic t_contract)
        {
            InitializeComponent();
            RPath = r_path;
            // IName is the settings file that Load reads and FormClosing writes.
            IName = "FormDetailContract.Init";
            Init = new InitFile();
            TheSizer = new Sizer(this);

            FontScale = font_scale;

            TableAgent = t_agent;
            TableClient = t_client;
            TableApp = t_app;
            TableContract = t_contract;
        }

        private void FormDetailContract_Load(
            object sender,
            EventArgs e)
        {
            // Sizing runs before Init.FormLoad, so whatever FormLoad restores is applied to the
            // already scaled form.
            TheSizer.Update(FontScale);
            TheSizer.FormSize(FontScale);

            Init.FileLoad(IName);
            Init.FormLoad(this);

            TextAgentCode.Text = TableAgent["CompanyNumber"].GetString();
            TextAgentName.Text = TableAgent["Node"].GetString();

            string s;
            try
            {
                s = TableClient["Photo"].GetString();
                // An empty photo string is sent to the catch by throwing, so a missing photo and a
                // decode failure both show the BlankPhoto text instead of an image.
                if (s.Length > 0)
                {
                    Bitmap b = Picture.FromBase64(s);
                    // The resized copy fits the 80 by 100 label, and because it is a separate
                    // bitmap the decoded original can be disposed.
                    LabelClientPhoto.Image = new Bitmap(b, LabelClientPhoto.Width, LabelClientPhoto.Height);
                    b.Dispose();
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

            // The contract Type is the index that picks which plug-in is invoked, both here and
            // for the fee lookup below.
            string index = TableContract["Type"].GetString();

            // Pull adds the contract's fields to a packet that already holds the app's FormData;
            // that markup is then wrapped in a Packet element and parsed into pi_packet, which the
            // plug-in fills with Report values.
            Packet ask_packet = new Packet();
            ask_packet["FormData"] = TableApp["FormData"].GetString();
            DataNetUtil.TableContract.Pull(
                ask_packet, TableContract);

            Packet pi_packet = new Packet();
            pi_packet.MarkupIn("<Packet>" + ask_packet.MarkupOut(false) + "</Packet>", "Packet");
            DataNetUtil.ContractPlugIn.Invoke(
                RPath,
                index,
                pi_packet,
                "ReportInfoCurrent");

            TextNumber.Text = TableContract["PolicyNumber"].GetString();
            TextCompany.Text = TableContract["CompanyIndex"].GetString();
            TextProduct.Text = TableContract["ProductName"].GetString();

            string status = DataNetUtil.UtilityContract.GetStatus(
                    RPath,
                    TableContract).ToString();
            // The status value becomes part of a message key; for example, 2 gives "Status2".
            TextStatus.Text = TableMess.Table["Status" + status];

            TextClientName.Text = pi_packet.GetString("ReportClientName");
            string sex = "Male";
            // Any non-zero sex code shows as Female.
            if (pi_packet.GetInt32("ReportClientSex") != 0)
            {
                sex = "Female";
            }
            TextClientSex.Text = TableMess.Table["Sex" + sex];
            DateTime today = DateTime.Today;
            DateTime dob = pi_packet.GetDateTime("ReportClientDOB");
            int age = PersonAge.CalcAgeLast(dob, today);
            TextClientDOB.Text = dob.ToString("d");
            TextClientAge.Text = age.ToString();

            decimal benefit = pi_packet.GetDecimal("ReportBenefitAmount");
            int mode = pi_packet.GetInt32("ReportPremiumMode");
            decimal premium = pi_packet.GetDecimal("ReportPremiumAmount");

            // The second call on the same packet must come after the first; it adds the PayFee
            // object read on the next line.
            DataNetUtil.ContractPlugIn.Invoke(
                RPath,
                index,
                pi_packet,
                "GetPayFee Agent");
            PayFee pay_fee = (PayFee)pi_packet["PayFee"];

            // CalcGross fills t_03 and t_12 from the premium held in t_10. Only t_03 replaces the
            // displayed premium.
            decimal t_03 = 0;
            decimal t_12 = 0;
            decimal t_10 = premium;
            pay_fee.CalcGross(
                ref t_03,
                ref t_12,
                t_10);

            premium = t_03;

            string currency_code = TableContract["CurrencyCode"].GetString();
            NumberFormatInfo format = TextForm.GetCurrencyInfo(currency_code);

            // The benefit is shown with 0 decimals; premium and balance are shown with 2.
            TextBenefit.Text = TextForm.SetDollar(
                benefit, 0, format);

            string mode_index = "";
            // Codes 1 to 3 pick a mode name, and 0 or any other value falls to Annually; for
            // example, 7 gives "ModeAnnually".
            switch (mode)
            {
                case 1:
                    mode_index = "Semiannually";
                    break;
                case 2:
                    mode_index = "Quarterly";
                    break;
                case 3:
                    mode_index = "Monthly";
                    break;
                case 0:
                default:
                    mode_index = "Annually";
                    break;
            }
            TextMode.Text = TableMess.Table["Mode" + mode_index];

            TextPremium.Text = TextForm.SetDollar(
            premium, 2, format);

            // The balance comes from the contract table's Total, not from the plug-in packet.
            decimal amount = TableContract["Total"].GetDecimal();
            TextBalance.Text = TextForm.SetDollar(
                amount, 2, format);
        }

        private void FormDetailContract_FormClosing(
            object sender,
            FormClosingEventArgs e)
        {
            // Settings are saved only when no handler has cancelled the close. FormSave writes the
            // form's state before FileSave stores it.
            if (e.Cancel == false)
            {
                Init.FormSave(this);
                Init.FileSave(IName);
            }
        }
    }
}

#pragma warning restore 1591
