/*
 * Moves an e-mail address from a record's "Address" field to the Packet key prefix plus "EMail".
 * From there it goes into template tokens, a sorted hash or a small XML fragment marked as
 * primary.
 */
using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TableEMail
	{
		public static void Pull(Packet p, Library.TableBasic t, string prefix)
		{
			Pull(p,ModuleData.FromTable(t),prefix);
		}
		public static void Pull(Packet p, ModuleData d, string prefix)
		{
			p[prefix+"EMail"] = (string)d.GetField("Address");
		}
		public static void ToTemplate(Library.Template layout, Packet p, string prefix)
		{
			string v_email = p.GetString(prefix+"EMail");
			// An empty address leaves the "$" token in the layout unreplaced and, in ToHash, adds
			// no entry.
			if(v_email.Length > 0)
			{
				layout.SubToken("$"+prefix+"EMail",v_email);
			}
		}
		public static void ToHash(System.Collections.SortedList h, Packet p, string prefix)
		{
			string v_email = p.GetString(prefix+"EMail");
			if(v_email.Length > 0)
			{
				h["$"+prefix+"EMail"] = v_email;
			}
		}
		public static string Markup(Packet p, string prefix)
		{
			string markup = string.Empty;

			markup += "<EMail.TelnoVio>\r\n";
			markup += "\t"+"<IsPrimary Data=\""+MyConvert.ToString(true)+"\" />"+"\r\n";
			markup += "\t"+"<Address Data=\""+MyXMLEscape.Out(p.GetString(prefix+"EMail"))+"\" />"+"\r\n";
			markup += "</EMail.TelnoVio>\r\n";
			return markup;
		}
	}
}
