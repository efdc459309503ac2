using System;
using System.Collections;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// The rate history of one product: the rates in force from each date on,
	/// <RateProduct Index=..><Rate Date=.. Data=../>...</RateProduct>.
	/// </summary>
	public class RateProduct
	{
		public string Index;
		public SortedList Rates;

		public RateProduct(string Index)
		{
			this.Index = Index;
			Rates = new SortedList();
		}

		public void ElementIn(XmlElement e)
		{
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement r = n as XmlElement;
				if (r != null && string.Compare(r.Name, "Rate", true) == 0)
					Rates[MyConvert.ToDateTime(r.GetAttribute("Date"))] = MyConvert.ToDecimal(r.GetAttribute("Data"));
			}
		}

		public string DocumentOut()
		{
			return RatesOut("RateProduct", "Index", Index, Rates);
		}

		// <name key=..><Rate Date=.. Data=../>...</name> of a rate history
		internal static string RatesOut(string name, string key, string value, SortedList rates)
		{
			XmlDocument d = new XmlDocument();
			XmlElement e = d.CreateElement(name);
			e.SetAttribute(key, value);
			for (int i = 0; i < rates.Count; i++)
			{
				XmlElement r = d.CreateElement("Rate");
				r.SetAttribute("Date", MyConvert.ToString((DateTime)rates.GetKey(i)));
				r.SetAttribute("Data", MyConvert.ToString((decimal)rates.GetByIndex(i)));
				e.AppendChild(r);
			}
			d.AppendChild(e);
			return d.OuterXml;
		}
	}

	/// <summary>
	/// The rate histories of all products: <RateBook><RateProduct Index=..>...</RateProduct>...</RateBook>.
	/// </summary>
	public class RateBook
	{
		private Hashtable products;

		public RateBook()
		{
			products = new Hashtable();
		}

		public void DocumentIn(string t)
		{
			products.Clear();
			if (t.Length == 0)
				return;
			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			d.LoadXml(t);
			foreach (XmlNode n in d.DocumentElement.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e != null && string.Compare(e.Name, "RateProduct", true) == 0)
				{
					RateProduct p = new RateProduct(e.GetAttribute("Index"));
					p.ElementIn(e);
					products[p.Index.ToUpper()] = p;
				}
			}
		}

		// a product the book doesn't hold has an empty history
		public RateProduct GetProduct(string index)
		{
			RateProduct p = (RateProduct)products[index.ToUpper()];
			return (p != null) ? p : new RateProduct(index);
		}
	}
}
