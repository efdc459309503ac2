/*
 * Drives the illustration site's engine and page helpers in-process, without HTTP. Products and
 * states are loaded from the run folder, then filtered and calculated. Graphs, PDFs and
 * applications are written to the output folder, e-mail goes to a local SMTP sink, and records go
 * through a local store. The static constructor resolves the WebPage assembly from the run folder
 * before any test touches its types. The other tests call static helpers on plain WebControls and
 * HtmlControls, and on a StateBag for compressed view state and dynamic postback handlers.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Library;
using WebPage;
using Xunit;

namespace Tests
{
	// The illustration web site's engine (without HTTP) and the page helpers on plain WebControls.
	[Collection("SMTP sink")]  // shares the sink's port (App.config) with DataNetWebTests
	public class WebPageTests
	{
		// WebPage.dll is loaded from the run folder, as a site loads it from bin/: its RPath holds the data.
		static WebPageTests()
		{
			// Only requests for the WebPage assembly are answered; returning null leaves every
			// other name to normal resolution.
			AppDomain.CurrentDomain.AssemblyResolve += (s, a) =>
				a.Name.StartsWith("WebPage,") ? Assembly.LoadFrom(Run.Dir + "WebPage.dll") : null;
		}

		private static Packet Example(string part)
		{
			// Reads one child of the AnnDefCalc example, Person or In, as a packet rooted at that
			// element name.
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(Path.Combine(Run.Dir, "..", "examples", "Calc", "AnnDefCalc.xml"));
			return Run.Markup(doc.DocumentElement[part].OuterXml, part);
		}

		private static int Count(ProdProfile p)
		{
			// With the root cleared, ListRecord lists one entry per product left in the profile,
			// such as Product(ADSAMPLE).
			p.Root = String.Empty;
			return p.ListRecord(String.Empty).Length;
		}

		[Fact]
		public void ProductsStatesAndFilters()
		{
			IllustrationEngine e = new IllustrationEngine();
			e.SetupProduct();
			// SetupProduct writes Product/Index.XML in the run folder, listing each resource and
			// its inner file separated by |.
			Assert.Contains("ProductAnnDef.NETRes|_ANNDEF.XML", File.ReadAllText(Run.Dir + "Product/Index.XML"));
			ProdProfile all = e.GetProductAll();
			Assert.Equal(8, Count(all));
			Assert.Equal("Product(ADSAMPLE)", all.ListRecord(String.Empty)[0]);
			int min = -1, max = -1;
			e.GetAgeRange(all, ref min, ref max);
			// Taken over all products, the allowed ages run from 0 to 85.
			Assert.Equal(new[] { 0, 85 }, new[] { min, max });
			Assert.Equal("Texas", e.GetStateName(e.DefaultState));
			StateList states = e.GetStateList();
			// PR is not in the state list, so its name comes back empty.
			Assert.Equal(51, states.States.Count);
			Assert.Equal("", e.GetStateName("PR"));

			ProdProfile p = e.GetProduct("ADSAMPLE,EIASAMPLE,SS7SAMPLE");
			// FilterIndex keeps only the named products, 2 of the 3 loaded.
			e.FilterIndex(p, "ADSAMPLE,EIASAMPLE");
			Assert.Equal(2, Count(p));
			// With a birth date one day past 30 years before today, only ADSAMPLE remains
			// available.
			e.FilterDOB(p, DateTime.Today, DateTime.Today.AddYears(-30).AddDays(-1));
			Assert.Equal(new[] { "Product(ADSAMPLE)" }, p.ListRecord(String.Empty));
			// A 1999 date passed to FilterDOP leaves no product.
			e.FilterDOP(p, new DateTime(1999, 1, 1));
			Assert.Equal(0, Count(p));

			p = e.GetProductAll();
			// Every product is available in TX and none in NY.
			e.FilterState(p, "TX");
			Assert.Equal(8, Count(p));
			e.FilterState(p, "NY");
			Assert.Equal(0, Count(p));
			foreach (string f in new[] { "Company", "Class", "Type" })
			{
				p = e.GetProduct("ADSAMPLE,AFSAMPLE");
				// The three filters are reached by name through reflection, each given "none",
				// which no product matches.
				typeof(IllustrationEngine).GetMethod("Filter" + f, new[] { typeof(ProdProfile), typeof(string) }).Invoke(e, new object[] { p, "none" });
				Assert.Equal(0, Count(p));
			}
			Exception x = Assert.Throws<Exception>(() => e.GetProduct("NOSUCH"));
			Assert.Contains("Cannot load product \"NOSUCH\" {Product not found}", x.Message);
		}

		[Fact]
		public void PendingRateOverlayAndProfileRoundTrip()
		{
			IllustrationEngine e = new IllustrationEngine();
			ProdProfile p = e.GetProduct("ADSAMPLE");
			// A profile flag and a pending rate are added; the pending block sets Rate to 4.5.
			p.AddData("Product(ADSAMPLE).InterestRate().Profile", "1");
			p.AddData("Product(ADSAMPLE).InterestRate().PendingRate", "<Pending Date=\"2001-01-01\"><Entry Name=\"Rate\" Data=\"4.5\"/></Pending>");
			// These two run-folder files are deleted afterwards so the saved profile does not
			// reach other tests.
			string g = Run.Dir + "Product/$ADSAMPLE.Profile", i = Run.Dir + "Product/Profile.Init";
			try
			{
				e.SetProfile(p, "ADSAMPLE");
				Assert.Equal(4.5m, p.GetDecimal("Product(ADSAMPLE).InterestRate().Rate"));
				// The pending entry is consumed: PendingRate is emptied once applied.
				Assert.Equal("", p.GetString("Product(ADSAMPLE).InterestRate().PendingRate"));
				ProdProfile q = new IllustrationEngine().GetProduct("ADSAMPLE");
				// A freshly loaded product has the base rate 3.25 until GetProfile applies the
				// saved profile.
				Assert.Equal(3.25m, q.GetDecimal("Product(ADSAMPLE).InterestRate().Rate"));
				e.GetProfile(q);
				Assert.Equal(4.5m, q.GetDecimal("Product(ADSAMPLE).InterestRate().Rate"));
			}
			finally { File.Delete(g); File.Delete(i); }
		}

		[Fact]
		public void CalcGraphPrintAndAgeLimit()
		{
			IllustrationEngine e = new IllustrationEngine();
			ProdProfile p = e.GetProduct("ADSAMPLE");
			// InvokeCalc needs the profile rooted at the product.
			p.Root = "Product(ADSAMPLE)";
			Packet person = Example("Person"), input = Example("In"), output = new Packet();
			e.InvokeCalc(p, person, input, output, "VALUES");
			Assert.Equal(101000.00m, output.GetDecimal("GAV", 55));
			string d = String.Empty;
			Packet o = new Packet();
			o["Graph"] = output.GetString("GraphList").Split(',')[0];
			// InvokeGraph returns a file name under PathToOutput, and d receives the graph's
			// description by reference.
			byte[] jpeg = File.ReadAllBytes(e.PathToOutput + e.InvokeGraph(p, person, input, output, o, 400, 300, ref d));
			// 0xFF 0xD8 is the JPEG start-of-image marker.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
			// With PageCover set, the PDF text must contain the example's name Pat Sample.
			o["PageCover"] = 1;
			string pdf = File.ReadAllText(e.PathToOutput + e.InvokePrint(p, person, input, output, o));
			Assert.StartsWith("%PDF-", pdf);
			Assert.Contains("Pat Sample", pdf);

			// A birth date one day past 90 years before the proposal date makes the client 90,
			// over the product's age limit, so the calculation throws.
			person["ClientDOB"] = input.GetDateTime("DateOfProposal").AddYears(-90).AddDays(-1);
			Exception x = Assert.Throws<Exception>(() => e.InvokeCalc(p, person, input, new Packet(), "VALUES"));
			Assert.Contains("not available at age 90", x.Message);
		}

		[Fact]
		public void ApplicationPdfAndEMail()
		{
			IllustrationEngine e = new IllustrationEngine();
			Packet app = new Packet();
			app["OwnerName"] = "Pat Sample";
			// MakeApplication fills the RTF template from the packet and returns the file name
			// under PathToOutput.
			string f = e.MakeApplication("Application.RTF", app);
			Assert.Contains("Pat Sample", File.ReadAllText(e.PathToOutput + f));

			InitFile i = new InitFile();
			i.FileLoad(e.PathToResource + "WebPageIllustration.Init");
			string mail = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
			// The sink listens on the port a default SmtpClient takes from App.config and stores
			// each received message in the mail folder.
			Stubs.SmtpSink sink = new Stubs.SmtpSink(new System.Net.Mail.SmtpClient().Port, mail);
			try
			{
				// The server name comes from WebPageIllustration.Init, and the attachment is the
				// application made above.
				e.EMailOutput("agent@example.com", "client@example.com", "Your application", "<p>Attached</p>", new[] { f }, i.GetString("SmtpServer"));
				string m = File.ReadAllText(Directory.GetFiles(mail)[0]);
				Assert.Contains("Subject: Your application", m);
				// The attachment's file name appears in the stored message.
				Assert.Contains(f, m);
			}
			finally { sink.Stop(); Directory.Delete(mail, true); }
			Exception x = Assert.Throws<Exception>(() => e.EMailOutput("a@example.com", "b@example.com", "s", "b", new string[0], "127.0.0.1"));
			Assert.StartsWith("WebPage.Illustration - Cannot send e-mail", x.Message);
		}

		[Fact]
		public void RecordsOverTheLocalStore()
		{
			IllustrationEngine e = new IllustrationEngine();
			// SetupDatabase prepares the local store before GetTable loads the Illustration table
			// definition.
			e.SetupDatabase(new TableBasic());
			TableBasic t = (TableBasic)e.GetTable(new TableBasic(), "Illustration");
			t.New();
			// A GUID as ClientName keeps the query from matching rows left by earlier runs in the
			// same store.
			string name = Guid.NewGuid().ToString("N");
			t["ClientName"].MyData = name;
			t["ClientAge"].MyData = 65;
			ContextBasic c = new ContextBasic(0, "web", "test");
			e.RecordInsert(t, c);
			ArrayList q = e.DataQuery(t, "ClientName = '" + name + "'", String.Empty);
			Assert.Single(q);
			TableBasic r = (TableBasic)q[0];
			r["ClientAge"].MyData = 66;
			// The queried record's own MyCRC is passed as the expected checksum, and null means
			// the write went through without a conflict.
			Assert.Null(e.RecordWrite(r, c, r.MyCRC));
			TableBasic back = (TableBasic)e.GetTable(new TableBasic(), "Illustration");
			back.MyGuid = t.MyGuid;
			e.RecordRead(back);
			// Integers come back as long, so the expected value is 66L.
			Assert.Equal(66L, back["ClientAge"].MyData);
			Exception x = Assert.Throws<Exception>(() => e.GetTable(new TableBasic(), "NoTable"));
			Assert.Contains("Cannot load table \"NoTable\"", x.Message);
		}

		[Fact]
		public void ErrorLogAndTextCoding()
		{
			IllustrationEngine e = new IllustrationEngine();
			// Both messages go to the error log in PathToResource, and the first must be found
			// before the second, so entries are appended in order.
			string log = e.PathToResource + MyErrorLog.DefaultFile;
			string mark = Guid.NewGuid().ToString("N");
			e.AppendErrorLog(new Exception("first " + mark));
			e.AppendErrorLog(new Exception("second " + mark));
			string t = File.ReadAllText(log);
			Assert.InRange(t.IndexOf("first " + mark), 0, t.IndexOf("second " + mark));
			// TextEncode and TextDecode must round-trip non-ASCII characters.
			Assert.Equal("Prämie €", IllustrationEngine.TextDecode(IllustrationEngine.TextEncode("Prämie €")));
		}

		[Fact]
		public void DropDownsAndLists()
		{
			DropDownList d = new DropDownList();
			// Fill(d, 40, 46) ends at 45, so the upper bound is exclusive.
			DropDownAge.Fill(d, 40, 46);
			Assert.Equal("45", d.Items[d.Items.Count - 1].Value);
			DropDownMode.Fill(d);
			// SelectText and SelectValue pick an item by text or value, and PullValue and PullText
			// read the selected one back.
			UtilDropDownList.SelectText(d, "quarterly");
			Assert.Equal("2", UtilDropDownList.PullValue(d));
			UtilDropDownList.SelectValue(d, "9");
			Assert.Equal("Annual", UtilDropDownList.PullText(d));
			// A profile without the Mode entry leaves a single item.
			DropDownMode.Fill(d, new ProdProfile(), "Product(X).Mode");
			Assert.Single(d.Items);
			DropDownWithType.Fill(d, 1);
			Assert.Equal("RMD", d.Items[3].Value);
			IllustrationEngine e = new IllustrationEngine();
			DropDownProduct.Fill(d, e.GetProduct("ADSAMPLE"));
			Assert.Equal("Sample Deferred Annuity", d.Items[0].Text);
			DropDownState.Fill(d, e.GetStateList());
			Assert.Equal("Texas", d.Items[UtilDropDownList.FindValue(d, "TX")].Text);
		}

		[Fact]
		public void RadioButtonsPanelsAndLabels()
		{
			ArrayList r = new ArrayList();
			// Each button gets an ID, a lowercase Code attribute and a Text, so lookups by name,
			// attribute and text can be told apart.
			foreach (string n in new[] { "A", "B", "C" }) { RadioButton b = new RadioButton(); b.ID = "Radio" + n; b.Attributes["Code"] = n.ToLower(); b.Text = "Text" + n; r.Add(b); }
			UtilRadioButton.Push(r, "c");
			// Pushing "b" after "c" leaves only B checked, and Pull returns the ID without its
			// Radio prefix.
			UtilRadioButton.Push(r, "b");
			Assert.Equal("B", UtilRadioButton.Pull(r));
			Assert.False(((RadioButton)r[2]).Checked);
			UtilRadioButton.PushAttrib(r, "c", "Code");
			Assert.Equal(2, UtilRadioButton.PullIndex(r));
			((RadioButton)r[0]).Enabled = false;
			// With A disabled, an unmatched name ends with B, the first enabled button, selected.
			UtilRadioButton.PushName(r, "none");
			Assert.Equal("b", UtilRadioButton.PullAttrib(r, "Code"));
			Assert.Equal("TextC", UtilRadioButton.GetText(r, "C"));
			UtilRadioButton.Clear(r);
			// After Clear nothing is checked and PullIndex gives -1.
			Assert.Equal(-1, UtilRadioButton.PullIndex(r));

			HtmlForm form = new HtmlForm();
			Panel one = new Panel(), two = new Panel();
			one.ID = "One"; two.ID = "Two";
			Label error = new Label();
			error.ID = "ErrorAge";
			two.Controls.Add(error);
			form.Controls.Add(one); form.Controls.Add(two);
			// JumpTo matches the panel ID regardless of case, shows it and hides the others; an
			// unknown name throws.
			FormPanels.JumpTo(form, "two");
			Assert.Equal("Two", FormPanels.GetName(form));
			Assert.False(one.Visible);
			Assert.Throws<Exception>(() => FormPanels.JumpTo(form, "Three"));
			// ErrorOff also reaches labels nested in panels, such as ErrorAge inside Two.
			FormLabels.ErrorOff(form.Controls);
			Assert.False(error.Visible);
		}

		[Fact]
		public void ChainsCookiesAndRanges()
		{
			// Enter cuts the chain back to a page already in it or appends a new one; GetExit
			// gives the page before the last, empty for a single page.
			Assert.Equal("Home/Client/Product", PageChain.Enter("Home/Client/Product/Values", "Product"));
			Assert.Equal("Home/Client/Values", PageChain.Enter("Home/Client", "Values"));
			Assert.Equal("Client", PageChain.GetExit("Home/Client/Values"));
			Assert.Equal("", PageChain.GetExit("Home"));
			TabList tabs = new TabList();
			tabs.List.Add(new TabItem("Client", null, null));
			// Find matches tab names regardless of case.
			Assert.Equal(0, tabs.Find("CLIENT"));
			// A non-ASCII character and a slash survive the cookie encoding.
			Assert.Equal("ä/1", MyCookie.GetString(MyCookie.PutString("ä/1")));
			// Out-of-range inputs are clamped: age 130 to 100, a future birth date to today.
			Assert.Equal(100, InputRangeTest.Age(130));
			Assert.Equal(DateTime.Today, InputRangeTest.DOB(DateTime.Today.AddDays(3)));
		}

		/// <summary>
		/// Pick is private, so DynamicControl can only reach it by name through reflection.
		/// </summary>
		private class PostPage : Control
		{
			public string Got;
			private void Pick(string c) { Got = c; }
		}

		[Fact]
		public void ViewStateAndDynamicControls()
		{
			StateBag v = new StateBag();
			Packet p = new Packet();
			p["Premium"] = 100000m;
			ViewStateCompress.SetPacket(v, "In", p);
			// The packet is stored in view state as compressed bytes, not as a Packet.
			Assert.IsType<byte[]>(v["In"]);
			Assert.Equal(100000m, ViewStateCompress.GetPacket(v, "In").GetDecimal("Premium"));
			ViewStateCompress.SetProfile(v, "P", new IllustrationEngine().GetProduct("ADSAMPLE"));
			Assert.Equal("ADSAMPLE", ViewStateCompress.GetProfile(v, "P").GetString("Product(ADSAMPLE).Index"));

			PostPage page = new PostPage();
			// Register maps IDs starting with Del_ to Pick; PostBack strips the prefix, calls Pick
			// with the rest and then drops the registration.
			DynamicControl.Register(v, "Del_", "Pick");
			DynamicControl.PostBack(v, "Del_Row3", page);
			Assert.Equal("Row3", page.Got);
			Assert.Null(v[DynamicControl.KeyPrefix + "Del_"]);
		}

		[Fact]
		public void LanguageDocumentsSavedAndLoaded()
		{
			string dir = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir + "res");
			HtmlForm form = new HtmlForm();
			form.ID = "FormMain";
			Label l = new Label();
			l.ID = "Title"; l.Text = "Premium";
			form.Controls.Add(l);
			LangStrTable table = new LangStrTable();
			table["Err"] = "Too old";
			// Save writes the form's texts and the string table to FormMain_en-us.XML in dir.
			LangDoc.Save(form, table, dir);
			string x = File.ReadAllText(dir + "FormMain_en-us.XML").Replace("Premium", "Prime").Replace("Too old", "Trop vieux");
			File.WriteAllText(dir + "res/FormMain_fr-fr.XML", x);
			// The language resource is a zip of FormMain_<culture>.XML files; the fr-fr copy has
			// both strings replaced.
			System.IO.Compression.ZipFile.CreateFromDirectory(dir + "res", dir + "Lang.NETRes");
			LangDoc.Load(form, table, dir + "Lang.NETRes", "fr-fr");
			Assert.Equal("Prime", l.Text);
			Assert.Equal("Trop vieux", table["Err"]);
			Directory.Delete(dir, true);
		}
	}
}
