using System;
using System.Collections;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// One account's statement: its guid, its AccountType and a packet whose "Day" array holds one
	/// packet of values per day of the list's range.
	/// </summary>
	public class StatementItem
	{
		public string guid;
		public AccountType type;
		public Packet data;

		public StatementItem()
		{
			guid = string.Empty;
			type = AccountType.Pennies;
			data = new Packet();
		}
	}

	/// <summary>
	/// The statements of a contract's accounts over the days from DateStart, as a contract plug-in makes
	/// them; <StatementList DateStart=.. Days=..><StatementItem Guid=.. Type=..><Data>packet</Data>...
	/// </summary>
	public class StatementList
	{
		public DateTime DateStart;
		public int Days;
		public ArrayList list;

		public StatementList()
		{
			DateStart = DateTime.Today;
			Days = 0;
			list = new ArrayList();
		}

		public StatementList(string t) : this()
		{
			MarkupIn(t);
		}

		public int Count { get { return list.Count; } }

		public StatementItem this[int i] { get { return (StatementItem)list[i]; } }

		public int Add(StatementItem item)
		{
			return list.Add(item);
		}

		// the day's index in the range, or -1 outside it
		public int GetIndex(DateTime date)
		{
			int i = (int)(date.Date - DateStart.Date).TotalDays;
			return (i >= 0 && i < Days) ? i : -1;
		}

		// the sum of a day's value over the accounts of a type (Exclude) or over all accounts (Include)
		public decimal GetDecimal(AccountType type, int i_day, string name, ListAggregate aggregate)
		{
			decimal sum = 0m;
			foreach (StatementItem item in list)
			{
				if (aggregate == ListAggregate.Exclude && item.type != type)
					continue;
				Packet day = item.data.GetPacket("Day", i_day);
				if (day != null)
					sum += day.GetDecimal(name);
			}
			return sum;
		}

		public void MarkupIn(string t)
		{
			if (t.Length == 0)
				return;
			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			try { d.LoadXml(t); }
			catch { return; }
			XmlElement e = d.DocumentElement;
			if (e == null || string.Compare(e.Name, "StatementList", true) != 0)
				return;
			if (e.HasAttribute("DateStart")) DateStart = MyConvert.ToDateTime(e.GetAttribute("DateStart"));
			if (e.HasAttribute("Days")) Days = MyConvert.ToInt32(e.GetAttribute("Days"));
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement e_item = n as XmlElement;
				if (e_item == null || string.Compare(e_item.Name, "StatementItem", true) != 0)
					continue;
				StatementItem item = new StatementItem();
				item.guid = e_item.GetAttribute("Guid");
				item.type = (AccountType)MyConvert.ToInt32(e_item.GetAttribute("Type"));
				XmlElement e_data = e_item["Data"];
				if (e_data != null)
					item.data.MarkupIn(e_data.OuterXml, "Data");
				list.Add(item);
			}
		}

		public string MarkupOut()
		{
			string t = "<StatementList DateStart=\"" + MyConvert.ToString(DateStart) + "\" Days=\"" + MyConvert.ToString(Days) + "\">";
			foreach (StatementItem item in list)
			{
				t += "<StatementItem Guid=\"" + MyXMLEscape.Out(item.guid) + "\" Type=\"" + MyConvert.ToString((int)item.type) + "\">";
				t += "<Data>" + item.data.MarkupOut(false) + "</Data>";
				t += "</StatementItem>";
			}
			t += "</StatementList>";
			return t;
		}
	}
}
