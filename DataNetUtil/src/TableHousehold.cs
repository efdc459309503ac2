/*
 * Builds a household XML fragment named after a person whose name parts are stored in the Packet
 * under prefix.
 */
using System;

using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TableHousehold
	{
		public static string Markup(Packet p, string prefix)
		{
			string markup = string.Empty;

			markup += "<Household.TelnoVio>\r\n";

			// Takes the first nonblank of the last, middle and first names, trimmed, or "Unknown"
			// if all are blank, and writes that one value as both Family and Node.
			string v_node = p.GetString(prefix+"NameLast").Trim();
			if(v_node.Length == 0) 
			{
				v_node = p.GetString(prefix+"NameMiddle").Trim();
				if(v_node.Length == 0) 
				{
					v_node = p.GetString(prefix+"NameFirst").Trim();
					if(v_node.Length == 0) 
					{
						v_node = "Unknown";
					}
				}
			}
			markup += "\t"+"<Family Data=\""+MyXMLEscape.Out(v_node)+"\" />"+"\r\n";
			markup += "\t"+"<Node Data=\""+MyXMLEscape.Out(v_node)+"\" />"+"\r\n";

			markup += "</Household.TelnoVio>\r\n";
			return markup;
		}
	}
}
