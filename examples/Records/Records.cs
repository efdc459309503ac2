// The agency host's part on the record layer: makes a Database (a local SQLite file, or with
// --server a PostgreSQL database on 127.0.0.1), sets up its tables from the shipped <Table>.XML
// definitions, then inserts, reads, queries, lists, counts, writes, deletes and undeletes
// TableBasic records and prints each result, the logbook and the Crash of a stale write; with
// --forms (under Xvfb) it then opens the logbook and crash dialogs (Forms.cs).
//   mono run/Records.exe [--server] [--forms] [definitions folder]
using System;
using System.Collections;
using System.IO;
using Library;

namespace Records
{
	public class Program
	{
		public static int Main(string[] args)
		{
			bool server = Array.IndexOf(args, "--server") != -1;
			string dpath = "examples/Records/Database/";
			// Any argument not starting with "--" becomes the definitions folder, the last such
			// one winning. Any trailing slashes are trimmed and one is added back, so "defs" and
			// "defs/" both give "defs/".
			foreach (string a in args) if (!a.StartsWith("--")) dpath = a.TrimEnd('/') + "/";
			try
			{
				Database d;
				if (server)
				{
					d = new Database(DataModeStore.Server, DataModeAccess.Access_ReadWrite, "postgresql://127.0.0.1:5432", "records", "records", "records");
				}
				else
				{
					string file = Path.Combine(new AssemblyInfo().RPath, "Records", "Records.sqlite");
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					// The local file is deleted first, so each run starts from an empty store.
					if (File.Exists(file)) File.Delete(file);
					d = new Database(DataModeStore.Local, DataModeAccess.Access_ReadWrite, string.Empty, file, string.Empty, string.Empty);
					Console.WriteLine("Database file: " + file);
				}
				d.Validate(true);
				Run(d, dpath);
				return 0;
			}
			catch (Exception e)
			{
				// Any failure, from connecting through the last step of Run, ends with its message
				// and exit code 1.
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
		}

		private static TableBasic Load(string dpath, string name)
		{
			TableBasic t = new TableBasic();
			// The path is built by plain concatenation, which relies on dpath ending in "/".
			t.MarkupIn(TableModeMarkup.XmlHuman, File.ReadAllText(dpath + name + ".XML"));
			return t;
		}

		/// <summary>
		/// Steps run in sequence on one database and build on each other: the people hang under the
		/// inserted household, and the later reads, writes and deletes use the GUIDs collected in
		/// guids.
		/// </summary>
		private static void Run(Database d, string dpath)
		{
			TableBasic household = Load(dpath, "Household");
			TableBasic person = Load(dpath, "Person");
			d.Schema(household, true);
			d.Schema(person, true);
			Console.Write("Tables in the store:");
			foreach (Table t in d.GetSchema(new TableBasic())) Console.Write(" " + t.MyName + "(" + t.FieldCount + " fields)");
			Console.WriteLine();

			ContextBasic clerk = new ContextBasic(0, "clerk", "example");

			// Clone(false) copies the table definition; New then readies it as a fresh record,
			// whose MyGuid is printed once inserted.
			TableBasic h = (TableBasic)household.Clone(false);
			h.New();
			h["Node"].MyData = "Smith household";
			h["Address"].MyData = "1 Main St";
			h["DateActivity"].MyData = new DateTime(2024, 5, 1);
			d.Insert(h, clerk, null);
			Console.WriteLine("Inserted Household " + h.MyGuid);

			// Each row is first name, last name, sex and age; the last two are parsed to integers.
			string [,] people = { {"John", "Smith", "0", "45"}, {"Mary", "Smith", "1", "43"}, {"Ann", "Jones", "1", "19"} };
			ArrayList guids = new ArrayList();
			for (int i = 0; i < 3; i++)
			{
				TableBasic p = (TableBasic)person.Clone(false);
				p.New();
				// ParentTable and ParentGuid link each person to the household; the under filter
				// below selects by that GUID.
				p.ParentTable = h.MyName;
				p.ParentGuid = h.MyGuid;
				p["NameFirst"].MyData = people[i, 0];
				p["NameLast"].MyData = people[i, 1];
				p["Sex"].MyData = int.Parse(people[i, 2]);
				p["Age"].MyData = int.Parse(people[i, 3]);
				// Premiums run 1000.25, 2000.25 and 3000.25 for i = 0, 1, 2.
				p["Premium"].MyData = 1000m * (i + 1) + 0.25m;
				p["HasDOB"].MyData = false;
				// The notes carry <, & and quotes, so the Read below prints whether they come back
				// unchanged.
				p["Notes"].MyData = "Notes of " + people[i, 0] + " <& \"quoted\">";
				d.Insert(p, clerk, null);
				// guids holds John, Mary and Ann in that order; indexes 0, 1 and 2 are used below.
				guids.Add(p.MyGuid);
				Console.WriteLine("Inserted Person " + people[i, 0] + " " + people[i, 1] + " " + p.MyGuid);
			}

			TableBasic john = (TableBasic)person.Clone(false);
			john.MyGuid = (string)guids[0];
			d.Read(john);
			Console.WriteLine("Read: " + john["NameFirst"].GetString() + " " + john["NameLast"].GetString() + ", age " + john["Age"].GetInt64()
				+ ", premium " + john["Premium"].GetDecimal().ToString("0.00") + ", notes \"" + john["Notes"].GetString() + "\", parent " + john.ParentTable);

			// The household GUID passes through SQLEscape.Out before going inside the quotes; this
			// filter is reused by the query, list, count and both name listings.
			string under = "ParentGuid = '" + SQLEscape.Out(h.MyGuid) + "'";
			// Only the Smiths under the household match, ordered by first name: John then Mary.
			ArrayList smiths = d.Query(person, under + " AND NameLast = 'Smith'", "NameFirst");
			Console.Write("Query NameLast = 'Smith':");
			foreach (TableBasic p in smiths) Console.Write(" " + p["NameFirst"].GetString());
			Console.WriteLine();

			// Each listed row is a tab-separated string, shown with " | " between values; sorting
			// by Age DESC gives John (45), Mary (43), Ann (19).
			foreach (string s in d.List("Person", "MyGuid", new string [] {"NameFirst", "Age"}, under, "Age DESC")) Console.WriteLine("List: " + s.Replace("\t", " | "));
			Console.WriteLine("Count under the household: " + d.Count("Person", "MyGuid", under));

			// A second copy of Mary, read now, goes stale when the first copy is written.
			TableBasic mary = (TableBasic)person.Clone(false);
			mary.MyGuid = (string)guids[1];
			d.Read(mary);
			TableBasic stale = (TableBasic)mary.Clone(true);

			mary["Age"].MyData = 44;
			// Write returns null when the record is stored and a Crash otherwise.
			Crash c = d.Write(mary, clerk, 0, null);
			Console.WriteLine("Write Mary age 44: " + (c == null ? "stored" : "crash"));

			stale["Age"].MyData = 50;
			// The stale copy was cloned before Mary's age became 44; if Write returns a Crash, it
			// is read as a CrashBasic to print its fields, and null prints "stored".
			CrashBasic crash = (CrashBasic)d.Write(stale, new ContextBasic(0, "agent", "late edit"), 0, null);
			Console.WriteLine("Write stale copy: " + (crash == null ? "stored" : "Crash on " + crash.table_name + " " + crash.key_data
				+ " (this CRC " + crash.this_crc + ", that CRC " + crash.that_crc + ", entries differ from " + crash.index
				+ ", can replace " + crash.can_replace + ", action " + crash.p_action + " by " + crash.p_signature + ")"));
			// Re-reading Mary shows which of the two ages the store kept.
			d.Read(mary);
			Console.WriteLine("Stored age after the crash: " + mary["Age"].GetInt64());

			TableBasic ann = (TableBasic)person.Clone(false);
			ann.MyGuid = (string)guids[2];
			d.Read(ann);
			c = d.Delete(ann, clerk, 0, null);
			Console.WriteLine("Delete Ann: " + (c == null ? "deleted" : "crash"));
			// Both listings put WhereAll before " AND " so PrintNames can label the result; they
			// show Ann's absence after the delete and her return after the undelete.
			PrintNames(d, person, person.WhereAll + " AND " + under);
			c = d.Undelete(ann, clerk, 0, null);
			Console.WriteLine("Undelete Ann: " + (c == null ? "undeleted" : "crash"));
			PrintNames(d, person, person.WhereAll + " AND " + under);

			d.Log(ann, new ContextBasic(0, "auditor", "checked"));
			// Ann is read again after Log so her logbook includes the new entry.
			d.Read(ann);
			Console.WriteLine("Logbook of Ann:");
			for (int i = 0; i < ann.TheLogbook.EntryCount; i++)
			{
				BasicLogEntry e = ann.TheLogbook[i];
				// The reason is printed in brackets only when it is not empty.
				Console.WriteLine("  " + e.TheDate + " " + e.TheAction + " by " + e.TheSignature + (e.TheReason.Length > 0 ? " (" + e.TheReason + ")" : ""));
			}

			BasicRootQuery root = new BasicRootQuery();
			root.root_guid = h.MyGuid;
			// The one query item asks for people not marked deleted under root_guid, ordered by
			// first name; each result prints with its Tag.
			root.q_list.Add(new QueryItem(person, "IsDeleted = 0", "NameFirst", new string [] {"Notes"}));
			root.GetResult(d);
			Console.Write("Root query under the household:");
			foreach (TableBasic p in root.result) Console.Write(" " + p["NameFirst"].GetString() + "(" + p.Tag + ")");
			Console.WriteLine();
			// Run has no args parameter, so the flag is read from the process command line; the
			// dialogs open only when the stale write returned a crash.
			if (crash != null && Array.IndexOf(Environment.GetCommandLineArgs(), "--forms") != -1) Forms.Show(ann, crash);
		}

		private static void PrintNames(Database d, TableBasic person, string where)
		{
			// The label is the text before the first " AND "; a where without " AND " would make
			// Substring throw, and both callers include it.
			Console.Write("  Query " + where.Substring(0, where.IndexOf(" AND ")) + ":");
			foreach (TableBasic p in d.Query(person, where, "NameFirst")) Console.Write(" " + p["NameFirst"].GetString());
			Console.WriteLine();
		}
	}
}
