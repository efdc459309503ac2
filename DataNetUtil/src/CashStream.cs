/*
 * Holds a fixed table of 100 decimal amounts indexed by age, plus PerYear, the number of payments
 * per year that each amount stands for. Amounts are read from XML through MarkupIn and XmlIn and
 * written through MarkupOut and XmlOut. Only nonzero entries are written, each as a child element
 * named "_" plus its index. Lookups by birth date turn the date into an age with
 * PersonAge.CalcAgeLast and read the entry at that index. Accumulate needs both streams to have
 * the same PerYear, so Annualize, which folds PerYear into the amounts, can be run on both first
 * to align them.
 */
using System;
using System.IO;
using System.Xml;

using Library;

namespace DataNetUtil
{
	public class CashStream
	{
		// type: public

		public object Tag;
		public int PerYear;
		public decimal[] Data;
		/// <summary>
		/// True when at least one entry is nonzero, so a stream of all zeros counts as not valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				bool ret = false;
				for(int i1=0; i1<Data.Length; i1+=1)
				{
					if(Data[i1] != (decimal)0)
					{
						ret = true;
						break;
					}
				}
				return ret;
			}
		}

		// type: constructor, etc.

		public CashStream()
		{
			// The size of 100 sets the index range 0..99 that every method in the class works
			// over.
			Data = new decimal[100];
			Reset();
		}

		public void Reset()
		{
			Tag = null;
			// The constructor default is 12 per year, while XmlIn uses 1 when the attribute is
			// absent.
			PerYear = 12;
			for(int i1=0; i1<Data.Length; i1+=1)
			{
				Data[i1] = (decimal)0;
			}
		}
		/// <summary>
		/// Copies PerYear and every entry but not Tag, which stays null on the copy.
		/// </summary>
		public CashStream Clone()
		{
			CashStream s = new CashStream();
			s.PerYear = this.PerYear;
			for(int i1=0; i1<Data.Length; i1+=1)
			{
				s.Data[i1] = this.Data[i1];
			}
			return s;
		}
		public void MarkupIn(string t)
		{
			if(t.Length > 0)
			{
				try
				{
					XmlDocument d = new XmlDocument();
					// With a null resolver, LoadXml does not fetch external DTDs or entities.
					d.XmlResolver = null;
					// Parse errors pass up to the caller, and an empty string is ignored and
					// leaves the stream unchanged.
					d.LoadXml(t);
					MarkupIn(d);
				}
				catch
				{
					throw;
				}
			}
		}
		public void MarkupIn(XmlDocument d)
		{
			XmlElement d_root = (XmlElement)d.DocumentElement;
			if(d_root != null)
			{
				// The root name is matched ignoring case, and any other root name leaves the
				// stream unchanged.
				if(string.Compare(d_root.Name,"Stream",true) == 0)
				{
					XmlIn(d_root);
				}
			}
		}
		public string MarkupOut()
		{
			string t = string.Empty;
			XmlDocument d = new XmlDocument();
			XmlElement d_root = (XmlElement)d.CreateElement("Stream");
			XmlOut(d_root);
			d.AppendChild(d_root);
			t = d.OuterXml;
			return t;
		}

		// type: methods

		public bool Refresh(CashStream that)
		{
			// Copies that stream into this one and returns whether anything differed; that.Data
			// must hold at least as many entries as this.Data.
			bool dirty = false;
			if(this.PerYear != that.PerYear)
			{
				this.PerYear = that.PerYear;
				dirty = true;
			}
			for(int i1=0; i1<this.Data.Length; i1+=1)
			{
				if(this.Data[i1] != that.Data[i1])
				{
					this.Data[i1] = that.Data[i1];
					dirty = true;
				}
			}
			return dirty;
		}
		public void Annualize()
		{
			if(this.PerYear != 1)
			{
				for(int i1=0; i1<this.Data.Length; i1+=1)
				{
					// Example: PerYear 12 and an entry of 100 become 1200 with PerYear 1.
					this.Data[i1] *= (decimal)this.PerYear;
				}
				this.PerYear = 1;
			}
		}
		public void Accumulate(CashStream that)
		{
			if(this.PerYear != that.PerYear)
			{
				throw (new Exception("\"PerYear\" mismatch"));
			}
			for(int i1=0; i1<this.Data.Length; i1+=1)
			{
				this.Data[i1] += that.Data[i1];
			}
		}
		public decimal GetData(DateTime d_birth)
		{
			return GetData(d_birth,System.DateTime.Today);
		}
		public decimal GetData(DateTime d_birth, DateTime d_today)
		{
			int age = Library.PersonAge.CalcAgeLast(d_birth,d_today);
			return (GetData(age));
		}
		/// <summary>
		/// An index outside 0..Data.Length-1 returns 0 instead of throwing.
		/// </summary>
		public decimal GetData(int a)
		{
			decimal ret = (decimal)0;
			int a_min = 0;
			int a_max = this.Data.Length-1;
			if(a >= a_min && a <= a_max)
			{
				ret = this.Data[a]; 
			}
			return ret;
		}
		public decimal GetRate(DateTime d_birth)
		{
			return GetRate(d_birth,System.DateTime.Today);
		}
		public decimal GetRate(DateTime d_birth, DateTime d_today)
		{
			int age = Library.PersonAge.CalcAgeLast(d_birth,d_today);
			return (GetRate(age));
		}
		public decimal GetRate(int a)
		{
			decimal ret = (decimal)0;
			decimal v_last = GetData(a);
			decimal v_next = GetData(a+1);
			// Example: 100 at age a and 105 at a+1 give round(1.05,4)-1 = 0.05, times 100 = 5. A
			// zero or negative value at either age yields 0.
			if(v_last>(decimal)0 && v_next>(decimal)0)
			{
				ret = (Math.Round(v_next/v_last,4)-1)*100;
			}
			return ret;
		}

		// type: XML

		public void XmlIn(XmlElement e_root)
		{
			// stream attributes
			PerYear = 1;
			if(e_root.HasAttribute("PerYear"))
			{
				// Clamps the value to 1..52, so "0" reads as 1 and "60" as 52.
				PerYear = Math.Max(1,Math.Min(52,MyConvert.ToInt32(e_root.GetAttribute("PerYear"))));
			}

			// segments
			int a_min = 0;
			int a_max = this.Data.Length-1;
			// Clearing first makes any index missing from the XML read as zero, which matches
			// XmlOut skipping zero entries.
			Array.Clear(Data,0,Data.Length);
			for(int i1=0; i1<e_root.ChildNodes.Count; i1+=1)
			{
				if(e_root.ChildNodes[i1].NodeType == XmlNodeType.Element)
				{
					XmlElement e_seg = (XmlElement)e_root.ChildNodes[i1];
					if(e_seg.Name.StartsWith("_"))
					{
						// get "Index" value
						int a = -1;
						try
						{
							// "_30" gives 30; a name that does not convert leaves a at -1, and the
							// element is then skipped.
							a = System.Convert.ToInt32(e_seg.Name.Substring(1));
						}
						catch
						{
						}

						// assign
						if(a>=a_min && a<=a_max && e_seg.HasAttribute("Data"))
						{
							Data[a] = MyConvert.ToDecimal(e_seg.GetAttribute("Data"));
						}
					}
				}
			}
		}
		public void XmlOut(XmlElement e_root)
		{
			// stream attributes
			e_root.SetAttribute("PerYear",this.PerYear.ToString());

			// segments
			for(int i1=0; i1<this.Data.Length; i1+=1)
			{
				// Zero entries are left out of the XML, and XmlIn restores them as zero.
				if(this.Data[i1] != (decimal)0)
				{
					string seg_key = "_"+i1.ToString();
					string seg_val = MyConvert.ToString(this.Data[i1]);
					XmlElement e_seg = e_root.OwnerDocument.CreateElement(seg_key);
					e_seg.SetAttribute("Data",seg_val);
					e_root.AppendChild(e_seg);
				}
			}
		}
	}
}
