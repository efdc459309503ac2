/*
 * Moves an identification record (type, origin, number, issue and expiry dates, and an optional
 * image) between a table row, the Packet, templates, a sorted hash and XML text. Pull and
 * PullImage fill Packet keys named prefix plus "ID" plus a field name, and ToTemplate, ToHash and
 * Markup read those keys back. The image arrives as base64 text and is kept in the Packet as raw
 * bytes.
 */
using System;

using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TableID
	{
		public static void Pull(Packet p, Library.TableBasic t, string prefix)
		{
			Pull(p,ModuleData.FromTable(t),prefix);
		}
		public static void Pull(Packet p, ModuleData d, string prefix)
		{
			p[prefix+"IDType"] = (string)d.GetField("Type");
			p[prefix+"IDOrigin"] = (string)d.GetField("Origin");
			p[prefix+"IDNumber"] = (string)d.GetField("MyNumber");
			// The direct casts need the date fields to hold DateTime values; any other type throws
			// InvalidCastException.
			p[prefix+"IDDateIssue"] = (DateTime)d.GetField("DateIssue");
			p[prefix+"IDDateExpire"] = (DateTime)d.GetField("DateExpire");
		}
		public static void PullImage(Packet p, Library.TableBasic t, string prefix)
		{
			PullImage(p,ModuleData.FromTable(t),prefix);
		}
		public static void PullImage(Packet p, ModuleData d, string prefix)
		{
			string v_image = (string)d.GetField("MyImage");
			// An empty image string sets no IDImage key, which Markup later checks with TestValue.
			if(v_image.Length > 0)
			{
				byte[] v_data = Convert.FromBase64String(v_image); 
				p[prefix+"IDImage"] = v_data;
			}
		}
		public static void ToTemplate(Library.Template layout, Packet p, string prefix)
		{
			string v_type = p.GetString(prefix+"IDType");
			string v_origin = p.GetString(prefix+"IDOrigin");
			string v_number = p.GetString(prefix+"IDNumber");
			// These tokens are replaced even with empty strings, unlike in the address, e-mail and
			// phone helpers, so no "$" token is left behind.
			layout.SubToken("$"+prefix+"IDType",v_type);
			layout.SubToken("$"+prefix+"IDOrigin",v_origin);
			layout.SubToken("$"+prefix+"IDNumber",v_number);
		}
		public static void ToHash(System.Collections.SortedList h, Packet p, string prefix)
		{
			string v_type = p.GetString(prefix+"IDType");
			string v_origin = p.GetString(prefix+"IDOrigin");
			string v_number = p.GetString(prefix+"IDNumber");
			h["$"+prefix+"IDType"] = v_type;
			h["$"+prefix+"IDOrigin"] = v_origin;
			h["$"+prefix+"IDNumber"] = v_number;
		}
		public static string Markup(Packet p, string prefix)
		{
			string markup = string.Empty;

			markup += "<Identification.TelnoVio>\r\n";
			markup += "\t"+"<IsPrimary Data=\""+MyConvert.ToString(true)+"\" />"+"\r\n";
			markup += "\t"+"<Type Data=\""+MyXMLEscape.Out(p.GetString(prefix+"IDType"))+"\" />"+"\r\n";
			markup += "\t"+"<Origin Data=\""+MyXMLEscape.Out(p.GetString(prefix+"IDOrigin"))+"\" />"+"\r\n";
			markup += "\t"+"<MyNumber Data=\""+MyXMLEscape.Out(p.GetString(prefix+"IDNumber"))+"\" />"+"\r\n";
			// Each date is written only when the Packet holds it.
			if(p.TestValue(prefix+"IDDateIssue"))
			{
				markup += "\t"+"<DateIssue Data=\""+MyXMLEscape.Out(p.GetString(prefix+"IDDateIssue"))+"\" />"+"\r\n";
			}
			if(p.TestValue(prefix+"IDDateExpire"))
			{
				markup += "\t"+"<DateExpire Data=\""+MyXMLEscape.Out(p.GetString(prefix+"IDDateExpire"))+"\" />"+"\r\n";
			}
			if(p.TestValue(prefix+"IDImage"))
			{
				byte[] data = p.GetFile(prefix+"IDImage");
				if(data.Length > 0)
				{
					markup += "\t"+"<MyImage>"+"\r\n";
					// The image bytes are base64-encoded, the resulting text is turned into UTF-8
					// bytes, and those bytes are base64-encoded again, so a reader must decode
					// twice to reach the image.
					markup += Convert.ToBase64String((new System.Text.UTF8Encoding()).GetBytes(Convert.ToBase64String(data)));
					markup += "\r\n";
					markup += "\t"+"</MyImage>"+"\r\n";
				}
			}
			markup += "</Identification.TelnoVio>\r\n";
			return markup;
		}
	}
}
