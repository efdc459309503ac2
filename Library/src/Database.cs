/*
 * A store of tables reached through ADO.NET's common classes. Local storage is a database file:
 * Access over the OleDb (Jet) provider, or SQLite (Mono.Data.Sqlite) when the file's name ends in
 * .sqlite, .db or .db3. Server storage is SQL Server over SqlClient, or PostgreSQL (Npgsql) when
 * the Init file's server is written as postgresql://host[:port]. Records are read into a
 * DataTable and handed to the Table's own row methods (which may answer with a Crash); the
 * changed rows go back through a command builder, so the values travel as parameters. The where
 * and order fragments come from the callers as SQL and are used as given; only their Jet date
 * literals (#yyyy-MM-dd#) are written as SQLite and PostgreSQL read a date.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

namespace Library
{
/// <summary>
/// A database of tables.
/// </summary>
public class Database
{
	private enum Kind { Jet, SqlServer, Sqlite, Postgres }

	private DataModeStore mode_store;
	private DataModeAccess mode_access;
	private string the_server;
	private string the_database;
	private Kind kind;
	private DbProviderFactory factory;
	private string connect;

	private delegate Crash RowWork(DataTable table);

	public Database(DataModeStore mode_store, DataModeAccess mode_access, string the_server, string the_database, string the_user, string the_password)
	{
		this.mode_store   = mode_store;
		this.mode_access  = mode_access;
		this.the_server   = the_server;
		this.the_database = the_database;

		if (mode_store == DataModeStore.Local)
		{
			string x = Path.GetExtension(the_database).ToLower();
			if (x == ".sqlite" || x == ".db" || x == ".db3")
			{
				kind    = Kind.Sqlite;
				factory = Mono.Data.Sqlite.SqliteFactory.Instance;
				connect = "Data Source=" + the_database + ";Version=3";
			}
			else
			{
				kind    = Kind.Jet;
				factory = System.Data.OleDb.OleDbFactory.Instance;
				connect = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + the_database
					+ "; Mode=" + (mode_access == DataModeAccess.Private ? "12" : "3")
					+ "; Jet OLEDB:Database Password=" + the_password + ";";
			}
		}
		else
		if (the_server.StartsWith("postgresql://", StringComparison.OrdinalIgnoreCase))
		{
			kind    = Kind.Postgres;
			factory = Npgsql.NpgsqlFactory.Instance;
			Uri u = new Uri(the_server);
			Npgsql.NpgsqlConnectionStringBuilder b = new Npgsql.NpgsqlConnectionStringBuilder();
			b.Host     = u.Host;
			b.Port     = (u.Port > 0) ? u.Port : 5432;
			b.Database = the_database;
			b.Username = the_user;
			b.Password = the_password;
			connect    = b.ToString();
		}
		else
		{
			kind    = Kind.SqlServer;
			factory = System.Data.SqlClient.SqlClientFactory.Instance;
			System.Data.SqlClient.SqlConnectionStringBuilder b = new System.Data.SqlClient.SqlConnectionStringBuilder();
			b.DataSource     = the_server;
			b.InitialCatalog = the_database;
			b.UserID         = the_user;
			b.Password       = the_password;
			connect          = b.ToString();
		}
	}

	#region Store

	/// <summary>
	/// Checks that the store opens; a missing local file is made when create is true.
	/// </summary>
	public void Validate(bool create)
	{
		if ((kind == Kind.Sqlite || kind == Kind.Jet) && !create && !File.Exists(the_database))
		{
			throw new Exception("Library.Database - Database \"" + the_database + "\" not found");
		}
		DbConnection c = Open();
		c.Close();
	}

	/// <summary>
	/// Creates the table if the store lacks it; with add_fields, also adds the columns of the
	/// fields that an existing table lacks.
	/// </summary>
	public void Schema(Table t, bool add_fields)
	{
		DbConnection c = Open();
		try
		{
			bool exists = TableNames(c).Contains(t.MyName.ToLower());
			if (!exists) Execute(c, Dialect(t.Schema));
			if (!exists && kind == Kind.Sqlite) IdentityNumbers(c, t);
			if (exists && !add_fields) return;

			DataTable s = ColumnSchema(c, t.MyName);
			ArrayList a = new ArrayList();
			t.AllFields(a);
			foreach (Field f in a)
			{
				if (IsInternal(t, f.MyName) || HasColumn(s, f.MyName)) continue;
				Execute(c, "ALTER TABLE " + t.MyName + " ADD " + f.MyName + " " + Dialect(f.SqlType));
			}
		}
		finally
		{
			c.Close();
		}
	}

	/// <summary>
	/// SQLite numbers only its INTEGER PRIMARY KEY: a trigger gives each Identity column of a new
	/// row the next number, as Jet's COUNTER and SQL Server's IDENTITY do.
	/// </summary>
	private void IdentityNumbers(DbConnection c, Table t)
	{
		ArrayList a = new ArrayList();
		t.AllFields(a);
		foreach (Field f in a)
		{
			if (!(f is FieldIdentity)) continue;
			Execute(c, "CREATE TRIGGER " + t.MyName + "_" + f.MyName + " AFTER INSERT ON " + t.MyName + " WHEN NEW." + f.MyName + " IS NULL BEGIN UPDATE "
				+ t.MyName + " SET " + f.MyName + " = (SELECT IFNULL(MAX(" + f.MyName + "), 0) + 1 FROM " + t.MyName + ") WHERE rowid = NEW.rowid; END");
		}
	}

	/// <summary>
	/// Returns a copy of the template for each table of the store that has the template's key,
	/// with a field for each column that the template does not manage itself.
	/// </summary>
	public ArrayList GetSchema(Table template)
	{
		ArrayList result = new ArrayList();
		DbConnection c = Open();
		try
		{
			foreach (string n in TableNames(c).Values)
			{
				DataTable s = ColumnSchema(c, n);
				if (template.PrimaryKey.Length > 0 && !HasColumn(s, template.PrimaryKey)) continue;

				string m = "<" + Table.MarkupRoot + " Name=\"" + MyXMLEscape.Out(n) + "\">\r\n";
				foreach (DataRow r in s.Rows)
				{
					string name = MyConvert.ToString(r["ColumnName"]);
					if (!IsInternal(template, name)) m += "\t" + FieldOf(name, r).MarkupDefine() + "\r\n";
				}
				m += "</" + Table.MarkupRoot + ">\r\n";

				Table t = template.Clone(false);
				t.MarkupIn(TableModeMarkup.Query, m);
				result.Add(t);
			}
		}
		finally
		{
			c.Close();
		}
		return result;
	}

	#endregion

	#region Records

	public void Insert(Table t, object context, ArrayList limit_list)
	{
		Change(t, t.WhereNew, true, limit_list, delegate(DataTable table) { t.Insert(table, 0, context); return null; });
		// the record as stored, with the numbers the store gave its Identity columns
		Read(t);
	}

	public void Read(Table t)
	{
		DataTable table = Fill("SELECT * FROM " + t.MyName + " WHERE " + t.WhereThis);
		if (table.Rows.Count != 1) throw new Exception("Library.Database.Read - " + table.Rows.Count.ToString() + " records of \"" + t.MyName + "\" where " + t.WhereThis);
		t.Read(table, 0);
	}

	public Crash Write(Table t, object context, Int64 crc_replace, ArrayList limit_list)
	{
		return Change(t, t.WhereThis, false, limit_list, delegate(DataTable table) { return t.Write(table, 0, context, crc_replace); });
	}

	public Crash Update(Table t, object context, Int64 crc_replace, ArrayList limit_list)
	{
		return Change(t, t.WhereThis, false, limit_list, delegate(DataTable table) { return t.Update(table, 0, context, crc_replace); });
	}

	public Crash Delete(Table t, object context, Int64 crc_replace, ArrayList limit_list)
	{
		return Change(t, t.WhereThis, false, limit_list, delegate(DataTable table) { return t.Delete(table, 0, context, crc_replace); });
	}

	public Crash Undelete(Table t, object context, Int64 crc_replace, ArrayList limit_list)
	{
		return Change(t, t.WhereThis, false, limit_list, delegate(DataTable table) { return t.Undelete(table, 0, context, crc_replace); });
	}

	/// <summary>
	/// Adds a log-only entry to the stored record.
	/// </summary>
	public void Log(Table t, object context)
	{
		Change(t, t.WhereThis, false, null, delegate(DataTable table) { t.Log(table, 0, context); return null; });
	}

	#endregion

	#region Lists

	/// <summary>
	/// Returns a copy of t for each row where the fragment holds, in the given order.
	/// </summary>
	public ArrayList Query(Table t, string where, string order)
	{
		return Query(t, "*", where, order);
	}

	/// <summary>
	/// Returns the records of each QueryItem in turn.
	/// </summary>
	public ArrayList Query(ArrayList q_list)
	{
		ArrayList result = new ArrayList();
		foreach (QueryItem q in q_list)
		{
			string columns = "*";
			if (q.exclude != null && q.exclude.Length > 0)
			{
				ArrayList a = new ArrayList();
				q.t.AllFields(a);
				columns = string.Empty;
				foreach (Field f in a)
				{
					if (Array.Exists(q.exclude, delegate(string x) { return string.Compare(x, f.MyName, true) == 0; })) continue;
					columns += (columns.Length > 0 ? ", " : string.Empty) + f.MyName;
				}
			}
			result.AddRange(Query(q.t, columns, q.where, q.order));
		}
		return result;
	}

	/// <summary>
	/// Returns a string "key\tfield1\tfield2..." for each row.
	/// </summary>
	public ArrayList List(string table_name, string key_field, string [] field_name, string where, string order)
	{
		string columns = key_field;
		foreach (string f in field_name) columns += ", " + f;
		DataTable table = Fill(Select(table_name, columns, where, order));

		ArrayList result = new ArrayList();
		foreach (DataRow r in table.Rows)
		{
			string s = string.Empty;
			for (int i = 0; i < table.Columns.Count; i++) s += (i > 0 ? "\t" : string.Empty) + MyConvert.ToString(r[i]);
			result.Add(s);
		}
		return result;
	}

	public ArrayList List(ArrayList l_list)
	{
		ArrayList result = new ArrayList();
		foreach (ListItem l in l_list) result.AddRange(List(l.table_name, l.key_field, l.field_name, l.where, l.order));
		return result;
	}

	public int Count(string table_name, string key_field, string where)
	{
		DbConnection c = Open();
		try
		{
			DbCommand k = Command(c, null, Select(table_name, "COUNT(" + key_field + ")", where, string.Empty));
			return MyConvert.ToInt32(k.ExecuteScalar());
		}
		finally
		{
			c.Close();
		}
	}

	/// <summary>
	/// Sets the count of each CountItem and returns their sum.
	/// </summary>
	public int Count(ArrayList c_list)
	{
		int total = 0;
		foreach (CountItem i in c_list)
		{
			i.count = Count(i.table_name, i.key_field, i.where);
			total += i.count;
		}
		return total;
	}

	#endregion

	#region Helpers

	private DbConnection Open()
	{
		DbConnection c = factory.CreateConnection();
		c.ConnectionString = connect;
		c.Open();
		return c;
	}

	private DbCommand Command(DbConnection c, DbTransaction x, string sql)
	{
		DbCommand k = factory.CreateCommand();
		k.Connection  = c;
		k.Transaction = x;
		k.CommandText = Dates(sql);
		return k;
	}

	private void Execute(DbConnection c, string sql)
	{
		Command(c, null, sql).ExecuteNonQuery();
	}

	private static string Select(string table_name, string columns, string where, string order)
	{
		string sql = "SELECT " + columns + " FROM " + table_name;
		if (where != null && where.Trim().Length > 0) sql += " WHERE " + where;
		if (order != null && order.Trim().Length > 0) sql += " ORDER BY " + order;
		return sql;
	}

	private DataTable Fill(string sql)
	{
		DbConnection c = Open();
		try
		{
			DbDataAdapter a = factory.CreateDataAdapter();
			a.SelectCommand = Command(c, null, sql);
			DataTable table = new DataTable();
			a.Fill(table);
			return table;
		}
		finally
		{
			c.Close();
		}
	}

	private ArrayList Query(Table t, string columns, string where, string order)
	{
		DataTable table = Fill(Select(t.MyName, columns, where, order));
		ArrayList result = new ArrayList();
		for (int r = 0; r < table.Rows.Count; r++)
		{
			Table a_copy = t.Clone(false);
			a_copy.Read(table, r);
			result.Add(a_copy);
		}
		return result;
	}

	/// <summary>
	/// Reads the one row where the fragment holds (or, for a new record, checks that there is
	/// none and adds an empty row), lets the work change it, and stores the change unless the
	/// work answers with a Crash.
	/// </summary>
	private Crash Change(Table t, string where, bool is_new, ArrayList limit_list, RowWork work)
	{
		DbConnection c = Open();
		try
		{
			DbTransaction x = c.BeginTransaction();
			DbDataAdapter a = factory.CreateDataAdapter();
			a.SelectCommand = Command(c, x, "SELECT * FROM " + t.MyName + " WHERE " + where);
			a.MissingSchemaAction = MissingSchemaAction.AddWithKey;
			DbCommandBuilder b = factory.CreateCommandBuilder();
			b.DataAdapter    = a;
			b.ConflictOption = ConflictOption.OverwriteChanges;

			DataTable table = new DataTable(t.MyName);
			a.Fill(table);
			if (is_new)
			{
				if (table.Rows.Count != 0) throw new Exception("Library.Database - A record of \"" + t.MyName + "\" exists where " + where);
				// The new row is empty until the work fills it.
				foreach (DataColumn d in table.Columns) d.AllowDBNull = true;
				table.Rows.Add(table.NewRow());
			}
			else
			if (table.Rows.Count != 1) throw new Exception("Library.Database - " + table.Rows.Count.ToString() + " records of \"" + t.MyName + "\" where " + where);

			object [] before = table.Rows[0].ItemArray;
			Crash the_crash = work(table);
			if (the_crash != null)
			{
				x.Rollback();
				return the_crash;
			}

			if (table.Rows[0].RowState != DataRowState.Deleted)
			{
				foreach (DataColumn d in table.Columns)
				{
					if (!IsInternal(t, d.ColumnName) && !TableLimit.Allows(limit_list, d.ColumnName)) table.Rows[0][d] = before[d.Ordinal];
				}
			}
			a.UpdateCommand = b.GetUpdateCommand();
			a.InsertCommand = b.GetInsertCommand();
			a.DeleteCommand = b.GetDeleteCommand();
			a.UpdateCommand.Transaction = x;
			a.InsertCommand.Transaction = x;
			a.DeleteCommand.Transaction = x;
			a.Update(table);
			x.Commit();
			return null;
		}
		finally
		{
			c.Close();
		}
	}

	/// <summary>
	/// The names of the store's tables, keyed by their lower-case form.
	/// </summary>
	private Hashtable TableNames(DbConnection c)
	{
		Hashtable h = new Hashtable();
		DataTable s = c.GetSchema("Tables");
		foreach (DataRow r in s.Rows)
		{
			string n = MyConvert.ToString(r["TABLE_NAME"]);
			string k = s.Columns.Contains("TABLE_TYPE") ? MyConvert.ToString(r["TABLE_TYPE"]).ToUpper() : "TABLE";
			if (k.IndexOf("SYSTEM") != -1 || k.IndexOf("VIEW") != -1 || n.StartsWith("sqlite_")) continue;
			if (s.Columns.Contains("TABLE_SCHEMA") && kind == Kind.Postgres && MyConvert.ToString(r["TABLE_SCHEMA"]) != "public") continue;
			h[n.ToLower()] = n;
		}
		return h;
	}

	private DataTable ColumnSchema(DbConnection c, string table_name)
	{
		DbCommand k = Command(c, null, "SELECT * FROM " + table_name + " WHERE 1 = 0");
		using (DbDataReader d = k.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
		{
			return d.GetSchemaTable();
		}
	}

	private static bool HasColumn(DataTable s, string name)
	{
		foreach (DataRow r in s.Rows)
		{
			if (string.Compare(MyConvert.ToString(r["ColumnName"]), name, true) == 0) return true;
		}
		return false;
	}

	private static bool IsInternal(Table t, string name)
	{
		foreach (string n in t.Internal)
		{
			if (string.Compare(n, name, true) == 0) return true;
		}
		return false;
	}

	/// <summary>
	/// The field for a column, from its type in the reader's schema.
	/// </summary>
	private static Field FieldOf(string name, DataRow r)
	{
		Type y = r["DataType"] as Type;
		int size = MyConvert.ToInt32(r["ColumnSize"]);
		int precision = r.Table.Columns.Contains("NumericPrecision") ? MyConvert.ToInt32(r["NumericPrecision"]) : 0;
		int scale = r.Table.Columns.Contains("NumericScale") ? MyConvert.ToInt32(r["NumericScale"]) : 0;
		if (r.Table.Columns.Contains("IsAutoIncrement") && MyConvert.ToBoolean(r["IsAutoIncrement"])) return new FieldIdentity(name);
		if (y == typeof(bool)) return new FieldBoolean(name);
		if (y == typeof(DateTime)) return new FieldDateTime(name);
		if (y == typeof(decimal) || y == typeof(double) || y == typeof(float))
		{
			if (precision <= 0 || precision > 38) precision = 18;
			if (scale < 0 || scale > precision || scale == 255) scale = 2;
			return new FieldDecimal(name, precision, scale, 0m, 0m);
		}
		if (y == typeof(long) || y == typeof(int) || y == typeof(short) || y == typeof(byte)) return new FieldInteger(name, long.MinValue, long.MaxValue);
		if (size > 0 && size < 4000) return new FieldString(name, size);
		return new FieldText(name);
	}

	/// <summary>
	/// Writes the column types of the given SQL in the store's own words.
	/// </summary>
	private string Dialect(string sql)
	{
		switch (kind)
		{
			case Kind.Jet:
				return Regex.Replace(sql, @"\bINTEGER IDENTITY\b", "COUNTER", RegexOptions.IgnoreCase);
			case Kind.Sqlite:
				return Regex.Replace(sql, @"\bINTEGER IDENTITY\b", "INTEGER", RegexOptions.IgnoreCase);
			case Kind.Postgres:
				sql = Regex.Replace(sql, @"\bINTEGER IDENTITY\b", "BIGSERIAL", RegexOptions.IgnoreCase);
				sql = Regex.Replace(sql, @"\bINTEGER\b", "BIGINT", RegexOptions.IgnoreCase);
				sql = Regex.Replace(sql, @"\bNVARCHAR\b", "VARCHAR", RegexOptions.IgnoreCase);
				sql = Regex.Replace(sql, @"\bNTEXT\b", "TEXT", RegexOptions.IgnoreCase);
				sql = Regex.Replace(sql, @"\bDATETIME\b", "TIMESTAMP", RegexOptions.IgnoreCase);
				return Regex.Replace(sql, @"\bBIT\b", "BOOLEAN", RegexOptions.IgnoreCase);
		}
		return sql;
	}

	/// <summary>
	/// Writes each #yyyy-MM-dd# outside quotes as that midnight: for SQLite the text that
	/// Mono.Data.Sqlite stores for a DateTime (so text order is time order), for PostgreSQL a
	/// TIMESTAMP.
	/// </summary>
	private string Dates(string sql)
	{
		if (kind != Kind.Sqlite && kind != Kind.Postgres) return sql;
		return Regex.Replace(sql, @"'(?:[^']|'')*'|""[^""]*""|#(\d{4}-\d{2}-\d{2})#", delegate(Match m)
		{
			if (!m.Groups[1].Success) return m.Value;
			return kind == Kind.Sqlite ? "'" + m.Groups[1].Value + " 00:00:00'" : "TIMESTAMP '" + m.Groups[1].Value + "'";
		});
	}

	#endregion
}
}
