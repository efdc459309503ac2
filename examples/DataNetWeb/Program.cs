// The agency web site's part (its ASP.NET pages are not in this repository): sets up the Local
// database through WebStore, stores the client of Client.xml, runs a base calculation and (when the
// product is offered at the client's age) an illustration for that client, reads the client back,
// looks up bar codes and takes a credit through the contract plug-in built beside this example, and
// e-mails the illustration to the local SMTP sink.
//   mono run/AgencyWeb.exe [examples/DataNetWeb/Client.xml]
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Library;
using DataNetWeb;

namespace AgencyWeb
{
	public partial class Program
	{
		public static string Run = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location)) + Path.DirectorySeparatorChar;

		public static int Main(string[] args)
		{
			string input = (args.Length > 0) ? args[0] : "examples/DataNetWeb/Client.xml";
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(input);
				XmlElement ex = doc.DocumentElement;
				Stubs.SmtpSink sink = new Stubs.SmtpSink(2525, Run + "Mail");
				foreach (string f in sink.Messages) File.Delete(f);

				WebStore store = Setup(Run);
				TableBasic agent = AddAgent(store, ex.GetAttribute("Agent"));
				StoreJobs(store, agent);

				WebUser user = new WebUser();
				TableBasic found = user.QueryNumCompany(ex.GetAttribute("Agent"), store);
				Console.WriteLine("WebUser: agent " + ex.GetAttribute("Agent") + " is " + found["Node"].GetString());
				Console.Write("WebUser: users and aliases under the agent:");
				foreach (TableBasic t in user.QueryUserAlias(agent.MyGuid, false, store)) Console.Write(" " + t.MyName + " \"" + t["Node"].GetString() + "\"");
				Console.WriteLine();

				ArrayList attach = new ArrayList();
				Illustrate(store, agent, ex, attach);

				if (attach.Count == 0)
				{
					Console.WriteLine("WebEMail: no illustration to send");
				}
				else
				{
					WebEMail mail = new WebEMail();
					bool sent = mail.SendEMail(agent["OfficeEMail"].GetString(), "Illustration", "<p>The illustration is attached.</p>", attach);
					Console.WriteLine("WebEMail: " + (sent ? "sent" : "not sent") + " with " + attach.Count + " attachment(s)");
					System.Threading.Thread.Sleep(200);
					foreach (string f in sink.Messages) Console.WriteLine("SMTP sink: " + f + " (" + new FileInfo(f).Length + " bytes)");
				}
				sink.Stop();
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
				new WebError().AppendLog(e);
				return 1;
			}
		}

		// The site's setup: a new database file where WebStore looks for it (its Database.Init),
		// the tables of the shipped definition (run/Database/DataNetWeb) and the system administrator,
		// the one UserProfile row without a parent.
		public static WebStore Setup(string run)
		{
			InitFile init = new InitFile();
			init.FileText(new ResLoad().LoadString(run + "DataNetWeb.NETRes|Database.Init"));
			string file = Path.Combine(Path.GetFullPath(run + ".."), "Data", init.GetString("Database"));
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			if (File.Exists(file)) File.Delete(file);
			Database d = new Database(DataModeStore.Local, DataModeAccess.Access_ReadWrite, string.Empty, file, string.Empty, string.Empty);
			d.Validate(true);
			foreach (string x in Directory.GetFiles(run + "Database" + Path.DirectorySeparatorChar + "DataNetWeb", "*.XML"))
			{
				TableBasic t = new TableBasic();
				t.MarkupIn(TableModeMarkup.XmlHuman, File.ReadAllText(x));
				d.Schema(t, true);
			}
			WebStore store = new WebStore();
			store.Validate();
			TableBasic root = (TableBasic)store.GetTable("UserProfile").Clone(false);
			root.New();
			root.ParentTable = string.Empty;
			root.ParentGuid = string.Empty;
			root["Node"].MyData = "Administrator";
			store.Insert(root, "Setup", "System administrator");
			Console.WriteLine("WebStore: database " + file + ", tables " + string.Join(" ", store.Tables));
			return store;
		}

		public static TableBasic AddAgent(WebStore store, string number)
		{
			TableBasic root = store.TheRoot;
			TableBasic agent = (TableBasic)store.GetTable("UserProfile").Clone(false);
			agent.New();
			agent.ParentTable = root.MyName;
			agent.ParentGuid = root.MyGuid;
			agent["Node"].MyData = "Agent, Chris";
			agent["NameFirst"].MyData = "Chris";
			agent["NameLast"].MyData = "Agent";
			agent["OfficeName"].MyData = "Sample Agency";
			agent["OfficeEMail"].MyData = "chris.agent@agency.example";
			agent["CompanyNumber"].MyData = number;
			store.Insert(agent, "Setup", "Add to \"Administrator\" {UserProfile=" + root.MyGuid + "}");
			TableBasic alias = (TableBasic)store.GetTable("Alias").Clone(false);
			alias.New();
			alias.ParentTable = agent.MyName;
			alias.ParentGuid = agent.MyGuid;
			alias["Node"].MyData = "Agent, C.";
			store.Insert(alias, "Setup", "Alias");
			return agent;
		}

		// WebStore's own jobs: write, delete and undelete with the logbook, query, count, list, tree
		// and the system notes.
		public static void StoreJobs(WebStore store, TableBasic agent)
		{
			agent["OfficePhone"].MyData = "(512) 555-0100";
			Console.WriteLine("WebStore: write " + store.Write(agent, "Chris", "Office phone"));
			TableBasic alias = (TableBasic)store.GetTable("Alias").Clone(false);
			ArrayList q = new ArrayList();
			q.Add(new QueryItem(alias, "ParentGuid = '" + SQLEscape.Out(agent.MyGuid) + "'", "Node"));
			alias = (TableBasic)store.Query(q)[0];
			Console.WriteLine("WebStore: delete " + store.Delete(alias, "Chris", "Old name") + ", undelete " + store.Undelete(alias, "Chris", "Kept"));
			store.Read(alias);
			Console.Write("WebStore: logbook of the alias:");
			for (int i = 0; i < alias.TheLogbook.EntryCount; i++) Console.Write(" " + alias.TheLogbook[i].TheAction + "(" + alias.TheLogbook[i].TheSignature + ")");
			Console.WriteLine();
			ArrayList c = new ArrayList();
			c.Add(new CountItem("UserProfile", "MyGuid", "IsDeleted = 0"));
			ArrayList l = new ArrayList();
			l.Add(new ListItem("UserProfile", "MyGuid", new string [] {"Node"}, "IsDeleted = 0", "Node"));
			Console.WriteLine("WebStore: " + store.Count(c) + " users: " + string.Join(", ", (string[])store.List(l).ToArray(typeof(string))).Replace("\t", " "));
			BasicTreeSchema schema = new BasicTreeSchema();
			schema.my_child.Add(new BasicNodeSchema(store.GetTable("Alias"), "IsDeleted = 0", "Node"));
			BasicTreeData tree = store.Tree(schema, agent.MyGuid);
			Console.WriteLine("WebStore: tree under the agent: " + tree.my_child.Count + " node(s)");
			XmlDocument notes = store.GetSysNotes("SystemParams");
			notes.DocumentElement.SetAttribute("Site", "Sample Agency");
			store.SetSysNotes(notes);
			Console.WriteLine("WebStore: system notes " + store.GetSysNotes("SystemParams").OuterXml);
		}

		static partial void Illustrate(WebStore store, TableBasic agent, XmlElement ex, ArrayList attach);
	}
}
