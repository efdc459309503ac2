// The admin console's part for a tool plug-in: makes a Local DataNet database (a SQLite file in
// run/AdminTool/) with an agent, clients, contracts, an application and groups, wires the tool's
// callbacks to that database, lists the tool's menu and runs the menu item named on the command
// line; the tool opens its dialog on records read through the callbacks and the choice made is
// printed when it closes. With ok or cancel after the word the example presses that button itself.
//   xvfb-run -a mono run/AdminTool.exe [menu | NameSelect | GroupSelect | FindUsing | ConfirmPerson |
//     DetailPerson | ConfirmContract | DetailContract | ImpPersonExist] [ok | cancel]
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Library;
using DataNetTool;

namespace AdminToolExample
{
	/// <summary>
	/// A tool plug-in as the console loads it: one menu item per dialog.
	/// </summary>
	public class ExampleTool : AdminTool
	{
		/// <summary>
		/// Each row pairs the value stored under "Form" in a menu item's packet, which DoForm
		/// switches on, with the text shown for that item in the menu.
		/// </summary>
		private static string [,] Items = {
			{"NameSelect", "Find a client by name"}, {"GroupSelect", "Select a group"}, {"FindUsing", "Find using"},
			{"ConfirmPerson", "Confirm the client"}, {"DetailPerson", "Client details"}, {"ConfirmContract", "Confirm a contract"},
			{"DetailContract", "Contract details"}, {"ImpPersonExist", "Import a client"} };

		/// <summary>
		/// "ok" or "cancel": the button the example presses once a dialog shows; empty to wait for the user.
		/// </summary>
		public string Press = string.Empty;

		/// <summary>
		/// Main prints these values in its banner line, for example "Example tool 1.0, menu:".
		/// </summary>
		public ExampleTool()
		{
			VNum = "1.0";
			Comment = "Example tool";
			Company = "Example";
		}

		/// <summary>
		/// Builds a new list with new packets on every read. Main reads ListMenu twice, so filling
		/// the matched item's packet later does not touch the first listing.
		/// </summary>
		public override ArrayList ListMenu
		{
			get
			{
				ArrayList a = new ArrayList();
				for (int i = 0; i < Items.GetLength(0); i++)
				{
					Packet p = new Packet();
					p["Form"] = Items[i, 0];
					a.Add(new AdminMenu(Items[i, 1], p));
				}
				return a;
			}
		}

		/// <summary>
		/// Only the query, list and message callbacks are required here; DrillDown checks the chain
		/// and drill-down callbacks itself.
		/// </summary>
		public override bool CanStart()
		{
			return ToolQuery != null && ToolList != null && ToolMessage != null;
		}

