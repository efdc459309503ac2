/*
 * Exercises the record layer on a throwaway SQLite file. A Person table definition is parsed from
 * markup, a Database is created on a new file with that schema, and records are inserted, read,
 * queried, deleted, undeleted and written through it. Add clones the definition into each new
 * record with a parent link, and Stale keeps a second copy of a record for write conflicts. Other
 * tests round-trip the markup forms of tables, chains and root queries. They also drive the
 * logbook and conflict dialogs through Press, which acts once a modal form is shown.
 */
using System;
using System.Collections;
using System.IO;
using Library;
using Xunit;

namespace Tests
{
	public class RecordsTests
	{
		/// <summary>
		/// Age is a bounded integer, Premium a fixed-scale decimal and Notes unbounded text; the
		/// round-trip test fills these with awkward values.
		/// </summary>
		private const string Def = "<Table Name=\"Person\"><NameFirst Type=\"String\" Length=\"30\" /><Age Type=\"Integer\" Minimum=\"0\" Maximum=\"120\" />"
			+ "<Premium Type=\"Decimal\" Precision=\"12\" Scale=\"2\" /><Notes Type=\"Text\" /></Table>";

		private static TableBasic Person()
		{
			TableBasic t = new TableBasic();
			t.MarkupIn(TableModeMarkup.XmlHuman, Def);
			return t;
		}

		private static Database Store(TableBasic t)
		{
			// A GUID in the file name gives each test its own store, so records from other tests
			// never show up in the counts.
			string f = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N") + ".sqlite");
			Database d = new Database(DataModeStore.Local, DataModeAccess.Access_ReadWrite, string.Empty, f, string.Empty, string.Empty);
			// Validate and Schema run before any insert, so the Person table exists in the new
			// file.
			d.Validate(true);
			d.Schema(t, true);
			return d;
		}

		private static TableBasic Add(Database d, TableBasic t, string name, int age, string ptab, string parent)
		{
			// Each record is a clone of the definition, so t stays an unfilled template that every
			// Add can reuse; New() then prepares it as a new record with its own MyGuid.
			TableBasic p = (TableBasic)t.Clone(false);
			p.New();
			p.ParentTable = ptab;
			p.ParentGuid = parent;
			p["NameFirst"].MyData = name;
			p["Age"].MyData = age;
			// Insert stores the record with a logbook context; callers read MyGuid back from the
			// returned p to link children.
			d.Insert(p, new ContextBasic(0, "clerk", "test"), null);
			return p;
		}

		[Fact]
		public void DatabaseOperationsOnSqlite()
		{
			TableBasic t = Person();
			Database d = Store(t);
			TableBasic ann = Add(d, t, "Ann", 30, "Household", "H1");
			Add(d, t, "Bob", 40, "Household", "H1");
			// Dee and Eve form a chain of Person parents under Ann, while Fay has no parent and
			// sits outside the chain searched below.
			TableBasic dee = Add(d, t, "Dee", 5, "Person", ann.MyGuid);
			Add(d, t, "Eve", 3, "Person", dee.MyGuid);
			Add(d, t, "Fay", 7, "Person", string.Empty);

			TableBasic r = (TableBasic)t.Clone(false);
			r.MyGuid = ann.MyGuid;
			d.Read(r);
			// Integers come back from SQLite as long, so the expected value is 30L.
			Assert.Equal(30L, r["Age"].MyData);
			Assert.Equal("H1", r.ParentGuid);
			// GetSchema lists the stored tables, and Person is the only one Store creates.
			Assert.Equal("Person", ((Table)d.GetSchema(new TableBasic())[0]).MyName);

			ArrayList q = d.Query(t, "ParentGuid = 'H1' AND Age > 35", string.Empty);
			Assert.Equal("Bob", ((TableBasic)Assert.Single(q))["NameFirst"].GetString());
			// List returns one tab-separated string per row: the key field first, then the named
			// fields in order.
			Assert.Equal(new ArrayList { ann.MyGuid + "\tAnn\t30" }, d.List("Person", "MyGuid", new[] { "NameFirst", "Age" }, "Age = 30", string.Empty));
			Assert.Equal(2, d.Count("Person", "MyGuid", "ParentGuid = 'H1'"));

			ContextBasic c = new ContextBasic(0, "clerk", "test");
			// Delete and Undelete return null on success; after Delete the WhereAll filter leaves
			// only Bob under H1, and after Undelete both are back.
			Assert.Null(d.Delete(r, c, 0, null));
			Assert.Single(d.Query(t, t.WhereAll + " AND ParentGuid = 'H1'", string.Empty));
			Assert.Null(d.Undelete(r, c, 0, null));
			Assert.Equal(2, d.Query(t, t.WhereAll + " AND ParentGuid = 'H1'", string.Empty).Count);

			BasicRootQuery root = new BasicRootQuery();
			root.root_guid = ann.MyGuid;
			// Searching below Ann for Age < 10 finds Dee (5) and Eve (3) through the parent chain,
			// while Fay (7) has no link to Ann.
			root.q_list.Add(new QueryItem(t, "Age < 10", "Age", new[] { "Notes" }));
			root.GetResult(d);
			Assert.Equal(2, root.result.Count);
			// Eve comes first, 3 before 5, which fits the Age field given to the QueryItem.
			Assert.Equal("Eve", ((TableBasic)root.result[0])["NameFirst"].GetString());
			// Tag holds the path from the found record up to the root: Table,Guid steps separated
			// by a tab, the parent first and then the grandparent.
			Assert.Equal("Person," + dee.MyGuid + "\tPerson," + ann.MyGuid, ((TableBasic)root.result[0]).Tag);
		}

