/*
 * Maps one record onto a DataTable row and onto xml markup: a GUID key, a parent link, a
 * soft-delete flag and a logbook, with the remaining fields handled by the base Table. Delete,
 * Undelete, Write, Update and Copy first use CrashTest to compare the in-memory logbook with the
 * one stored in the row by CRC32. On a mismatch the row is left alone, and a CrashBasic tagged
 * with the attempted action and signature is returned. Otherwise the logged operations append a
 * dated entry built from the ContextBasic, refresh the logbook's DataCRC and write the row.
 * MarkupIn drives MarkupItem as a parser callback, and a MarkupState tracks how deep the parser
 * is.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.CompilerServices;

namespace Library
{
/// <summary>
/// An object that represents a table.
/// </summary>
public class TableBasic : Table
{

#region {Event} TableBasic

/// <summary>
/// Identifies the handler responding to object events.
/// </summary>
public event TableBasicEventRead EventRead;

#endregion

#region {Fields} TableBasic

/// <summary>
/// Uniquely identifies an instance of this class.
/// </summary>
protected string my_guid;

/// <summary>
/// The name of the table associated with this object.
/// </summary>
protected string parent_table;

/// <summary>
/// The my_guid value of the associated object.
/// </summary>
protected string parent_guid;

/// <summary>
/// Indicates that this item has been deleted for subsequent garbage collection.
/// </summary>
protected bool is_deleted;

/// <summary>
/// Contains a chronology of this objects entire life.
/// </summary>
protected BasicLogBook the_logbook;

#endregion

#region {MarkupState} TableBasic

/// <summary>
/// Stores state information for markup methods.
/// </summary>
protected class MarkupState
{
	/// <summary>
	/// Expected root element name, compared ignoring case.
	/// </summary>
	public string root;
	public TableModeMarkup mode;
	/// <summary>
	/// Set once the root start tag is seen; before that, every item except a start tag is ignored.
	/// </summary>
	public bool open;
	/// <summary>
	/// Set while inside the TheLogbook element.
	/// </summary>
	public bool log;
	/// <summary>
	/// Set while inside any other child element, known or not.
	/// </summary>
	public bool text;
	/// <summary>
	/// Name of the FieldText field whose base64 content is expected next; empty otherwise.
	/// </summary>
	public string name;

	public MarkupState(string r, TableModeMarkup m)
	{
		root   = r;
		mode   = m;
		open   = false;
		log    = false;
		text   = false;
		name   = string.Empty;
	}
}

#endregion

#region {Construction} TableBasic

/// <summary>
/// Initializes a new instance with no data.
/// </summary>
public TableBasic()
{
	my_guid              = string.Empty;
	parent_table         = string.Empty;
	parent_guid          = string.Empty;
	is_deleted           = false;
	the_logbook          = new BasicLogBook();
}

/// <summary>
/// Initializes a new instance of this class with the specified name.
/// </summary>
public TableBasic(string my_name) : base(my_name)
{
	my_guid              = string.Empty;
	parent_table         = string.Empty;
	parent_guid          = string.Empty;
	is_deleted           = false;
	the_logbook          = new BasicLogBook();
}

#endregion

#region {Properties} TableBasic

/// <summary>
/// Contains a CRC32 checksum calculated from the logbook of this table.
/// </summary>
public override Int64 MyCRC
{
	get
	{
		// Computed from the logbook markup, not from the field values, so it changes whenever an
		// entry is added.
		return GetCRC32(the_logbook.MarkupOut());
	}
}

/// <summary>
/// A character string containing SQL statements that define the schema for the table.
/// </summary>
public override string Schema
{
	get
	{
		// Columns appended to the base schema. The Logbook column holds the serialized logbook
		// that CrashTest compares.
		return base.Schema +
		" ( " +
		"MyGuid       NVARCHAR(36) PRIMARY KEY" + ", " +
		"ParentTable  NVARCHAR(20)"             + ", " +
		"ParentGuid   NVARCHAR(36)"             + ", " +
		"IsDeleted    INTEGER     "             + ", "
		// Required for crash detection
		+ "Logbook      NTEXT"       +
		" )";
	}
}

/// <summary>
/// The name of the field that is the primary key for this table.
/// </summary>
public override string PrimaryKey
{
	get
	{
		return "MyGuid";
	}
}

/// <summary>
/// The where parameter of an SQL statement used to insert this object into a table.
/// </summary>
public override string WhereNew
{
	get
	{
		// SqlQuote doubles quotes, so a key O'x is written as 'O''x'.
		return "MyGuid = '" + SqlQuote(my_guid) + "'";
	}
}

/// <summary>
/// The where parameter of an SQL statement used to search for this object within a table.
/// </summary>
public override string WhereThis
{
	get
	{
		return "MyGuid = '" + SqlQuote(my_guid) + "'";
	}
}

/// <summary>
/// The where parameter of an SQL statement used to search for all objects of this class within a table.
/// </summary>
public override string WhereAll
{
	get
	{
		// HeadOut writes IsDeleted as 1 or 0, so this leaves soft-deleted rows out of full-table
		// selections.
		return "IsDeleted = 0";
	}
}

/// <summary>
/// The name-value pairs used as DEFAULT in the schema for this object.
/// </summary>
public override string Defaults
{
	get
	{
		return "(MyGuid) VALUES ('" + SqlQuote(my_guid) + "')";
	}
}

/// <summary>
/// An array of readonly field names.
/// </summary>
public override string [] Internal
{
	get
	{
		// The header columns that this class manages itself.
		string [] result =
		{
			"MyGuid",
			"ParentTable",
			"ParentGuid",
			"IsDeleted",
			"Logbook",
		};

		return result;
	}
}

#endregion

#region {Properties(MyData)} BasicTable

/// <summary>
/// Uniquely identifies an item.  The value of this field is never edited by its containing object.
/// </summary>
public string MyGuid
{
	set
	{
		my_guid = value;
	}
	get
	{
		return my_guid;
	}
}

/// <summary>
/// Identifies the item which is the  table associated with this object.
/// </summary>
public string ParentTable
{
	set
	{
		parent_table = value;
	}
	get
	{
		return parent_table;
	}
}

/// <summary>
/// Associates this object with some other object.
/// </summary>
public string ParentGuid
{
	set
	{
		parent_guid = value;
	}
	get
	{
		return parent_guid;
	}
}

/// <summary>
/// Indicates that this record has been marked for subsequent garbage collection.
/// </summary>
public bool IsDeleted
{
	set
	{
		is_deleted = value;
	}
	get
	{
		return is_deleted;
	}
}

/// <summary>
/// A sequential list of the actions performed on this item.
/// </summary>
public BasicLogBook TheLogbook
{
	get
	{
		return the_logbook;
	}
}

#endregion

#region {Methods} TableBasic

/// <summary>
/// Fills the supplied field data list with all fields and values of this class.
/// </summary>
public override void AllFields(ArrayList a)
{
	// Header fields come before the base fields; 36 characters is the length of a GUID in the "D"
	// format that New produces.
	a.Add(new FieldString ("MyGuid",      36));
	a.Add(new FieldString ("ParentTable", 20));
	a.Add(new FieldString ("ParentGuid",  36));
	a.Add(new FieldInteger("IsDeleted",    0,  1));
	// Required for crash detection
	a.Add(new FieldText   ("Logbook"));

	base.AllFields(a);
}

/// <summary>
/// Returns this object serialized as an xml formatted string.
/// </summary>
public override string MarkupOut(TableModeMarkup m)
{
	return MarkupOut(m, string.Empty);
}

/// <summary>
/// Returns this object serialized as an xml formatted string.
/// </summary>
public string MarkupOut(TableModeMarkup m, string attrib)
{
	string the_markup = string.Empty;
	string local_tag = string.Empty;
	// The Tag attribute is written only when Tag is a string, and it is escaped; the name and
	// attrib are inserted as given.
	if (Tag is string) local_tag = " Tag=\"" + MyXMLEscape.Out((string)Tag) + "\" ";
	the_markup += "<" + MarkupRoot + " Name=\""  + my_name + "\" "
		+ local_tag
		+ attrib + " >" + "\r\n";

	switch (m)
	{
		// Whole writes the header values and the nested logbook before the base markup; Query
		// writes no header elements.
		case TableModeMarkup.Whole:
		{
			// Required for crash detection
			the_markup += "\t" + "<MyGuid Data=\"" + MyXMLEscape.Out(my_guid)       + "\"/>" + "\r\n";
			the_markup += "\t" + "<ParentTable Data=\"" + MyXMLEscape.Out(parent_table)  + "\"/>" + "\r\n";
			the_markup += "\t" + "<ParentGuid Data=\"" + MyXMLEscape.Out(parent_guid)   + "\"/>" + "\r\n";
			the_markup += "\t" + "<IsDeleted Data=\"" + MyConvert.ToString(is_deleted) + "\"/>" + "\r\n";
			the_markup += "\t" + "<TheLogbook>" + "\r\n" + the_logbook.MarkupOut() +  "\t" + "</TheLogbook>" + "\r\n";

			break;
		}
		case TableModeMarkup.Query:
		{
			break;
		}
	}

	the_markup += BaseMarkup(m);

	the_markup += "</" + MarkupRoot + ">" + "\r\n";

	return the_markup;
}

/// <summary>
/// Handles one item from the parser. Before the root is open, only the root start tag is accepted.
/// Inside the root, Whole mode reads header and field elements one level deep. Query mode accepts
/// only empty elements, each of which declares a new field.
/// </summary>
private void MarkupItem(object user, object item)
{
	MarkupState state = (MarkupState)user;

	if (state.open)
	{
		if (item is MyXMLTagStart)
		{
			MyXMLTagStart a_tag = (MyXMLTagStart)item;

			string id = a_tag.name;

			switch (state.mode)
			{
				case TableModeMarkup.Whole:
				{
					switch (id)
					{
						// Required for crash detection
						case "TheLogbook":
						{
							// Child elements do not nest: a start tag inside another child throws.
							if (state.log || state.text) throw new Exception("Library.TableBasic - Markup error {Unexpected element}");
							else
							{
								// The logbook reads its own content from this tag, and the
								// following stop tag clears state.log.
								the_logbook.MarkupIn(a_tag.parent);

								state.log = true;

								return;
							}
						}
						default:
						{
							if (state.log || state.text) throw new Exception("Library.TableBasic - Markup error {Unexpected element}");
							else
							{
								// Set even for unknown names, so their content and stop tag are
								// consumed without effect.
								state.text = true;
								state.name = string.Empty;

								if (FieldTest(id))
								{
									Field a_field = FieldGet(id);

									MyXMLAtt an_att = a_tag.list.Find("Data");
									// A missing Data attribute stores null in the field.
									if (an_att == null) a_field.MyData = null;
									else                a_field.MyData = an_att.data;

									// A FieldText takes its value from the element content
									// instead, so its name is remembered for the content item.
									if (a_field is FieldText)
									{
										state.name = id;

										return;
									}
								}
							}

							break;
						}
					}
					break;
				}
				case TableModeMarkup.Query:
				{
					// Query markup allows only empty elements inside the root.
					throw new Exception("Library.TableBasic - Markup error {Unexpected element \"" + id + "\"}");
				}
			}
			return;
		}

		if (item is MyXMLTagEmpty)
		{
			MyXMLTagEmpty an_empty = (MyXMLTagEmpty)item;

			string the_key = an_empty.name;

			switch (state.mode)
			{
				case TableModeMarkup.Whole:
				{
					if (state.log || state.text) throw new Exception("Library.TableBasic - Markup error {Unexpected element \"" + the_key + "\"}");

					switch (the_key)
					{
						// Required for crash detection
						case "MyGuid":
						{
							// Header values default to empty, or to false for IsDeleted, when Data
							// is absent.
							my_guid = an_empty.list.Get("Data", string.Empty, "String").GetString();
							return;
						}
						case "ParentTable":
						{
							parent_table = an_empty.list.Get("Data", string.Empty, "String").GetString();
							return;
						}
						case "ParentGuid":
						{
							parent_guid = an_empty.list.Get("Data", string.Empty, "String").GetString();
							return;
						}
						case "IsDeleted":
						{
							is_deleted = an_empty.list.Get("Data", "False", "Boolean").GetBoolean();
							return;
						}
					}

					// Other known fields take Data, or null when it is absent; unknown names are
					// ignored.
					if (FieldTest(the_key))
					{
						Field a_field = FieldGet(the_key);

						MyXMLAtt an_att = an_empty.list.Find("Data");
						if (an_att == null) a_field.MyData = null;
						else                a_field.MyData = an_att.data;
					}

					break;
				}
				case TableModeMarkup.Query:
				{
					// MarkupIn has cleared the field list, so a repeated name within one markup
					// throws.
					if (FieldTest(the_key)) throw new Exception("Library.TableBasic - Markup error {Duplicate field name \"" + the_key + "\"}");
					else FieldAdd(an_empty);

					break;
				}
			}
			return;
		}

		if (item is MyXMLContent)
		{

			MyXMLContent a_content = (MyXMLContent)item;

			if (state.text)
			{
				// The content is base64 of UTF-8 text. It is dropped for unknown or non-text
				// elements, and content outside any child throws.
				if (state.name.Length > 0) FieldGet(state.name).MyData = new System.Text.UTF8Encoding().GetString(Convert.FromBase64String(a_content.text));
			}
			else throw new Exception("Library.TableBasic - Markup error {Unexpected content}");

			return;
		}

		if (item is MyXMLTagStop)
		{
			switch (state.mode)
			{
				case TableModeMarkup.Whole:
				{
					// A stop tag closes the innermost open level: first a child, then the logbook,
					// then the root.
					if (state.text) state.text = false;
					else
					if (state.log)  state.log  = false;
					else            state.open = false;

					break;
				}
				case TableModeMarkup.Query:
				{
					// Query has no child levels, so any stop tag closes the root.
					state.open = false;
					break;
				}
			}
			return;
		}

        return;
    }

    if (item is MyXMLTagStart)
    {
		MyXMLTagStart a_tag = (MyXMLTagStart)item;

		string id = a_tag.name;

		// A name already set on this object is kept, while Tag is replaced whenever the attribute
		// is present.
		if (string.Compare(id, state.root, true) == 0)
		{
			MyXMLAtt an_att = a_tag.list.Find("Name");
			if (an_att != null)
			if (my_name.Length == 0) my_name = an_att.GetString();

			an_att = a_tag.list.Find("Tag");
			if (an_att != null) this.Tag = an_att.GetString();

			state.open = true;

			return;
		}
		// Any other start tag before the root throws.
		throw new Exception("Library.TableBasic - Markup error {Invalid root \"" + id + "\" (expected \"" + state.root + "\")}");
    }
}

/// <summary>
/// Reads an object from xml format.
/// </summary>
public override void MarkupIn(TableModeMarkup m, string t)
{
	switch (m)
	{
		case TableModeMarkup.Query:
		{
			// Query markup defines the field list from scratch.
			FieldClear();

			break;
		}
	}

	MyXML a = new MyXML();
	a.FileText(t);
	a.Parse(new EventMyXMLItem(MarkupItem), new MarkupState(MarkupRoot, m));

	// Handlers are notified only after the whole markup has been applied.
	if (EventRead != null) EventRead(this);
}

/// <summary>
/// Returns a new object containing a copy of this objects data.
/// </summary>
public override Table Clone(bool has_data)
{
	// The copy keeps the same name. With has_data false, its header is empty and its logbook is
	// new.
	TableBasic the_copy = new TableBasic(my_name);

	if (has_data)
	{
		the_copy.my_guid          = string.Copy(my_guid);
		the_copy.parent_table     = string.Copy(parent_table);
		the_copy.parent_guid      = string.Copy(parent_guid);
		the_copy.is_deleted       = is_deleted;
		// The logbook is copied through its markup, so the copy gets its own BasicLogBook instead
		// of sharing this one.
		the_copy.the_logbook.MarkupIn(the_logbook.MarkupOut());
	}

	DataClone(the_copy, has_data);

	// The copy shares the same handlers, so they also see reads on the copy.
	the_copy.EventRead        = EventRead;

	return the_copy;
}

/// <summary>
/// Resets the data in this object as it was when instantiated.
/// </summary>
public override void New()
{
	// Required for crash detection
	my_guid              = Guid.NewGuid().ToString("D");
	parent_table         = string.Empty;
	parent_guid          = string.Empty;
	is_deleted           = false;
	// Clearing the logbook makes this a record with no history; Insert then adds its first entry.
	the_logbook.EntryClear();
}

/// <summary>
/// Inserts a row containing the data from this object into row "r" of a Dataset. Specify -1 to append a row.
/// </summary>
public override void Insert(DataTable table, int r, object context)
{
	// Insert makes no crash test, so the row at r is written as is. The entry and DataCRC are set
	// before HeadOut so the stored logbook includes them.
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Insert - Invalid context");

	BasicLogEntry an_entry = new BasicLogEntry(MyConvert.ToString(DateTime.Now), "Insert", (ContextBasic)context);
	the_logbook.EntryAdd(an_entry);

	// Required for crash detection
	the_logbook.DataCRC = DataCRC();

	HeadOut(table, r);
	DataOut(table, r);
}

/// <summary>
/// Deletes a row at index "r" of a DataTable.
/// </summary>
public override Crash Delete(DataTable table, int r, object context, Int64 crc_replace)
{
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Delete - Invalid context");

	// Required for crash detection
	CrashBasic the_crash   = CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), crc_replace);

	if (the_crash == null)
	{
		// The flag and the log change only after the test passes; on a crash this object is left
		// as it was.
		is_deleted = true;

		BasicLogEntry an_entry = new BasicLogEntry(MyConvert.ToString(DateTime.Now), "Delete", (ContextBasic)context);
		the_logbook.EntryAdd(an_entry);

		// Required for crash detection
		the_logbook.DataCRC = DataCRC();

		HeadOut(table, r);
		DataOut(table, r);
	}
	else
	{
		// The crash records what was attempted and by whom, here "Delete" with the context's
		// signature; the row is not touched.
		the_crash.p_action    = "Delete";
		the_crash.p_signature = ((ContextBasic)context).the_signature;
	}

	return the_crash;
}

/// <summary>
/// Restores a row at index "r" of a DataTable that has previously been deleted.
/// </summary>
public override Crash Undelete(DataTable table, int r, object context, Int64 crc_replace)
{
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Undelete - Invalid context");

	// Required for crash detection
	CrashBasic the_crash   = CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), crc_replace);

	if (the_crash == null)
	{
		// Mirrors Delete: only a passing test clears the flag and adds the "Undelete" entry.
		is_deleted = false;

		BasicLogEntry an_entry = new BasicLogEntry(MyConvert.ToString(DateTime.Now), "Undelete", (ContextBasic)context);
		the_logbook.EntryAdd(an_entry);

		// Required for crash detection
		the_logbook.DataCRC = DataCRC();

		HeadOut(table, r);
		DataOut(table, r);
	}
	else
	{
		the_crash.p_action    = "Undelete";
		the_crash.p_signature = ((ContextBasic)context).the_signature;
	}

	return the_crash;
}

/// <summary>
/// Extracts the data from row "r" of a Dataset as an object.
/// </summary>
public override void Read(DataTable table, int r)
{
	// Replaces every header value, including the logbook, with the row's values, then notifies
	// EventRead handlers.
	HeadIn(table, r);
	DataIn(table, r);

	if (EventRead != null) EventRead(this);
}

/// <summary>
/// Update WhereThis of the database with the values in this object.
/// </summary>
public override Crash Write(DataTable table, int r, object context, Int64 crc_replace)
{
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Write - Invalid context");

	// Required for crash detection
	CrashBasic the_crash   = CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), crc_replace);

	if (the_crash == null)
	{
		// Write changes no header value itself; it only logs and rewrites the row.
		BasicLogEntry an_entry = new BasicLogEntry(MyConvert.ToString(DateTime.Now), "Write", (ContextBasic)context);
		the_logbook.EntryAdd(an_entry);

		// Required for crash detection
		the_logbook.DataCRC = DataCRC();

		HeadOut(table, r);
		DataOut(table, r);
	}
	else
	{
		the_crash.p_action    = "Write";
		the_crash.p_signature = ((ContextBasic)context).the_signature;
	}

	return the_crash;
}

/// <summary>
/// Update(an_object) in the database with this object.
/// </summary>
public override Crash Update(DataTable table, int r, object context, Int64 crc_replace)
{
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Update - Invalid context");

	// Required for crash detection
	CrashBasic the_crash   = CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), crc_replace);

	// Unlike Write, Update adds no log entry; it only refreshes DataCRC before rewriting the row.
	if (the_crash == null)
	{
		// Required for crash detection
		the_logbook.DataCRC = DataCRC();

		HeadOut(table, r);
		DataOut(table, r);
	}
	else
	{
		the_crash.p_action    = "Update";
		the_crash.p_signature = ((ContextBasic)context).the_signature;
	}

	return the_crash;
}

/// <summary>
/// Write a log-only entry for this object.
/// </summary>
public override void Log(DataTable table, int r, object context)
{
	if (!(context is ContextBasic)) throw new Exception("Library.TableBasic.Log - Invalid context");

	// The object is first reloaded from the row, which drops any unsaved in-memory changes. Only
	// the Logbook column is then rewritten, with no crash test.
	HeadIn(table, r);
	DataIn(table, r);

	BasicLogEntry an_entry = new BasicLogEntry(MyConvert.ToString(DateTime.Now), "Log", (ContextBasic)context);
	the_logbook.EntryAdd(an_entry);

	table.Rows[r]["Logbook"] = the_logbook.ToString();
}

/// <summary>
/// Copy this objects fields into a table, returning true if any item changed.
/// </summary>
public override bool CacheIn(DataTable table, int r)
{
	bool result = false;

	object o;
	string s;
	Int64  l;

	// A cell that holds DBNull or a value of another type counts as changed and is overwritten.
	o = table.Rows[r]["MyGuid"];      if (!(o is string) || ((string)o != my_guid)) {table.Rows[r]["MyGuid"]     = my_guid;      result = true;}
	o = table.Rows[r]["ParentTable"]; if (!(o is string) || ((string)o != parent_table)) {table.Rows[r]["ParentTable"] = parent_table; result = true;}
	o = table.Rows[r]["ParentGuid"];  if (!(o is string) || ((string)o != parent_guid)) {table.Rows[r]["ParentGuid"]  = parent_guid;  result = true;}

	// IsDeleted counts as unchanged only when it holds an Int64 equal to 1 or 0 as expected.
	l = (is_deleted)  ? 1 : 0; o = table.Rows[r]["IsDeleted"];  if (!(o is Int64) || ((Int64)o != l)) {table.Rows[r]["IsDeleted"] = l; result = true;}

	// Required for crash detection
	s = the_logbook.ToString(); o = table.Rows[r]["Logbook"]; if (!(o is string) || ((string)o != s)) {table.Rows[r]["Logbook"] = s; result = true;}

	// The base fields are compared after the header, and any change there also makes the result
	// true.
	if (DataCache(table, r)) result = true;

	return result;
}

/// <summary>
/// Clears the parent fields of row "r" of a table, returning true if any item changed.
/// </summary>
public override bool CacheOut(DataTable table, int r)
{
	bool result = false;

	// Returns true only if at least one parent column was not already DBNull.
	if (table.Rows[r]["ParentTable"] != DBNull.Value) {table.Rows[r]["ParentTable"] = DBNull.Value; result = true;}
	if (table.Rows[r]["ParentGuid"]  != DBNull.Value) {table.Rows[r]["ParentGuid"]  = DBNull.Value; result = true;}

	return result;
}

/// <summary>
/// Determine the synchronization state between this object and the specified object.
/// </summary>
public override Crash Sync(DataTable table, int r)
{
	// Compares without writing anything. With crc_replace 0, a replaceable crash is dropped only
	// when the row log's checksum is 0.
	return CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), 0);
}

/// <summary>
/// Copy an existing row in a Database.  Returns null if successful.
/// </summary>
public override Crash Copy(DataTable table, int r, Int64 crc_replace)
{
	// Required for crash detection
	CrashBasic the_crash = CrashTest(the_logbook, GetLogBook(table.Rows[r]["Logbook"]), crc_replace);

	// Writes the row without adding a log entry or refreshing DataCRC.
	if (the_crash == null)
	{
		HeadOut(table, r);
		DataOut(table, r);
	}

	return the_crash;
}

/// <summary>
/// Returns a populated CrashBasic object if this_log and that_log differ, unless the crash permits replacement and the CRC of that_log matches crc_replace.
/// </summary>
private CrashBasic CrashTest(BasicLogBook this_log, BasicLogBook that_log, Int64 crc_replace)
{
	CrashBasic the_crash = null;

	// When the in-memory log's DataCRC is -1, the row's log is given the same value before both
	// are serialized.
	if (this_log.DataCRC == ((long)-1)) that_log.DataCRC = -1;

	string log1 = this_log.MarkupOut();
	string log2 = that_log.MarkupOut();

	Int64 crc1 = Table.GetCRC32(log1);
	Int64 crc2 = Table.GetCRC32(log2);

	// Identical logbook markup never crashes, whatever the field values are.
	if (crc1 != crc2)
	{
		the_crash            = new CrashBasic(my_name, my_guid, crc1, crc2, log1, log2);
		// A caller that passes the row log's checksum as crc_replace overrides a crash that allows
		// replacement. For example, crc2 returned by an earlier crash lets a retry through.
		if (the_crash.can_replace && crc2 == crc_replace) the_crash = null;
	}

	return the_crash;
}

private BasicLogBook GetLogBook(object o)
{
	// A Logbook cell that fails to parse does not throw here. A "Log Truncated" entry is added
	// after whatever was read, and it then takes part in the CRC comparison.
	BasicLogBook result = new BasicLogBook();

	try
	{
		result.MarkupIn(MyConvert.ToString(o));
	}
	catch
	{
		BasicLogEntry an_entry = new BasicLogEntry(string.Empty, "Log Truncated", 0, "Database Library", "Log Damaged - Error while attempting to read");
		result.EntryAdd(an_entry);
	}

	return result;
}

private void HeadIn(DataTable table, int r)
{
	// Every header value comes from the row, and the logbook is replaced by the row's rather than
	// merged.
	my_guid          = MyConvert.ToString(table.Rows[r]["MyGuid"]);
	parent_table     = MyConvert.ToString(table.Rows[r]["ParentTable"]);
	parent_guid      = MyConvert.ToString(table.Rows[r]["ParentGuid"]);
	// Any non-zero IsDeleted value reads as deleted.
	if (MyConvert.ToInt64(table.Rows[r]["IsDeleted"]) == 0) is_deleted = false;
	else                                                    is_deleted = true;

	// Required for crash detection
	the_logbook      = GetLogBook(table.Rows[r]["Logbook"]);
}

private void HeadOut(DataTable table, int r)
{
	table.Rows[r]["MyGuid"]          = my_guid;
	table.Rows[r]["ParentTable"]     = parent_table;
	table.Rows[r]["ParentGuid"]      = parent_guid;
	// The flag is written as 1 or 0, matching the test in WhereAll.
	if (is_deleted) table.Rows[r]["IsDeleted"]     = 1;
	else            table.Rows[r]["IsDeleted"]     = 0;

	// Required for crash detection
	table.Rows[r]["Logbook"]         = the_logbook.ToString();
}

private static string SqlQuote(string s)
{
	// Null becomes an empty string, and each single quote is doubled, so a'b becomes a''b.
	if (s == null) return string.Empty;

	return s.Replace("'", "''");
}

#endregion

}
}
