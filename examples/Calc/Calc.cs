/*
 * Reads one XML input and fills person and input packets from its Person and In elements. It then
 * passes them, with an empty output packet, to a calculation chosen by the root's attributes. A
 * Base attribute names a base calculation; otherwise Profile and Product select a product record
 * whose ObjCalc entry names the plug-in. The second argument overrides the root's Action.
 */
using System;
using System.IO;
using System.Xml;
using Library;

namespace Calc
{
	// The illustration host's part: loads a product profile and a client's input, has the product's
	// calculation plug-in (or a base calculation) compute it, and prints what comes out.
	// Usage: mono run/Calc.exe examples/Calc/<input>.xml [Action]
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Calc.exe <input.xml> [Action]");
				// Exit code 2 marks a usage error, kept apart from 1 for a failed calculation.
				return 2;
			}
			// Ends with a separator, so resource and plug-in names are appended by plain
			// concatenation.
			string run = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location)) + Path.DirectorySeparatorChar;
			XmlDocument doc = new XmlDocument();
			doc.Load(args[0]);
			XmlElement ex = doc.DocumentElement;
			string action = (args.Length > 1) ? args[1] : ex.GetAttribute("Action");

			Packet person = new Packet();
			Packet input = new Packet();
			Packet output = new Packet();
			if (ex["Person"] != null) person.MarkupIn(ex["Person"].OuterXml, "Person");
			if (ex["In"] != null) input.MarkupIn(ex["In"].OuterXml, "In");
			try
			{
				if (ex.HasAttribute("Base"))
				{
					BaseCalcLoad.Invoke(run, ex.GetAttribute("Base"), person, input, output, action);
				}
				else
				{
					ProdProfile profile = new ProdProfile();
					profile.LoadResource(run + ex.GetAttribute("Profile"));
					// The Root must be set before GetString, so ObjCalc is read from the chosen
					// product's record.
					profile.Root = "Product(" + ex.GetAttribute("Product") + ")";
					string calc = profile.GetString("ObjCalc");
					Packet info = ProdCalcLoad.GetInfo(run, calc);
					Console.WriteLine(calc + " " + info.GetString("VNum") + " (" + info.GetString("Comment") + ") " + action);
					ProdCalcLoad.Invoke(run, calc, profile, person, input, output, action);
				}
			}
			catch (Exception e)
			{
				// Only exceptions raised inside the calculation step are caught here; a failing
				// doc.Load above is not.
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
			Console.Write("<Out>\r\n" + output.MarkupOut(false) + "</Out>\r\n");
			return 0;
		}
	}
}
