using System;
using System.Collections;
using System.Xml;
using Library;

namespace DataNetCommon
{
	// Currency exchange rates: <Exchange><Rate Code="USD" Data="1"/>...</Exchange>, each the units of
	// the currency that one unit of the system currency buys.
	public class ExchangeList
	{
		private Hashtable rates;

		public ExchangeList()
		{
			rates = new Hashtable();
		}

		public void MarkupIn(XmlElement e)
		{
			if (e == null)
				return;
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement r = n as XmlElement;
				if (r != null && string.Compare(r.Name, "Rate", true) == 0 && r.HasAttribute("Code"))
					rates[r.GetAttribute("Code").ToUpper()] = MyConvert.ToDecimal(r.GetAttribute("Data"));
			}
		}

		public decimal GetRate(string code)
		{
			object r = rates[code.ToUpper()];
			if (r == null || (decimal)r == 0m)
				throw new Exception("ExchangeList - No exchange rate for \"" + code + "\"");
			return (decimal)r;
		}
	}
}
