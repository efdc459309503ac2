/*
 * Creates a fresh DataNet store in a temp folder from the shipped definitions and adds records
 * from examples/DataNet/Input.xml. Each Add is given its parent record. The records are then read
 * back through the tables' Pull and ToHash helpers, through ReconcileUtil payments and balances,
 * and through ModuleData markup. The last test draws the Thumb layout example to a bitmap and
 * samples its pixels.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Library;
using DataNetCommon;
using DataNetModule;
using DataNetUtil;
using Xunit;

namespace Tests
{
	public class DataNetRecordTests
	{
		// a fresh DataNet database in a folder of its own, from the shipped definitions
		static UtilityStore Store(out string rpath)
		{
			// A GUID-named folder per call keeps each test's database apart. The trailing
			// separator ends rpath as a folder.
			rpath = Path.Combine(Path.GetTempPath(), "DataNetTests" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			string defs = Path.Combine(rpath, "Database", "DataNet");
			Directory.CreateDirectory(defs);
			foreach (string f in Directory.GetFiles(Path.Combine(Run.Dir, "Database", "DataNet")))
				File.Copy(f, Path.Combine(defs, Path.GetFileName(f)));
			return DataNet.Program.OpenStore(rpath, "DataNet");
		}

		[Fact]
		public void RecordsPullAndReconcile()
		{
			string rpath;
			UtilityStore store = Store(out rpath);
			XmlElement e = DataNetTests.Example();
			Packet client = DataNet.Program.ClientPacket(e);
			// The user has no parent, the household sits under the user, and the person and
			// address sit under the household.
			TableBasic user = DataNet.Program.Add(store, DataNet.Program.UserMarkup(e), null);
			TableBasic house = DataNet.Program.Add(store, TableHousehold.Markup(client, "Client"), user);
			TableBasic person = DataNet.Program.Add(store, TablePerson.Markup(client, "Client"), house);
			TableBasic address = DataNet.Program.Add(store, TableAddress.Markup(client, "Client"), house);

			Packet p = new Packet();
			TablePerson.Pull(p, DataNet.Program.Read(store, person), "Client");
			TableAddress.Pull(p, DataNet.Program.Read(store, address), "Client", 0);
			TableUser.Pull(p, DataNet.Program.Read(store, user), 0);
			Assert.StartsWith("Smith", p.GetString("ClientNameReverse"));
			// The age moves with today's date, so it is compared against CalcAgeLast of the same
			// birth date rather than a fixed number.
			Assert.Equal(PersonAge.CalcAgeLast(new DateTime(1960, 3, 15)), p.GetInt32("ClientAge"));
			Packet age_only = new Packet();
			age_only["ClientAge"] = 70;
			System.Collections.SortedList h = new System.Collections.SortedList();
			// Given only ClientAge, ToHash still writes $ClientAge from it.
			TablePerson.ToHash(h, age_only, "Client", DateTime.Today);
			Assert.Equal("70", h["$ClientAge"]);
			Assert.Equal("Springfield, IL 62701", p.GetString("ClientLocale"));
			Assert.Equal("Doe Agency", p.GetString("AgentAgency"));

			// The USD and EUR cash payments return the user's guid, the check payment returns an
			// empty string, and a payment method of 0 throws.
			Assert.Equal(user.MyGuid, ReconcileUtil.Add(store, "USD", 100m, (long)PaymentMethod.Cash, "Person", person.MyGuid, "", "", "", "T1"));
			Assert.Equal(user.MyGuid, ReconcileUtil.Add(store, "EUR", 45m, (long)PaymentMethod.Cash, "Person", person.MyGuid, "", "", "", "T2"));
			Assert.Equal("", ReconcileUtil.Add(store, "USD", 70m, (long)PaymentMethod.Check, "Person", person.MyGuid, "", "", "", "T3"));
			Assert.Throws<Exception>(() => ReconcileUtil.Add(store, "USD", 1m, 0, "Person", person.MyGuid, "", "", "", ""));
			ModCashier cashier = new ModCashier();
			cashier.Enable = true;
			cashier.MarkupIn("<Cashier HasAccount=\"True\" CurrencyCode=\"USD\"/>");
			ReconcileStat stat = new ReconcileStat(cashier);
			ReconcileUtil.StatGet(DataNet.Program.Read(store, user), stat);
			// Deleting T1 takes its 100 off the balance of 150, leaving 50 once StatSync has run.
			Assert.Equal(150m, stat.the_balance);
			Assert.Equal(user.MyGuid, ReconcileUtil.Delete(store, "", "", "", "T1"));
			ReconcileUtil.StatSync(store, user.MyGuid, stat);
			Assert.Equal(50m, stat.the_balance);
		}

		[Fact]
		public void ModuleDataMarkup()
		{
			string rpath;
			UtilityStore store = Store(out rpath);
			Packet client = DataNet.Program.ClientPacket(DataNetTests.Example());
			TableBasic phone = DataNet.Program.Add(store, TablePhone.Markup(client, "Client"), null);
			ModuleData d = ModuleData.FromTable(DataNet.Program.Read(store, phone));
			Assert.Equal("Phone.TelnoVio", d.Type);
			Assert.Contains("<MyNumber Data=\"(217) 555-0100\"/>", d.Markup);
			// The phone record has no Extension field, and markup of a different type cannot be
			// parsed into it.
			Assert.Throws<Exception>(() => d.GetField("Extension"));
			Exception x = Assert.Throws<Exception>(() => d.Markup = "<Phone.Other/>");
			Assert.StartsWith("ModuleData.Markup - Cannot parse markup", x.Message);
		}

		[Fact]
		public void ThumbLayoutDrawn()
		{
			// The drawing must be 260 by 130. The block from x 10 to 119 and y 40 to 89 must hold
			// over 100 dark pixels, and the point at 200,125 must have more blue than red.
			Bitmap b = DataNet.Program.Draw(Path.GetTempPath(), File.ReadAllText(Path.Combine(Run.Dir, "..", "examples", "DataNet", "Thumb.xml")));
			Assert.Equal(new Size(260, 130), b.Size);
			Color mat = b.GetPixel(200, 125);
			int dark = 0;
			for (int y = 40; y < 90; y++)
				for (int x = 10; x < 120; x++)
					if (b.GetPixel(x, y).GetBrightness() < 0.4f) dark++;
			Assert.True(dark > 100);
			Assert.True(mat.B > mat.R);
		}
	}
}
