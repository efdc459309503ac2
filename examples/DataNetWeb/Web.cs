/*
 * Builds the client's illustration and contract for the AgencyWeb example on the WebStore that
 * Program set up. Illustrate stores the client and runs the base calculation. If the product
 * survives the DOB filter, it computes values, a graph and printed pages, caches them, adds the
 * canvas file to attach and records an Illustration under the client. Admin then hangs an
 * Application and a Contract under that illustration, finds the contract by bar code, credits it,
 * lapses and reinstates it, and reads back the rate history kept as a system note. When the
 * product is filtered out, Illustrate returns before Admin, so attach stays empty and Program
 * skips the e-mail.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Library;
using DataNetCommon;
using DataNetUtil;
using DataNetWeb;

namespace AgencyWeb
{
	public partial class Program
	{
		// The client of the input through WebPerson, a base calculation and the state list through WebBase,
		// an illustration through WebProduct into the output cache (WebOutput) when the product is offered
		// at the client's age, the client read back, and the contract's bar code and credit through WebAdmin.
		static partial void Illustrate(WebStore store, TableBasic agent, XmlElement ex, ArrayList attach)
		{
			Packet person = new Packet();
			Packet input = new Packet();
			person.MarkupIn(ex["Person"].OuterXml, "Person");
			input.MarkupIn(ex["In"].OuterXml, "In");
			// The agent's table, guid and node are set before AutoStoreResolve, so the store call
			// receives the agent with the person.
			person["AgentTable"] = agent.MyName;
			person["AgentGuid"] = agent.MyGuid;
			person["AgentTag"] = agent["Node"].GetString();

			WebPerson web_person = new WebPerson();
			TableBasic client = web_person.AutoStoreResolve("Website", person, input, store);
			// The returned record's Tag holds the client's ids. They are used for MakePacket here
			// and for ClientRead later.
			GuidPerson g = (GuidPerson)client.Tag;
			Packet read = web_person.MakePacket(g, store);
			Console.WriteLine("WebPerson: stored " + client["Node"].GetString() + ", read back " + read.GetString("ClientNameFirst") + " " + read.GetString("ClientNameLast")
				+ ", " + read.GetString("ClientCity") + ", " + read.GetString("ClientEMail"));

			// the site's base calculation for the client (the input's <Base>) and its state list, through WebBase
			WebBase web_base = new WebBase();
			StateList states = web_base.GetStateList();
			Console.WriteLine("WebBase: " + states.States.Count + " states, default " + states.Default + "; the client's state " + read.GetString("ClientStateCode")
				+ " is " + web_base.GetStateName(read.GetString("ClientStateCode")));
			Packet base_in = new Packet();
			Packet base_out = new Packet();
			base_in.MarkupIn(ex["Base"].OuterXml, "Base");
			// The read-back packet, not the input, serves as the person for the base calculation.
			web_base.InvokeCalc(ex["Base"].GetAttribute("Calc"), read, base_in, base_out, ex["Base"].GetAttribute("Action"));
			Console.Write("WebBase: " + ex["Base"].GetAttribute("Calc") + " " + ex["Base"].GetAttribute("Action") + ":");
			foreach (string k in base_out.ListValue()) Console.Write(" " + k + "=" + base_out.GetString(k));
			Console.WriteLine();

			// the products offered for the client's age, as a page lists them
			WebProduct product = new WebProduct();
			ProdProfile profile = product.LoadProdResource(ex.GetAttribute("Profile"));
			int age_min = 0, age_max = 0;
			// The age range is read before FilterDOB so the message can report it. The product
			// counts as offered only while its record survives the filter, compared
			// case-insensitively.
			product.GetAgeRange(profile, ref age_min, ref age_max);
			product.FilterDOB(profile, input.GetDateTime("DateOfProposal"), person.GetDateTime("ClientDOB"));
			string root = "Product(" + ex.GetAttribute("Product") + ")";
			if (!Array.Exists(profile.ListRecord(string.Empty), f => string.Compare(f, root, true) == 0))
			{
				Console.WriteLine("WebProduct: " + ex.GetAttribute("Product") + " is not available for a client born " + person.GetDateTime("ClientDOB").ToString("yyyy-MM-dd")
					+ " (issue ages " + age_min + " to " + age_max + " on " + input.GetDateTime("DateOfProposal").ToString("yyyy-MM-dd") + "): no illustration");
				return;
			}
			// Root is set only after the check, because the record is known to exist at that
			// point.
			profile.Root = root;
			Packet output = new Packet();
			Packet option = new Packet();
			option["PageCover"] = 1;
			option["PageLedger"] = 1;
			option["PageGraph"] = 1;
			// VALUES must run first because its output supplies GraphList. The first
			// comma-separated entry is trimmed and chosen, so "A, B" gives "A".
			product.InvokeCalc(profile, person, input, output, "VALUES");
			option["Graph"] = output.GetString("GraphList").Split(',')[0].Trim();
			Graph graph = new Graph();
			product.InvokeGraph(profile, person, input, output, option, graph);
			Canvas canvas = new Canvas();
			product.InvokePrint(profile, person, input, output, option, canvas);
			WebOutput web_output = new WebOutput();
			// The graph is cached as a 640x480 image and the canvas as its own file. Both names
			// are relative to OutputPath, and only the canvas file is attached.
			string jpg = web_output.CacheGraph(graph, 640, 480);
			string pdf = web_output.CacheCanvas(canvas);
			Console.WriteLine("WebProduct: " + canvas.PageTotal + " pages; WebOutput: " + web_output.OutputPath + pdf + ", " + jpg);
			attach.Add(web_output.OutputPath + pdf);

			TableBasic ill = (TableBasic)store.GetTable("Illustration").Clone(false);
			// Extension is set before New, as with every typed record here.
			ill["Extension"].MyData = "TelnoVio";
			ill.New();
			ill.ParentTable = client.MyName;
			ill.ParentGuid = client.MyGuid;
			ill["Comment"].MyData = ex.GetAttribute("Product");
			ill["Description"].MyData = pdf;
			ill["DateActivity"].MyData = DateTime.Now;
			store.Insert(ill, "Website", "Illustration");
			ProdClientList list = product.ReadTreeIllDate(agent.MyGuid, "Illustration", "TelnoVio", ex.GetAttribute("Product"), 1, store);
			Console.WriteLine("WebProduct: " + list.Count + " client(s) with " + list[0].illustrations.Count + " recent illustration(s)");
			Packet back = product.ClientRead(g.id_household, g.id_person, store);
			Console.WriteLine("WebProduct: client read " + back.GetString("ClientNameFirst") + " " + back.GetString("ClientNameLast") + ", phone " + back.GetString("ClientPhone"));

			// The new illustration becomes the parent of the application that Admin inserts.
			Admin(store, ill, ex);
		}

		static void Admin(WebStore store, TableBasic ill, XmlElement ex)
		{
			// The chain is illustration, application, contract; each is inserted before its child
			// copies its name and guid.
			TableBasic app = (TableBasic)store.GetTable("Application").Clone(false);
			app["Extension"].MyData = "TelnoVio";
			app.New();
			app.ParentTable = ill.MyName;
			app.ParentGuid = ill.MyGuid;
			app["FormTitle"].MyData = "Application";
			store.Insert(app, "Website", "Application");
			TableBasic contract = (TableBasic)store.GetTable("Contract").Clone(false);
			contract["Extension"].MyData = "TelnoVio";
			contract.New();
			contract.ParentTable = app.MyName;
			contract.ParentGuid = app.MyGuid;
			contract["Type"].MyData = "WebContract";
			contract["Class"].MyData = 1;
			contract["IsIssued"].MyData = true;
			contract["IsClosed"].MyData = false;
			contract["Total"].MyData = 0m;
			store.Insert(contract, "Website", "Contract");
			// The contract is read back after insert, so the bar code uses the PolicyIdentity the
			// stored record holds.
			store.Read(contract);

			WebAdmin admin = new WebAdmin();
			TableBasic found = null;
			string code = DataNetBarcode.Join(admin.GetBarcodeSystem(), "C", contract["PolicyIdentity"].GetInt64(), 9);
			// Three codes are tried: the contract's own, identity 999 under the same system, and
			// "C12". Each failure is printed per code, and found keeps the first non-null record.
			foreach (string c in new string [] { code, DataNetBarcode.Join(admin.GetBarcodeSystem(), "C", 999, 9), "C12" })
			{
				try
				{
					string system = null, prefix = null;
					long identity = 0;
					DataNetBarcode.Split(c, ref system, ref prefix, ref identity);
					TableBasic t = admin.QueryBarcode(admin.GetBarcodeField(prefix), identity, store);
					Console.WriteLine("WebAdmin: bar code " + c + ": " + (t == null ? "no record" : t.MyName + " " + t.MyGuid));
					if (found == null) found = t;
				}
				catch (Exception e)
				{
					Console.WriteLine("WebAdmin: bar code " + c + ": " + e.Message);
				}
			}

			GuidAdmin g = new GuidAdmin();
			// ParseChain fills g's ids from the found record, and the tree and every later admin
			// call depend on them.
			g.ParseChain(found);
			BasicTreeData tree = admin.ReadTree(g, true, store);
			Packet payment = new Packet();
			payment.MarkupIn(ex["Payment"].OuterXml, "Payment");
			Console.WriteLine("WebAdmin: open " + admin.IsOpen(admin.MakePacket(g, tree, store)) + ", minimum credit " + admin.MinAutoCredit(g, tree, store).ToString("0.00"));
			try
			{
				admin.AutoCredit(string.Empty, string.Empty, payment, g, tree, store);
				TableBasic trans = (TableBasic)store.GetTable("TransItem").Clone(false);
				// g.id_trans is read after AutoCredit to load the transaction it names.
				trans.MyGuid = g.id_trans;
				store.Read(trans);
				Console.WriteLine("WebAdmin: credit " + trans["TransNumber"].GetString() + " of " + trans["Net"].GetDecimal().ToString("0.00"));
			}
			catch (Exception e)
			{
				Console.WriteLine("WebAdmin: credit: " + e.Message);
			}

			// the contract lapses unpaid for two months; the client's payment reinstates it
			TableBasic lapse = tree.FindNode(g.id_contract).my_table;
			lapse["IsClosed"].MyData = true;
			lapse["ClosedCode"].MyData = 1;
			lapse["DatePaidTo"].MyData = DateTime.Today.AddMonths(-2);
			store.Update(lapse);
			try
			{
				Console.WriteLine("WebAdmin: lapsed " + admin.IsLapsed(admin.MakePacket(g, tree, store)) + ", paid to " + DateTime.Today.AddMonths(-2).ToString("yyyy-MM-dd") + ", minimum to reinstate " + admin.MinReinstate(g, tree, store).ToString("0.00"));
				admin.Reinstate(string.Empty, string.Empty, payment, g, tree, store);
				// The tree is reread after Reinstate, so the nested loop walks the contract's
				// children and their children as they stand now, reading TransNumber and Net from
				// each.
				tree = admin.ReadTree(g, true, store);
				string list = string.Empty;
				BasicNodeData n_contract = tree.FindNode(g.id_contract);
				for (int i = 0; i < n_contract.Count; i++)
					for (int f = 0; f < n_contract[i].Count; f++)
						list += " " + n_contract[i][f].my_table["TransNumber"].GetString() + " " + n_contract[i][f].my_table["Net"].GetDecimal().ToString("0.00");
				Console.WriteLine("WebAdmin: reinstated, open " + admin.IsOpen(admin.MakePacket(g, tree, store)) + "; transactions" + list);
			}
			catch (Exception e)
			{
				Console.WriteLine("WebAdmin: reinstate: " + e.Message);
			}

			// the agency's rate history, kept as the system note the admin utility plug-in hands back
			XmlDocument book = new XmlDocument();
			book.LoadXml(ex["RateBook"].OuterXml);
			// The input's RateBook element is stored as the system note that GetRateHistory reads
			// back; the rates are keyed by date and print in the list's order.
			store.SetSysNotes(book);
			RateProduct rates = admin.GetRateHistory(store).GetProduct(ex.GetAttribute("Product"));
			string history = string.Empty;
			for (int i = 0; i < rates.Rates.Count; i++)
				history += " " + ((DateTime)rates.Rates.GetKey(i)).ToString("yyyy-MM-dd") + " " + ((decimal)rates.Rates.GetByIndex(i)).ToString("0.00") + "%";
			Console.WriteLine("WebAdmin: rate history of " + rates.Index + ":" + history);
		}
	}
}
