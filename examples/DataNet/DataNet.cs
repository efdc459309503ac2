// The agency host's part for DataNet: builds the Local database "DataNet" from the shipped table
// definitions (run/Database/DataNet), opens it as a UtilityStore through UtilityDatabase, adds a user
// profile, household, person, address, phone and e-mail made by the Table* Markup helpers, reads them
// back and prints what the Pull helpers, the value lists and the cashier reconciliation give, asks
// UtilityPlugIn for a plug-in that doesn't exist, and draws a thumbnail layout to a PNG.
//   mono run/DataNet.exe [input.xml] [thumb.xml]
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using Library;
using DataNetCommon;
using DataNetModule;
using DataNetUtil;

namespace DataNet
{
	public class Program
	{
		/// <summary>
		/// Both paths fall back to the example inputs when arguments are missing, and any exception
		/// from loading, the store, the run or the drawing is printed with exit code 1.
		/// </summary>
		public static int Main(string[] args)
		{
			string input = (args.Length > 0) ? args[0] : "examples/DataNet/Input.xml";
			string thumb = (args.Length > 1) ? args[1] : "examples/DataNet/Thumb.xml";
			try
			{
				XmlDocument x = new XmlDocument();
				x.Load(input);
				// RPath is used as a prefix that names are appended to, as the thumbnail file name
				// is in Draw.
				string rpath = new AssemblyInfo().RPath;
				UtilityStore store = OpenStore(rpath, "DataNet");
				Run(rpath, store, x.DocumentElement);
				Draw(rpath, File.ReadAllText(thumb));
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
		}

		// a new database file with a table for each definition, opened as the plug-ins' store
		public static UtilityStore OpenStore(string rpath, string name)
		{
			UtilityDataParam param = UtilityWorker.GetParameters(rpath, name);
			// Deleting any existing file makes each run start from an empty database.
			if (File.Exists(param.the_database)) File.Delete(param.the_database);
			Database d = param.GetDatabase();
			d.Validate(true);
			// Each *.XML file under Database/<name> is a table definition, and its file name
			// without extension is the table name passed to GetTable.
			foreach (string f in Directory.GetFiles(Path.Combine(rpath, "Database", name), "*.XML"))
			{
				d.Schema(UtilityWorker.GetTable(rpath, name, Path.GetFileNameWithoutExtension(f)), true);
			}
			// The store is opened only after every table has been created in the fresh file.
			return new UtilityDatabase(rpath, name).GetUtilityStore();
		}

		// inserts a record made from "<Table.Extension>" markup under a parent
		public static TableBasic Add(UtilityStore store, string markup, TableBasic parent)
		{
			XmlDocument x = new XmlDocument();
			x.LoadXml(markup);
			string table = string.Empty, extension = string.Empty;
			// The root element name carries both parts, so "<UserProfile.Internal>" from
			// UserMarkup selects the UserProfile table with extension Internal.
			DataNetType.Split(x.DocumentElement.Name, ref table, ref extension);
			// Clone(false) of the store's table gives a new record to fill, leaving the store's
			// own table object untouched.
			TableBasic t = (TableBasic)store.GetTable(table).Clone(false);
			ModuleData.NewInternals(t);
			t["Extension"].MyData = extension;
			t.New();
			// With a null parent the parent fields stay as New left them; the user profile is
			// added this way at the top of the chain.
			if (parent != null)
			{
				t.ParentTable = parent.MyName;
				t.ParentGuid = parent.MyGuid;
			}
			// The full markup is kept on the record, which is then inserted under the store's
			// signature with the action "Add".
			ModuleData.FromTable(t).Markup = markup;
			store.Insert(t, store.Signature, "Add", null);
			return t;
		}

		/// <summary>
		/// Reads into a fresh clone that carries only the guid, so the result shows what the store
		/// holds rather than the in-memory record passed in.
		/// </summary>
		public static TableBasic Read(UtilityStore store, TableBasic t)
		{
			TableBasic r = (TableBasic)store.GetTable(t.MyName).Clone(false);
			r.MyGuid = t.MyGuid;
			store.Read(r);
			return r;
		}

		/// <summary>
		/// Each attribute of User becomes an element with its escaped value in Data, so Name="A"
		/// gives &lt;Name Data="A"/&gt;. The four lists and SystemNotes are stored as their escaped
		/// outer XML, and a missing one throws a NullReferenceException.
		/// </summary>
		public static string UserMarkup(XmlElement e_input)
		{
			string m = "<UserProfile.Internal>";
			foreach (XmlAttribute a in e_input["User"].Attributes)
				m += "<" + a.Name + " Data=\"" + MyXMLEscape.Out(a.Value) + "\"/>";
			foreach (string list in new string[] { "CompanyList", "LicenseList", "CertifyList", "ServiceList" })
				m += "<" + list + " Data=\"" + MyXMLEscape.Out(e_input[list].OuterXml) + "\"/>";
			m += "<Notes Data=\"" + MyXMLEscape.Out(e_input["SystemNotes"].OuterXml) + "\"/>";
			return m + "</UserProfile.Internal>";
		}

		/// <summary>
		/// Every Client attribute becomes a key prefixed with "Client", so City gives ClientCity.
		/// Sex is converted to an int and DOB to a DateTime, while all others stay strings.
		/// </summary>
		public static Packet ClientPacket(XmlElement e_input)
		{
			Packet p = new Packet();
			foreach (XmlAttribute a in e_input["Client"].Attributes)
			{
				switch (a.Name)
				{
					case "Sex": p["ClientSex"] = MyConvert.ToInt32(a.Value); break;
					case "DOB": p["ClientDOB"] = MyConvert.ToDateTime(a.Value); break;
					default: p["Client" + a.Name] = a.Value; break;
				}
			}
			return p;
		}

		static void Print(Packet p, string[] keys)
		{
			foreach (string k in keys)
			{
				object v = p[k];
				// Line breaks become " / ", so multi-line values such as a full address print on
				// one line.
				Console.WriteLine("  " + k + " = " + ((v is DateTime) ? ((DateTime)v).ToString("yyyy-MM-dd") : MyConvert.ToString(v)).Replace("\r\n", " / "));
			}
		}

		public static void Run(string rpath, UtilityStore store, XmlElement e_input)
		{
			// records through the project's markup helpers
			Packet client = ClientPacket(e_input);
			// The order matters because each child copies its parent's name and guid. The
			// household goes under the user, the person and address under the household, and the
			// phone and e-mail under the person.
			TableBasic user = Add(store, UserMarkup(e_input), null);
			TableBasic household = Add(store, TableHousehold.Markup(client, "Client"), user);
			TableBasic person = Add(store, TablePerson.Markup(client, "Client"), household);
			TableBasic address = Add(store, TableAddress.Markup(client, "Client"), household);
			TableBasic phone = Add(store, TablePhone.Markup(client, "Client"), person);
			TableBasic email = Add(store, TableEMail.Markup(client, "Client"), person);
			Console.WriteLine("Records added: UserProfile, Household, Person, Address, Phone, EMail");

			// read back and pulled into a packet
			Packet p = new Packet();
			TableBasic t_user = Read(store, user);
			// Both pulls read from the same reread user record into the shared packet that the
			// later Print lists.
			TableUser.Pull(p, t_user, 0);
			TableMe.Pull(p, t_user, 0);
			TablePerson.Pull(p, Read(store, person), "Client");
			TableAddress.Pull(p, Read(store, address), "Client", 0);
			TablePhone.Pull(p, Read(store, phone), "Client");
			TableEMail.Pull(p, Read(store, email), "Client");
			Console.WriteLine("Pulled from the database:");
			Print(p, new string[] { "ClientName", "ClientNameReverse", "ClientSex", "ClientDOB", "ClientAge", "ClientAddFull",
				"ClientPhone", "ClientEMail", "AgentName", "AgentAgency", "AgentAddFull", "AgentPhone", "AgentNumber",
				"BrokerName", "MySignature", "MyOfficeName" });

			ModuleData d_person = ModuleData.FromTable(Read(store, person));
			// The cast assumes GetFieldAs returns a DateTime for DateBirth; any other type throws
			// an InvalidCastException.
			Console.WriteLine("ModuleData: Type " + d_person.Type + ", DateBirth as DateTime " + ((DateTime)d_person.GetFieldAs("DateBirth", typeof(DateTime))).ToString("yyyy-MM-dd")
				+ ", formal name \"" + ComposeData.NameFormal(d_person, string.Empty) + "\", new " + d_person.IsNew);

			// value lists
			// each list as the input gives it (sorted by name; certificates latest first)
			CompanyList companies = new CompanyList(p.GetString("AgentCompanyList"));
			string line = "CompanyList:";
			for (int i = 0; i < companies.Count; i++) line += (i == 0 ? " " : ", ") + companies.GetAt(i).name;
			// The Count guard keeps GetAt(0) off an empty list. The first entry's code is looked
			// up again in lower case and the name found is printed.
			if (companies.Count > 0) line += "; code " + companies.GetAt(0).code + " is " + companies.Find(companies.GetAt(0).code.ToLower()).name;
			Console.WriteLine(line);
			LicenseList licenses = new LicenseList(p.GetString("AgentLicenseList"));
			line = "LicenseList:";
			for (int i = 0; i < licenses.Count; i++) line += (i == 0 ? " " : ", ") + licenses.GetAt(i).name + " " + licenses.GetAt(i).number;
			Console.WriteLine(line);
			CertifyList certify = new CertifyList(p.GetString("AgentCertifyList"));
			line = "CertifyList (latest first):";
			for (int i = 0; i < certify.Count; i++) line += (i == 0 ? " " : ", ") + certify.GetAt(i).c_name;
			Console.WriteLine(line);
			ServiceList services = new ServiceList(p.GetString("AgentServiceList"));
			line = "ServiceList: " + services.Count + " services";
			for (int i = 0; i < services.Count; i++)
			{
				ServiceItem s = services.Find(services.GetAt(i).code);
				// A d_expire with zero ticks means no expiry date, so nothing is added for that
				// service.
				line += ", " + s.code + (s.d_expire.Ticks == 0 ? string.Empty : " expires " + s.d_expire.ToString("yyyy-MM-dd"));
			}
			Console.WriteLine(line);

			FundsList funds = new FundsList(e_input["FundsList"].OuterXml);
			Print(funds.Data, new string[] { "FundsListType", "FundsListRate", "FundsListBalance", "FundsListPremium", "FundsListWithdrawal" });

			CashStream stream = new CashStream();
			stream.MarkupIn(e_input["Stream"].OuterXml);
			// GetRate is taken before Annualize because Annualize changes the stream in place, and
			// GetData(60) then reads the changed data.
			Console.WriteLine("CashStream: rate at 60 is " + stream.GetRate(60) + "%");
			stream.Annualize();
			Console.WriteLine("CashStream annualized: " + stream.GetData(60) + " a year at 60");
			ValueStream values = new ValueStream();
			ValueStream more = new ValueStream();
			values.Data[60] = 100m;
			more.Data[60] = 25m;
			// The printed value at index 60 shows what Accumulate made of 100 in values and 25 in
			// more.
			values.Accumulate(more);
			Console.WriteLine("ValueStream accumulated: " + values.Data[60] + " at 60");

			LinkList links = new LinkList(e_input["LinkList"].OuterXml);
			// The discount packet is built for today and the code "FLX"; CRate is read at indexes
			// 0 and 1 below.
			Packet discount = links.MakePacket(DateTime.Today, "FLX");
			Console.WriteLine("LinkList: group identity " + links[0].group_identity + ", discount packet:");
			Print(discount, new string[] { "GroupNumber", "GroupName", "PayerName", "DRate", "HasCommission" });
			Console.WriteLine("  CRate[0..1] = " + discount.GetDecimal("CRate", 0) + ", " + discount.GetDecimal("CRate", 1));

			MemberList members = new MemberList(e_input["MemberList"].OuterXml);
			GroupStats group_stats = new GroupStats();
			group_stats.Compile(members);
			Console.WriteLine("GroupStats: " + group_stats.Stats);

			// A fixed login time and the source "Web" go in, and Revise writes into the empty
			// Stats element whose outer XML is printed.
			StatLogin login = new StatLogin(new DateTime(2024, 6, 1, 9, 30, 0), "Web");
			XmlDocument x_stats = new XmlDocument();
			x_stats.LoadXml("<Stats/>");
			login.Revise(x_stats.DocumentElement);
			Console.WriteLine("StatLogin: " + x_stats.OuterXml);

			// cashier reconciliation of the cash payments received by the person's agent; the last one deleted and undeleted
			string last = null;
			// Only Payment child elements count, in document order. Each is added as a cash
			// payment tied to the person record, and the returned guid is compared with the user's
			// guid to show whether the user record's balance changed.
			foreach (XmlNode n in e_input.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e == null || e.Name != "Payment") continue;
				string g = ReconcileUtil.Add(store, e.GetAttribute("CurrencyCode"), MyConvert.ToDecimal(e.GetAttribute("Amount")),
					(long)PaymentMethod.Cash, person.MyName, person.MyGuid, string.Empty, string.Empty, string.Empty, e.GetAttribute("TransNumber"));
				Console.WriteLine("Payment " + e.GetAttribute("Amount") + " " + e.GetAttribute("CurrencyCode") + ": user balance changed " + (g == user.MyGuid));
				last = e.GetAttribute("TransNumber");
			}
			PrintBalance(store, user);
			// With no Payment elements, last stays null and the delete and undelete steps are
			// skipped.
			if (last != null)
			{
				ReconcileUtil.Delete(store, string.Empty, string.Empty, string.Empty, last);
				Console.Write("After deleting " + last + ":");
				PrintBalance(store, user);
				ReconcileUtil.Undelete(store, string.Empty, string.Empty, string.Empty, last);
				Console.Write("After undeleting it:");
				PrintBalance(store, user);
			}

			// a utility plug-in that isn't there
			try
			{
				// Any exception from this call is printed instead of ending the run.
				UtilityPlugIn.Direct(rpath, "NoSuchUtility", "Run", "Example", store, new Packet(), null);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		static void PrintBalance(UtilityStore store, TableBasic user)
		{
			// The user is reread so the balance reflects the latest payment, delete or undelete.
			TableBasic t_user = Read(store, user);
			ModCashier cashier = new ModCashier();
			cashier.Enable = true;
			cashier.MarkupIn(t_user["Cashier"].GetString());
			ReconcileStat stat = new ReconcileStat(cashier);
			// StatGet reads the stats stored on the user record, while StatSync builds the account
			// total from the store. Printing both lets the two figures be compared.
			ReconcileUtil.StatGet(t_user, stat);
			ReconcileStat account = new ReconcileStat(cashier);
			ReconcileUtil.StatSync(store, t_user.MyGuid, account);
			Console.WriteLine(" cashier account total " + account.the_balance + " " + account.currency_code + ", user's stats balance " + stat.the_balance);
		}

		// a ModuleDraw that paints its drawing to a bitmap
		public class ThumbDraw : ModuleDraw
		{
			/// <summary>
			/// The drawing uses fixed fonts and colours; only the size varies.
			/// </summary>
			public ThumbDraw(Size size)
				: base("Microsoft Sans Serif", "Microsoft Sans Serif", "Microsoft Sans Serif",
					Color.Navy, Color.Black, Color.Blue, Color.LightSteelBlue, Color.SteelBlue, 1.0f, size)
			{
			}

			public Bitmap Render()
			{
				// Math.Max keeps the bitmap at least 1x1, since Bitmap rejects a zero width or
				// height.
				Bitmap b = new Bitmap(Math.Max(1, TheSize.Width), Math.Max(1, TheSize.Height));
				Graphics g = Graphics.FromImage(b);
				g.Clear(Color.White);
				the_draw.Draw(g);
				// The Graphics object is disposed before returning; the caller owns the bitmap.
				g.Dispose();
				return b;
			}

			public int LinkCount { get { return list_link.Count; } }
		}

		public static Bitmap Draw(string rpath, string layout)
		{
			ThumbItem item = ThumbItem.DocumentIn(layout);
			ThumbDraw draw = new ThumbDraw(item.Size);
			// The drawing area equals the item's own size, anchored top-left at the origin.
			item.Draw(draw, new Rectangle(Point.Empty, item.Size), ThumbXAlign.Left, ThumbYAlign.Top);
			Bitmap b = draw.Render();
			string file = rpath + "DataNet.Thumb.png";
			// The PNG in rpath is overwritten on each run.
			b.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			Console.WriteLine("Thumbnail " + b.Width + "x" + b.Height + " with " + draw.LinkCount + " link drawn to " + file);
			return b;
		}
	}
}
