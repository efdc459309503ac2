/*
 * Reads a user's cashier settings from a Cashier XML element. Empty or malformed text, or any
 * other root, leaves the fields as they were, and each missing attribute keeps its field's current
 * value.
 */
using System;
using System.Xml;
using Library;

namespace DataNetCommon
{
	// A user's cashier settings, kept as <Cashier HasAccount=.. CurrencyCode=.. HasLimit=.. Amount=../>.
	public class ModCashier
	{
		public bool Enable;
		public bool HasAccount;
		public string CurrencyCode;
		public bool HasLimit;
		public decimal Amount;

		public ModCashier()
		{
			Enable = false;
			HasAccount = false;
			CurrencyCode = string.Empty;
			HasLimit = false;
			Amount = 0m;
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
			if (e == null || string.Compare(e.Name, "Cashier", true) != 0)
				return;
			// HasAccount can only become true when Enable was set true before this call; otherwise
			// it is forced false.
			if (e.HasAttribute("HasAccount")) HasAccount = Enable && MyConvert.ToBoolean(e.GetAttribute("HasAccount"));
			if (e.HasAttribute("CurrencyCode")) CurrencyCode = e.GetAttribute("CurrencyCode");
			if (e.HasAttribute("HasLimit")) HasLimit = MyConvert.ToBoolean(e.GetAttribute("HasLimit"));
			if (e.HasAttribute("Amount")) Amount = MyConvert.ToDecimal(e.GetAttribute("Amount"));
		}
	}
}
