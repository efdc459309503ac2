/*
 * Copies a group record into a Packet and then turns that Packet into template or lookup-table
 * substitutions. Pull reads fields from ModuleData, converting a TableBasic first, and adds payer
 * details only when the group has a payer. ToTemplate and ToHash read the same packet keys and
 * produce $ tokens with the same names, so a key change has to be made in Pull and in both
 * outputs. Both outputs skip empty payer values but always write the group number and name.
 */
using Library;

namespace DataNetUtil
{
	public class TableGroupItem
	{
		/// <summary>
		/// The locale form is passed on to the payer's locale and full-address compositions.
		/// </summary>
		public static void Pull(Library.Packet p, Library.TableBasic t, int locale_form)
		{
			TableGroupItem.Pull(p, DataNetModule.ModuleData.FromTable(t), locale_form);
		}

		/// <summary>
		/// Each cast unboxes a field, so a field whose stored type differs from the cast throws
		/// InvalidCastException. The identity goes under the packet key GroupIdendity, spelled that
		/// way, and readers of the packet must use the same spelling.
		/// </summary>
		public static void Pull(Library.Packet p, DataNetModule.ModuleData d, int locale_form)
		{
			// Group Info
			p["GroupIdendity"] = (long)d.GetField("GroupIdentity");
			p["GroupNumber"] = (string)d.GetField("GroupNumber");
			p["GroupName"] = (string)d.GetField("Name");

				bool hasPayer = (bool)d.GetField("HasPayer");
				p["HasPayer"] = hasPayer;
				// The payer block reads the flag back from the packet, which holds the value just
				// copied from the HasPayer field.
				if (p.GetBoolean("HasPayer"))
				{
					// The three name forms, the combined address, the locale and the full address
					// are composed from the payer fields in d rather than copied directly.
					p["PayerName"] = DataNetModule.ComposeData.NameFull(d, string.Empty);
					p["PayerNameReverse"] = DataNetModule.ComposeData.NameFullReverse(d, string.Empty);
					p["PayerNameFormal"] = DataNetModule.ComposeData.NameFormal(d, string.Empty);
					// The raw payer fields follow, so ToTemplate and ToHash can use both the parts
					// and the composed forms.
					p["PayerOrganization"] = (string)d.GetField("PayerOrganization");
					p["PayerAddLine1"] = (string)d.GetField("PayerAddress");
					p["PayerAddLine2"] = (string)d.GetField("PayerAddress2");
					p["PayerAddress"] = DataNetModule.ComposeData.Address(d, "Payer");
					p["PayerCity"] = (string)d.GetField("PayerCity");
					p["PayerStateCode"] = (string)d.GetField("PayerStateCode");
					p["PayerStateName"] = (string)d.GetField("PayerStateName");	
					p["PayerCountry"] = (string)d.GetField("PayerCountry");
					p["PayerZip"] = (string)d.GetField("PayerZip");
					p["PayerLocale"] = DataNetModule.ComposeData.Locale(d, "Payer", locale_form);
					p["PayerAddFull"] = DataNetModule.ComposeData.AddFull(d, "Payer", locale_form);
					p["PayerPhone"] = (string)d.GetField("PayerPhone");
					p["PayerEMail"] = (string)d.GetField("PayerEMail");
				}
		
			// Discount List
			p["DiscountList"] = (string)d.GetField("DiscountList");
		}

