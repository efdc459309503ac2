/*
 * Holds one group link record with its group details and a date range. It is filled from a link
 * table and a group table, or from LinkItem XML, and is written back out as XML or as a Packet.
 * The discount list is kept as an XML string that GetRate parses on demand for one product, and
 * MakePacket merges that rate with the group fields. A date with zero ticks means the date is
 * unset, and MarkupOut and MakePacket leave such dates out.
 */
using System;
using System.Xml;
using System.Text;
using Library;
using DataNetCommon;

namespace DataNetUtil
{
	public class LinkItem
	{
		// Link record
		public string my_guid;

		// Group info
		public string group_number;
		public string group_name;
		public bool has_payer;
		public string payer_name;

		// Discount list
		public string d_list;

		// Date values
		public DateTime date_link;
		public DateTime date_unlink;

		// Init
		public LinkItem()
		{
			my_guid = string.Empty;
			group_number = string.Empty;
			group_name = string.Empty;
			has_payer = false;
			payer_name = string.Empty;
			d_list = string.Empty;
			date_link = new DateTime(0L);
			date_unlink = new DateTime(0L);
		}

		public LinkItem(TableBasic t_g_link, TableBasic t_g_item)
		{
			/* Copy values */
			my_guid = t_g_link.MyGuid;
			group_number   = t_g_item["GroupNumber"].GetString();
			group_name     = t_g_item["Name"].GetString();
			has_payer      = t_g_item["HasPayer"].GetBoolean();
			payer_name     = string.Empty;
			// The payer name comes from the group's Node field and is read only when HasPayer is
			// set; otherwise it stays empty.
			if (has_payer)
				payer_name    = t_g_item["Node"].GetString();
			d_list         = t_g_item["DiscountList"].GetString();
			date_link = t_g_link["DateLink"].GetDateTime();
			// A null DateUnlink becomes zero ticks, the value that stands for a link with no end.
			if (t_g_link["DateUnlink"].IsNull)
				date_unlink = new DateTime(0L);
			else
				date_unlink = t_g_link["DateUnlink"].GetDateTime();
		}

		// Access
		public long group_identity
		{
			get
			{
				string c = string.Empty;
				string n = string.Empty;
				long i = 0;
				try
				{
					// Only the third value that Split fills by reference is returned; if Split
					// throws, the getter returns 0 and does not pass the exception on.
					DataNetBarcode.Split(group_number, ref c, ref n, ref i);
				}
				catch
				{
				}
				return i;
			}
		}

		// MarkupIn and MarkupOut for individual records
		public void MarkupIn(XmlElement e)
		{
			if (e.HasAttribute("MyGuid")) my_guid = e.GetAttribute("MyGuid");
			if (e.HasAttribute("GroupNumber")) group_number = e.GetAttribute("GroupNumber");
			if (e.HasAttribute("GroupName")) group_name = e.GetAttribute("GroupName");
			if (e.HasAttribute("HasPayer")) has_payer = MyConvert.ToBoolean(e.GetAttribute("HasPayer"));
			// HasPayer is read before PayerName, so PayerName is taken only when has_payer is
			// already true. Attributes that are absent leave their fields unchanged.
			if (has_payer && e.HasAttribute("PayerName")) payer_name = e.GetAttribute("PayerName");

			// DiscountList
			{
				XmlElement e_outer = e["DiscountList"];
				if (e_outer != null)
				{
					foreach (XmlNode n in e_outer.ChildNodes)
					{
						if (n.NodeType == XmlNodeType.Text)
						{
							// The discount list is stored as base64-encoded UTF-8 text inside
							// DiscountList, matching MarkupOut, and only the first text node is
							// decoded.
							d_list = (new UTF8Encoding()).GetString(Convert.FromBase64String(n.Value));
							break;
						}
					}
				}
			}

			if (e.HasAttribute("DateLink")) date_link = MyConvert.ToDateTime(e.GetAttribute("DateLink"));
			if (e.HasAttribute("DateUnlink")) date_unlink = MyConvert.ToDateTime(e.GetAttribute("DateUnlink"));
		}

