/*
 * Keeps an ordered list of LinkItem entries, loads it from and saves it as LinkList XML, and picks
 * the entry in force on a given date to export as a Packet. Get scans in list order and takes the
 * first match, so calling Sort first makes it return the earliest-linked valid entry.
 */
using System;
using System.Xml;
using System.Collections;
using Library;

namespace DataNetUtil
{
	public class LinkList
	{
		// List
		public ArrayList list;

		// Init
		public LinkList()
		{
			list = new ArrayList();
		}

		public LinkList(string t)
		{
			list = new ArrayList();
			this.MarkupIn(t);
		}

		// Access
		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public LinkItem this[int i]
		{
			get
			{
				return (LinkItem)list[i];
			}
		}

		// Clear
		public void Clear()
		{
			list.Clear();
		}

		// Get item valid on the date given
		public LinkItem Get()
		{
			return this.Get(DateTime.Today);
		}

		public LinkItem Get(DateTime date)
		{
			LinkItem item = null;

			// Find item
			int items = list.Count;
			for (int i = 0; i < items; i++)
			{
				LinkItem test = (LinkItem)list[i];
				// An item is valid when it was linked on or before the date and was either never
				// unlinked or unlinked after it; e.g. an item linked on day 1 and unlinked on day
				// 10 matches day 9 but not day 10.
				if (test.date_link <= date)
				{
					if (test.date_unlink.Ticks == 0 || test.date_unlink > date)
					{
						item = test;
						break;
					}
				}
			}
			return item;
		}

		// Add
		public int Add(LinkItem item)
		{
			int i = list.Add(item);
			return i;
		}

		// Sort
		public void Sort()
		{
			int top = list.Count - 1;
			for (int j = top; j > 0; j--)
			{
				for (int i = 0; i < j; i++)
				{
					LinkItem before = (LinkItem)list[i];
					LinkItem after = (LinkItem)list[i+1];
					// Bubble sort: adjacent items swap only when Compare returns 1, so items that
					// compare equal keep their order.
					if (before.Compare(after) == 1)
					{
						list[i] = after;
						list[i + 1] = before;
					}
				}
			}
		}

		// MarkupIn and MarkupOut for list
		public void MarkupIn(string t)
		{
			// An empty string adds nothing, and parse errors are passed to the caller.
			if (t.Length > 0)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(t);
					this.MarkupIn(doc);
				}
				catch
				{
					throw;
				}
			}
		}

		public void MarkupIn(XmlDocument d)
		{
			XmlElement e_outer = d.DocumentElement;
			// Items are appended to the current list rather than replacing it, and a root other
			// than LinkList, ignoring case, adds nothing.
			if (e_outer != null && string.Compare(e_outer.Name, "LinkList", true) == 0)
			{
				int topItem = e_outer.ChildNodes.Count;
				for (int i = 0; i < topItem; i++)
				{
					if (e_outer.ChildNodes[i].NodeType == XmlNodeType.Element && string.Compare(e_outer.ChildNodes[i].Name, "LinkItem", true) == 0)
					{
						XmlElement e = (XmlElement)e_outer.ChildNodes[i];
						LinkItem item = new LinkItem();
						item.MarkupIn(e);
						this.Add(item);
					}
				}
			}
		}

		public string MarkupOut()
		{
			string t = string.Empty;
			t += "<LinkList>";
			int items = list.Count;
			for (int i = 0; i < items; i++)
			{
				LinkItem item = (LinkItem)list[i];
				t += item.MarkupOut();
			}
			t += "</LinkList>";
			return t;
		}

		// Packet export
		public Packet MakePacket(DateTime date, string prod_index)
		{
			Packet p = null;
			LinkItem item = this.Get(date);
			// When no item is in force on the date, the result is null, not an empty Packet.
			if (item != null)
			{
				p = item.MakePacket(prod_index);
			}
			return p;
		}
	}
}
