using System;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// Copies the fields of a record that hold a value into a packet under their own names; the
	/// contract-side records (illustration, application, contract, account, transaction) are passed
	/// whole to the contract plug-ins this way.
	/// </summary>
	public class TableRecord
	{
		public static void Pull(Packet p, TableBasic t)
		{
			ModuleData d = ModuleData.FromTable(t);
			for (int i = 0, e = t.FieldCount; i < e; i++)
			{
				string name = t[i].MyName;
				if (d.IsValid(name) && !d.IsNull(name))
					p[name] = d.GetField(name);
			}
		}
	}

	public class TableIll
	{
		public static void Pull(Packet p, TableBasic t) { TableRecord.Pull(p, t); }
	}

	public class TableApp
	{
		public static void Pull(Packet p, TableBasic t) { TableRecord.Pull(p, t); }
	}

	public class TableContract
	{
		public static void Pull(Packet p, TableBasic t) { TableRecord.Pull(p, t); }
	}

	public class TableAccount
	{
		public static void Pull(Packet p, TableBasic t) { TableRecord.Pull(p, t); }
	}

	public class TableTrans
	{
		public static void Pull(Packet p, TableBasic t) { TableRecord.Pull(p, t); }
	}
}
