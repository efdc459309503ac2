/*
 * Moves a phone number from a record's "MyNumber" field to the Packet key prefix plus "Phone".
 * From there it goes into template tokens, a sorted hash or a primary-phone XML fragment.
 */
using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TablePhone
	{
		public static void Pull(Packet p, Library.TableBasic t, string prefix)
		{
			Pull(p,ModuleData.FromTable(t),prefix);
		}
		public static void Pull(Packet p, ModuleData d, string prefix)
		{
			p[prefix+"Phone"] = (string)d.GetField("MyNumber");
		}
		public static void ToTemplate(Library.Template layout, Packet p, string prefix)
		{
			string v_phone = p.GetString(prefix+"Phone");
			// An empty number leaves "$" plus prefix plus "Phone" unreplaced in the layout, and
			// ToHash adds no entry for it.
			if(v_phone.Length > 0)
			{
				layout.SubToken("$"+prefix+"Phone",v_phone);
			}
		}
		public static void ToHash(System.Collections.SortedList h, Packet p, string prefix)
		{
			string v_phone = p.GetString(prefix+"Phone");
			if(v_phone.Length > 0)
			{
				h["$"+prefix+"Phone"] = v_phone;
			}
		}
		public static string Markup(Packet p, string prefix)
		{
			string markup = string.Empty;

			markup += "<Phone.TelnoVio>\r\n";
			markup += "\t"+"<IsPrimary Data=\""+MyConvert.ToString(true)+"\" />"+"\r\n";
			// The number is escaped because it goes inside a quoted attribute.
			markup += "\t"+"<MyNumber Data=\""+MyXMLEscape.Out(p.GetString(prefix+"Phone"))+"\" />"+"\r\n";
			markup += "</Phone.TelnoVio>\r\n";
			return markup;
		}
	}
}
