/*
 * Holds one account's rate history, keyed by date in ascending order. It is loaded from the
 * account's AccountRate records that aren't deleted and written out as RateAccount XML with one
 * Rate element per date.
 */
using System;
using System.Collections;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// The rate history of one account: its AccountRate records (DateRate, Rate), as
	/// <RateAccount Guid=..><Rate Date=.. Data=../>...</RateAccount>.
	/// </summary>
	public class RateAccount
	{
		public string Guid;
		public SortedList Rates;

		public RateAccount(TableBasic t_account)
		{
			Guid = t_account.MyGuid;
			Rates = new SortedList();
		}

		public void Read(UtilityStore store, string table, string guid)
		{
			Rates.Clear();
			TableBasic t_rate = store.GetTable("AccountRate");
			ArrayList q_list = new ArrayList();
			q_list.Add(new QueryItem(t_rate,
				"ParentTable = '" + SQLEscape.Out(table) + "'"
				+ " AND ParentGuid = '" + SQLEscape.Out(guid) + "'"
				+ " AND IsDeleted = 0"));
			// Rows with the same DateRate overwrite each other, so the last one the query returns
			// wins.
			foreach (TableBasic t in store.Query(q_list))
				Rates[t["DateRate"].GetDateTime()] = t["Rate"].GetDecimal();
		}

		public string DocumentOut()
		{
			return RateProduct.RatesOut("RateAccount", "Guid", Guid, Rates);
		}
	}
}
