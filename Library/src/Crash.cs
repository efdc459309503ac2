/*
 * A conflict found when a record is written: the table, the record's key, the checksums of this
 * (the caller's) and that (the stored) version, and which of them to keep. CrashBasic adds the two
 * logbooks; BaseMarkup writes the elements that CrashBasic.MarkupItem reads back.
 */
using System;
using System.Drawing;

namespace Library
{
/// <summary>
/// A collision between two versions of a record.
/// </summary>
public class Crash
{
	public string table_name;
	public object key_data;
	public long this_crc;
	public long that_crc;
	public CrashModeResolve mode_resolve;

	/// <summary>
	/// The colours in which the two sides are shown.
	/// </summary>
	public static Color ColorThis = Color.Blue;
	public static Color ColorThat = Color.Red;

	public Crash()
	{
		table_name   = string.Empty;
		key_data     = null;
		this_crc     = 0;
		that_crc     = 0;
		mode_resolve = CrashModeResolve.KeepThis;
	}

	public Crash(string table_name, object key_data, long this_crc, long that_crc)
	{
		this.table_name   = table_name;
		this.key_data     = key_data;
		this.this_crc     = this_crc;
		this.that_crc     = that_crc;
		this.mode_resolve = CrashModeResolve.KeepThis;
	}

	public static string MarkupRoot
	{
		get
		{
			return "Crash";
		}
	}

	/// <summary>
	/// The elements of the base values, one tab in.
	/// </summary>
	public string BaseMarkup()
	{
		string t = string.Empty;
		t += "\t<Table Name=\"" + MyXMLEscape.Out(table_name) + "\"/>\r\n";
		t += "\t<Key Data=\"" + MyXMLEscape.Out(MyConvert.ToString(key_data)) + "\"/>\r\n";
		t += "\t<ThisCRC Data=\"" + MyConvert.ToString(this_crc) + "\"/>\r\n";
		t += "\t<ThatCRC Data=\"" + MyConvert.ToString(that_crc) + "\"/>\r\n";
		t += "\t<Resolve Data=\"" + MyConvert.ToString((int)mode_resolve) + "\"/>\r\n";
		return t;
	}

	public virtual string MarkupOut()
	{
		return "<" + MarkupRoot + ">\r\n" + BaseMarkup() + "</" + MarkupRoot + ">\r\n";
	}

	public virtual void MarkupIn(string t)
	{
		throw new Exception("Library.Crash - Markup is read by the derived class");
	}
}
}
