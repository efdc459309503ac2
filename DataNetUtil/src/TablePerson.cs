/*
 * Moves a person's names, sex, birth date or age, body measures and an optional photo between a
 * table row, the Packet, templates, a sorted hash and XML text. Pull builds full, reversed and
 * formal names through ComposeData. It stores either the birth date together with an age worked
 * out as of today, or the stored age when no birth date is known. ToTemplate and ToHash work the
 * age out again against a date they are given, so their age follows that date rather than the one
 * Pull used. Markup writes HasDOB as 1 or 0 to record which of the two cases applies.
 */
using System;

using Library;
using DataNetModule;

namespace DataNetUtil
{
	public class TablePerson
	{
		public static void Pull(Packet p, Library.TableBasic t, string prefix)
		{
			Pull(p,ModuleData.FromTable(t),prefix);
		}
		public static void Pull(Packet p, ModuleData d, string prefix)
		{
			p[prefix+"NameFirst"] = (string)d.GetField("NameFirst");
			p[prefix+"NameMiddle"] = (string)d.GetField("NameMiddle");
			p[prefix+"NameLast"] = (string)d.GetField("NameLast");

			p[prefix+"Name"] = ComposeData.NameFull(d,string.Empty);
			p[prefix+"NameReverse"] = ComposeData.NameFullReverse(d,string.Empty);
			p[prefix+"NameFormal"] = ComposeData.NameFormal(d,string.Empty);

			p[prefix+"Sex"] = (long)d.GetField("Sex");
			// A nonzero HasDOB means DateBirth is used. Otherwise only the Age field is read and
			// no DOB key is set, which the other methods detect with TestValue.
			long v_is_known = (long)d.GetField("HasDOB");
			if(v_is_known != 0)
			{
				DateTime v_dob = (DateTime)d.GetField("DateBirth");
				p[prefix+"DOB"] = v_dob;
				// This uses the one-argument CalcAgeLast, while ToTemplate and ToHash pass an
				// explicit date.
				int age = Library.PersonAge.CalcAgeLast(v_dob);
				p[prefix+"Age"] = age;
			}
			else
			{
				p[prefix+"Age"] = (long)d.GetField("Age");
			}

			p[prefix+"LifeExpAge"] = (long)d.GetField("LifeExpAge");
			p[prefix+"HeightFoot"] = (long)d.GetField("HeightFoot");
			p[prefix+"HeightInch"] = (long)d.GetField("HeightInch");
			p[prefix+"Weight"] = (long)d.GetField("Weight");
		}
		public static void PullPhoto(Packet p, Library.TableBasic t, string prefix)
		{
			PullPhoto(p,ModuleData.FromTable(t),prefix);
		}
		public static void PullPhoto(Packet p, ModuleData d, string prefix)
		{
			string v_photo = (string)d.GetField("Photo");
			// The photo date is read only when a photo exists, so the DOP key is present exactly
			// when the Photo key is.
			if(v_photo.Length > 0)
			{
				byte[] v_data = Convert.FromBase64String(v_photo);
				p[prefix+"Photo"] = v_data;
				p[prefix+"DOP"] = (DateTime)d.GetField("DatePhoto");
			}
		}
		public static void ToTemplate(Library.Template layout, Packet p, string prefix, DateTime dop)
		{
			layout.SubToken("$"+prefix+"NameFirst",p.GetString(prefix+"NameFirst"));
			layout.SubToken("$"+prefix+"NameMiddle",p.GetString(prefix+"NameMiddle"));
			layout.SubToken("$"+prefix+"NameLast",p.GetString(prefix+"NameLast"));
			layout.SubToken("$"+prefix+"Name",p.GetString(prefix+"Name"));
			layout.SubToken("$"+prefix+"NameReverse",
				p.TestValue(prefix+"Reverse") ? p.GetString(prefix+"Reverse") : p.GetString(prefix+"NameReverse"));
			string[] v_Forsex = { "Male", "Female" };
			// Sex must be 0 or 1: 0 maps to "Male" and 1 to "Female", and any other value throws
			// IndexOutOfRangeException.
			layout.SubToken("$"+prefix+"Sex",v_Forsex[p.GetInt32(prefix+"Sex")]);
			// Also blanks a token tagged with the sex number: Sex 1 with prefix "Client" clears
			// "$ClientSex1" and leaves "$ClientSex0" in place.
			layout.SubToken("$"+prefix+"Sex"+p.GetInt32(prefix+"Sex").ToString(),string.Empty);
			layout.SubToken("$"+prefix+"DOB",p.TestValue(prefix+"DOB") ? p.GetDateTime(prefix+"DOB").ToString("d") : string.Empty);
			// With a birth date the age is worked out as of dop; without one, the stored Age is
			// used.
			int v_age = p.TestValue(prefix+"DOB") ? Library.PersonAge.CalcAgeLast(p.GetDateTime(prefix+"DOB"),dop) : p.GetInt32(prefix+"Age");
			layout.SubToken("$"+prefix+"Age",v_age.ToString());
		}
		public static void ToHash(System.Collections.SortedList h, Packet p, string prefix, DateTime dop)
		{
			h["$"+prefix+"NameFirst"] = p.GetString(prefix+"NameFirst");
			h["$"+prefix+"NameMiddle"] = p.GetString(prefix+"NameMiddle");
			h["$"+prefix+"NameLast"] = p.GetString(prefix+"NameLast");
			h["$"+prefix+"Name"] = p.GetString(prefix+"Name");
			h["$"+prefix+"NameReverse"] = 
				(p.TestValue(prefix+"Reverse") ?
				p.GetString(prefix+"Reverse") :
				p.GetString(prefix+"NameReverse")
				);
			string[] v_Forsex = { "Male", "Female" };
			h["$"+prefix+"Sex"] = v_Forsex[p.GetInt32(prefix+"Sex")];
			// Adds the same numbered-token entry as ToTemplate, with an empty string as its value.
			h["$"+prefix+"Sex"+p.GetInt32(prefix+"Sex").ToString()] = string.Empty;
			h["$"+prefix+"DOB"] = p.TestValue(prefix+"DOB") ? p.GetDateTime(prefix+"DOB").ToString("d") : string.Empty;
			int v_age = p.TestValue(prefix+"DOB") ? Library.PersonAge.CalcAgeLast(p.GetDateTime(prefix+"DOB"),dop) : p.GetInt32(prefix+"Age");
			h["$"+prefix+"Age"] = v_age.ToString();
		}
		public static string Markup(Packet p, string prefix)
		{
			string markup = string.Empty;

			markup += "<Person.TelnoVio>\r\n";
			markup += "\t"+"<NameFirst Data=\""+MyXMLEscape.Out(p.GetString(prefix+"NameFirst"))+"\" />"+"\r\n";
			markup += "\t"+"<NameMiddle Data=\""+MyXMLEscape.Out(p.GetString(prefix+"NameMiddle"))+"\" />"+"\r\n";
			markup += "\t"+"<NameLast Data=\""+MyXMLEscape.Out(p.GetString(prefix+"NameLast"))+"\" />"+"\r\n";
			// The reversed name is used as the Node value.
			markup += "\t"+"<Node Data=\""+MyXMLEscape.Out(p.GetString(prefix+"NameReverse"))+"\" />"+"\r\n";
			markup += "\t"+"<Sex Data=\""+MyConvert.ToString(p.GetInt32(prefix+"Sex"))+"\" />"+"\r\n";
			if(p.TestValue(prefix+"DOB"))
			{ 
				markup += "\t"+"<DateBirth Data=\""+MyConvert.ToString(p.GetDateTime(prefix+"DOB"))+"\" />"+"\r\n";
				markup += "\t"+"<HasDOB Data=\""+MyConvert.ToString(1L)+"\" />"+"\r\n";
			}
			else
			{
				// Age is written in both cases, so a reader in age-only mode still gets a value.
				markup += "\t"+"<HasDOB Data=\""+MyConvert.ToString(0L)+"\" />"+"\r\n"; // zero indicates age-only mode
			}
			markup += "\t"+"<Age Data=\""+MyConvert.ToString(p.GetInt32(prefix+"Age"))+"\" />"+"\r\n";
			if(p.TestValue(prefix+"Photo"))
			{
				byte[] data = p.GetFile(prefix+"Photo");
				if(data.Length > 0)
				{
					markup += "\t"+"<Photo>"+"\r\n";
					// Uses the same double base64 encoding as the ID image: bytes to base64 text,
					// that text to UTF-8 bytes, then base64 again.
					markup += Convert.ToBase64String((new System.Text.UTF8Encoding()).GetBytes(Convert.ToBase64String(data)));
					markup += "\r\n";
					markup += "\t"+"</Photo>"+"\r\n";
					markup += "\t"+"<DatePhoto Data=\""+MyConvert.ToString(p.GetDateTime(prefix+"DOP"))+"\" />"+"\r\n";
				}
			}
			markup += "</Person.TelnoVio>\r\n";
			return markup;
		}
	}
}
