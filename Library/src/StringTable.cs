using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// Keyed texts read from "<StringTable><Key Text="..." /></StringTable>"; a missing key gives "".
	public class StringTable
	{
		private ArrayList keys;
		private Hashtable texts;

		public StringTable()
		{
			keys = new ArrayList();
			texts = new Hashtable();
		}

		public StringTable(string xml) : this()
		{
			XmlDocument d = new XmlDocument();
			d.LoadXml(xml);
			foreach (XmlNode n in d.DocumentElement.ChildNodes)
			{
				if (n is XmlElement) this[n.Name] = ((XmlElement)n).GetAttribute("Text");
			}
		}

		public ICollection Keys
		{
			get { return keys; }
		}

		public bool Exists(string key)
		{
			return texts.ContainsKey(key);
		}

		public string this[string key]
		{
			get
			{
				string s = (string)texts[key];
				return s == null ? string.Empty : s;
			}
			set
			{
				if (!texts.ContainsKey(key)) keys.Add(key);
				texts[key] = value;
			}
		}
	}

	// A form's table of message texts: an unseen control, so that LangManager carries its texts
	// with the form's own.
	public class CtrlStringTable : Control
	{
		private StringTable table;

		public CtrlStringTable()
		{
			table = new StringTable();
			Visible = false;
		}

		public StringTable Table
		{
			get { return table; }
			set { table = (value == null) ? new StringTable() : value; }
		}
	}

	// Keyed texts of a control or page, filled in code; a missing key gives "".
	public class LangStrTable
	{
		private StringTable table;

		public LangStrTable()
		{
			table = new StringTable();
		}

		public ICollection Keys
		{
			get { return table.Keys; }
		}

		public string this[string key]
		{
			get { return table[key]; }
			set { table[key] = value; }
		}
	}
}
