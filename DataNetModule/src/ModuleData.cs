/*
 * Wraps a TableBasic so modules can read and write its fields by name while reserved internal
 * fields, here only Extension, stay hidden from that access. The Markup getter serializes every
 * non-internal field into XML whose root element is the record's Type. The setter parses such XML
 * back into the table through XmlPull. Subclasses rebuild the table's schema with DataList:
 * internal fields first, then one field per descriptor. ModuleDataWrapper, made by FromTable, lets
 * an existing table be used through this API.
 */
using System;
using System.Xml;
using System.Collections;
using Library;

namespace DataNetModule 
{
public abstract class ModuleData
{
	/// <summary>
	/// Definitions of reserved fields. IsInternal matches their names case-insensitively, and
	/// DataList clones them into the table.
	/// </summary>
	protected ArrayList the_internal;
	protected TableBasic the_table;
	/// <summary>
	/// Set by SetField; nothing in this class clears it.
	/// </summary>
	protected bool is_dirty;

	public ModuleData()
	{
		the_internal = new ArrayList();
		the_internal.Add(new FieldString("Extension", 16));

		// Stays null until a subclass assigns a table; every property below dereferences it.
		the_table = null;
	}

	/// <summary>
	/// Returns the wrapped table object itself.
	/// </summary>
	public static explicit operator TableBasic(ModuleData d)
	{
		return d.the_table;
	}

 	public static ModuleData FromTable(TableBasic t)
	{
		return new ModuleDataWrapper(t);
	}

    /// <summary>
    /// Adds the Extension field, with the same length-16 definition the_internal uses, only when
    /// the table lacks it, so repeat calls change nothing.
    /// </summary>
    public static void NewInternals(TableBasic t)
    {
		if (!t.FieldTest("Extension"))
			t.FieldAdd(new FieldString("Extension", 16));
    }

	public string Table
	{
	get {
		return the_table.MyName;
	} // get

	} // property

	public string Extension
	{
	get {
		return the_table["Extension"].GetString();
	} // get

	} // property

	public string Type
	{
	get {
		return DataNetCommon.DataNetType.Join(this.Table, this.Extension);
	} // get

	} // property

	public string ID
	{
	get {
		return the_table.MyGuid;
	} // get

	} // property

	public bool IsDeleted
	{
	get {
		return the_table.IsDeleted;
	} // get

	} // property

	public long CRC
	{
	get {
		return the_table.MyCRC;
	} // get

	} // property

	public BasicLogBook Log
	{
	get {
		BasicLogBook l = new BasicLogBook(the_table.TheLogbook.MarkupOut());
		return l;
	} // get

	} // property

	/// <summary>
	/// For Type "X" with one string field Name = "Bob", this yields "&lt;X&gt;\t&lt;Name
	/// Data=\"Bob\"/&gt;\r\n&lt;/X&gt;". Null fields become empty elements, and text fields become
	/// an element body holding Base64.
	/// </summary>
	public string Markup
	{
	get {
		string s = String.Empty;

		s = s + "<" + this.Type + ">";

		for (int i = 0, e = the_table.FieldCount; i < e; i++) {

			Field f = the_table[i];
			if (this.IsInternal(f.MyName)) {
				continue;
			}

			if (f.MyData == null) {
				s = s + "\t<" + f.MyName + "/>\r\n";
				continue;
			}

			if (f is FieldText) {
				s = s + "\t<" + f.MyName + ">\r\n";
				// Base64 of the UTF-8 bytes means the text body needs no XML escaping and keeps
				// line breaks intact.
				s += System.Convert.ToBase64String((new System.Text.UTF8Encoding()).GetBytes(MyConvert.ToString(f.MyData)));
				s += "\r\n";
				s = s + "\t</" + f.MyName + ">\r\n";
			} else {
				s = s + "\t<" + f.MyName + " Data=\"" + MyXMLEscape.Out(MyConvert.ToString(f.MyData)) + "\"/>\r\n";
			}
		}

		s = s + "</" + this.Type + ">";

		return s;
	} // get
	set
	{
		try {
			XmlDocument x = new XmlDocument();
			// With no resolver, external DTDs or entities named in the markup are not fetched
			// while parsing.
			x.XmlResolver = null;
			x.LoadXml(value);

			// The indexer returns the first child element with exactly this name, so the root must
			// match Type, including its extension part.
			XmlElement root = x[this.Type];
			if (root != null) {
				the_table.XmlPull(root);
			} else {
				throw new Exception("Root \"" + this.Type + "\" not found");
			}
		}
		catch (Exception e) {
			// Every failure, including a missing root, is rethrown as one exception with the
			// original message in braces.
			throw new Exception("ModuleData.Markup - Cannot parse markup {" + e.Message + "}");
		}
	} // set

	} // property

	public bool IsDirty
	{
	get {
		return is_dirty;
	} // get

	} // property

	/// <summary>
	/// A record counts as new while its logbook has no entries.
	/// </summary>
	public bool IsNew
	{
	get {
		if (the_table.TheLogbook.EntryCount == 0) {
			return true;
		}
		return false;
	} // get

	} // property

	public object GetField(string name) 
	{
		return this.GetField(name, null);
	}
	/// <summary>
	/// When the stored value is null, returns def, or the field's Known value when def is also
	/// null. Reserved names and lookup failures are both rethrown with the "not found" message.
	/// </summary>
	public object GetField(string name, object def) 
	{
		object r = null;

