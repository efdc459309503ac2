/*
 * Fills a Packet with the current party's identity and contact details under keys that start with
 * "My". The source row comes either as a TableBasic, which is converted to ModuleData first, or as
 * ModuleData directly. The row's table name decides which fields feed those keys: a user profile
 * reads Office fields, a provider reads Company fields, and an alias fills only the name,
 * signature, phone and e-mail keys. A row from any other table writes nothing.
 */
using System;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// child fields of my contact
	/// </summary>
	public class TableMe
	{
		/// <summary>
		/// copies current user data into packet
		/// </summary>
		public static void Pull( Packet p, TableBasic t, int locale_form )
		{
			// Converting here lets both overloads share one field mapping.
			Pull( p, ModuleData.FromTable( t ), locale_form );
		}

		/// <summary>
		/// copies current user data into packet
		/// </summary>
		public static void Pull( Packet p, ModuleData d, int locale_form )
		{
			// The match ignores case and surrounding spaces, so " userprofile " takes the first
			// case; a table name outside the three cases leaves the packet exactly as it was.
			switch ( d.Table.Trim().ToUpper() )
			{
				case "USERPROFILE":
				{
					// The table name is stored as spelled in the data, not in the trimmed
					// upper-case form used for the match.
					p[ "MyTable" ] = d.Table;
					p[ "MyGuid" ] = d.ID;
					p[ "MySignature" ] = (string) d.GetField( "Node" );
					p[ "MyName" ] = ComposeData.NameFull( d, string.Empty );
					p[ "MyNameReverse" ] = ComposeData.NameFullReverse( d, string.Empty );
					p[ "MyNameFormal" ] = ComposeData.NameFormal( d, string.Empty );
					p[ "MyOfficeName" ] = (string) d.GetField( "OfficeName" );
					p[ "MyOfficeAddress" ] = ComposeData.Address( d, "Office" );
					p[ "MyOfficeAddLine1" ] = (string) d.GetField( "OfficeAddress" );
					p[ "MyOfficeAddLine2" ] = (string) d.GetField( "OfficeAddress2" );
					p[ "MyOfficeCity" ] = (string) d.GetField( "OfficeCity" );
					p[ "MyOfficeStateCode" ] = (string) d.GetField( "OfficeStateCode" );
					p[ "MyOfficeStateName" ] = (string) d.GetField( "OfficeStateName" );
					p[ "MyOfficeCountry" ] = (string) d.GetField( "OfficeCountry" );
					p[ "MyOfficeZip" ] = (string) d.GetField( "OfficeZip" );
					// locale_form is passed unchanged to both Locale and AddFull, so the two
					// composed strings follow the same form.
					p[ "MyOfficeLocale" ] = ComposeData.Locale( d, "Office", locale_form );
					p[ "MyOfficeAddFull" ] = ComposeData.AddFull( d, "Office", locale_form );
					p[ "MyOfficePhone" ] = (string) d.GetField( "OfficePhone" );
					p[ "MyOfficeEMail" ] = (string) d.GetField( "OfficeEMail" );

					// For a user profile, MyNumber is read from CompanyNumber, the same field the
					// provider case uses.
					p[ "MyNumber" ] = (string) d.GetField( "CompanyNumber" );
				}
				break;

				// An alias sets no office name, address or number keys, so any such keys already
				// in the packet keep their earlier values.
				case "ALIAS":
				{
					p[ "MyTable" ] = d.Table;
					p[ "MyGuid" ] = d.ID;
					p[ "MySignature" ] = (string) d.GetField( "Node" );
					p[ "MyName" ] = ComposeData.NameFull( d, string.Empty );
					p[ "MyNameReverse" ] = ComposeData.NameFullReverse( d, string.Empty );
					p[ "MyNameFormal" ] = ComposeData.NameFormal( d, string.Empty );
					p[ "MyOfficePhone" ] = (string) d.GetField( "OfficePhone" );
					p[ "MyOfficeEMail" ] = (string) d.GetField( "OfficeEMail" );
				}
				break;

				case "PROVIDER":
				{
					p[ "MyTable" ] = d.Table;
					p[ "MyGuid" ] = d.ID;
					p[ "MySignature" ] = (string) d.GetField( "Node" );
					p[ "MyName" ] = ComposeData.NameFull( d, string.Empty );
					p[ "MyNameReverse" ] = ComposeData.NameFullReverse( d, string.Empty );
					p[ "MyNameFormal" ] = ComposeData.NameFormal( d, string.Empty );
					// Provider rows are read through their Company fields but written to the same
					// MyOffice keys, so readers of the packet see one key set whatever the table
					// kind.
					p[ "MyOfficeName" ] = (string) d.GetField( "CompanyName" );
					p[ "MyOfficeAddLine1" ] = (string) d.GetField( "CompanyAddress" );
					p[ "MyOfficeAddLine2" ] = (string) d.GetField( "CompanyAddress2" );
					p[ "MyOfficeAddress" ] = ComposeData.Address( d, "Company" );
					p[ "MyOfficeCity" ] = (string) d.GetField( "CompanyCity" );
					p[ "MyOfficeStateCode" ] = (string) d.GetField( "CompanyStateCode" );
					p[ "MyOfficeStateName" ] = (string) d.GetField( "CompanyStateName" );
					p[ "MyOfficeCountry" ] = (string) d.GetField( "CompanyCountry" );
					p[ "MyOfficeZip" ] = (string) d.GetField( "CompanyZip" );
					p[ "MyOfficeLocale" ] = ComposeData.Locale( d, "Company", locale_form );
					p[ "MyOfficeAddFull" ] = ComposeData.AddFull( d, "Company", locale_form );
					p[ "MyOfficePhone" ] = (string) d.GetField( "CompanyPhone" );
					p[ "MyOfficeEMail" ] = (string) d.GetField( "CompanyEMail" );

					p[ "MyNumber" ] = (string) d.GetField( "CompanyNumber" );
				}
				break;
			}
		}
	}
}