		// Ann in a new store, and a copy of her record that goes stale when she is written again
		private static TableBasic Stale(out Database d, out TableBasic a)
		{
			TableBasic t = Person();
			d = Store(t);
			a = Add(d, t, "Ann", 30, "Household", "H1");
			// Clone(true) keeps the stored state, so this copy can be written after a has changed
			// and then counts as stale.
			return (TableBasic)a.Clone(true);
		}

		[Fact]
		public void StaleWriteCrashesUnlessReplacedOrLocked()
		{
			Database d;
			TableBasic a;
			TableBasic stale = Stale(out d, out a);
			TableBasic late = (TableBasic)a.Clone(true);

			// The first write changes the stored log, which makes every copy taken before it out
			// of date.
			a["Age"].MyData = 31;
			Assert.Null(d.Write(a, new ContextBasic(0, "one", "first"), 0, null));

			stale["Age"].MyData = 99;
			// Writing the stale copy returns a CrashBasic describing the conflict instead of
			// storing it, so the stored age stays 31.
			CrashBasic crash = (CrashBasic)d.Write(stale, new ContextBasic(0, "two", "second"), 0, null);
			Assert.NotNull(crash);
			Assert.Equal("Write", crash.p_action);
			Assert.Equal(1, crash.index);
			Assert.True(crash.can_replace);
			d.Read(a);
			Assert.Equal(31L, a["Age"].MyData);

			CrashBasic back = new CrashBasic();
			// The conflict must come back unchanged from its markup form.
			back.MarkupIn(crash.MarkupOut());
			Assert.Equal(crash.MarkupOut(), back.MarkupOut());

			// The stored log's checksum, passed back, lets the replacing write through.
			Assert.Null(d.Write(stale, new ContextBasic(0, "two", "second"), crash.that_crc, null));
			d.Read(a);
			Assert.Equal(99L, a["Age"].MyData);

			// A locked entry in the stored log forbids the replacement.
			TableBasic locked = (TableBasic)a.Clone(true);
			// This write stores a log entry carrying BasicLogEntry.SecurityLock.
			Assert.Null(d.Write(a, new ContextBasic(BasicLogEntry.SecurityLock, "boss", "lock"), 0, null));
			crash = (CrashBasic)d.Write(locked, new ContextBasic(0, "two", "again"), 0, null);
			Assert.False(crash.can_replace);
			Assert.Equal(CrashModeResolve.KeepThat, crash.mode_resolve);
			// Even with the checksum from the conflict the replacing write is refused, so a
			// conflict comes back again.
			Assert.NotNull(d.Write(locked, new ContextBasic(0, "two", "again"), crash.that_crc, null));
		}

