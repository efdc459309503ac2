/*
 * Drives the DataNetTool dialogs and admin helpers directly, with no database behind them. Rec
 * builds a one-row TableBasic from a table definition and field/value pairs. Press opens a dialog
 * modally and clicks a chosen button as soon as it appears, after an optional setup step. Field
 * and Text read private controls by reflection, so the tests can check what a dialog displayed
 * after it has closed.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Library;
using DataNetTool;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The three table definitions are XmlHuman markup that Rec turns into empty records; only the
	/// fields a test sets get values.
	/// </summary>
	public class DataNetToolTests
	{
		/// <summary>
		/// The Client fields Sex, HasDOB, DateBirth and Age are what the person dialogs use to show
		/// sex and age.
		/// </summary>
		private const string Client = "<Table Name=\"Client\"><Node Type=\"String\" Length=\"90\" /><NameFirst Type=\"String\" Length=\"30\" /><NameLast Type=\"String\" Length=\"30\" />"
			+ "<Sex Type=\"Integer\" /><HasDOB Type=\"Boolean\" /><DateBirth Type=\"DateTime\" /><Age Type=\"Integer\" /><Photo Type=\"Text\" /></Table>";
		private const string Agent = "<Table Name=\"Agent\"><Node Type=\"String\" Length=\"60\" /><CompanyNumber Type=\"String\" Length=\"20\" /></Table>";
		private const string Contract = "<Table Name=\"Contract\"><Type Type=\"String\" Length=\"30\" /><PolicyNumber Type=\"String\" Length=\"20\" /><CompanyIndex Type=\"String\" Length=\"20\" />"
			+ "<ProductName Type=\"String\" Length=\"60\" /><CurrencyCode Type=\"String\" Length=\"3\" /><Total Type=\"Decimal\" Precision=\"12\" Scale=\"2\" />"
			+ "<PendingIssue Type=\"Boolean\" /><IsIssued Type=\"Boolean\" /><IsClosed Type=\"Boolean\" /><ClosedCode Type=\"Integer\" /></Table>";

		/// <summary>
		/// The values come in name/value pairs: an odd count throws IndexOutOfRangeException at
		/// values[i + 1], and a name that the definition lacks fails inside the table's indexer.
		/// </summary>
		private static TableBasic Rec(string def, params object[] values)
		{
			TableBasic t = new TableBasic();
			t.MarkupIn(TableModeMarkup.XmlHuman, def);
			// New must come before the field assignments so that the loop fills a fresh row.
			t.New();
			for (int i = 0; i < values.Length; i += 2) t[(string)values[i]].MyData = values[i + 1];
			return t;
		}

		/// <summary>
		/// Looks up public and non-public instance fields, so a dialog's designer-generated
		/// controls can be read; an unknown name returns null from GetField and fails with
		/// NullReferenceException at GetValue.
		/// </summary>
		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		/// <summary>
		/// Returns the Text of the control held in the named field, read after ShowDialog has
		/// returned.
		/// </summary>
		private static string Text(Form f, string name)
		{
			return ((Control)Field(f, name)).Text;
		}

		// Shows the dialog and presses the button once it shows (after the given step); a disabled
		// button closes it instead, as nothing else can.
		private static DialogResult Press(Form f, string button, Action step = null)
		{
			// The handler must be attached before ShowDialog, which blocks until the dialog
			// closes; Shown fires once, when the dialog first appears, so the step runs with its
			// grid already filled.
			f.Shown += delegate(object s, EventArgs e)
			{
				if (step != null) step();
				Button b = (Button)Field(f, button);
				// Close on a modal form gives DialogResult.Cancel, which is why the empty-list
				// cases below expect Cancel or the result of the button they name.
				if (b.Enabled) b.PerformClick(); else f.Close();
			};
			return f.ShowDialog();
		}

		[Fact]
		public void QueryTableAndChainHelpers()
		{
			// The expected clause shows the apostrophe doubled for SQL and the empty middle name
			// dropping out, leaving two clauses joined by AND.
			Assert.Equal("NameFirst LIKE 'Mary%' AND NameLast LIKE 'O''Neil%'", AdminQuery.WhereName("Mary", "", "O'Neil"));

			TableBasic t = Rec(Client, "NameFirst", "Ann");
			// The import fills only the fields named in the markup: NameFirst keeps the value Rec
			// gave it, and the string "40" lands in the integer Age.
			AdminTable.ImportMarkup(t, "<Client><NameLast Data=\"Smith\" /><Age Data=\"40\" /></Client>");
			Assert.Equal("Ann Smith 40", t["NameFirst"].GetString() + " " + t["NameLast"].GetString() + " " + t["Age"].GetInt64());
			// The markup is cut off; the test expects no exception and an unchanged record, so
			// NameLast is still Smith.
			AdminTable.ImportMarkup(t, "<Client><NameLast Data=\"Jones\"");
			Assert.Equal("Smith", t["NameLast"].GetString());

			BasicChainList c = new BasicChainList();
			// Each link is table, id and a third column, separated by tabs and listed from the
			// innermost record outward.
			c.link_list.AddRange(new string[] { "Contract\tg3\tx", "Client\tg2\ty", "Agent\tg1\tz" });
			// From three links the expected path holds only the first two ids, reversed: g2 then
			// g3. The Agent link is left out.
			Assert.Equal("g2\tg3", AdminUtility.ChainToPath(c));
		}

		[Fact]
		public void SelectDialogsReturnThePickedRow()
		{
			// Person rows are tab-separated, with the id first; the sex code is the sixth column
			// (0 or 1), a birth date the seventh, and an age the eighth.
			ArrayList people = new ArrayList(new string[] { "p1\tA\t\tSmith\tAnn Smith\t0\t\t40", "p2\tB\t\tSmith\tBea Smith\t1\t1980-03-15\t0" });
			FormNameSelect n = new FormNameSelect(1F, people);
			CtrlLedger grid = (CtrlLedger)Field(n, "GridList");
			// SelectedY counts list items from 0, so 1 picks the second person, p2.
			Assert.Equal(DialogResult.OK, Press(n, "PushOK", delegate { grid.SelectedY = 1; }));
			Assert.Equal("p2", n.IDPerson);
			// In these assertions list items 0 and 1 sit at grid rows 2 and 3; sex code 1 is shown
			// as Female.
			Assert.Equal("Female", grid[3, 3]);
			Assert.Equal("40", grid[5, 2]);

			// With no rows the OK button stays disabled, so Press closes the dialog, and IDPerson
			// is expected to be empty rather than null.
			FormNameSelect none = new FormNameSelect(1F, new ArrayList());
			Assert.Equal(DialogResult.Cancel, Press(none, "PushOK"));
			Assert.Equal(string.Empty, none.IDPerson);

			// The last column of a group row is Stats markup; its Count Total feeds the member
			// count shown in the grid.
			ArrayList groups = new ArrayList(new string[] { "g1\tG-10\tTeachers\t\tPayroll\t<Stats><Count Total=\"1250\" /></Stats>" });
			FormGroupSelect g = new FormGroupSelect(1F, groups);
			Assert.Equal(DialogResult.OK, Press(g, "PushOK"));
			Assert.Equal("g1", g.IDGroup);
			grid = (CtrlLedger)Field(g, "GridList");
			// 1250 is expected to be shown as "1,250", with a group separator.
			Assert.Equal("1,250 Payroll", grid[4, 2] + " " + grid[5, 2]);

			FormFindUsing f = new FormFindUsing(1F);
			Assert.Equal(DialogResult.OK, Press(f, "PushOK", delegate { f.FindUsing = ToolFindUsing.Name; }));
			// The second dialog is cancelled, yet it is expected to report Name, the choice made
			// in the first dialog, so the choice outlives the instance that made it.
			FormFindUsing again = new FormFindUsing(1F);
			Assert.Equal(DialogResult.Cancel, Press(again, "PushCancel"));
			Assert.Equal(ToolFindUsing.Name, again.FindUsing);
		}

		[Fact]
		public void PersonDialogsShowTheClient()
		{
			TableBasic agent = Rec(Agent, "Node", "Jane Agent", "CompanyNumber", "A-1");
			// With HasDOB false the age shown comes from the stored Age (52), not from a birth
			// date.
			TableBasic client = Rec(Client, "Node", "Bob Smith", "Sex", 0, "HasDOB", false, "Age", 52);
			FormConfirmPerson c = new FormConfirmPerson(1F, agent, client);
			Assert.Equal(DialogResult.No, Press(c, "PushNo"));
			// Sex code 0 is expected to be shown as Male; the photo label keeps its caption
			// because the record has no photo data.
			Assert.Equal("A-1 Bob Smith Male 52 Photo", Text(c, "TextAgentCode") + " " + Text(c, "TextClientName") + " " + Text(c, "TextClientSex")
				+ " " + Text(c, "TextClientAge") + " " + Text(c, "LabelClientPhoto"));

			client["Sex"].MyData = 1;
			client["HasDOB"].MyData = true;
			// With HasDOB true the age is worked out from DateBirth. A birthday exactly 30 years
			// ago today counts as a full 30, which overrides the stored 52.
			client["DateBirth"].MyData = DateTime.Today.AddYears(-30);
			FormDetailPerson d = new FormDetailPerson(1F, agent, client);
			Assert.Equal(DialogResult.OK, Press(d, "PushClose"));
			Assert.Equal("Female 30", Text(d, "TextClientSex") + " " + Text(d, "TextClientAge"));

			// Tag carries the id that the dialog returns; the keys shown are those the dialog
			// reads for name, sex and age.
			Packet p1 = new Packet(), p2 = new Packet();
			p1.Tag = "c1"; p1["ClientNameReverse"] = "Smith, Ann"; p1["ClientSex"] = 1; p1["ClientAge"] = 40;
			p2.Tag = "c2"; p2["ClientNameReverse"] = "Smith, Bea"; p2["ClientSex"] = 1; p2["ClientAge"] = 41;
			FormImpPersonExist i = new FormImpPersonExist(1F, new Packet(), new ArrayList(new object[] { p1, p2 }));
			// The cell-click handler is private, so it is called by reflection with the grid's
			// click arguments: column, row, cell rectangle, point and mouse button.
			MethodInfo click = typeof(FormImpPersonExist).GetMethod("GridList_CellClick", BindingFlags.Instance | BindingFlags.NonPublic);
			// The simulated click at column 4, row 7 is expected to select the second packet,
			// whose id c2 becomes Guid.
			Assert.Equal(DialogResult.Yes, Press(i, "PushYes", delegate { click.Invoke(i, new object[] { 4, 7, new System.Drawing.Rectangle(), new System.Drawing.Point(), MouseButtons.Left }); }));
			Assert.Equal("c2", i.Guid);
			Assert.Equal("Female, Age 41", ((CtrlLedger)Field(i, "GridList"))[4, 8]);
			// With no matches, PushNo answers the dialog and Guid stays empty.
			FormImpPersonExist none = new FormImpPersonExist(1F, new Packet(), new ArrayList());
			Assert.Equal(DialogResult.No, Press(none, "PushNo"));
			Assert.Equal(string.Empty, none.Guid);
		}

		[Fact]
		public void ContractDialogsShowTheContracts()
		{
			TableBasic agent = Rec(Agent, "Node", "Jane Agent", "CompanyNumber", "A-1");
			TableBasic client = Rec(Client, "Node", "Mary Smith", "Sex", 1, "HasDOB", false, "Age", 44);
			// The first contract is issued with ClosedCode 0; its Type names the sample plug-in
			// that the detail dialog later uses for the fee.
			TableBasic c1 = Rec(Contract, "Type", "ContractSample", "PolicyNumber", "P-1", "ProductName", "Annuity", "CurrencyCode", "USD", "Total", 1250.5m, "IsIssued", true, "ClosedCode", 0);
			// The second contract is closed with ClosedCode 1, which the grid is expected to show
			// as Lapsed.
			TableBasic c2 = Rec(Contract, "PolicyNumber", "P-2", "IsClosed", true, "ClosedCode", 1);
			FormConfirmContract f = new FormConfirmContract(Run.Dir, 1F, agent, client, new ArrayList(new object[] { c1, c2 }));
			CtrlLedger grid = (CtrlLedger)Field(f, "GridList");
			Assert.Equal(DialogResult.Yes, Press(f, "PushYes", delegate { grid.SelectedY = 1; }));
			Assert.Equal(c2.MyGuid, f.IDContract);
			// Both contracts appear in grid column 4, at rows 2 and 3, one row per contract in
			// list order.
			Assert.Equal("In Force Lapsed", grid[4, 2] + " " + grid[4, 3]);
			FormConfirmContract none = new FormConfirmContract(Run.Dir, 1F, agent, client, new ArrayList());
			Assert.Equal(DialogResult.No, Press(none, "PushNo"));
			Assert.Equal(string.Empty, none.IDContract);

			Packet form = new Packet();
			form["ClientName"] = "Mary Smith"; form["ClientSex"] = 1; form["ClientDOB"] = new DateTime(1980, 3, 15);
			form["BenefitAmount"] = 250000m; form["PremiumMode"] = 3; form["PremiumAmount"] = 200m;
			// The application's FormData holds the client packet as markup wrapped in a Packet
			// element; the detail dialog reads benefit, premium mode and premium from it.
			TableBasic app = Rec("<Table Name=\"App\"><FormData Type=\"Text\" /></Table>", "FormData", "<Packet>" + form.MarkupOut(true) + "</Packet>");
			FormDetailContract d = new FormDetailContract(Run.Dir, 1F, agent, client, app, c1);
			// Premium mode 3 is expected to show as Monthly. The premium of 200 plus the fee of
			// 1.50 and 4.00 (2% of 200) gives 205.50, and the contract Total gives the balance.
			Assert.Equal(DialogResult.OK, Press(d, "PushClose"));
			// the sample plug-in's fee: 1.50 plus 2 % of the premium
			Assert.Equal("P-1 In Force Mary Smith Female $250,000 Monthly $205.50 $1,250.50", Text(d, "TextNumber") + " " + Text(d, "TextStatus") + " " + Text(d, "TextClientName")
				+ " " + Text(d, "TextClientSex") + " " + Text(d, "TextBenefit") + " " + Text(d, "TextMode") + " " + Text(d, "TextPremium") + " " + Text(d, "TextBalance"));
		}
	}
}
