using System;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// Helpers on a contract record and the tree of records under it.
	/// </summary>
	public class UtilityContract
	{
		// 0 application, 1 waiting for issue, 2 in force, 3 lapsed, 4 closed
		public static int GetStatus(string rpath, TableBasic t_contract)
		{
			if (t_contract["IsClosed"].GetBoolean())
				return (t_contract["ClosedCode"].GetInt64() == 1) ? 3 : 4;
			if (t_contract["IsIssued"].GetBoolean())
				return 2;
			if (t_contract["PendingIssue"].GetBoolean())
				return 1;
			return 0;
		}

		// the last live account of the type under the contract, or null
		public static BasicNodeData GetLastAccount(BasicNodeData n_contract, AccountType type)
		{
			BasicNodeData n_last = null;
			for (int i = 0; i < n_contract.Count; i++)
			{
				BasicNodeData n = n_contract[i];
				if (string.Compare(n.my_table.MyName, "Account", true) == 0
					&& !n.my_table.IsDeleted
					&& n.my_table["Type"].GetInt64() == (long)type)
					n_last = n;
			}
			return n_last;
		}

		// reads the contract record again from the store; the records under it stay as the caller
		// holds them (a new transaction may carry values, such as its number, not yet written)
		public static void Refresh(BasicNodeData n_contract, UtilityStore store)
		{
			store.Read(n_contract.my_table);
		}
	}
}