		/// <summary>
		/// Before the switch, every case reads the first undeleted agent and that agent's first
		/// client. First throws if either is missing, even for forms that use neither, such as
		/// FindUsing. A Form value matching no case does nothing.
		/// </summary>
		public override void DoForm(Packet DataParam)
		{
			float scale = 1.0F;
			TableBasic agent = First(Query("Agent", "IsDeleted = 0"));
			TableBasic client = First(Query("Client", "ParentGuid = '" + SQLEscape.Out(agent.MyGuid) + "'"));
			switch (DataParam.GetString("Form"))
			{
				case "NameSelect":
				{
					// The where clause comes from the packet's first and last names with an empty
					// middle name. Main sets only NameLast, to "Sm".
					string where = AdminQuery.WhereName(DataParam.GetString("NameFirst"), string.Empty, DataParam.GetString("NameLast"));
					ArrayList a = new ArrayList();
					// One ListItem names the Client table, the MyGuid column, the seven shown
					// columns, the filter and the sort "NameLast, NameFirst". ToolList turns it
					// into the dialog's rows through TheDatabase.List.
					a.Add(new ListItem("Client", "MyGuid", new string [] {"NameFirst", "NameMiddle", "NameLast", "Node", "Sex", "DateBirth", "Age"}, where, "NameLast, NameFirst"));
					FormNameSelect f = new FormNameSelect(scale, ToolList(null, "Names", a));
					// On OK, the chosen id is printed and then traced up its chain by DrillDown.
					if (Show(f) == DialogResult.OK)
					{
						Print("IDPerson", f.IDPerson);
						DrillDown("Client", f.IDPerson);
					}
					break;
				}
				case "GroupSelect":
				{
					ArrayList a = new ArrayList();
					a.Add(new ListItem("Sponsor", "MyGuid", new string [] {"GroupNumber", "Node", "Payer", "PayerAlt", "Stats"}, "IsDeleted = 0", "GroupNumber"));
					FormGroupSelect f = new FormGroupSelect(scale, ToolList(null, "Groups", a));
					if (Show(f) == DialogResult.OK) Print("IDGroup", f.IDGroup);
					break;
				}
				case "FindUsing":
				{
					FormFindUsing f = new FormFindUsing(scale);
					if (Show(f) == DialogResult.OK) Print("FindUsing", f.FindUsing.ToString());
					break;
				}
				case "ConfirmPerson":
					// ConfirmPerson and both contract dialogs take Yes, not OK, as acceptance.
					// DetailPerson only shows and prints nothing.
					if (Show(new FormConfirmPerson(scale, agent, client)) == DialogResult.Yes) Print("Client", client.MyGuid);
					break;
				case "DetailPerson":
					Show(new FormDetailPerson(scale, agent, client));
					break;
				case "ConfirmContract":
				{
					// This form gets every contract of the client. DetailContract, by contrast,
					// takes only the first contract and its first application.
					FormConfirmContract f = new FormConfirmContract(RPath, scale, agent, client, Query("Contract", "ParentGuid = '" + SQLEscape.Out(client.MyGuid) + "'"));
					if (Show(f) == DialogResult.Yes) Print("IDContract", f.IDContract);
					break;
				}
				case "DetailContract":
				{
					// Setup gives only the first contract, P-2001, an App record. If the first row
					// returned here were another contract, First would throw on the empty App
					// query.
					TableBasic contract = First(Query("Contract", "ParentGuid = '" + SQLEscape.Out(client.MyGuid) + "'"));
					TableBasic app = First(Query("App", "ParentGuid = '" + SQLEscape.Out(contract.MyGuid) + "'"));
					Show(new FormDetailContract(RPath, scale, agent, client, app, contract));
					break;
				}
				case "ImpPersonExist":
				{
					// A client comes in as markup; the clients of the same name may be that person.
					TableBasic t = (TableBasic)Template("Client").Clone(false);
					AdminTable.ImportMarkup(t, DataParam.GetString("Markup"));
					Packet data_person = ToPacket(t);
					ArrayList list = new ArrayList();
					// The candidates are the clients matched by the imported first and last names.
					// With Main's markup, those are Mary and Smith.
					foreach (TableBasic c in Query("Client", AdminQuery.WhereName(t["NameFirst"].GetString(), string.Empty, t["NameLast"].GetString())))
					{
						list.Add(ToPacket(c));
					}
					FormImpPersonExist f = new FormImpPersonExist(scale, data_person, list);
					if (Show(f) == DialogResult.Yes) Print("Guid", f.Guid);
					break;
				}
			}
		}

		/// <summary>
		/// With Press set, the Shown handler clicks a matching button once the dialog is up, or
		/// closes the form if none is found. Either way, the result is printed after the dialog's
		/// title.
		/// </summary>
		private DialogResult Show(Form f)
		{
			if (Press.Length > 0)
			{
				// a dialog without such a button (the details have only Close) is closed as the title bar's X does
				f.Shown += delegate(object sender, EventArgs e) { if (!PressButton(f, f)) f.Close(); };
			}
			DialogResult r = f.ShowDialog();
			Console.WriteLine(f.Text + ": " + r);
			return r;
		}

		/// <summary>
		/// Searches depth-first through nested controls and clicks the first enabled match.
		/// Returning true stops the search at every level.
		/// </summary>
		private bool PressButton(Form f, Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				Button b = c as Button;
				// "ok" matches OK or Yes buttons. Any other nonempty Press, not only "cancel",
				// matches Cancel or No.
				if (b != null && b.Enabled && (Press == "ok" ? (b.DialogResult == DialogResult.OK || b.DialogResult == DialogResult.Yes)
					: (b.DialogResult == DialogResult.Cancel || b.DialogResult == DialogResult.No)))
				{
					b.PerformClick();
					return true;
				}
				if (PressButton(f, c)) return true;
			}
			return false;
		}