		[Fact]
		public void MarkupRoundTrips()
		{
			TableBasic t = Person();
			TableBasic u = new TableBasic();
			// Each block writes an object's markup, reads it into a new object and requires the
			// same markup out again.
			u.MarkupIn(TableModeMarkup.Query, t.MarkupOut(TableModeMarkup.Query));
			Assert.Equal(t.MarkupOut(TableModeMarkup.Query), u.MarkupOut(TableModeMarkup.Query));

			TableBasic p = (TableBasic)t.Clone(false);
			p.New();
			p.ParentGuid = "H1";
			p.IsDeleted = true;
			// Quotes, angle brackets and a CRLF pair exercise escaping in the Whole form.
			p["NameFirst"].MyData = "A \"B\" <C>";
			p["Premium"].MyData = 12.5m;
			p["Notes"].MyData = "line 1\r\nline 2";
			p.TheLogbook.EntryAdd(new BasicLogEntry("2024-01-02", "Insert", new ContextBasic(0, "x", "y")));
			TableBasic q = (TableBasic)t.Clone(false);
			q.MarkupIn(TableModeMarkup.Whole, p.MarkupOut(TableModeMarkup.Whole));
			Assert.Equal(p.MarkupOut(TableModeMarkup.Whole), q.MarkupOut(TableModeMarkup.Whole));
			// Age was never set, so it stays null after the round trip.
			Assert.Null(q["Age"].MyData);
			Assert.Equal("line 1\r\nline 2", q["Notes"].MyData);

			BasicChainList c = new BasicChainList();
			c.start_table = "Person";
			c.start_guid = "G1";
			c.field_name = new[] { "NameFirst", "Age" };
			BasicChainList c2 = new BasicChainList();
			c2.MarkupIn(ChainModeMarkup.Parameters, c.MarkupOut(ChainModeMarkup.Parameters));
			Assert.Equal(c.MarkupOut(ChainModeMarkup.Parameters), c2.MarkupOut(ChainModeMarkup.Parameters));

			BasicRootQuery r = new BasicRootQuery();
			r.root_guid = "H1";
			r.q_list.Add(new QueryItem(t, "Age > 1", "Age", new[] { "Notes" }));
			BasicRootQuery r2 = new BasicRootQuery();
			r2.MarkupIn(RootModeMarkup.Parameters, r.MarkupOut(RootModeMarkup.Parameters));
			Assert.Equal(r.MarkupOut(RootModeMarkup.Parameters), r2.MarkupOut(RootModeMarkup.Parameters));
			r.result.Add(q);
			r2 = new BasicRootQuery();
			// r2 shares r's query list before the Data form is read into it.
			r2.q_list = r.q_list;
			r2.MarkupIn(RootModeMarkup.Data, r.MarkupOut(RootModeMarkup.Data));
			Assert.Equal(r.MarkupOut(RootModeMarkup.Data), r2.MarkupOut(RootModeMarkup.Data));
		}

		// a dialog shown by the host: the check runs once it shows, then the button is pressed
		private static void Press(System.Windows.Forms.Form f, string button, Action shown)
		{
			// The handler runs once the dialog is visible, so the check sees the built controls.
			f.Shown += delegate
			{
				shown();
				System.Windows.Forms.Button b = (System.Windows.Forms.Button)f.Controls.Find(button, true)[0];
				// BeginInvoke queues the click on the message loop, so it runs after the Shown
				// handler returns.
				f.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate { b.PerformClick(); });
			};
			// ShowDialog blocks until the pressed button closes the form.
			f.ShowDialog();
		}

		[Fact]
		public void LogbookDialogListsTheRecordsEntries()
		{
			TableBasic t = Person();
			Database d = Store(t);
			TableBasic a = Add(d, t, "Ann", 30, "Household", "H1");
			// Delete and Undelete each add a logbook entry, and Read reloads a so its logbook
			// holds all three.
			d.Delete(a, new ContextBasic(0, "boss", "moved"), 0, null);
			d.Undelete(a, new ContextBasic(0, "clerk", "back"), 0, null);
			d.Read(a);
			FormBasicLog log = new FormBasicLog(1.0f, a.TheLogbook);
			string rows = string.Empty;
			Press(log, "PushClose", delegate
			{
				CtrlLedger g = (CtrlLedger)log.Controls.Find("GridLog", true)[0];
				// Grid rows 2 to 4 are the three entries; columns 2, 3 and 4 show the action and
				// the two strings passed to ContextBasic.
				for (int y = 2; y <= 4; y++) rows += g[2, y] + " " + g[3, y] + " " + g[4, y] + "|";
			});
			Assert.Equal("Insert clerk test|Delete boss moved|Undelete clerk back|", rows);
		}

		[Fact]
		public void CrashDialogGivesTheChoiceBack()
		{
			Database d;
			TableBasic a;
			TableBasic stale = Stale(out d, out a);
			d.Write(a, new ContextBasic(0, "one", "first"), 0, null);
			CrashBasic crash = (CrashBasic)d.Write(stale, new ContextBasic(0, "two", "second"), 0, null);
			// A fresh conflict starts at KeepThis; picking the other option and pressing OK writes
			// KeepThat back into the same object.
			Assert.Equal(CrashModeResolve.KeepThis, crash.mode_resolve);
			FormCrashBasic form = new FormCrashBasic(1.0f, crash);
			Press(form, "PushOK", delegate { ((System.Windows.Forms.RadioButton)form.Controls.Find("RadioKeepOther", true)[0]).PerformClick(); });
			Assert.Equal(CrashModeResolve.KeepThat, crash.mode_resolve);
		}
	}
}
