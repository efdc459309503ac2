/*
 * Exercises DataNetWeb against the AgencyWeb example's database, which the WebSite fixture builds
 * once and shares with every test in the class. Records written by one test stay in that shared
 * store for the rest. The fixture hooks assembly resolution so that both assemblies load from the
 * run folder, then sets up the store and an agent. The helpers Client, Add and Contract build a
 * chain under that agent: a client, an illustration, an application and an issued contract.
 * Contract also looks the contract up again by its bar code, giving later admin tests a GuidAdmin
 * and a tree to work on.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using Library;
using DataNetWeb;
using Xunit;

namespace Tests
{
	// DataNetWeb and the AgencyWeb example are loaded from the run folder, where DataNetWeb finds its
	// resources (RPath); the fixture sets up the example's database once for the class.
	public class WebSite
	{
		/// <summary>
		/// The static flag lets the handler be added only once per AppDomain, although both the
		/// fixture and every test instance call Hook.
		/// </summary>
		static bool hooked;

		public static void Hook()
		{
			if (hooked) return;
			hooked = true;
			// Handles only DataNetWeb and AgencyWeb, the latter built as an .exe; any other name,
			// or a file that is not there, returns null so normal resolution goes on.
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object s, ResolveEventArgs a)
			{
				string n = new AssemblyName(a.Name).Name;
				string f = Run.Dir + n + (n == "AgencyWeb" ? ".exe" : ".dll");
				return (n == "DataNetWeb" || n == "AgencyWeb") && File.Exists(f) ? Assembly.LoadFrom(f) : null;
			};
		}

		/// <summary>
		/// Both are stored as object and cast to WebStore and TableBasic where a test uses them.
		/// </summary>
		public object Store, Agent;

		public WebSite()
		{
			Hook();
			// Build is kept separate from the constructor, so the AgencyWeb and DataNetWeb types
			// it names are only needed once it is compiled, after Hook has run.
			Build();
		}

		void Build()
		{
			WebStore s = AgencyWeb.Program.Setup(Run.Dir);
			// The agent is added under company number A100, which the user lookup test searches
			// for.
			Agent = AgencyWeb.Program.AddAgent(s, "A100");
			Store = s;
		}
	}

	[Collection("SMTP sink")]  // shares the sink's port (App.config) with WebPageTests
	public class DataNetWebTests : IClassFixture<WebSite>
	{
		WebSite site;

		public DataNetWebTests(WebSite s)
		{
			WebSite.Hook();
			site = s;
		}

		[Fact]
		public void StoreWritesDeletesWithLogbookAndKeepsSysNotes()
		{
			// The clone is an empty UserProfile record; setting MyGuid before Read loads the
			// fixture's agent into it.
			WebStore store = (WebStore)site.Store;
			TableBasic agent = (TableBasic)store.GetTable("UserProfile").Clone(false);
			agent.MyGuid = ((TableBasic)site.Agent).MyGuid;
			store.Read(agent);
			agent["OfficeCity"].MyData = "Austin";
			Assert.True(store.Write(agent, "Tester", "City"));
			// Delete marks the row deleted; the count that follows expects exactly one UserProfile
			// still not deleted.
			Assert.True(store.Delete(agent, "Tester", "Gone"));
			ArrayList c = new ArrayList();
			c.Add(new CountItem("UserProfile", "MyGuid", "IsDeleted = 0"));
			Assert.Equal(1, store.Count(c));
			// Undelete brings back the row with the city written before the delete, and adds an
			// Undelete entry at the end of its logbook.
			Assert.True(store.Undelete(agent, "Tester", "Back"));
			store.Read(agent);
			Assert.Equal("Austin", agent["OfficeCity"].GetString());
			Assert.Equal("Undelete", agent.TheLogbook[agent.TheLogbook.EntryCount - 1].TheAction);
			XmlDocument d = new XmlDocument();
			d.LoadXml("<SystemParams Fee=\"5\"/>");
			Assert.True(store.SetSysNotes(d));
			// Storing the same document again is expected to report false.
			Assert.False(store.SetSysNotes(d));
			// A new WebStore reads the notes back, so they are kept in the database and not in the
			// store instance.
			Assert.Equal("5", new WebStore().GetSysNotes("SystemParams").DocumentElement.GetAttribute("Fee"));
			Assert.Throws<Exception>(() => store.GetTable("NoSuchTable"));
		}

		[Fact]
		public void UserFindsAgentByNumberAndListsAliases()
		{
			WebStore store = (WebStore)site.Store;
			WebUser user = new WebUser();
			// The lookup by company number returns the agent record, or null when no agent has
			// that number.
			Assert.Equal("Agent, Chris", user.QueryNumCompany("A100", store)["Node"].GetString());
			Assert.Null(user.QueryNumCompany("Z999", store));
			ArrayList all = user.QueryUserAlias(((TableBasic)site.Agent).MyGuid, false, store);
			Assert.Contains(all.ToArray(), t => ((TableBasic)t).MyName == "Alias");
		}

		[Fact]
		public void EMailReachesTheSinkWithAttachment()
		{
			string dir = Path.Combine(Path.GetTempPath(), "DataNetWebMail");
			// The folder is wiped first so that Messages[0] can only be this test's message.
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			Stubs.SmtpSink sink = new Stubs.SmtpSink(2525, dir);
			string file = Path.Combine(dir, "note.txt");
			File.WriteAllText(file, "attached");
			try
			{
				Assert.True(new WebEMail().SendEMail("pat@client.example", "Test", "<p>Hi</p>", new ArrayList(new object[] { file })));
				// Gives the sink time to finish writing the message file before it is read.
				System.Threading.Thread.Sleep(200);
				string m = File.ReadAllText(sink.Messages[0]);
				Assert.Contains("Subject: Test", m);
				Assert.Contains("note.txt", m);
				// An empty recipient is expected to make SendEMail return false rather than throw.
				Assert.False(new WebEMail().SendEMail("", "Test", "<p>Hi</p>"));
			}
			finally
			{
				// Stopping the sink in finally frees the shared port even when an assertion fails.
				sink.Stop();
			}
		}

		[Fact]
		public void ErrorAppendsToTheSiteLog()
		{
			string log = Run.Dir + MyErrorLog.DefaultFile;
			// The log is deleted first so that the check finds only this run's entry.
			if (File.Exists(log)) File.Delete(log);
			new WebError().AppendLog(new Exception("Web failure"));
			Assert.Contains("Web failure", File.ReadAllText(log));
		}

		[Fact]
		public void GuidChainParsesAndRoundTrips()
		{
			GuidAdmin g = new GuidAdmin();
			// Each tab-separated link is a table name and an id, from the innermost record out to
			// the root. Of the two UserProfile links, the first (u1) is the one expected in
			// id_user.
			g.ParseChain("TransItem,t1\tContract,c1\tApplication,a1\tIllustration,i1\tPerson,p1\tHousehold,h1\tUserProfile,u1\tUserProfile,root");
			Assert.Equal("t1|c1|a1|i1|p1|h1|u1", string.Join("|", g.id_trans, g.id_contract, g.id_app, g.id_ill, g.id_person, g.id_household, g.id_user));
			GuidAdmin b = new GuidAdmin();
			// Only the ids written by MarkupOut come back; the assertion checks four of them.
			b.MarkupIn(g.MarkupOut());
			Assert.Equal("c1|i1|h1|u1", string.Join("|", b.id_contract, b.id_ill, b.id_household, b.id_user));
		}

		[Fact]
		public void ProdViewKeepsClientsByNameAndIllustrationsNewestFirst()
		{
			WebStore store = (WebStore)site.Store;
			ProdClientList list = new ProdClientList();
			foreach (string n in new string [] { "b", "A", "c" })
			{
				TableBasic t = (TableBasic)store.GetTable("Person").Clone(false);
				t.New();
				t["Node"].MyData = n;
				list.Add(new ProdClientItem(t));
			}
			// Names added as b, A, c are expected back sorted, with A first.
			Assert.Equal("A", list[0].table["Node"].GetString());
			for (int d = 1; d <= 2; d++)
			{
				TableBasic i = (TableBasic)store.GetTable("Illustration").Clone(false);
				i.New();
				// Both illustrations belong to the second client, b.
				i.ParentGuid = list[1].table.MyGuid;
				i["DateActivity"].MyData = new DateTime(2025, 1, d);
				// Add is expected to return 0 for both: the later day goes in front of the earlier
				// one, so the newest illustration comes first.
				Assert.Equal(0, list.Add(new ProdIllItem(i)));
			}
			TableBasic orphan = (TableBasic)store.GetTable("Illustration").Clone(false);
			orphan.New();
			// An illustration whose parent is not in the list is rejected with -1.
			Assert.Equal(-1, list.Add(new ProdIllItem(orphan)));
		}

		[Fact]
		public void UtilFillersAndStats()
		{
			System.Web.UI.WebControls.DropDownList m = new System.Web.UI.WebControls.DropDownList(), y = new System.Web.UI.WebControls.DropDownList();
			UtilCreditCard.DropFillExpireMonth(m);
			UtilCreditCard.DropFillExpireYear(y);
			UtilCreditCard.SetExpiration(m, y, new DateTime(2028, 2, 1));
			// The expiration read back is the last day of the chosen month: the 29th, because that
			// year's February is a leap month.
			Assert.Equal(new DateTime(2028, 2, 29), UtilCreditCard.GetExpiration(m, y));
			UtilBoolean.DropFillOffOn(m);
			Assert.Equal("True", m.Items[1].Value);
			// Different letter case and a shortened first name still count as similar; different
			// first names with the same last name do not.
			Assert.True(UtilName.IsSimilar("Jon", "", "Smith", "JONATHAN", "Q", "smith"));
			Assert.False(UtilName.IsSimilar("Ann", "", "Smith", "Beth", "", "Smith"));
			TableBasic t = (TableBasic)((WebStore)site.Store).GetTable("UserProfile").Clone(false);
			t["Stats"].MyData = "<Stats><Count Total=\"3\"/></Stats>";
			Stats.SetLogin(t);
			// SetLogin keeps the Count element already in the Stats markup and adds a Website
			// entry.
			Assert.Contains("Count Total=\"3\"", t["Stats"].GetString());
			Assert.Contains("Website", t["Stats"].GetString());
		}

		// the client of the example's input, stored under the agent through WebPerson
		TableBasic Client(out Packet person, out Packet input)
		{
			XmlDocument d = new XmlDocument();
			d.Load(Run.Dir + "../examples/DataNetWeb/Client.xml");
			person = new Packet();
			input = new Packet();
			person.MarkupIn(d.DocumentElement["Person"].OuterXml, "Person");
			input.MarkupIn(d.DocumentElement["In"].OuterXml, "In");
			TableBasic agent = (TableBasic)site.Agent;
			person["AgentTable"] = agent.MyName;
			person["AgentGuid"] = agent.MyGuid;
			person["AgentTag"] = agent["Node"].GetString();
			return new WebPerson().AutoStoreResolve("Tester", person, input, (WebStore)site.Store);
		}

		// a record of the table under the parent
		TableBasic Add(string table, TableBasic parent, params object[] f)
		{
			WebStore store = (WebStore)site.Store;
			TableBasic t = (TableBasic)store.GetTable(table).Clone(false);
			t["Extension"].MyData = "TelnoVio";
			t.New();
			t.ParentTable = parent.MyName;
			t.ParentGuid = parent.MyGuid;
			for (int i = 0; i < f.Length; i += 2) t[(string)f[i]].MyData = f[i + 1];
			store.Insert(t, "Tester", table);
			return t;
		}

		// an issued contract of the example's contract plug-in for a new client, found by its bar code; its GuidAdmin and tree
		TableBasic Contract(out object guid, out BasicTreeData tree, params object[] f)
		{
			Packet person, input;
			TableBasic ill = Add("Illustration", Client(out person, out input), "DateActivity", DateTime.Now);
			ArrayList a = new ArrayList(new object[] { "Type", "WebContract", "Class", 1, "IsIssued", true, "IsClosed", false, "Total", 0m });
			// The caller's pairs come after the defaults, so the loop in Add assigns them last and
			// they win: for example IsClosed true replaces false.
			a.AddRange(f);
			TableBasic c = Add("Contract", Add("Application", ill), a.ToArray());
			WebAdmin admin = new WebAdmin();
			GuidAdmin g = new GuidAdmin();
			// PolicyIdentity is read back after Insert; the chain that the bar code query returns
			// is parsed to give the GuidAdmin ids.
			g.ParseChain(admin.QueryBarcode(admin.GetBarcodeField("C"), c["PolicyIdentity"].GetInt64(), (WebStore)site.Store));
			guid = g;
			tree = new WebAdmin().ReadTree(g, true, (WebStore)site.Store);
			return c;
		}

		[Fact]
		public void PersonStoresClientFromPacketAndReadsItBack()
		{
			Packet person, input;
			TableBasic client = Client(out person, out input);
			GuidPerson g = (GuidPerson)client.Tag;
			// The stored Node is expected in "Last, First Middle" form.
			Assert.Equal("Sample, Pat Q", client["Node"].GetString());
			Packet back = new WebPerson().MakePacket(g, (WebStore)site.Store);
			Assert.Equal("Pat|Sample|Austin|TX|pat.sample@client.example", string.Join("|", back.GetString("ClientNameFirst"), back.GetString("ClientNameLast"),
				back.GetString("ClientCity"), back.GetString("ClientStateCode"), back.GetString("ClientEMail")));
			BasicTreeData tree = new WebPerson().ReadTree(g, (WebStore)site.Store);
			Assert.NotNull(tree.FindNode(g.id_person));
		}

		[Fact]
		public void ProductCalculatesDrawsAndPrintsIntoTheOutputCache()
		{
			Packet person, input, output = new Packet(), option = new Packet();
			Client(out person, out input);
			WebProduct product = new WebProduct();
			ProdProfile p = product.LoadProdResource("ProductAnnDef.NETRes");
			// FilterDOB narrows the product profile using the proposal date and the client's birth
			// date; the calculation runs under the root that is set next.
			product.FilterDOB(p, input.GetDateTime("DateOfProposal"), person.GetDateTime("ClientDOB"));
			p.Root = "Product(ADSAMPLE)";
			product.InvokeCalc(p, person, input, output, "VALUES");
			// The calculation's GraphList output is a comma-separated list, and the first entry is
			// the graph drawn.
			option["Graph"] = output.GetString("GraphList").Split(',')[0];
			option["PageCover"] = 1;
			Graph graph = new Graph();
			product.InvokeGraph(p, person, input, output, option, graph);
			Canvas canvas = new Canvas();
			product.InvokePrint(p, person, input, output, option, canvas);
			WebOutput o = new WebOutput();
			Assert.EndsWith(".JPG", o.CacheGraph(graph, 400, 300));
			string pdf = o.OutputPath + o.CacheCanvas(canvas);
			// The cached canvas is checked by the PDF file signature in its first four bytes.
			Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf), 0, 4));
			// The state code is matched without regard to case.
			Assert.Equal("Texas", product.GetStateName("tx"));
		}

		[Fact]
		public void ProductReadsWritesClientsAndListsTheirIllustrations()
		{
			Packet person, input;
			TableBasic client = Client(out person, out input);
			GuidPerson g = (GuidPerson)client.Tag;
			WebStore store = (WebStore)site.Store;
			WebProduct product = new WebProduct();
			Packet p = product.ClientRead(g.id_household, g.id_person, store);
			p["ClientPhone"] = "(512) 555-0199";
			product.ClientWrite("Tester", p, store);
			Assert.Equal("(512) 555-0199", product.ClientRead(g.id_household, g.id_person, store).GetString("ClientPhone"));
			Add("Illustration", client, "Comment", "ADSAMPLE", "DateActivity", DateTime.Now);
			// The second illustration is two months old; with the argument 1, only the recent one
			// is expected in the client's list.
			Add("Illustration", client, "Comment", "ADSAMPLE", "DateActivity", DateTime.Now.AddMonths(-2));
			ProdClientList list = product.ReadTreeIllDate(((TableBasic)site.Agent).MyGuid, "Illustration", "TelnoVio", "ADSAMPLE", 1, store);
			Assert.Contains(list.list.ToArray(), c => ((ProdClientItem)c).table.MyGuid == client.MyGuid && ((ProdClientItem)c).illustrations.Count == 1);
		}

		[Fact]
		public void OutputCachesFilesPhotosAndTemplateDocuments()
		{
			WebOutput o = new WebOutput();
			string f = Path.GetTempFileName();
			File.WriteAllText(f, "text");
			string name = o.CacheFile(f, "TXT");
			Assert.Equal("text", File.ReadAllText(o.OutputPath + name));
			// CacheFile moves the file into the output folder, so the source is gone afterwards.
			Assert.False(File.Exists(f));
			// Empty photo bytes still give an image, at the standard photo width.
			using (System.Drawing.Image i = System.Drawing.Image.FromFile(o.OutputPath + o.CachePhoto(new byte[0], string.Empty)))
				Assert.Equal(DataNetCommon.DataNetPhoto.Width, i.Width);
			System.Collections.SortedList h = new System.Collections.SortedList();
			h["$ClientName"] = "Pat Sample";
			// The template's $ keys are filled from the sorted list, and the resulting canvas must
			// have at least one page.
			Canvas c = o.MakeDocument("AnnDefPrint.NETRes", "Default.RTF", h);
			Assert.True(c.PageTotal > 0);
		}

		[Fact]
		public void AdminLooksUpBarCodesAndReportsContractStatus()
		{
			object o;
			BasicTreeData tree;
			TableBasic c = Contract(out o, out tree);
			GuidAdmin g = (GuidAdmin)o;
			WebAdmin admin = new WebAdmin();
			WebStore store = (WebStore)site.Store;
			string system = null, prefix = null;
			long id = 0;
			// Joins the system, prefix C and the policy identity into a bar code and splits it
			// back, so the lookup runs on the parsed prefix and number.
			DataNetCommon.DataNetBarcode.Split(DataNetCommon.DataNetBarcode.Join(admin.GetBarcodeSystem(), "C", c["PolicyIdentity"].GetInt64(), 9), ref system, ref prefix, ref id);
			Assert.Equal(c.MyGuid, admin.QueryBarcode(admin.GetBarcodeField(prefix), id, store).MyGuid);
			Assert.Null(admin.QueryBarcode(admin.GetBarcodeField("C"), 99999, store));
			// A bare prefix and number without the rest of the bar code is rejected with an
			// exception that quotes the input.
			Assert.Contains("Invalid bar code \"C12\"", Assert.Throws<Exception>(() => DataNetCommon.DataNetBarcode.Split("C12", ref system, ref prefix, ref id)).Message);
			Packet p = admin.MakePacket(g, tree, store);
			Assert.Equal("Pat", p.GetString("ClientNameFirst"));
			// The new contract from Contract is issued, open and not lapsed, with no reinstatement
			// pending.
			Assert.True(admin.IsIssued(p) && admin.IsOpen(p) && !admin.IsClosed(p) && !admin.IsLapsed(p) && !admin.ReinstateBusy(p));
			Assert.Equal(0m, admin.MinAutoCredit(g, tree, store));
			Assert.Equal(0, admin.GetMemberLinkList(c.MyName, c.MyGuid, store).Count);
		}

		[Fact]
		public void AdminCardCaptureGoesThroughTheGateway()
		{
			Packet pay = new Packet();
			pay["Amount"] = 10m;
			Exception e = Assert.Throws<Exception>(() => new WebAdmin().CardCapture("Tester", "VISA", pay));
			Assert.Contains("declined", e.Message);
			// The payment packet is marked Bounced even though CardCapture throws, so the state is
			// written before the exception.
			Assert.Equal((long)DataNetUtil.PaymentCleared.Bounced, pay.GetInt64("ClearedState"));
		}

		[Fact]
		public void AdminCreditsTheContractThroughItsPlugIn()
		{
			object g;
			BasicTreeData tree;
			Contract(out g, out tree);
			Packet pay = new Packet();
			pay["Net"] = pay["Amount"] = 250m;
			pay["CurrencyCode"] = "USD";
			WebStore store = (WebStore)site.Store;
			// The new transaction's id is written into g.id_trans, which is how it is read back
			// next.
			new WebAdmin().AutoCredit(string.Empty, string.Empty, pay, (GuidAdmin)g, tree, store);
			TableBasic t = (TableBasic)store.GetTable("TransItem").Clone(false);
			t.MyGuid = ((GuidAdmin)g).id_trans;
			store.Read(t);
			Assert.Equal(250m, t["Net"].GetDecimal());
			Assert.StartsWith("DNW-T", t["TransNumber"].GetString());
		}

		[Fact]
		public void AdminReinstatesALapsedContractForThePlugInsBill()
		{
			object o;
			BasicTreeData tree;
			// Closed with code 1 and paid only to two months ago, the contract counts as lapsed.
			TableBasic c = Contract(out o, out tree, "IsClosed", true, "ClosedCode", 1, "DatePaidTo", DateTime.Today.AddMonths(-2));
			GuidAdmin g = (GuidAdmin)o;
			WebStore store = (WebStore)site.Store;
			WebAdmin admin = new WebAdmin();
			Assert.Equal(125m, admin.MinReinstate(g, tree, store));  // two months of 50 and the fee of 25
			Packet pay = new Packet();
			pay["Net"] = pay["Amount"] = 100m;
			// 100 is below the 125 minimum, so Reinstate refuses it.
			Assert.Equal("Invalid payment amount.", Assert.Throws<Exception>(() => admin.Reinstate(string.Empty, string.Empty, pay, g, tree, store)).Message);
			pay["Net"] = pay["Amount"] = 125m;
			admin.Reinstate(string.Empty, string.Empty, pay, g, tree, store);
			store.Read(c);
			Assert.False(c["IsClosed"].GetBoolean());
			// The tree is read again so that the check sees the reopened contract; on an open
			// contract MinReinstate throws.
			Assert.Equal("The contract is not lapsed.", Assert.Throws<Exception>(() => admin.MinReinstate(g, admin.ReadTree(g, true, store), store)).Message);
		}

		[Fact]
		public void AdminReadsTheRateHistoryFromTheAdminPlugIn()
		{
			XmlDocument d = new XmlDocument();
			d.LoadXml("<RateBook><RateProduct Index=\"ADSAMPLE\"><Rate Date=\"2025-01-01\" Data=\"3.25\"/></RateProduct></RateBook>");
			WebStore store = (WebStore)site.Store;
			store.SetSysNotes(d);
			// The lowercase index is expected to find the product stored as ADSAMPLE, with rates
			// keyed by date.
			DataNetUtil.RateProduct r = new WebAdmin().GetRateHistory(store).GetProduct("adsample");
			Assert.Equal(3.25m, r.Rates[new DateTime(2025, 1, 1)]);
		}
	}
}