		/// <summary>
		/// Only group and payer tokens are substituted; the discount list that Pull stores is not
		/// used here.
		/// </summary>
		public static void ToTemplate(Library.Template layout, Library.Packet p)
		{
			// Group Info
			layout.SubToken("$GroupNumber", p.GetString("GroupNumber"));
			layout.SubToken("$GroupName", p.GetString("GroupName"));

			// Payer
			if (p.GetBoolean("HasPayer"))
			{
				string name = p.GetString("PayerName");
				string nameReverse = p.GetString("PayerNameReverse");
				string nameFormal = p.GetString("PayerNameFormal");
				string organization = p.GetString("PayerOrganization");
				string addLine1 = p.GetString("PayerAddLine1");
				string addLine2 = p.GetString("PayerAddLine2");
				string address = p.GetString("PayerAddress");
				string city = p.GetString("PayerCity");
				string stateCode = p.GetString("PayerStateCode");
				string stateName = p.GetString("PayerStateName");
				string country = p.GetString("PayerCountry");
				string zip = p.GetString("PayerZip");
				string locale = p.GetString("PayerLocale");
				string addFull = p.GetString("PayerAddFull");
				string phone = p.GetString("PayerPhone");
				string eMail = p.GetString("PayerEMail");
				// When a value is empty, no substitution is made for its token.
				if (name.Length > 0)
					layout.SubToken("$PayerName", name);
				if (nameReverse.Length > 0)
					layout.SubToken("$PayerNameReverse", nameReverse);
				if (nameFormal.Length > 0)
					layout.SubToken("$PayerNameFormal", nameFormal);
				if (organization.Length > 0)
					layout.SubToken("$PayerOrganization", organization);
				if (addLine1.Length > 0)
					layout.SubToken("$PayerAddLine1", addLine1);
				if (addLine2.Length > 0)
					layout.SubToken("$PayerAddLine2", addLine2);
				if (address.Length > 0)
					layout.SubToken("$PayerAddress", address);
				if (city.Length > 0)
					layout.SubToken("$PayerCity", city);
				if (stateCode.Length > 0)
					layout.SubToken("$PayerStateCode", stateCode);
				if (stateName.Length > 0)
					layout.SubToken("$PayerStateName", stateName);
				if (country.Length > 0)
					layout.SubToken("$PayerCountry", country);
				if (zip.Length > 0)
					layout.SubToken("$PayerZip", zip);
				if (locale.Length > 0)
					layout.SubToken("$PayerLocale", locale);
				if (addFull.Length > 0)
					layout.SubToken("$PayerAddFull", addFull);
				if (phone.Length > 0)
					layout.SubToken("$PayerPhone", phone);
				if (eMail.Length > 0)
					layout.SubToken("$PayerEMail", eMail);
			}
		}

		/// <summary>
		/// Fills h with the same $ keys that ToTemplate substitutes and leaves out empty payer
		/// values by the same rule. A key missing from h means the value was empty or the group has
		/// no payer.
		/// </summary>
		public static void ToHash(System.Collections.SortedList h, Library.Packet p)
		{
			// Group Info
			h["$GroupNumber"] = p.GetString("GroupNumber");
			h["$GroupName"] = p.GetString("GroupName");

			// Payer
			if (p.GetBoolean("HasPayer"))
			{
				string name = p.GetString("PayerName");
				string nameReverse = p.GetString("PayerNameReverse");
				string nameFormal = p.GetString("PayerNameFormal");
				string organization = p.GetString("PayerOrganization");
				string addLine1 = p.GetString("PayerAddLine1");
				string addLine2 = p.GetString("PayerAddLine2");
				string address = p.GetString("PayerAddress");
				string city = p.GetString("PayerCity");
				string stateCode = p.GetString("PayerStateCode");
				string stateName = p.GetString("PayerStateName");
				string country = p.GetString("PayerCountry");
				string zip = p.GetString("PayerZip");
				string locale = p.GetString("PayerLocale");
				string addFull = p.GetString("PayerAddFull");
				string phone = p.GetString("PayerPhone");
				string eMail = p.GetString("PayerEMail");
				if (name.Length > 0)
					h["$PayerName"] = name;
				if (nameReverse.Length > 0)
					h["$PayerNameReverse"] = nameReverse;
				if (nameFormal.Length > 0)
					h["$PayerNameFormal"] = nameFormal;
				if (organization.Length > 0)
					h["$PayerOrganization"] = organization;
				if (addLine1.Length > 0)
					h["$PayerAddLine1"] = addLine1;
				if (addLine2.Length > 0)
					h["$PayerAddLine2"] = addLine2;
				if (address.Length > 0)
					h["$PayerAddress"] = address;
				if (city.Length > 0)
					h["$PayerCity"] = city;
				if (stateCode.Length > 0)
					h["$PayerStateCode"] = stateCode;
				if (stateName.Length > 0)
					h["$PayerStateName"] = stateName;
				if (country.Length > 0)
					h["$PayerCountry"] = country;
				if (zip.Length > 0)
					h["$PayerZip"] = zip;
				if (locale.Length > 0)
					h["$PayerLocale"] = locale;
				if (addFull.Length > 0)
					h["$PayerAddFull"] = addFull;
				if (phone.Length > 0)
					h["$PayerPhone"] = phone;
				if (eMail.Length > 0)
					h["$PayerEMail"] = eMail;
			}
		}
	}
}
