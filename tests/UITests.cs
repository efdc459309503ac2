/*
 * Covers desktop library pieces without a user: case files saved and loaded by FileStore, backup
 * archives, chained InitFile settings, and two grid controls driven through private handlers by
 * reflection. Two more tests drive modal list dialogs. Each calls the blocking Select method while
 * a Timer ticks on the same message loop. The timer finds the visible forms with Open and Find and
 * presses buttons with Click, so a step acts only once its form is showing. Temp gives every test
 * its own folder.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Library;
using Xunit;

namespace Tests
{
	public class UITests
	{
		private static string Temp()
		{
			// The folder path ends in a separator so file names can be appended directly.
			string d = Path.Combine(Path.GetTempPath(), "ui" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(d);
			return d;
		}

		[Fact]
		public void FileStoreRoundTrip()
		{
			string d = Temp();
			Packet a = new Packet();
			a.Tag = "Person";
			a["Name"] = "Ann Lee";
			Packet b = new Packet();
			b.Tag = "In";
			b["Premium"] = 2500.5m;
			FileStore.Save(d, "My Case", new ArrayList { a, b });
			// The space in the case name becomes an underscore, and the file gets the .XML
			// extension.
			Assert.True(File.Exists(d + "My_Case.XML"));
			ArrayList back = FileStore.Load(d, "My Case");
			Assert.Equal(2, back.Count);
			Assert.Equal("Person", ((Packet)back[0]).Tag);
			Assert.Equal("Ann Lee", ((Packet)back[0]).GetString("Name"));
			Assert.Equal(2500.5m, ((Packet)back[1]).GetDecimal("Premium"));
			// Loading a name with no file behind it throws.
			Assert.Throws<Exception>(() => FileStore.Load(d, "Missing"));
			// a case saved by a writer that puts a byte order mark first
			File.WriteAllText(d + "My_Case.XML", File.ReadAllText(d + "My_Case.XML"), new System.Text.UTF8Encoding(true));
			Assert.Equal(2, FileStore.Load(d, "My Case").Count);
			// A column spec is a caption and a Tag/field path separated by a tab; ColData[0] is
			// the value read from Person/Name in the file.
			Assert.Equal("Ann Lee", new FileListItem(d + "My_Case.XML", "My Case", new ArrayList { "Client\tPerson/Name" }).ColData[0]);
		}

		[Fact]
		public void ArchiveBackupRestore()
		{
			string d = Temp();
			File.WriteAllText(d + "A.XML", "<Data/>");
			File.WriteAllText(d + "B.XML", "<Data>b</Data>");
			DateTime t = new DateTime(2020, 5, 6, 7, 8, 9);
			// Only A.XML gets the fixed time, so its write time after restore can be compared
			// exactly.
			File.SetLastWriteTime(d + "A.XML", t);
			ArrayList seen = new ArrayList();
			ArchivePack p = new ArchivePack();
			// Progress reports a number, and the last report must be 100 once DoBackup ends.
			p.Progress += delegate(int n) { seen.Add(n); };
			// Make records the archive path, ID, description and creation date that Load reads
			// back; the Back subfolder is not created by the test itself.
			p.Make(d + "Back" + Path.DirectorySeparatorChar + "B.NETRes", "Build1", "Before", t);
			p.DoBackup(new string[] { "A.XML", "B.XML" }, d);
			Assert.Equal(100, seen[seen.Count - 1]);

			ArchivePack q = new ArchivePack();
			q.Load(d + "Back" + Path.DirectorySeparatorChar + "B.NETRes");
			Assert.Equal("Build1", q.List.ID);
			Assert.Equal("Before", q.List.Description);
			Assert.Equal(t, q.List.DateCreate);
			Assert.Equal(2, q.List.Items.Count);
			string e = Temp();
			// Items are restored by index into a fresh folder, and A.XML must get back its saved
			// write time.
			q.DoRestore(1, e);
			q.DoRestore(0, e);
			Assert.Equal("<Data>b</Data>", File.ReadAllText(e + "B.XML"));
			Assert.Equal(t, File.GetLastWriteTime(e + "A.XML"));
			Assert.Equal(t, ((ArchiveItem)q.List.Items[0]).DateWrite);
		}

		[Fact]
		public void InitFileParentChain()
		{
			string f = Temp() + "Host.Init";
			// Three levels are chained through Parent: the child files are saved by name into
			// their parent, and only root writes the real file f.
			InitFile root = new InitFile();
			InitFile store = new InitFile();
			store.Parent = root;
			store.FileLoad("FileStore_Cases.Init");
			InitFile form = new InitFile();
			form.Parent = store;
			form.FileLoad("FormFileList.Init");
			form.TokenSet("AutoSelect", "A.XML");
			form.TokenSet("WriteOver", 2);
			form.FileSave("FormFileList.Init");
			store.TokenSet("BackupFolder", "/b/");
			store.FileSave("FileStore_Cases.Init");
			// Root is saved last; the children's changes reach f only because they were saved into
			// their parents first.
			root.FileSave(f);

			InitFile root2 = new InitFile();
			root2.FileLoad(f);
			InitFile store2 = new InitFile();
			store2.Parent = root2;
			store2.FileLoad("FileStore_Cases.Init");
			InitFile form2 = new InitFile();
			form2.Parent = store2;
			form2.FileLoad("FormFileList.Init");
			Assert.Equal("/b/", store2.GetString("BackupFolder"));
			Assert.Equal("A.XML", form2["AutoSelect"]);
			Assert.Equal(2, form2.GetInt32("WriteOver"));
			// A token set on the form level is not visible from its parent store.
			Assert.False(store2.Exists("AutoSelect"));
			// A missing token reads as an empty string, while TokenAssert throws for it.
			Assert.Equal("", form2.GetString("Missing"));
			Assert.Throws<Exception>(() => form2.TokenAssert("Missing"));
		}

		private static object Call(object o, string name, params object[] args)
		{
			// Invokes a private instance method by name, for handlers that have no public entry.
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		[Fact]
		public void OutlayPutAndCopyThroughAge()
		{
			CtrlEditOutlay c = new CtrlEditOutlay();
			c.Size = new Size(400, 300);
			// Reset is given 60 and 70 as the age range of the rows; Add then defines the two data
			// columns.
			c.Reset(60, 70);
			c.Add("Withdrawal", 1, 2, 0m, 1000m);
			c.Add("Rate", 2, 2, 0m, 100m);
			ArrayList changes = new ArrayList();
			c.Change += delegate(int x, int y) { changes.Add(x + ":" + y); };
			c.Put(0, 62, 7m);
			// Putting the same value again raises Change no second time, as the single entry in
			// changes shows.
			c.Put(0, 62, 7m);
			Assert.Equal(7m, c.Get(0, 62));
			Assert.Equal(new string[] { "0:62" }, changes.ToArray());

			// "Copy / Through Age..." on age 62, then a click on age 65 of the same column
			Type menu = typeof(CtrlEditOutlay).GetNestedType("MyMenu", BindingFlags.NonPublic);
			// The private nested menu is built for column 0 and row offset 2, that is age 62 when
			// the range starts at 60.
			ContextMenu m = (ContextMenu)Activator.CreateInstance(menu, new object[] { 0, 2 });
			MenuItem item = new MenuItem("Through Age...");
			m.MenuItems.Add(item);
			// CopyToAge gets the item inside that menu as its sender, which marks the cell the
			// copy starts from.
			Call(c, "CopyToAge", item, EventArgs.Empty);
			// Rows start after the heading, so top is age 60 and top + 5 is age 65; grid column 3
			// is data column 0.
			int top = c.Ledger.HeadingSize + 1;
			Call(c, "Ledger_CellClick", 3, top + 5, new Rectangle(0, 0, 10, 10), Point.Empty, MouseButtons.Left);
			// Ages 62 to 65 hold 7 while 61 and 66 stay 0, so the clicked age is included; 63, 64
			// and 65 are new changes, bringing the count to 4.
			Assert.Equal(new decimal[] { 0m, 7m, 7m, 7m, 7m, 0m }, new decimal[] { c.Get(0, 61), c.Get(0, 62), c.Get(0, 63), c.Get(0, 64), c.Get(0, 65), c.Get(0, 66) });
			Assert.Equal(4, changes.Count);

			// a click in another column drops the mark without copying
			Call(c, "CopyToAge", item, EventArgs.Empty);
			Call(c, "Ledger_CellClick", 4, top + 5, new Rectangle(0, 0, 10, 10), Point.Empty, MouseButtons.Left);
			// Data column 1 at age 65 stays 0, and no further Change is raised.
			Assert.Equal(0m, c.Get(1, 65));
			Assert.Equal(4, changes.Count);
		}

		[Fact]
		public void LedgerSelection()
		{
			CtrlLedger g = new CtrlLedger();
			g.Size = new Size(200, 100);
			// With one heading row, SelectedY counts data rows from 0, so index 0 is grid row 2.
			g.HeadingSize = 1;
			for (int y = 1; y <= 4; y++)
			{
				g[1, y] = "Row " + y;
				g.YSize(y, 16);
			}
			// Row 3 gets height 0 and cannot be selected: SelectedY = 1, grid row 3, comes back as
			// -1.
			g.YSize(3, 0);
			int raised = 0;
			g.SelectChange += delegate { raised++; };
			g.SelectedY = 0;
			Assert.Equal(0, g.SelectedY);
			Assert.Equal("Row 2", g[1, g.SelectedY + g.HeadingSize + 1]);
			g.SelectedY = 1;
			Assert.Equal(-1, g.SelectedY);
			g.SelectedY = 2;
			Assert.Equal(2, g.SelectedY);
			// Index 3 is grid row 5, past the four rows, so the selection becomes -1.
			g.SelectedY = 3;
			Assert.Equal(-1, g.SelectedY);
			// Each of the four assignments changed the selection and raised the event once,
			// including those ending at -1.
			Assert.Equal(4, raised);
			// a row inserted above the selection moves it down; with none selected none is made
			g.YInsert(2);
			Assert.Equal(-1, g.SelectedY);
			g.SelectedY = 3;
			g.YInsert(2);
			// SelectedY = 3 is grid row 5, Row 4 after the first insert; the second insert pushes
			// it to row 6 and the selection follows, so it still reads Row 4.
			Assert.Equal("Row 4", g[1, g.SelectedY + g.HeadingSize + 1]);
		}
			private static Control Find(Control c, string name)
		{
			// Searches nested controls as well and takes the first match; a missing name makes the
			// [0] index throw.
			return c.Controls.Find(name, true)[0];
		}

		private static Form Open(Type t)
		{
			// Only a visible form of exactly that type counts, so a dialog that is not showing is
			// passed over.
			foreach (Form f in Application.OpenForms)
			{
				if (f.GetType() == t && f.Visible) return f;
			}
			return null;
		}

		// clicks after the timer's tick returns, as a user would from the message loop
		private static void Click(Form f, string name)
		{
			Button b = (Button)Find(f, name);
			f.BeginInvoke((MethodInvoker)delegate { b.PerformClick(); });
		}

		[Fact]
		public void FileListRowShowsCaseColumns()
		{
			MyStore s = new MyStore();
			// A GUID-named gate keeps this store apart from any earlier run and is deleted at the
			// end.
			s.TheGate = "T" + Guid.NewGuid().ToString("N");
			s.TheBuild = "1";
			s.FileDir = "Cases";
			s.Columns.Add("Client\tPerson/Name");
			s.Columns.Add("Premium\tIn/Premium\t$2");
			s.Make();
			Packet a = new Packet();
			a.Tag = "Person";
			a["Name"] = "Ann Lee";
			Packet b = new Packet();
			b.Tag = "In";
			b["Premium"] = 2500.5m;
			// Save with a null owner form writes the case that Select then lists.
			s.Save((Form)null, new InitFile(), null, 1f, "My Case", new ArrayList { a, b });
			string[] row = null;
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				Form list = Open(typeof(FormFileList));
				// The row is read only once, since the timer keeps ticking until the dialog
				// closes.
				if (list == null || row != null) return;
				CtrlLedger g = (CtrlLedger)Find(list, "GridList");
				// Grid row 2 holds the first case, and columns 2 and 3 hold the two configured
				// columns; the premium cell's trailing padding is trimmed.
				row = new string[] { g[2, 2], g[3, 2].TrimEnd() };
				// OK on an empty row stops in an error box that waits for a user
				Click(list, row[0].Length > 0 ? "PushOK" : "PushCancel");
			};
			t.Start();
			string chosen;
			try
			{
				// Select blocks in the dialog while the timer's ticks, run on this thread's
				// message loop, read the row and press a button.
				chosen = s.Select((Form)null, new InitFile(), null, 1f);
			}
			finally
			{
				t.Stop();
				// The gate folder is removed even when Select throws.
				Directory.Delete(WorkPath.FolderGate(WorkPathType.Local, s.TheGate), true);
			}
			Assert.Equal(new string[] { "Ann Lee", TextForm.SetDollar(2500.5m, 2) }, row);
			Assert.Equal("My Case", chosen);
		}

		[Fact]
		public void ContactAddedComesBack()
		{
			MyContacts m = new MyContacts();
			m.TheGate = "T" + Guid.NewGuid().ToString("N");
			m.FileDir = "Contacts";
			m.SortBy = "NameReverse";
			// Sorted by NameReverse, with a single Name column taken from that field.
			m.Columns.Add("Name\tNameReverse");
			StateList states = new StateList();
			// The default state is expected on the new contact as OfficeStateCode.
			states.Default = "CA";
			string message = null;
			int step = 0;
			int ticks = 0;
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				Form list = Open(typeof(FormContactList));
				Form edit = Open(typeof(FormContact));
				Form box = Open(typeof(FormMessageBox));
				// After 300 ticks, about 30 seconds at 100 ms, every open dialog is cancelled so
				// Select returns instead of blocking the run.
				if (++ticks > 300)
				{
					foreach (Form f in new Form[] { box, edit, list }) if (f != null) f.DialogResult = DialogResult.Cancel;
					return;
				}
				// Each step waits for the form it needs and advances only after queuing its click,
				// so one action runs per state.
				if (step == 0 && list != null && edit == null)
				{
					Click(list, "PushAdd");
					step++;
				}
				else if (step == 1 && edit != null)
				{
					// OK with both names empty must bring up a message box.
					Click(edit, "PushOK");
					step++;
				}
				else if (step == 2 && box != null)
				{
					// The box's text is kept for the assertion below.
					message = Find(box, "LabelText").Text;
					Click(box, "PushOK");
					step++;
				}
				else if (step == 3 && edit != null && box == null)
				{
					// Back on the contact form with the box gone, names are typed and OK is
					// pressed again.
					Find(edit, "TextNameFirst").Text = "Ann";
					Find(edit, "TextNameLast").Text = "Lee";
					Click(edit, "PushOK");
					step++;
				}
				else if (step == 4 && list != null && edit == null && Find(list, "PushEdit").Enabled)
				{
					// PushEdit is enabled only once the list has a selected contact, the new one,
					// which OK then returns.
					Click(list, "PushOK");
					step++;
				}
			};
			t.Start();
			Packet p;
			try
			{
				p = m.Select((Form)null, new InitFile(), null, 1f, states);
			}
			finally
			{
				t.Stop();
				// Contacts live under the UserLocal gate, while the case store above used Local.
				Directory.Delete(WorkPath.FolderGate(WorkPathType.UserLocal, m.TheGate), true);
			}
			Assert.Equal("Enter the name.", message);
			Assert.NotNull(p);
			// NameReverse is built as the last name, a comma and the first name.
			Assert.Equal("Lee, Ann", p.GetString("NameReverse"));
			Assert.Equal("CA", p.GetString("OfficeStateCode"));
		}
	}
}
