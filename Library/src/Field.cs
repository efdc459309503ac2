/*
 * One column of a Table: a name, a value kept in the field's own type (null while unset), the
 * value to use when it is null (Known), the SQL column type, and the definition markup of the
 * Query form (an empty element named after the field, with Type and the kind's limits).
 */
using System;

namespace Library
{
/// <summary>
/// A named value of a table row.
/// </summary>
public abstract class Field
{
	protected string my_name;
	protected object my_data;

	public Field(string my_name)
	{
		this.my_name = my_name;
		my_data      = null;
	}

	/// <summary>
	/// The name of the field, which is also the name of its column.
	/// </summary>
	public string MyName
	{
		get
		{
			return my_name;
		}
	}

	/// <summary>
	/// The value, converted to the field's own type when set; null or DBNull clear it.
	/// </summary>
	public object MyData
	{
		set
		{
			if (value == null || value is DBNull) my_data = null;
			else                                  my_data = Convert(value);
		}
		get
		{
			return my_data;
		}
	}

	/// <summary>
	/// True while the field holds no value.
	/// </summary>
	public bool IsNull
	{
		get
		{
			return my_data == null;
		}
	}

	/// <summary>
	/// The value that stands for a null of this field.
	/// </summary>
	public abstract object Known { get; }

	/// <summary>
	/// The SQL type of the field's column.
	/// </summary>
	public abstract string SqlType { get; }

	/// <summary>
	/// The name of the kind in the definition markup.
	/// </summary>
	protected abstract string KindName { get; }

	protected abstract object Convert(object o);

	/// <summary>
	/// The attributes after Type in the definition markup.
	/// </summary>
	protected virtual string KindMarkup()
	{
		return string.Empty;
	}

	/// <summary>
	/// Returns the definition of this field as an empty element.
	/// </summary>
	public string MarkupDefine()
	{
		return "<" + my_name + " Type=\"" + KindName + "\"" + KindMarkup() + " />";
	}

	/// <summary>
	/// Makes a field from its definition element.
	/// </summary>
	public static Field FromMarkup(MyXMLTagEmpty e)
	{
		string n = e.name;
		MyXMLAttList a = e.list;
		switch (a.Get("Type", "String", "String").GetString().ToUpper())
		{
			case "STRING":   return new FieldString(n, a.Get("Length", "50", "Int32").GetInt32());
			case "TEXT":     return new FieldText(n);
			case "IDENTITY": return new FieldIdentity(n);
			case "INTEGER":  return new FieldInteger(n, a.Get("Minimum", MyConvert.ToString(long.MinValue), "Int64").GetInt64(), a.Get("Maximum", MyConvert.ToString(long.MaxValue), "Int64").GetInt64());
			case "DECIMAL":  return new FieldDecimal(n, a.Get("Precision", "18", "Int32").GetInt32(), a.Get("Scale", "2", "Int32").GetInt32(), a.Get("Minimum", "0", "Decimal").GetDecimal(), a.Get("Maximum", "0", "Decimal").GetDecimal());
			case "DATETIME": return new FieldDateTime(n);
			case "BOOLEAN":  return new FieldBoolean(n);
		}
		throw new Exception("Library.Field - Unknown type of field \"" + n + "\"");
	}

	/// <summary>
	/// Returns a copy of this field, with or without its value.
	/// </summary>
	public Field Clone(bool has_data)
	{
		Field the_copy = (Field)MemberwiseClone();
		if (!has_data) the_copy.my_data = null;
		return the_copy;
	}

	private object Value
	{
		get
		{
			return (my_data == null) ? Known : my_data;
		}
	}

	public string   GetString()   { return MyConvert.ToString(Value); }
	public short    GetInt16()    { return MyConvert.ToInt16(Value); }
	public int      GetInt32()    { return MyConvert.ToInt32(Value); }
	public long     GetInt64()    { return MyConvert.ToInt64(Value); }
	public float    GetSingle()   { return MyConvert.ToSingle(Value); }
	public double   GetDouble()   { return MyConvert.ToDouble(Value); }
	public decimal  GetDecimal()  { return MyConvert.ToDecimal(Value); }
	public bool     GetBoolean()  { return MyConvert.ToBoolean(Value); }
	public DateTime GetDateTime() { return MyConvert.ToDateTime(Value); }
}

/// <summary>
/// A string of at most the given length.
/// </summary>
public class FieldString : Field
{
	protected int length;

