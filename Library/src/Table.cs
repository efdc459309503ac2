/*
 * A record type: a name and a list of fields, their markup (Whole: the values, Query: the
 * definitions) and their copy to and from a row of a DataTable. The row operations are virtual:
 * here they copy the fields, and a derived class (TableBasic) adds its own header columns, a
 * logbook and crash detection. The SQL properties give the pieces a Database builds its
 * statements from.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;

namespace Library
{
/// <summary>
/// An object that represents a table.
/// </summary>
public class Table
{
	/// <summary>
	/// The name of the table.
	/// </summary>
	protected string my_name;

	/// <summary>
	/// The fields of the table, in column order.
	/// </summary>
	protected ArrayList field_list;

	/// <summary>
	/// Any data the caller keeps with this object.
	/// </summary>
	public object Tag;

	public Table() : this(string.Empty)
	{
	}

	public Table(string my_name)
	{
		this.my_name = my_name;
		field_list   = new ArrayList();
		Tag          = null;
	}

	public string MyName
	{
		get
		{
			return my_name;
		}
	}

	/// <summary>
	/// The root element of a table's markup.
	/// </summary>
	public static string MarkupRoot
	{
		get
		{
			return "Table";
		}
	}

	/// <summary>
	/// A CRC32 checksum of the data of this table.
	/// </summary>
	public virtual Int64 MyCRC
	{
		get
		{
			return DataCRC();
		}
	}

	/// <summary>
	/// The start of the SQL statement that creates the table; a derived class adds its columns.
	/// </summary>
	public virtual string Schema
	{
		get
		{
			return "CREATE TABLE " + my_name;
		}
	}

	public virtual string PrimaryKey
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual string WhereNew
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual string WhereThis
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual string WhereAll
	{
		get
		{
			return string.Empty;
		}
	}

	public virtual string Defaults
	{
		get
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// The columns that the class manages itself rather than as fields.
	/// </summary>
	public virtual string [] Internal
	{
		get
		{
			return new string [0];
		}
	}

	#region Fields

	public int FieldCount
	{
		get
		{
			return field_list.Count;
		}
	}

	public Field this[int i]
	{
		get
		{
			return (Field)field_list[i];
		}
	}

	public Field this[string name]
	{
		get
		{
			return FieldGet(name);
		}
	}

	/// <summary>
	/// True if the table has a field of this name (compared ignoring case).
	/// </summary>
	public bool FieldTest(string name)
	{
		return FieldFind(name) != null;
	}

	public Field FieldGet(string name)
	{
		Field f = FieldFind(name);
		if (f == null) throw new Exception("Library.Table - Field \"" + name + "\" not found in table \"" + my_name + "\"");
		return f;
	}

	public void FieldAdd(Field f)
	{
		field_list.Add(f);
	}

	/// <summary>
	/// Adds a field from its definition element, as written by the Query markup.
	/// </summary>
	public void FieldAdd(MyXMLTagEmpty e)
	{
		field_list.Add(Field.FromMarkup(e));
	}

	public void FieldClear()
	{
		field_list.Clear();
	}

	private Field FieldFind(string name)
	{
		foreach (Field f in field_list)
		{
			if (string.Compare(f.MyName, name, true) == 0) return f;
		}
		return null;
	}

	/// <summary>
	/// Fills the supplied list with the fields of this table.
	/// </summary>
	public virtual void AllFields(ArrayList a)
	{
		a.AddRange(field_list);
	}

	#endregion

	#region Markup

	public virtual string MarkupOut(TableModeMarkup m)
	{
		return "<" + MarkupRoot + " Name=\"" + my_name + "\" >\r\n" + BaseMarkup(m) + "</" + MarkupRoot + ">\r\n";
	}

	/// <summary>
	/// The elements of the fields: their values (Whole) or their definitions (Query).
	/// </summary>
	public string BaseMarkup(TableModeMarkup m)
	{
		StringBuilder b = new StringBuilder();
		foreach (Field f in field_list)
		{
			if (m == TableModeMarkup.Query) b.Append("\t" + f.MarkupDefine() + "\r\n");
			else
			if (f.MyData == null) b.Append("\t<" + f.MyName + " />\r\n");
			else
			if (f is FieldText && f.GetString().Length > 0)
			{
				// Text goes as base64 of its UTF-8 in the element content.
				b.Append("\t<" + f.MyName + ">\r\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(f.GetString())) + "\r\n\t</" + f.MyName + ">\r\n");
			}
			else b.Append("\t<" + f.MyName + " Data=\"" + MyXMLEscape.Out(MyConvert.ToString(f.MyData)) + "\" />\r\n");
		}
		return b.ToString();
	}

	public virtual void MarkupIn(TableModeMarkup m, string t)
	{
		XmlDocument d = new XmlDocument();
		d.LoadXml(t);
		XmlElement e = d.DocumentElement;
		if (my_name.Length == 0) my_name = e.GetAttribute("Name");
		if (m != TableModeMarkup.Query)
		{
			XmlPull(e);
			return;
		}
		FieldClear();
		foreach (XmlNode n in e.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;
			MyXMLAttList l = new MyXMLAttList();
			foreach (XmlAttribute a in n.Attributes) l.Add(new MyXMLAtt(a.Name, a.Value));
			FieldAdd(new MyXMLTagEmpty(n.Name, l, null));
		}
	}

	/// <summary>
	/// Sets the fields named by the child elements: from a Data attribute, or for text from the
	/// base64 content; an element with neither clears the field. Other elements are ignored.
	/// </summary>
	public void XmlPull(XmlElement e_root)
	{
		foreach (XmlNode n in e_root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element || !FieldTest(n.Name)) continue;
			XmlElement e = (XmlElement)n;
			Field f = FieldGet(e.Name);
			string s = e.InnerText.Trim();
			if (e.HasAttribute("Data")) f.MyData = e.GetAttribute("Data");
			else
			if (s.Length == 0)          f.MyData = null;
			else
			if (f is FieldText)         f.MyData = Encoding.UTF8.GetString(Convert.FromBase64String(s));
			else                        f.MyData = s;
		}
	}

	#endregion

	#region Copies

	public virtual Table Clone(bool has_data)
	{
		Table the_copy = new Table(my_name);
		DataClone(the_copy, has_data);
		return the_copy;
	}

	/// <summary>
	/// Gives the copy its own copies of the fields of this table.
	/// </summary>
	protected void DataClone(Table the_copy, bool has_data)
	{
		the_copy.field_list = new ArrayList();
		foreach (Field f in field_list) the_copy.field_list.Add(f.Clone(has_data));
	}

	/// <summary>
	/// Clears the values of the fields.
	/// </summary>
	public virtual void New()
	{
		foreach (Field f in field_list) f.MyData = null;
	}

	/// <summary>
	/// A CRC32 checksum of the field values.
	/// </summary>
	public Int64 DataCRC()
	{
		return GetCRC32(BaseMarkup(TableModeMarkup.Whole));
	}

	/// <summary>
	/// The CRC32 of the UTF-8 bytes of a string.
	/// </summary>
	public static Int64 GetCRC32(string s)
	{
		return (Int64)System.IO.Hashing.Crc32.HashToUInt32(Encoding.UTF8.GetBytes(s == null ? string.Empty : s));
	}

	#endregion

	#region Rows

	/// <summary>
	/// Copies the row's columns into the fields of the same name.
	/// </summary>
	protected void DataIn(DataTable table, int r)
	{
		foreach (Field f in field_list)
		{
			if (table.Columns.Contains(f.MyName)) f.MyData = table.Rows[r][f.MyName];
		}
	}

	/// <summary>
	/// Copies the fields into the row's columns of the same name.
	/// </summary>
	protected void DataOut(DataTable table, int r)
	{
		foreach (Field f in field_list)
		{
			if (table.Columns.Contains(f.MyName)) table.Rows[r][f.MyName] = (f.MyData == null) ? DBNull.Value : f.MyData;
		}
	}

	/// <summary>
	/// Copies the fields into the row, returning true if any column changed.
	/// </summary>
	protected bool DataCache(DataTable table, int r)
	{
		bool result = false;
		foreach (Field f in field_list)
		{
			if (!table.Columns.Contains(f.MyName)) continue;
			object o = table.Rows[r][f.MyName];
			Field x = f.Clone(false);
			x.MyData = o;
			if (MyConvert.ToString(x.MyData) != MyConvert.ToString(f.MyData) || (o is DBNull) != (f.MyData == null))
			{
				table.Rows[r][f.MyName] = (f.MyData == null) ? DBNull.Value : f.MyData;
				result = true;
			}
		}
		return result;
	}

	public virtual void Insert(DataTable table, int r, object context)
	{
		DataOut(table, r);
	}

	public virtual Crash Delete(DataTable table, int r, object context, Int64 crc_replace)
	{
		table.Rows[r].Delete();
		return null;
	}

	public virtual Crash Undelete(DataTable table, int r, object context, Int64 crc_replace)
	{
		return null;
	}

	public virtual void Read(DataTable table, int r)
	{
		DataIn(table, r);
	}

	public virtual Crash Write(DataTable table, int r, object context, Int64 crc_replace)
	{
		DataOut(table, r);
		return null;
	}

	public virtual Crash Update(DataTable table, int r, object context, Int64 crc_replace)
	{
		DataOut(table, r);
		return null;
	}

	public virtual void Log(DataTable table, int r, object context)
	{
	}

	public virtual bool CacheIn(DataTable table, int r)
	{
		return DataCache(table, r);
	}

	public virtual bool CacheOut(DataTable table, int r)
	{
		return false;
	}

	public virtual Crash Sync(DataTable table, int r)
	{
		return null;
	}

	public virtual Crash Copy(DataTable table, int r, Int64 crc_replace)
	{
		DataOut(table, r);
		return null;
	}

	#endregion
}
}
