/*
 * Moves one address record between a table row, a Packet, text templates, a sorted hash and XML
 * text, with every Packet key built as prefix plus a field name. Pull fills the Packet from the
 * record and adds composed address, locale and full-address strings. ToTemplate, ToHash and Markup
 * read those keys back, so the Packet must be filled first. Template and hash tokens are "$" plus
 * the same key: prefix "Home" gives the key "HomeAddLine1" and the token "$HomeAddLine1".
 */
using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TableAddress
	{
		public static void Pull(Packet p, Library.TableBasic t, string prefix, int locale_form)
		{
			// Wraps the table in ModuleData so both overloads share one field-reading path.
			Pull(p,ModuleData.FromTable(t),prefix,locale_form);
		}
		public static void Pull(Packet p, ModuleData d, string prefix, int locale_form)
		{
			// The record's "Address" and "Address2" fields become the AddLine1 and AddLine2 keys;
			// the Address key holds the separately composed value.
			p[prefix+"AddLine1"] = (string)d.GetField("Address");
			p[prefix+"AddLine2"] = (string)d.GetField("Address2");
			p[prefix+"Address"] = ComposeData.Address(d,string.Empty);
			p[prefix+"City"] = (string)d.GetField("City");
			p[prefix+"StateCode"] = (string)d.GetField("StateCode");
			p[prefix+"StateName"] = (string)d.GetField("StateName");
			p[prefix+"Country"] = (string)d.GetField("Country");
			p[prefix+"Zip"] = (string)d.GetField("Zip");

			// locale_form is used only by these two ComposeData calls.
			p[prefix+"Locale"] = ComposeData.Locale(d,string.Empty,locale_form);
			p[prefix+"AddFull"] = ComposeData.AddFull(d,string.Empty,locale_form);
		}
		public static void ToTemplate(Library.Template layout, Packet p, string prefix)
		{
			string v_composite = p.GetString(prefix+"Address");
			string v_line1 = p.GetString(prefix+"AddLine1");
			string v_line2 = p.GetString(prefix+"AddLine2");
			string v_locale = p.GetString(prefix+"Locale");
			string v_full = p.GetString(prefix+"AddFull");
			// Only the composite, line, locale and full values are substituted, and only when
			// nonempty, so an empty value leaves its token in the layout untouched.
			if(v_composite.Length > 0)
			{
				layout.SubToken("$"+prefix+"Address",v_composite);
			}
			if(v_line1.Length > 0)
			{
				layout.SubToken("$"+prefix+"AddLine1",v_line1);
			}
			if(v_line2.Length > 0)
			{
				layout.SubToken("$"+prefix+"AddLine2",v_line2);
			}
			if(v_locale.Length > 0)
			{
				layout.SubToken("$"+prefix+"Locale",v_locale);
			}
			if(v_full.Length > 0)
			{
				layout.SubToken("$"+prefix+"AddFull",v_full);
			}
		}
		public static void ToHash(System.Collections.SortedList h, Packet p, string prefix)
		{
			string v_composite = p.GetString(prefix+"Address");
			string v_line1 = p.GetString(prefix+"AddLine1");
			string v_line2 = p.GetString(prefix+"AddLine2");
			string v_locale = p.GetString(prefix+"Locale");
			string v_full = p.GetString(prefix+"AddFull");
			// The rule is the same as in ToTemplate: an empty value adds no entry, so h keeps any
			// earlier value under that key.
			if(v_composite.Length > 0)
			{
				h["$"+prefix+"Address"] = v_composite;
			}
			if(v_line1.Length > 0)
			{
				h["$"+prefix+"AddLine1"] = v_line1;
			}
			if(v_line2.Length > 0)
			{
				h["$"+prefix+"AddLine2"] = v_line2;
			}
			if(v_locale.Length > 0)
			{
				h["$"+prefix+"Locale"] = v_locale;
			}
			if(v_full.Length > 0)
			{
				h["$"+prefix+"AddFull"] = v_full;
			}
		}
		public static string Markup(Packet p, string prefix)
		{
			// Builds XML as text, passing every value through MyXMLEscape.Out before it goes
			// inside a quoted attribute.
			string markup = string.Empty;

			markup += "<Address.TelnoVio>\r\n";
			markup += "\t"+"<IsPrimary Data=\""+MyConvert.ToString(true)+"\" />"+"\r\n";
			// If either separate line has a value, both lines are written, and one may be empty.
			// Otherwise the composite Address is written as the only Address element.
			if(p.TestValue(prefix+"AddLine1") || p.TestValue(prefix+"AddLine2"))
			{
				markup += "\t"+"<Address Data=\""+MyXMLEscape.Out(p.GetString(prefix+"AddLine1"))+"\" />"+"\r\n";
				markup += "\t"+"<Address2 Data=\""+MyXMLEscape.Out(p.GetString(prefix+"AddLine2"))+"\" />"+"\r\n";
			}
			else
			{
				markup += "\t"+"<Address Data=\""+MyXMLEscape.Out(p.GetString(prefix+"Address"))+"\" />"+"\r\n";
			}
			markup += "\t"+"<City Data=\""+MyXMLEscape.Out(p.GetString(prefix+"City"))+"\" />"+"\r\n";
			markup += "\t"+"<StateCode Data=\""+MyXMLEscape.Out(p.GetString(prefix+"StateCode"))+"\" />"+"\r\n";
			markup += "\t"+"<StateName Data=\""+MyXMLEscape.Out(p.GetString(prefix+"StateName"))+"\" />"+"\r\n";
			markup += "\t"+"<Country Data=\""+MyXMLEscape.Out(p.GetString(prefix+"Country"))+"\" />"+"\r\n";
			markup += "\t"+"<Zip Data=\""+MyXMLEscape.Out(p.GetString(prefix+"Zip"))+"\" />"+"\r\n";
			markup += "</Address.TelnoVio>\r\n";
			return markup;
		}
	}
}
