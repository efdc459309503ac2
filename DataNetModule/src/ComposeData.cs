/*
 * Builds display strings for names and addresses from a record. Each method reads a fixed set of
 * fields whose names start with the given prefix, trims each value, and hands the pieces to a
 * Library assembler. Every field read goes through ModuleData.GetField, which supplies the field's
 * Known default when the stored value is null.
 */
using System;
using Library;

namespace DataNetModule 
{
public class ComposeData
{
	/// <summary>
	/// With prefix "Bill" this reads BillNameFirst, BillNameMiddle and BillNameLast; an empty
	/// prefix reads the bare field names.
	/// </summary>
	public static string NameFull(ModuleData d, string prefix)
	{
		string f = ((string)d.GetField(prefix + "NameFirst")).Trim();
		string m = ((string)d.GetField(prefix + "NameMiddle")).Trim();
		string l = ((string)d.GetField(prefix + "NameLast")).Trim();
		return PersonName.NameFull(f,m,l);
	}

	public static string NameFullReverse(ModuleData d, string prefix)
	{
		string f = ((string)d.GetField(prefix + "NameFirst")).Trim();
		string m = ((string)d.GetField(prefix + "NameMiddle")).Trim();
		string l = ((string)d.GetField(prefix + "NameLast")).Trim();
		return PersonName.NameFullReverse(f,m,l);
	}

	/// <summary>
	/// Also reads the NamePrefix and NameSuffix fields, which the other two name methods skip.
	/// </summary>
	public static string NameFormal(ModuleData d, string prefix)
	{
		string pr = ((string)d.GetField(prefix + "NamePrefix")).Trim();
		string f = ((string)d.GetField(prefix + "NameFirst")).Trim();
		string m = ((string)d.GetField(prefix + "NameMiddle")).Trim();
		string l = ((string)d.GetField(prefix + "NameLast")).Trim();
		string s = ((string)d.GetField(prefix + "NameSuffix")).Trim();
		return PersonName.NameFormal(pr,f,m,l,s);
	}

 	/// <summary>
 	/// Combines the two street lines, Address and Address2.
 	/// </summary>
 	public static string Address(ModuleData d, string prefix)
	{
		string a1 = ((string)d.GetField(prefix + "Address")).Trim();
		string a2 = ((string)d.GetField(prefix + "Address2")).Trim(); 
		return AddressMultiline.Assemble(a1,a2);
	}

 	public static string Locale(ModuleData d, string prefix, int locale_form)
	{
		string r = String.Empty;

		string ci = ((string)d.GetField(prefix + "City")).Trim();
		string st = ((string)d.GetField(prefix + "StateCode")).Trim();
		string co = ((string)d.GetField(prefix + "Country")).Trim();
		string z = ((string)d.GetField(prefix + "Zip")).Trim();
		r = AddressLocale.Assemble(ci,st,co,z);

		return r;
	}

 	/// <summary>
 	/// Builds the street part with Address and the city/state/country/zip part with Locale, then
 	/// joins them with AddressFull.
 	/// </summary>
 	public static string AddFull(ModuleData d, string prefix, int locale_form)
	{ 
		string a1 = ComposeData.Address(d, prefix);
		string a2 = ComposeData.Locale(d, prefix, locale_form); 
		return AddressFull.Assemble(a1,a2);
	}
} // class

} // namespace