		public string MarkupOut()
		{
			string t = string.Empty;
			t += "<LinkItem";
			t += " MyGuid=\"" + my_guid + "\"";
			t += " GroupNumber=\"" + MyXMLEscape.Out(group_number) + "\"";
			t += " GroupName=\"" + MyXMLEscape.Out(group_name) + "\"";
			t += " HasPayer=\"" + MyConvert.ToString(has_payer) + "\"";
			if (has_payer)
				t += " PayerName=\"" + MyXMLEscape.Out(payer_name) + "\"";
			// Unset dates are left out, so running MarkupIn on this output keeps whatever date the
			// target item already held.
			if (date_link.Ticks > 0)
				t += " DateLink=\"" + MyConvert.ToString(date_link) + "\"";
			if (date_unlink.Ticks > 0)
				t += " DateUnlink=\"" + MyConvert.ToString(date_unlink) + "\"";
			t += " >";
			t += "<DiscountList>" + Convert.ToBase64String((new UTF8Encoding()).GetBytes(d_list)) + "</DiscountList>";
			t += "</LinkItem>";
			return t;
		}

		// Comparison for stable sort
		public int Compare(LinkItem that)
		{
			// Orders by link date, then unlink date, then group name ignoring case; e.g. two items
			// linked on the same day with no unlink date sort by name.
			int rv = DateTime.Compare(this.date_link, that.date_link);
			if (rv == 0)
			{
				rv = DateTime.Compare(this.date_unlink, that.date_unlink);
				if (rv == 0)
					rv = string.Compare(this.group_name, that.group_name, true);
			}
			return rv;
		}

		// Get Discount Rates for a given product
		public LinkRate GetRate(string prod_index)
		{
			LinkRate rate = new LinkRate();
			try
			{
				XmlDocument doc = new XmlDocument();
				// An empty or malformed list makes LoadXml throw, and the catch below then returns
				// the LinkRate as constructed.
				doc.LoadXml(this.d_list);
				XmlElement e_outer = doc.DocumentElement;
				if (e_outer != null && string.Compare(e_outer.Name, "DiscountList", true) == 0)
				{
					foreach (XmlNode n in e_outer.ChildNodes)
					{
						if (n.NodeType == XmlNodeType.Element && string.Compare(n.Name, "DiscountItem", true) == 0)
						{
							XmlElement e = (XmlElement)n;
							if (e.HasAttribute("Index"))
							{
								string test_index = e.GetAttribute("Index");
								// Only the first DiscountItem whose Index equals prod_index,
								// ignoring case, is used, because the loop breaks after it.
								if (string.Compare(test_index, prod_index, true) == 0)
								{
									if (e.HasAttribute("DRate"))
										rate.DRate = MyConvert.ToDecimal(e.GetAttribute("DRate"));
									// Attributes _1 to _100 map to CRate[0] to CRate[99]; e.g. _3
									// fills CRate[2], and a missing attribute leaves its slot as
									// LinkRate set it.
									for (int i = 0; i < 100; i++)
									{
										int which = i + 1;
										string att_name = "_" + which.ToString();
										if (e.HasAttribute(att_name))
											rate.CRate[i] = MyConvert.ToDecimal(e.GetAttribute(att_name));
									}
									break;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return rate;
		}

		// Packet export
		public Packet MakePacket(string prod_index)
		{
			Packet p = new Packet();
			p["GroupNumber"] = this.group_number;
			p["GroupName"] = this.group_name;
			p["HasPayer"] = this.has_payer;
			if (this.has_payer)
				p["PayerName"] = this.payer_name;
			if (this.date_link.Ticks > 0)
				p["DateLink"] = this.date_link;
			if (this.date_unlink.Ticks > 0)
				p["DateUnlink"] = this.date_unlink;
			LinkRate rate = this.GetRate(prod_index);
			p["DRate"] = rate.DRate;
			bool has_c = rate.HasCommission;
			p["HasCommission"] = has_c;
			// The 100 commission slots are copied only when the rate reports commissions, while
			// DRate is always written.
			if (has_c)
			{
				for (int i = 0; i < 100; i++)
				{
					p["CRate", i] = rate.CRate[i];
				}
			}
			return p;
		}
	}
}