		private void Print(string what, string choice)
		{
			// An empty choice prints as "(none)", for example "Choice IDGroup: (none)".
			Console.WriteLine("Choice " + what + ": " + (choice.Length > 0 ? choice : "(none)"));
		}

		/// <summary>
		/// Shows where a chosen record sits: the guids of its chain up to its agent.
		/// </summary>
		private void DrillDown(string table, string guid)
		{
			// Nothing is traced when no record was chosen or when the host supplied no chain or
			// drill-down callback.
			if (guid.Length == 0 || ToolChainList == null || ToolDrillDown == null) return;
			BasicChainList c = new BasicChainList();
			c.start_table = table;
			c.start_guid = guid;
			c.stop_table = "Agent";
			// In Main, this callback runs c.Trace against the database and fills c in place.
			// ChainToPath then builds the path from it, and Main's drill-down prints that path
			// with tabs turned into slashes.
			ToolChainList(null, "Chain", c);
			ToolDrillDown(AdminUtility.ChainToPath(c));
		}

		private TableBasic Template(string name)
		{
			return ToolGetInternal(name);
		}

		/// <summary>
		/// Passes one QueryItem holding the table's template, the where text and an empty third
		/// argument. Callers cast the returned entries to TableBasic.
		/// </summary>
		private ArrayList Query(string name, string where)
		{
			ArrayList q = new ArrayList();
			q.Add(new QueryItem(Template(name), where, string.Empty));
			return ToolQuery(null, name, q);
		}

		/// <summary>
		/// Throws rather than returning null, so callers can read MyGuid directly. Main's catch
		/// prints "Error: No record found".
		/// </summary>
		private static TableBasic First(ArrayList a)
		{
			if (a.Count == 0) throw new Exception("No record found");
			return (TableBasic)a[0];
		}

