/*
 * Counts members and reports the total as a small XML document: Compile adds one per MemberItem,
 * either singly or across a MemberList, and Stats builds a Stats root that Revise fills with a
 * Count element.
 */
using System.Windows.Forms;
using System.Xml;
using Library;
using DataNetModule;
using DataNetCommon;

namespace DataNetUtil
{
	/// <summary>
	/// Purpose:    Group Statistics
	/// </summary>
	public class GroupStats
	{
		// Data
		public int total_count;

		// Init
		public GroupStats()
		{
			total_count = 0;
		}

		// Access
		public string Stats
		{
			get
			{
				string t = string.Empty;
				XmlDocument doc = new XmlDocument();
				XmlElement e_Stats = doc.CreateElement("Stats");
				doc.AppendChild(e_Stats);
				this.Revise(e_Stats);
				if (e_Stats.ChildNodes.Count > 0)
					t = doc.OuterXml;
				return t;
			}
		}

		// Compiled totals
		public void Compile(MemberList list)
		{
			int i;
			int items;
            MemberItem item;

			items = list.Count;
			for (i = 0; i < items; i++)
			{
				item = list[i];
				this.Compile(item);
			}
		}

		public void Compile(MemberItem item)
		{
			total_count++;
		}

		// Revise
		public void Revise(XmlElement e_stats)
		{
			/* Total count */
			{
				string e_name = "Count";
				XmlElement e;
				e = e_stats[e_name];
				if (e == null)
				{
					e = e_stats.OwnerDocument.CreateElement(e_name);
					e_stats.AppendChild(e);
				}
				// Reusing an existing Count element and clearing it stops repeated Revise calls
				// from adding duplicates; e.g. two calls after three Compile calls leave one Count
				// element with Total 3.
				e.RemoveAll();
				e.SetAttribute("Total", total_count.ToString());
			}
		}
	}
}
