/*
 * Describes one fund holding: class and rating numbers, type and description text, a rate and
 * balance, a flat premium and withdrawal, and optional outgoing and incoming CashStreams. CashOut
 * and CashIn give a yearly amount for an age. They take it from the stream when one is set, and
 * otherwise from the flat premium or withdrawal. MarkupIn reads attributes and StreamOut/StreamIn
 * child elements from an element, and MarkupOut writes a FundsItem element of the same shape.
 */
using System;
using System.Xml;

namespace DataNetUtil
{
	public class FundsItem
	{
		// type: public

		public int the_class;
		public string type;
		public string describe;
		public int risk;
		public int liquidity;
		public decimal rate;
		public decimal balance;
		public decimal premium;
		public decimal withdrawal;
		public CashStream stream_out;
		public CashStream stream_in;

		// type: constructors, etc.

		public FundsItem()
		{
			// Starts every number at zero, strings empty and both streams null, so CashOut and
			// CashIn fall back to premium and withdrawal.
			the_class = 0;
			type = string.Empty;
			describe = string.Empty;
			risk = 0;
			liquidity = 0;
			rate = (decimal)0;
			balance = (decimal)0;
			premium = (decimal)0;
			withdrawal = (decimal)0;
			stream_out = null;
			stream_in = null;
		}
		public FundsItem(int the_class,
			string type, string describe, int risk, int liquidity, decimal rate,
			decimal balance, decimal premium, decimal withdrawal,
			CashStream stream_out, CashStream stream_in)
		{
			this.the_class = the_class;
			this.type = type;
			this.describe = describe;
			this.risk = risk;
			this.liquidity = liquidity;
			this.rate = rate;
			this.balance = balance;
			this.premium = premium;
			this.withdrawal = withdrawal;
			// The streams are stored by reference, so later changes to the passed CashStream
			// objects show up in this item.
			this.stream_out = stream_out;
			this.stream_in = stream_in;
		}

		// type: methods

		public decimal CashOut(int a)
		{
			// Returns premium when no stream is set, whatever a is. Otherwise it scales the stream
			// entry by PerYear, so an entry of 100 at 12 per year gives 1200. a must lie within
			// the stream's Data bounds or the array access throws.
			decimal ret = premium;
			if(stream_out != null)
			{
				ret = stream_out.Data[a] * stream_out.PerYear;
			}
			return ret;
		}
		public decimal CashIn(int a)
		{
			// Works like CashOut for money coming in, falling back to withdrawal.
			decimal ret = withdrawal;
			if(stream_in != null)
			{
				ret = stream_in.Data[a] * stream_in.PerYear;
			}
			return ret;
		}

		// type: XML

		public void MarkupIn(XmlElement e)
		{
			// root attributes
			if(e.HasAttribute("Class"))
			{
				// Each attribute is read only when present, so absent ones keep the value the item
				// already held.
				the_class = Library.MyConvert.ToInt32(e.GetAttribute("Class"));
			}
			if(e.HasAttribute("Type"))
			{
				type = e.GetAttribute("Type");
			}
			if(e.HasAttribute("Describe"))
			{
				describe = e.GetAttribute("Describe");
			}
			if(e.HasAttribute("Risk"))
			{
				risk = Library.MyConvert.ToInt32(e.GetAttribute("Risk"));
			}
			if(e.HasAttribute("Liquidity"))
			{
				liquidity = Library.MyConvert.ToInt32(e.GetAttribute("Liquidity"));
			}
			if(e.HasAttribute("Rate"))
			{
				rate = Library.MyConvert.ToDecimal(e.GetAttribute("Rate"));
			}
			if(e.HasAttribute("Balance"))
			{
				balance = Library.MyConvert.ToDecimal(e.GetAttribute("Balance"));
			}
			if(e.HasAttribute("Premium"))
			{
				premium = Library.MyConvert.ToDecimal(e.GetAttribute("Premium"));
			}
			if(e.HasAttribute("Withdrawal"))
			{
				withdrawal = Library.MyConvert.ToDecimal(e.GetAttribute("Withdrawal"));
			}

			// sub elements
			XmlElement e_stream;
			// e[...] returns the first child element with that name. A missing element keeps the
			// existing stream, and a present one replaces it with a newly parsed CashStream.
			e_stream = e["StreamOut"];
			if(e_stream != null)
			{
				stream_out = new CashStream();
				stream_out.XmlIn(e_stream);
			}
			e_stream = e["StreamIn"];
			if(e_stream != null)
			{
				stream_in = new CashStream();
				stream_in.XmlIn(e_stream);
			}
		}
		public void MarkupOut(XmlElement e_root)
		{
			// root
			XmlElement e = e_root.OwnerDocument.CreateElement("FundsItem");

			// attributes
			e.SetAttribute("Class",Library.MyConvert.ToString(the_class));
			// Class and Balance are always written; the other values only when nonempty or
			// nonzero, so reading into a new FundsItem gives back the same empty or zero defaults.
			if(type.Length > 0)
			{
				e.SetAttribute("Type",type);
			}
			if(describe.Length > 0)
			{
				e.SetAttribute("Describe",describe);
			}
			if(risk != 0)
			{
				e.SetAttribute("Risk",Library.MyConvert.ToString(risk));
			}
			if(liquidity != 0)
			{
				e.SetAttribute("Liquidity",Library.MyConvert.ToString(liquidity));
			}
			if(rate != (decimal)0)
			{
				e.SetAttribute("Rate",Library.MyConvert.ToString(rate));
			}
			e.SetAttribute("Balance",Library.MyConvert.ToString(balance));
			if(premium != (decimal)0)
			{
				e.SetAttribute("Premium",Library.MyConvert.ToString(premium));
			}
			if(withdrawal != (decimal)0)
			{
				e.SetAttribute("Withdrawal",Library.MyConvert.ToString(withdrawal));
			}

			// sub elements
			if(stream_out != null)
			{
				// Stream elements are created from the document that owns e_root so they can be
				// appended under it.
				XmlElement e_stream;
				e_stream = e.OwnerDocument.CreateElement("StreamOut");
				stream_out.XmlOut(e_stream);
				e.AppendChild(e_stream);
			}
			if(stream_in != null)
			{
				XmlElement e_stream;
				e_stream = e.OwnerDocument.CreateElement("StreamIn");
				stream_in.XmlOut(e_stream);
				e.AppendChild(e_stream);
			}

			// close
			e_root.AppendChild(e);
		}
	}
}
