/*
 * Serves one illustration form. The first request fills the product, state, age, sex and mode
 * lists from a single engine shared by every request. A click on Run builds the client and
 * proposal packets from the form, has the engine calculate them and shows ten years of values,
 * then asks the same engine for a graph, a printed PDF and an application form, each written under
 * Output/ and linked from the page. Any exception during the run is shown on the page and logged,
 * and the result panel stays hidden.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Library;
using WebPage;

namespace WebSite
{
	// The page's part: fills the drop-downs from the engine's product and state lists, and on post-back
	// runs the illustration (calculation, graph JPEG, print PDF) and links the files it wrote, with the
	// application form filled for the client.
	public class IllustrationPage : Page
	{
		/// <summary>
		/// These fields are bound by ID to the controls of the page's markup.
		/// </summary>
		protected HtmlForm FormMain;
		protected DropDownList Product, State, Age, Sex, Mode;
		protected TextBox ClientName, Premium, EMailTo;
		protected Label ErrorMessage;
		protected Panel Result;
		protected Literal Values;
		protected HyperLink GraphLink, PrintLink, ApplicationLink;

		/// <summary>
		/// Static, so one engine serves every page and request in the application.
		/// </summary>
		private static IllustrationEngine engine;

		private static IllustrationEngine Engine()
		{
			// The first call creates the engine and sets up its products; later calls reuse it.
			if (engine == null)
			{
				engine = new IllustrationEngine();
				engine.SetupProduct();
			}
			return engine;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Lists are filled only on the first load; on post-back they keep their items and the
			// user's selections.
			if (!IsPostBack)
			{
				ProdProfile all = Engine().GetProductAll();
				DropDownProduct.Fill(Product, all);
				DropDownState.Fill(State, Engine().GetStateList());
				UtilDropDownList.SelectValue(State, Engine().DefaultState);
				int age_min = 0, age_max = 0;
				Engine().GetAgeRange(all, ref age_min, ref age_max);
				// The list's upper argument is one past the profile's maximum age; 55 is the
				// preselected age.
				DropDownAge.Fill(Age, age_min, age_max + 1);
				UtilDropDownList.SelectValue(Age, "55");
				DropDownSex.Fill(Sex);
				DropDownMode.Fill(Mode);
			}
		}

		protected void Run_Click(object sender, EventArgs e)
		{
			// Errors and old results are cleared first, so a failed run leaves neither on the
			// page.
			FormLabels.ErrorOff(Controls);
			Result.Visible = false;
			try
			{
				string index = UtilDropDownList.PullValue(Product);
				ProdProfile p = Engine().GetProduct(index);
				Engine().GetProfile(p);
				// Root points the profile at the chosen product, so names such as "ObjGraph" and
				// "Company().Name" are read under it.
				p.Root = "Product(" + index + ")";

				int age = Convert.ToInt32(UtilDropDownList.PullValue(Age));
				DateTime today = DateTime.Today;
				Packet person = new Packet();
				person["ClientName"] = ClientName.Text;
				person["ClientAge"] = age;
				// The birth date is a day before the birthday, e.g. age 55 gives today minus 55
				// years minus one day, so the client has just turned that age.
				person["ClientDOB"] = today.AddYears(-age).AddDays(-1);
				person["ClientSex"] = Convert.ToInt32(UtilDropDownList.PullValue(Sex));
				Packet input = new Packet();
				input["DateOfProposal"] = today;
				input["PropStateCode"] = UtilDropDownList.PullValue(State);
				input["PropStateName"] = UtilDropDownList.PullText(State);
				input["Type"] = 0;
				// Text that is not a number throws here and ends in the catch below.
				input["Premium"] = Convert.ToDecimal(Premium.Text);
				input["ModePrem"] = Convert.ToInt32(UtilDropDownList.PullValue(Mode));
				input["ModeWith"] = 0;
				input["WithType"] = "Amount";
				Packet output = new Packet();
				Engine().InvokeCalc(p, person, input, output, "VALUES");

				StringBuilder t = new StringBuilder("<table border=\"1\"><tr><th>Age</th><th>Guaranteed value</th><th>Illustrated value</th></tr>");
				// Ten rows, from the client's age up to age + 9; GAV and IAV are read by age as
				// the index.
				for (int i = age; i < age + 10; i++)
				{
					t.Append("<tr><td>" + i + "</td><td>" + output.GetDecimal("GAV", i).ToString("C") + "</td><td>" + output.GetDecimal("IAV", i).ToString("C") + "</td></tr>");
				}
				Values.Text = t.Append("</table>").ToString();

				// (a link's Visible reads false while the Result panel is hidden: keep the flags apart)
				bool graph = p.GetString("ObjGraph").Length > 0, print = p.GetString("ObjPrint").Length > 0;
				GraphLink.Visible = graph;
				PrintLink.Visible = print;
				if (graph)
				{
					string description = String.Empty;
					Packet graph_option = new Packet();
					// Only the first graph the calculation lists is drawn.
					graph_option["Graph"] = output.GetString("GraphList").Split(',')[0];
					// InvokeGraph returns the written file's name, which is linked under Output/.
					GraphLink.NavigateUrl = "Output/" + Engine().InvokeGraph(p, person, input, output, graph_option, 640, 400, ref description);
				}
				if (print)
				{
					Packet print_option = new Packet();
					print_option["PageCover"] = 1;
					print_option["PageLedger"] = 1;
					// The PDF holds only the cover and ledger pages.
					PrintLink.NavigateUrl = "Output/" + Engine().InvokePrint(p, person, input, output, print_option);
				}
				// the application form for this illustration (address and agent are written in by hand)
				Packet app = new Packet();
				app["CompanyName"] = p.GetString("Company().Name");
				app["ProductName"] = p.GetString("Name");
				app["StateName"] = input.GetString("PropStateName");
				app["Premium"] = input.GetDecimal("Premium").ToString("C");
				app["OwnerName"] = person.GetString("ClientName");
				app["OwnerDOB"] = person.GetDateTime("ClientDOB").ToString("d");
				app["OwnerAddress"] = String.Empty;
				app["AgentName"] = String.Empty;
				// The application form is made on every run, whether or not the graph or print
				// links are set.
				ApplicationLink.NavigateUrl = "Output/" + Engine().MakeApplication("Application.RTF", app);
				if (EMailTo.Text.Trim().Length > 0 && print)
				{
					InitFile init = new InitFile();
					init.FileLoad(Engine().PathToResource + "WebPageIllustration.Init");
					// Removing "Output/" from the link gives back the file name that InvokePrint
					// returned.
					string pdf = PrintLink.NavigateUrl.Substring("Output/".Length);
					// The SMTP server is read from WebPageIllustration.Init in the engine's
					// resource folder.
					Engine().EMailOutput("illustration@localhost", EMailTo.Text.Trim(), "Your illustration", "<p>Your illustration is attached.</p>", new string[] { pdf }, init.GetString("SmtpServer"));
				}
				Result.Visible = true;
			}
			catch (Exception ex)
			{
				// The message is HTML-encoded before it is shown; the exception also goes to the
				// engine's error log.
				ErrorMessage.Text = Server.HtmlEncode(ex.Message);
				ErrorMessage.Visible = true;
				Engine().AppendErrorLog(ex);
			}
		}
	}
}
