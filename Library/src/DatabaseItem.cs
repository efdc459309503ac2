/*
 * The requests of a Database's lists: QueryItem (records of a table), ListItem (a key and some
 * columns as "key\tf1\t..." strings), CountItem (a count of rows), each with a where and order
 * fragment written as SQL by the caller; TableLimit names a field that a write is limited to.
 * Their markup is what DatabaseService sends and BasicRootQuery saves.
 */
using System;
using System.Collections;

namespace Library
{
/// <summary>
/// A query for the records of one table.
/// </summary>
public class QueryItem
{
	public Table t;
	public string where;
	public string order;
	/// <summary>
	/// Fields that are not read (left null), e.g. large text.
	/// </summary>
	public string [] exclude;

	public QueryItem(Table t, string where) : this(t, where, string.Empty, new string [0])
	{
	}

	public QueryItem(Table t, string where, string order) : this(t, where, order, new string [0])
	{
	}

	public QueryItem(Table t, string where, string order, string [] exclude)
	{
		this.t       = t;
		this.where   = where;
		this.order   = order;
		this.exclude = exclude;
	}

	public string MarkupOut()
	{
		return "<QueryItem Table=\"" + MyXMLEscape.Out(t.MyName) + "\" Where=\"" + MyXMLEscape.Out(where)
			+ "\" Order=\"" + MyXMLEscape.Out(order) + "\" Exclude=\"" + MyXMLEscape.Out(string.Join(",", exclude)) + "\" />";
	}
}

/// <summary>
/// A list of a key and some columns of one table.
/// </summary>
public class ListItem
{
	public string table_name;
	public string key_field;
	public string [] field_name;
	public string where;
	public string order;

	public ListItem(string table_name, string key_field, string [] field_name, string where, string order)
	{
		this.table_name = table_name;
		this.key_field  = key_field;
		this.field_name = field_name;
		this.where      = where;
		this.order      = order;
	}

	public string MarkupOut()
	{
		return "<ListItem Table=\"" + MyXMLEscape.Out(table_name) + "\" Key=\"" + MyXMLEscape.Out(key_field)
			+ "\" Field=\"" + MyXMLEscape.Out(string.Join(",", field_name)) + "\" Where=\"" + MyXMLEscape.Out(where)
			+ "\" Order=\"" + MyXMLEscape.Out(order) + "\" />";
	}
}

/// <summary>
/// A count of the rows of one table; count is set by the Database.
/// </summary>
public class CountItem
{
	public string table_name;
	public string key_field;
	public string where;
	public int count;

	public CountItem(string table_name, string key_field, string where)
	{
		this.table_name = table_name;
		this.key_field  = key_field;
		this.where      = where;
		this.count      = -1;
	}
}

/// <summary>
/// A field that a write is limited to: with a limit list, the other fields of the row keep their
/// stored values.
/// </summary>
public class TableLimit
{
	public string field_name;

	public TableLimit(string field_name)
	{
		this.field_name = field_name;
	}

	public static bool Allows(ArrayList limit_list, string name)
	{
		if (limit_list == null || limit_list.Count == 0) return true;
		foreach (TableLimit l in limit_list)
		{
			if (string.Compare(l.field_name, name, true) == 0) return true;
		}
		return false;
	}

	public static string ListOut(ArrayList limit_list)
	{
		string t = "<Limit>";
		foreach (TableLimit l in limit_list) t += "<Field Name=\"" + MyXMLEscape.Out(l.field_name) + "\" />";
		return t + "</Limit>";
	}
}

/// <summary>
/// Quotes a value for a literal in a where fragment.
/// </summary>
public class SQLEscape
{
	public static string Out(string s)
	{
		return (s == null) ? string.Empty : s.Replace("'", "''");
	}
}

/// <summary>
/// Where fragments for common searches.
/// </summary>
public class SQLWhere
{
	/// <summary>
	/// Matches people whose names start with the given parts; empty parts match any name.
	/// </summary>
	public static string Name(string n_first, string n_middle, string n_last)
	{
		string w = string.Empty;
		string [] v = {n_first, n_middle, n_last};
		string [] c = {"NameFirst", "NameMiddle", "NameLast"};
		for (int i = 0; i < 3; i++)
		{
			if (v[i] == null || v[i].Trim().Length == 0) continue;
			if (w.Length > 0) w += " AND ";
			w += c[i] + " LIKE '" + SQLEscape.Out(v[i].Trim()) + "%'";
		}
		return w;
	}
}
}