		try {
			if (this.IsInternal(name)) {
				throw new Exception("Name \"" + name + "\" is reserved.");
			}

			Field f = the_table[name];
			r = f.MyData;

			if (r == null) {
				if (def == null) {
					def = f.Known;
				}

				r = def;
			}
		}
		catch (Exception e) {
			throw new Exception("ModuleData.GetField - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}");
		}

		return r;
	}
	/// <summary>
	/// Dispatches on the type's full name, so only the nine listed framework types work; any other
	/// type throws and is wrapped like a missing name.
	/// </summary>
	public object GetFieldAs(string name, Type type) 
	{
		object r = null;

		try {
			if (this.IsInternal(name)) {
				throw new Exception("Name \"" + name + "\" is reserved.");
			}

			Field f = the_table[name];

			switch (type.ToString()) {
				case "System.String":
					r = f.GetString();
					break;
				case "System.Int16":
					r = f.GetInt16();
					break;
				case "System.Int32":
					r = f.GetInt32();
					break;
				case "System.Int64":
					r = f.GetInt64();
					break;
				case "System.Single":
					r = f.GetSingle();
					break;
				case "System.Double":
					r = f.GetDouble();
					break;
				case "System.Decimal":
					r = f.GetDecimal();
					break;
				case "System.Boolean":
					r = f.GetBoolean();
					break;
				case "System.DateTime":
					r = f.GetDateTime();
					break;
				default:
					throw new Exception("ModuleData.GetFieldAs - Unknown type \"" + type.ToString() + "\"");
			} // switch
		}
		catch (Exception e) {
			throw new Exception("ModuleData.GetFieldAs - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}");
		}

		return r;
	}

	/// <summary>
	/// Any successful assignment marks the record dirty, even when the value is unchanged.
	/// </summary>
	public void SetField(string name, object data)
	{
		try {
			if (this.IsInternal(name)) {
				throw new Exception("Name \"" + name + "\" is reserved.");
			}

			Field f = the_table[name];
			f.MyData = data;
			is_dirty = true;
		}
		catch (Exception e) {
			throw new Exception("ModuleData.SetField - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}");
		}
	}

	/// <summary>
	/// Unlike the other accessors this never throws: reserved or absent names both give false.
	/// </summary>
	public bool IsValid(string name)
	{
		if (this.IsInternal(name)) {
			return false;
		}

		return the_table.FieldTest(name);
	}

	public bool IsNull(string name)
	{
		bool r = false;

		try {
			if (this.IsInternal(name)) {
				throw new Exception("Name \"" + name + "\" is reserved.");
			}

			Field f = the_table[name];

			if (f.MyData == null) {
				r = true;
			}
		}
		catch (Exception e) {
			throw new Exception("ModuleData.IsNull - Name \"" + name + "\" not found in table \"" + the_table.MyName + "\" {" + e.Message + "}");
		}

		return r;
	}

	protected bool IsInternal(string name)
	{
		bool r = false;

		foreach (Field x in the_internal) {
			if (String.Compare(name, x.MyName, true) == 0) {
				r = true;
				break;
			}
		}

		return r;
	}

	/// <summary>
	/// Clears every field, re-adds clones of the internal fields, then maps each descriptor to its
	/// field type in order. It throws on an unknown descriptor, a reserved name or a repeated name.
	/// Fields added before the failing entry stay in the table.
	/// </summary>
	protected void DataList(ArrayList data_list)
	{
		the_table.FieldClear();

		foreach (Field f in the_internal) {
			the_table.FieldAdd(f.Clone(false));
		}

		for (int i = 0, e = data_list.Count; i < e; i++) {
			Field f = null;

			object o = data_list[i];
			if (o is DataIdentity) {
				DataIdentity d = (DataIdentity)o;
				f = new FieldIdentity(d.Name);
			} else if (o is DataText) {
				DataText d = (DataText)o;
				f = new FieldText(d.Name);
			} else if (o is DataString) {
				DataString d = (DataString)o;
				f = new FieldString(d.Name, d.Length);
			} else if (o is DataInteger) {
				DataInteger d = (DataInteger)o;
				f = new FieldInteger(d.Name, d.Minimum, d.Maximum);
			} else if (o is DataDecimal) {
				DataDecimal d = (DataDecimal)o;
				f = new FieldDecimal(d.Name, d.Precision, d.Scale, d.Minimum, d.Maximum);
			} else if (o is DataDateTime) {
				DataDateTime d = (DataDateTime)o;
				f = new FieldDateTime(d.Name);
			} else if (o is DataBoolean) {
				DataBoolean d = (DataBoolean)o;
				f = new FieldBoolean(d.Name);
			} else {
				throw new Exception("Unknown data object {Index " + i.ToString() + "}");
			}

			if (this.IsInternal(f.MyName)) {
				throw new Exception("Name \"" + f.MyName + "\" is reserved.");
			}

			if (the_table.FieldTest(f.MyName)) {
				throw new Exception("Name \"" + f.MyName + "\" collision.");
			}

			the_table.FieldAdd(f);
		}
	}

} // class

/// <summary>
/// Exposes the wrapped table, and lets it be replaced, through TheTable.
/// </summary>
public class ModuleDataWrapper : ModuleData
{
	public ModuleDataWrapper(TableBasic t)
	{
		the_table = t;
	}

	public TableBasic TheTable
	{
	get {
		return the_table;
	} // get
	set
	{
		the_table = value;
	} // set

	} // property

} // class

} // namespace