	public FieldString(string my_name, int length) : base(my_name)
	{
		this.length = length;
	}

	public override object Known { get { return string.Empty; } }
	public override string SqlType { get { return "NVARCHAR(" + length.ToString() + ")"; } }
	protected override string KindName { get { return "String"; } }
	protected override string KindMarkup() { return " Length=\"" + length.ToString() + "\""; }
	protected override object Convert(object o) { return MyConvert.ToString(o); }
}

/// <summary>
/// A string of any length.
/// </summary>
public class FieldText : Field
{
	public FieldText(string my_name) : base(my_name)
	{
	}

	public override object Known { get { return string.Empty; } }
	public override string SqlType { get { return "NTEXT"; } }
	protected override string KindName { get { return "Text"; } }
	protected override object Convert(object o) { return MyConvert.ToString(o); }
}

/// <summary>
/// A whole number between the given limits, kept as a long.
/// </summary>
public class FieldInteger : Field
{
	protected long minimum;
	protected long maximum;

	public FieldInteger(string my_name, long minimum, long maximum) : base(my_name)
	{
		this.minimum = minimum;
		this.maximum = maximum;
	}

	public override object Known { get { return 0L; } }
	public override string SqlType { get { return "INTEGER"; } }
	protected override string KindName { get { return "Integer"; } }
	protected override string KindMarkup() { return " Minimum=\"" + MyConvert.ToString(minimum) + "\" Maximum=\"" + MyConvert.ToString(maximum) + "\""; }
	protected override object Convert(object o) { return MyConvert.ToInt64(o); }
}

/// <summary>
/// A number that the database counts up for each new row, kept as a long.
/// </summary>
public class FieldIdentity : Field
{
	public FieldIdentity(string my_name) : base(my_name)
	{
	}

	public override object Known { get { return 0L; } }
	public override string SqlType { get { return "INTEGER IDENTITY"; } }
	protected override string KindName { get { return "Identity"; } }
	protected override object Convert(object o) { return MyConvert.ToInt64(o); }
}

/// <summary>
/// A decimal number of the given precision and scale.
/// </summary>
public class FieldDecimal : Field
{
	protected int precision;
	protected int scale;
	protected decimal minimum;
	protected decimal maximum;

	public FieldDecimal(string my_name, int precision, int scale, decimal minimum, decimal maximum) : base(my_name)
	{
		this.precision = precision;
		this.scale     = scale;
		this.minimum   = minimum;
		this.maximum   = maximum;
	}

	public override object Known { get { return 0m; } }
	public override string SqlType { get { return "DECIMAL(" + precision.ToString() + "," + scale.ToString() + ")"; } }
	protected override string KindName { get { return "Decimal"; } }
	protected override string KindMarkup() { return " Precision=\"" + precision.ToString() + "\" Scale=\"" + scale.ToString() + "\" Minimum=\"" + MyConvert.ToString(minimum) + "\" Maximum=\"" + MyConvert.ToString(maximum) + "\""; }
	protected override object Convert(object o) { return MyConvert.ToDecimal(o); }
}

/// <summary>
/// A date and time.
/// </summary>
public class FieldDateTime : Field
{
	public FieldDateTime(string my_name) : base(my_name)
	{
	}

	public override object Known { get { return DateTime.MinValue; } }
	public override string SqlType { get { return "DATETIME"; } }
	protected override string KindName { get { return "DateTime"; } }
	protected override object Convert(object o) { return MyConvert.ToDateTime(o); }
}

/// <summary>
/// A yes or no.
/// </summary>
public class FieldBoolean : Field
{
	public FieldBoolean(string my_name) : base(my_name)
	{
	}

	public override object Known { get { return false; } }
	public override string SqlType { get { return "BIT"; } }
	protected override string KindName { get { return "Boolean"; } }
	protected override object Convert(object o) { return MyConvert.ToBoolean(o); }
}
}
