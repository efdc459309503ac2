using System;
using System.Xml;
using Library;

namespace DataNetCommon
{
	// The fee charged on a payment, as a contract plug-in reports it: a fixed part and a percent of the net.
	public class PayFee
	{
		public decimal Fixed;
		public decimal Percent;

		public PayFee()
		{
			Fixed = 0m;
			Percent = 0m;
		}

		// gross = net plus fee, fee = fixed plus percent of net (rounded to cents)
		public void CalcGross(ref decimal gross, ref decimal fee, decimal net)
		{
			fee = Math.Round(Fixed + net * Percent / 100m, 2);
			gross = net + fee;
		}

		public string DocumentOut()
		{
			XmlDocument d = new XmlDocument();
			XmlElement e = d.CreateElement("PayFee");
			e.SetAttribute("Fixed", MyConvert.ToString(Fixed));
			e.SetAttribute("Percent", MyConvert.ToString(Percent));
			d.AppendChild(e);
			return d.OuterXml;
		}
	}
}
