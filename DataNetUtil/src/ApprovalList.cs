/*
 * Keeps a contract's approval requests as a list in document order, read from and written to
 * ApprovalList XML. A DateTime of zero ticks marks a date that isn't set: it is the default of a
 * new item and is left out of the written markup. Whether further requests are locked depends only
 * on the last item.
 */
using System;
using System.Collections;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// One request for approval and how it was resolved.
	/// </summary>
	public class ApprovalItem
	{
		public DateTime DateRequested;
		public DateTime DateResolved;
		public bool IsApproved;
		public string Signature;

		public ApprovalItem()
		{
			DateRequested = new DateTime(0);
			DateResolved = new DateTime(0);
			IsApproved = false;
			Signature = string.Empty;
		}
	}

	/// <summary>
	/// The log of approval requests kept in a contract field: <ApprovalList><ApprovalItem .../>...</ApprovalList>.
	/// The log locks further requests once its last request was refused.
	/// </summary>
	public class ApprovalList
	{
		public ArrayList list;

		public ApprovalList()
		{
			list = new ArrayList();
		}

		/// <summary>
		/// Empty or malformed text, or a root other than ApprovalList, leaves the list empty
		/// without throwing; child elements with other names are skipped.
		/// </summary>
		public ApprovalList(string t) : this()
		{
			if (t.Length == 0)
				return;
			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			try { d.LoadXml(t); }
			catch { return; }
			XmlElement e = d.DocumentElement;
			if (e == null || string.Compare(e.Name, "ApprovalList", true) != 0)
				return;
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement e_item = n as XmlElement;
				if (e_item == null || string.Compare(e_item.Name, "ApprovalItem", true) != 0)
					continue;
				ApprovalItem item = new ApprovalItem();
				if (e_item.HasAttribute("DateRequested")) item.DateRequested = MyConvert.ToDateTime(e_item.GetAttribute("DateRequested"));
				if (e_item.HasAttribute("DateResolved")) item.DateResolved = MyConvert.ToDateTime(e_item.GetAttribute("DateResolved"));
				if (e_item.HasAttribute("IsApproved")) item.IsApproved = MyConvert.ToBoolean(e_item.GetAttribute("IsApproved"));
				// A missing Signature attribute reads as an empty string.
				item.Signature = e_item.GetAttribute("Signature");
				list.Add(item);
			}
		}

		public bool Lock
		{
			get
			{
				if (list.Count == 0)
					return false;
				ApprovalItem last = (ApprovalItem)list[list.Count - 1];
				// The list is locked only when the last request was resolved and refused; a
				// pending last request (DateResolved unset) or an approved one leaves it open.
				return last.DateResolved.Ticks > 0 && !last.IsApproved;
			}
		}

		public int Add(ApprovalItem item)
		{
			return list.Add(item);
		}

		public XmlDocument MarkupOut()
		{
			XmlDocument d = new XmlDocument();
			XmlElement e = d.CreateElement("ApprovalList");
			d.AppendChild(e);
			foreach (ApprovalItem item in list)
			{
				XmlElement e_item = d.CreateElement("ApprovalItem");
				if (item.DateRequested.Ticks > 0) e_item.SetAttribute("DateRequested", MyConvert.ToString(item.DateRequested));
				if (item.DateResolved.Ticks > 0) e_item.SetAttribute("DateResolved", MyConvert.ToString(item.DateResolved));
				// IsApproved and Signature are written for every item, unlike the dates.
				e_item.SetAttribute("IsApproved", MyConvert.ToString(item.IsApproved));
				e_item.SetAttribute("Signature", item.Signature);
				e.AppendChild(e_item);
			}
			return d;
		}
	}
}
