/*
 * Keeps a list of FundsItem objects, loads them from a FundsList XML document, writes them back
 * out and reports figures across all the items. Every aggregate is recomputed on each property
 * read by walking the list, so nothing is cached. Data flattens these aggregates, plus each item's
 * fields keyed by list index, into a Library.Packet. CashOut and CashIn pass the same argument to
 * every item and sum the results. MarkupIn appends to the existing list rather than replacing it,
 * so Clear must be called first to reload.
 */
using System;
using System.Xml;
using System.Collections;

namespace DataNetUtil
{
	/// <summary>
	/// ファンド
	/// </summary>
	public class FundsList
	{
		/// <summary>
		/// Each getter casts entries to FundsItem, so adding any other type makes them throw
		/// InvalidCastException.
		/// </summary>
		public ArrayList list;
		public FundsList()
		{
			list = new ArrayList();
		}
		public FundsList(string t)
		{
			list = new ArrayList();
			// An empty string leaves the new list empty.
			MarkupIn(t);
		}

		/// <summary>
		/// Returns the the_class shared by all items, 0 for an empty list, and -1 as soon as two
		/// differ; for example, classes 2, 2, 3 give -1.
		/// </summary>
		public int the_class
		{
			get
			{
				int k = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem v = (FundsItem)list[i];
					if (i==0)
						k = v.the_class;
					else
					if (k != v.the_class)
					{
						k = -1;
						break;
					}
				}

				return k;
			}
		}

		/// <summary>
		/// Joins item types in list order with " / ", e.g. "A / B"; an empty list gives an empty
		/// string.
		/// </summary>
		public string type
		{
			get
			{
				string k = string.Empty;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem v = (FundsItem)list[i];

					if (k.Length > 0)
						k += " / ";

					k += v.type;
				}

				return k;
			}
		}

		/// <summary>
		/// Uses the plain mean of item rates, rounded to two places with Math.Round's default
		/// midpoint-to-even rule; for example, rates 1.00 and 2.005 sum to 3.005, giving 1.5025 and
		/// then 1.50. An empty list returns 0 without dividing.
		/// </summary>
		public decimal rate
		{
			get
			{
				decimal v = 0;
				int count = list.Count;

				if (count > 0)
				{
					for (int i=0, end=list.Count; i<end; i++)
					{
						FundsItem item = (FundsItem)list[i];
						v += item.rate;
					}

					v = Math.Round(v / count, 2);
				}

				return v;
			}
		}

		/// <summary>
		/// An empty list returns 0, the same as a list whose lowest rate is 0; rate_max behaves the
		/// same way.
		/// </summary>
		public decimal rate_min
		{
			get
			{
				decimal min = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];

					if (i==0)
						min = item.rate;
					else
					if (min > item.rate)
						min = item.rate;

				}

				return min;
			}
		}

		public decimal rate_max
		{
			get
			{
				decimal max = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];

					if (i==0)
						max = item.rate;
					else
					if (max < item.rate)
						max = item.rate;

				}

				return max;
			}
		}

		public decimal balance
		{
			get
			{
				decimal v = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];
					v += item.balance;
				}

				return v;
			}
		}

		public decimal premium
		{
			get
			{
				decimal v = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];
					v += item.premium;
				}

				return v;
			}
		}

		public decimal withdrawal
		{
			get
			{
				decimal v = 0;

				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];
					v += item.withdrawal;
				}

				return v;
			}
		}

		/// <summary>
		/// Builds a new packet on every read, with per-item keys indexed by list position and
		/// FundsListCount giving how many indices exist.
		/// </summary>
		public Library.Packet Data
		{
			get
			{
				Library.Packet p = new Library.Packet();

				p["FundsListClass"] = the_class;
				p["FundsListType"] = type;
				p["FundsListRate"] = rate;
				p["FundsListRateMin"] = rate_min;
				p["FundsListRateMax"] = rate_max;
				p["FundsListBalance"] = balance;
				p["FundsListPremium"] = premium;
				p["FundsListWithdrawal"] = withdrawal;

				p["FundsListCount"] = Count;
				for (int i=0, end=list.Count; i<end; i++)
				{
					FundsItem item = (FundsItem)list[i];
					p["FundsItemClass", i] = item.the_class;
					p["FundsItemType", i] = item.type;
					p["FundsItemDescription", i] = item.describe;
					p["FundsItemRate", i] = item.rate;
					p["FundsItemBalance", i] = item.balance;
					p["FundsItemPremium", i] = item.premium;
					p["FundsItemWithdrawal", i] = item.withdrawal;
				}

				return p;
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public FundsItem this[int i]
		{
			get
			{
				return (FundsItem)list[i];
			}
		}

		/// <summary>
		/// 全ファンド削除
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Returns 0 for an empty list.
		/// </summary>
		public decimal CashOut(int a)
		{
			decimal v = 0;

			for (int i=0, end=list.Count; i<end; i++)
			{
				FundsItem item = (FundsItem)list[i];
				v += item.CashOut(a);
			}

			return v;
		}

		public decimal CashIn(int a)
		{
			decimal v = 0;

			for (int i=0, end=list.Count; i<end; i++)
			{
				FundsItem item = (FundsItem)list[i];
				v += item.CashIn(a);
			}

			return v;
		}

		public void MarkupIn(string t)
		{

			// An empty string skips parsing entirely.
			if (t.Length > 0)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					// A null resolver keeps external resources from being fetched while loading.
					doc.XmlResolver = null;
					doc.LoadXml(t);
					MarkupIn(doc);
				}
				catch { throw; }
			}
		}

		public void MarkupIn(XmlDocument d)
		{
			XmlElement root = d.DocumentElement;
			// Root and child names are compared case-insensitively; a root with any other name
			// adds nothing, and non-element children such as comments or text are skipped.
			if (root != null)
			if (string.Compare(root.Name, "FundsList", true) == 0)
			{
				for (int i=0, end=root.ChildNodes.Count; i<end; i++)
				if (root.ChildNodes[i].NodeType==XmlNodeType.Element)
				if (string.Compare(root.ChildNodes[i].Name, "FundsItem", true) == 0)
				{
					XmlElement focus = (XmlElement)root.ChildNodes[i];
					FundsItem item = new FundsItem();
					item.MarkupIn(focus);
					list.Add(item);
				}
			}
		}

		/// <summary>
		/// Each item appends its own element under the new FundsList root; an empty list yields
		/// just the root element.
		/// </summary>
		public string MarkupOut()
		{
			string v = string.Empty;
			XmlDocument d = new XmlDocument();
			XmlElement root = d.CreateElement("FundsList");

			for (int i=0, end=list.Count; i<end; i++)
			{
				FundsItem item = (FundsItem)list[i];
				item.MarkupOut(root);
			}

			d.AppendChild(root);
			v = d.OuterXml;
			return v;
		}
	}
}
