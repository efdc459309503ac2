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
		static bool hooked;

		public static void Hook()
		{
			if (hooked) return;
			hooked = true;
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object s, ResolveEventArgs a)
			{
				string n = new AssemblyName(a.Name).Name;
				string f = Run.Dir + n + (n == "AgencyWeb" ? ".exe" : ".dll");
				return (n == "DataNetWeb" || n == "AgencyWeb") && File.Exists(f) ? Assembly.LoadFrom(f) : null;
			};
		}

		public object Store, Agent;

		public WebSite()
		{
			Hook();
			Build();
		}

		void Build()
		{
			WebStore s = AgencyWeb.Program.Setup(Run.Dir);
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
			WebStore store = (WebStore)site.Store;
			TableBasic agent = (TableBasic)store.GetTable("UserProfile").Clone(false);
			agent.MyGuid = ((TableBasic)site.Agent).MyGuid;
			store.Read(agent);
			agent["OfficeCity"].MyData = "Austin";
			Assert.True(store.Write(agent, "Tester", "City"));
			Assert.True(store.Delete(agent, "Tester", "Gone"));
			ArrayList c = new ArrayList();
			c.Add(new CountItem("UserProfile", "MyGuid", "IsDeleted = 0"));
			Assert.Equal(1, store.Count(c));
			Assert.True(store.Undelete(agent, "Tester", "Back"));
			store.Read(agent);
			Assert.Equal("Austin", agent["OfficeCity"].GetString());
			Assert.Equal("Undelete", agent.TheLogbook[agent.TheLogbook.EntryCount - 1].TheAction);
			XmlDocument d = new XmlDocument();
			d.LoadXml("<SystemParams Fee=\"5\"/>");
			Assert.True(store.SetSysNotes(d));
			Assert.False(store.SetSysNotes(d));
			Assert.Equal("5", new WebStore().GetSysNotes("SystemParams").DocumentElement.GetAttribute("Fee"));
			Assert.Throws<Exception>(() => store.GetTable("NoSuchTable"));
		}

		[Fact]
		public void UserFindsAgentByNumberAndListsAliases()
		{
			WebStore store = (WebStore)site.Store;
			WebUser user = new WebUser();
			Assert.Equal("Agent, Chris", user.QueryNumCompany("A100", store)["Node"].GetString());
			Assert.Null(user.QueryNumCompany("Z999", store));
			ArrayList all = user.QueryUserAlias(((TableBasic)site.Agent).MyGuid, false, store);
			Assert.Contains(all.ToArray(), t => ((TableBasic)t).MyName == "Alias");
			Assert.Equal(0, user.TheFormat);
		}

		[Fact]
		public void EMailReachesTheSinkWithAttachment()
		{
			string dir = Path.Combine(Path.GetTempPath(), "DataNetWebMail");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			Stubs.SmtpSink sink = new Stubs.SmtpSink(2525, dir);
			string file = Path.Combine(dir, "note.txt");
			File.WriteAllText(file, "attached");
			try
			{
				Assert.True(new WebEMail().SendEMail("pat@client.example", "Test", "<p>Hi</p>", new ArrayList(new object[] { file })));
				System.Threading.Thread.Sleep(200);
				string m = File.ReadAllText(sink.Messages[0]);
				Assert.Contains("Subject: Test", m);
				Assert.Contains("note.txt", m);
			}
			finally
			{
				sink.Stop();
			}
		}

		[Fact]
		public void ErrorAppendsToTheSiteLog()
		{
			string log = Run.Dir + MyErrorLog.DefaultFile;
			if (File.Exists(log)) File.Delete(log);
			new WebError().AppendLog(new Exception("Web failure"));
			Assert.Contains("Web failure", File.ReadAllText(log));
		}

		[Fact]
		public void GuidChainParsesAndRoundTrips()
		{
			GuidAdmin g = new GuidAdmin();
			g.ParseChain("TransItem,t1\tContract,c1\tApplication,a1\tIllustration,i1\tPerson,p1\tHousehold,h1\tUserProfile,u1\tUserProfile,root");
			Assert.Equal("t1|c1|a1|i1|p1|h1|u1", string.Join("|", g.id_trans, g.id_contract, g.id_app, g.id_ill, g.id_person, g.id_household, g.id_user));
			GuidAdmin b = new GuidAdmin();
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
			Assert.Equal("A", list[0].table["Node"].GetString());
			for (int d = 1; d <= 2; d++)
			{
				TableBasic i = (TableBasic)store.GetTable("Illustration").Clone(false);
				i.New();
				i.ParentGuid = list[1].table.MyGuid;
				i["DateActivity"].MyData = new DateTime(2025, 1, d);
				Assert.Equal(0, list.Add(new ProdIllItem(i)));
			}
			TableBasic orphan = (TableBasic)store.GetTable("Illustration").Clone(false);
			orphan.New();
			Assert.Equal(-1, list.Add(new ProdIllItem(orphan)));
		}

		[Fact]
		public void UtilFillersAndStats()
		{
			System.Web.UI.WebControls.DropDownList m = new System.Web.UI.WebControls.DropDownList(), y = new System.Web.UI.WebControls.DropDownList();
			UtilCreditCard.DropFillExpireMonth(m);
			UtilCreditCard.DropFillExpireYear(y);
			UtilCreditCard.SetExpiration(m, y, new DateTime(2028, 2, 1));
			Assert.Equal(new DateTime(2028, 2, 29), UtilCreditCard.GetExpiration(m, y));
			UtilBoolean.DropFillOffOn(m);
			Assert.Equal("True", m.Items[1].Value);
			Assert.True(UtilName.IsSimilar("Jon", "", "Smith", "JONATHAN", "Q", "smith"));
			Assert.False(UtilName.IsSimilar("Ann", "", "Smith", "Beth", "", "Smith"));
			TableBasic t = (TableBasic)((WebStore)site.Store).GetTable("UserProfile").Clone(false);
			t["Stats"].MyData = "<Stats><Count Total=\"3\"/></Stats>";
			Stats.SetLogin(t);
			Assert.Contains("Count Total=\"3\"", t["Stats"].GetString());
			Assert.Contains("Website", t["Stats"].GetString());
		}
	}
}
