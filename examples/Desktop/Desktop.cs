using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Desktop
{
	// The desktop host's part: opens by a command-line word the contact list, the file store
	// (select, load, save, backup, restore), a form with a ledger and an outlay editor, a filled
	// form (form) or a slide show (show), and
	// prints what the user chose or entered when the dialog closes. The host's settings are the
	// file Desktop.Init in the user's working folder; the store is the gate "Desktop".
	public class Desktop
	{
		[STAThread]
		public static int Main(string[] args)
		{
			string word = (args.Length > 0) ? args[0].ToLowerInvariant() : string.Empty;
			string name = (args.Length > 1) ? args[1] : "Sample";
			InitFile init = new InitFile();
			init.FileLoad("Desktop.Init");
			XmlDocument lang = LangManager.NewDocument;
			FileStore.LangTemplate(lang.DocumentElement);
			MyStore store = new MyStore();
			store.TheGate = "Desktop";
			store.TheBuild = "1";
			store.FileDir = "Cases";
			store.Columns.Add("Client\tPerson/Name");
			store.Columns.Add("Premium\tIn/Premium\t$2");
			store.Make();
			switch (word)
			{
				case "contacts":
					MyContacts contacts = new MyContacts();
					contacts.TheGate = "Desktop";
					contacts.FileDir = "Contacts";
					contacts.SortBy = "NameReverse";
					contacts.Columns.Add("Name\tNameReverse");
					contacts.Columns.Add("Office\tOfficeName");
					contacts.Columns.Add("State\tOfficeStateCode");
					StateList states = new StateList();
					states.Default = "CA";
					Packet p = contacts.Select((Form)null, init, null, 1f, states);
					Console.WriteLine(p == null ? "(none chosen)" : p.MarkupOut(false));
					break;
				case "select":
					Console.WriteLine("Selected: \"" + store.Select((Form)null, init, lang.DocumentElement, 1f) + "\"");
					break;
				case "save":
					store.Save((Form)null, init, lang.DocumentElement, 1f, name, Sample(name));
					Console.WriteLine("Saved \"" + name + "\" in " + store.PathToStore);
					break;
				case "load":
					foreach (Packet q in store.Load((Form)null, init, lang.DocumentElement, 1f, name))
					{
						Console.WriteLine(q.Tag + ":");
						Console.Write(q.MarkupOut(false));
					}
					break;
				case "backup":
					store.Backup((Form)null, init, lang.DocumentElement, 1f);
					// the folder chosen is kept in the store's settings, inside the host's
					InitFile kept = new InitFile();
					kept.Parent = init;
					kept.FileLoad("FileStore_" + store.FileDir + ".Init");
					Console.WriteLine("Backup folder: " + (kept.Exists("BackupFolder") ? kept.GetString("BackupFolder") : store.PathToBackup));
					break;
				case "restore":
					store.Restore((Form)null, init, lang.DocumentElement, 1f);
					Console.WriteLine("Store: " + string.Join(", ", System.IO.Directory.GetFiles(store.PathToStore, "*.XML")));
					break;
				case "outlay":
					Outlay();
					break;
				case "form":
					Forms.Run(args);
					break;
				case "show":
					Show.Run(args);
					break;
				default:
					Console.WriteLine("Desktop contacts | select | save [NAME] | load [NAME] | backup | restore | outlay | form [FILE] | show");
					return 1;
			}
			init.FileSave("Desktop.Init");
			return 0;
		}

		// a case as the illustration program keeps it: the client and the illustration input
		private static ArrayList Sample(string name)
		{
			Packet person = new Packet();
			person.Tag = "Person";
			person["Name"] = name;
			person["Age"] = 60;
			Packet input = new Packet();
			input.Tag = "In";
			input["Premium"] = 100000m;
			input["Rate"] = 4.5m;
			ArrayList data = new ArrayList();
			data.Add(person);
			data.Add(input);
			return data;
		}

		// a ledger of a few sample rows over an outlay editor of withdrawals by age
		private static void Outlay()
		{
			Form f = new Form();
			f.Text = "Outlay";
			f.ClientSize = new Size(520, 420);
			CtrlLedger ledger = new CtrlLedger();
			ledger.Bounds = new Rectangle(8, 8, 504, 120);
			ledger.AutoSelect = LedgerAutoSelect.Row;
			ledger.HeadingSize = 1;
			string[,] rows = { { "Year", "Age", "Premium" }, { "1", "60", "$100,000.00" }, { "2", "61", "$0.00" }, { "3", "62", "$0.00" } };
			for (int y = 0; y < rows.GetLength(0); y++)
			{
				for (int x = 0; x < 3; x++) ledger[x + 1, y + 1] = rows[y, x];
			}
			for (int x = 1; x <= 3; x++) ledger.XSize(x, ledger.XAuto(x) + 12);
			for (int y = 1; y <= rows.GetLength(0); y++) ledger.YSize(y, ledger.YAuto(y));
			ledger.SelectedY = 0;
			CtrlEditOutlay outlay = new CtrlEditOutlay();
			outlay.Bounds = new Rectangle(8, 136, 504, 276);
			outlay.Reset(60, 90);
			outlay.Add("Withdrawal", 1, 2, 0m, 1000000m);
			outlay.Add("Rate", 2, 2, 0m, 100m);
			for (int age = 60; age <= 90; age++)
			{
				outlay.Set(0, age, age < 65 ? 0m : 5000m);
				outlay.Set(1, age, 4.5m);
			}
			outlay.Change += delegate(int x, int y) { Console.WriteLine("Changed: column " + x + ", age " + y + " = " + outlay.Get(x, y)); };
			f.Controls.Add(ledger);
			f.Controls.Add(outlay);
			f.ShowDialog();
			Console.WriteLine("Ledger row: " + ledger.SelectedY);
			for (int age = 60; age <= 90; age++)
			{
				Console.WriteLine("Age " + age + ": " + outlay.Get(0, age) + " " + outlay.Get(1, age));
			}
		}
	}
}