		/// <summary>
		/// Builds the packet the import dialog shows for a client, with its guid in Tag. For Mary
		/// this gives "Smith, Mary" with ClientDOB and an age from CalcAgeLast. John has HasDOB
		/// false, so he gets his stored age of 52 and no ClientDOB. A photo is decoded from base64
		/// only when one is present.
		/// </summary>
		private static Packet ToPacket(TableBasic t)
		{
			Packet p = new Packet();
			p.Tag = t.MyGuid;
			p["ClientNameReverse"] = t["NameLast"].GetString() + ", " + t["NameFirst"].GetString();
			p["ClientSex"] = (int)t["Sex"].GetInt64();
			if (t["HasDOB"].GetInt64() != 0)
			{
				p["ClientDOB"] = t["DateBirth"].GetDateTime();
				p["ClientAge"] = PersonAge.CalcAgeLast(t["DateBirth"].GetDateTime());
			}
			else
			{
				p["ClientAge"] = (int)t["Age"].GetInt64();
			}
			string photo = t["Photo"].GetString();
			if (photo.Length > 0) p["ClientPhoto"] = Convert.FromBase64String(photo);
			return p;
		}
	}

	public class Program
	{
		/// <summary>
		/// Set by Setup before any callback runs. The delegates in Main read it at call time.
		/// </summary>
		private static Database TheDatabase;
		/// <summary>
		/// Maps each table name to the template read from its XML file. Add clones from it and
		/// ToolGetInternal returns it, giving null for names Setup never loaded.
		/// </summary>
		private static Hashtable Tables = new Hashtable();

		[STAThread]
		public static int Main(string[] args)
		{
			// With no arguments, the run lists the menu and exits with 0.
			string word = args.Length > 0 ? args[0] : "menu";
			try
			{
				// The database is built under RPath, but the XML and photo files are read through
				// the relative path "examples/AdminTool/", so the working directory must contain
				// it.
				string rpath = new AssemblyInfo().RPath;
				Setup(rpath, "examples/AdminTool/");

				ExampleTool tool = new ExampleTool();
				tool.RPath = rpath;
				tool.Info["User"] = "admin";
				// The second argument is lowercased, so "OK" works like "ok".
				tool.Press = args.Length > 1 ? args[1].ToLower() : string.Empty;
				// Messages are printed and answered with OK without showing a box.
				tool.ToolMessage = delegate(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { Console.WriteLine(caption + ": " + text); return DialogResult.OK; };
				tool.ToolGetInternal = delegate(string type) { return (TableBasic)Tables[type]; };
				tool.ToolQuery = delegate(Form parent, string status, ArrayList list) { return TheDatabase.Query(list); };
				tool.ToolList = delegate(Form parent, string status, ArrayList list) { return TheDatabase.List(list); };
				tool.ToolCount = delegate(Form parent, string status, ArrayList list) { return TheDatabase.Count(list); };
				tool.ToolTableRead = delegate(Form parent, string status, TableBasic t) { TheDatabase.Read(t); };
				tool.ToolChainList = delegate(Form parent, string status, BasicChainList c) { c.Trace(TheDatabase); };
				tool.ToolDrillDown = delegate(string path) { Console.WriteLine("Drill down: " + path.Replace('\t', '/')); };

				// Main sets all three required callbacks above, so this check passes in this run.
				if (!tool.CanStart())
				{
					Console.WriteLine("The tool cannot start");
					return 1;
				}
				Console.WriteLine(tool.Comment + " " + tool.VNum + ", menu:");
				foreach (AdminMenu m in tool.ListMenu)
				{
					Console.WriteLine("  " + m.DataParam.GetString("Form") + ": " + m.Text);
				}
				if (word == "menu") return 0;
				// This second read yields fresh packets. The matching item gets both NameLast and
				// Markup; only NameSelect and ImpPersonExist read them.
				foreach (AdminMenu m in tool.ListMenu)
				{
					if (m.DataParam.GetString("Form") != word) continue;
					m.DataParam["NameLast"] = "Sm";
					m.DataParam["Markup"] = "<Client><NameFirst Data=\"Mary\" /><NameLast Data=\"Smith\" /><Sex Data=\"1\" /><Age Data=\"40\" /></Client>";
					tool.DoForm(m.DataParam);
					return 0;
				}
				// An unknown word exits with 1 after the menu has been printed.
				Console.WriteLine("No menu item \"" + word + "\"");
				return 1;
			}
			catch (Exception e)
			{
				// Any exception, such as a missing data file or First finding no record, ends the
				// run with 1.
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
		}

		/// <summary>
		/// A new local database holding one agent, two clients (one with a photo and a birth date),
		/// the first client's contracts and application, and two groups.
		/// </summary>
		private static void Setup(string rpath, string dpath)
		{
			// An existing file is deleted so that every run starts from the same records.
			string file = Path.Combine(rpath, "AdminTool", "AdminTool.sqlite");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			if (File.Exists(file)) File.Delete(file);
			TheDatabase = new Database(DataModeStore.Local, DataModeAccess.Access_ReadWrite, string.Empty, file, string.Empty, string.Empty);
			TheDatabase.Validate(true);
			// Each table's schema is read from Database/<name>.XML, created in the database and
			// kept in Tables. This must happen before Add, which clones from Tables.
			foreach (string name in new string [] {"Agent", "Client", "Contract", "App", "Sponsor"})
			{
				TableBasic t = new TableBasic();
				t.MarkupIn(TableModeMarkup.XmlHuman, File.ReadAllText(dpath + "Database/" + name + ".XML"));
				TheDatabase.Schema(t, true);
				Tables[name] = t;
			}
			// The same context is passed to every Insert below.
			ContextBasic clerk = new ContextBasic(0, "admin", "example");

			// The agent has no parent. Each later record is linked to its parent through Add.
			TableBasic agent = Add("Agent", null);
			agent["Node"].MyData = "Jane Agent";
			agent["CompanyNumber"].MyData = "A-1001";
			TheDatabase.Insert(agent, clerk, null);

			TableBasic mary = Add("Client", agent);
			mary["NameFirst"].MyData = "Mary";
			mary["NameLast"].MyData = "Smith";
			mary["Node"].MyData = "Mary Smith";
			mary["Sex"].MyData = 1;
			mary["HasDOB"].MyData = true;
			mary["DateBirth"].MyData = new DateTime(1980, 3, 15);
			mary["Photo"].MyData = Convert.ToBase64String(File.ReadAllBytes(dpath + "Photo.PNG"));
			TheDatabase.Insert(mary, clerk, null);

			TableBasic john = Add("Client", agent);
			john["NameFirst"].MyData = "John";
			john["NameLast"].MyData = "Smithers";
			john["Node"].MyData = "John Smithers";
			john["Sex"].MyData = 0;
			john["HasDOB"].MyData = false;
			john["Age"].MyData = 52;
			TheDatabase.Insert(john, clerk, null);

			// In force, lapsed and waiting for issue.
			string [,] contracts = { {"P-2001", "Annuity Plus", "false", "true", "false"}, {"P-2002", "Income Plan", "false", "true", "true"}, {"P-2003", "Annuity Plus", "true", "false", "false"} };
			// Each row holds a policy number, a product, PendingIssue, IsIssued and IsClosed.
			// Total is 12500.50 times (i + 1): 12500.50, 25001.00 and 37501.50. ClosedCode is 1
			// only for the closed P-2002.
			for (int i = 0; i < contracts.GetLength(0); i++)
			{
				TableBasic c = Add("Contract", mary);
				c["Type"].MyData = "ContractSample";
				c["PolicyNumber"].MyData = contracts[i, 0];
				c["CompanyIndex"].MyData = "C01";
				c["ProductName"].MyData = contracts[i, 1];
				c["CurrencyCode"].MyData = "USD";
				c["Total"].MyData = 12500.50m * (i + 1);
				c["PendingIssue"].MyData = bool.Parse(contracts[i, 2]);
				c["IsIssued"].MyData = bool.Parse(contracts[i, 3]);
				c["IsClosed"].MyData = bool.Parse(contracts[i, 4]);
				c["ClosedCode"].MyData = c["IsClosed"].GetBoolean() ? 1 : 0;
				TheDatabase.Insert(c, clerk, null);
				// The App's FormData is the packet's markup wrapped in a Packet element.
				if (i == 0)
				{
					TableBasic app = Add("App", c);
					Packet form = new Packet();
					form["ClientName"] = "Mary Smith";
					form["ClientSex"] = 1;
					form["ClientDOB"] = new DateTime(1980, 3, 15);
					form["BenefitAmount"] = 250000m;
					form["PremiumMode"] = 3;
					form["PremiumAmount"] = 200m;
					app["FormData"].MyData = "<Packet>" + form.MarkupOut(true) + "</Packet>";
					TheDatabase.Insert(app, clerk, null);
				}
			}

			// Each row holds a group number, a name, a payer, an alternate payer and Stats markup.
			// Empty strings are stored as they are.
			string [,] groups = { {"G-10", "Teachers Union", "Union Treasury", "", "<Stats><Count Total=\"1250\" /></Stats>"}, {"G-20", "City Workers", "", "City Payroll", "<Stats />"} };
			for (int i = 0; i < groups.GetLength(0); i++)
			{
				TableBasic g = Add("Sponsor", agent);
				g["GroupNumber"].MyData = groups[i, 0];
				g["Node"].MyData = groups[i, 1];
				g["Payer"].MyData = groups[i, 2];
				g["PayerAlt"].MyData = groups[i, 3];
				g["Stats"].MyData = groups[i, 4];
				TheDatabase.Insert(g, clerk, null);
			}
		}

		/// <summary>
		/// The parent links set here are what the ParentGuid filters in DoForm match. The caller
		/// fills the fields and then calls Insert.
		/// </summary>
		private static TableBasic Add(string name, TableBasic parent)
		{
			TableBasic t = (TableBasic)((TableBasic)Tables[name]).Clone(false);
			t.New();
			if (parent != null)
			{
				t.ParentTable = parent.MyName;
				t.ParentGuid = parent.MyGuid;
			}
			return t;
		}
	}
}
