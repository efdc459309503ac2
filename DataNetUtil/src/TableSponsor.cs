/*
 * Carries sponsor contact values in two steps: Pull reads a sponsor row into packet keys that
 * start with "Sponsor", then ToTemplate or ToHash copy those keys out under the same names with a
 * leading "$". Pull has to run first, because the two later methods only read the packet. The
 * address parts come from field names with no prefix, so ComposeData gets an empty prefix, where
 * the user and provider mappings pass Office or Company.
 */
using System.Collections;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// child fields of sponsor
	/// </summary>
	public class TableSponsor
	{
		/// <summary>
		/// load packet with sponsor values 
		/// </summary>
		/// <param name="p">
		/// packet to be filled
		/// </param>
		/// <param name="t">
		/// sponsor table
		/// </param>
		/// <param name="locale_form">
		/// address locale form
		/// </param>
		public static void Pull( Packet p, TableBasic t, int locale_form )
		{
			// Converting the table here lets both overloads share one field mapping.
			Pull( p, ModuleData.FromTable( t ), locale_form );
		}

		/// <summary>
		/// load packet with sponsor values 
		/// </summary>
		/// <param name="p">
		/// packet to be filled
		/// </param>
		/// <param name="d">
		/// sponsor module data
		/// </param>
		/// <param name="locale_form">
		/// address locale form
		/// </param>
		public static void Pull( Packet p, ModuleData d, int locale_form )
		{
			// SponsorIdentity is read as a long and is used by neither ToTemplate nor ToHash, so
			// it travels only inside the packet.
			p[ "SponsorIdentity" ] = (long) d.GetField( "SponsorIdentity" );
			p[ "SponsorNumber" ] = (string) d.GetField( "SponsorNumber" );
			p[ "SponsorName" ] = ComposeData.NameFull( d, string.Empty );
			p[ "SponsorNameReverse" ] = ComposeData.NameFullReverse( d, string.Empty );
			p[ "SponsorNameFormal" ] = ComposeData.NameFormal( d, string.Empty );
			p[ "SponsorAddLine1" ] = (string) d.GetField( "Address" );
			p[ "SponsorAddLine2" ] = (string) d.GetField( "Address2" );
			// The empty prefix matches the unprefixed fields read on the lines around it, such as
			// Address, City and Zip.
			p[ "SponsorAddress" ] = ComposeData.Address( d, string.Empty );
			p[ "SponsorCity" ] = (string) d.GetField( "City" );
			p[ "SponsorStateCode" ] = (string) d.GetField( "StateCode" );
			p[ "SponsorStateName" ] = (string) d.GetField( "StateName" );
			p[ "SponsorCountry" ] = (string) d.GetField( "Country" );
			p[ "SponsorZip" ] = (string) d.GetField( "Zip" );
			// locale_form goes unchanged to both Locale and AddFull, so the locale line and the
			// full address follow the same form.
			p[ "SponsorLocale" ] = ComposeData.Locale( d, string.Empty, locale_form );
			p[ "SponsorAddFull" ] = ComposeData.AddFull( d, string.Empty, locale_form );

			p[ "SponsorPhone" ] = (string) d.GetField( "Phone" );
			p[ "SponsorEMail" ] = (string) d.GetField( "EMail" );
		}

		/// <summary>
		/// substitute sponsor values in document template
		/// </summary>
		public static void ToTemplate( Template layout, Packet p )
		{
			// Each of the sixteen tokens is the packet key with a "$" in front; SponsorIdentity
			// has no token.
			layout.SubToken( "$SponsorNumber", p.GetString( "SponsorNumber" ) );
			layout.SubToken( "$SponsorName", p.GetString( "SponsorName" ) );
			layout.SubToken( "$SponsorNameReverse", p.GetString( "SponsorNameReverse" ) );
			layout.SubToken( "$SponsorNameFormal", p.GetString( "SponsorNameFormal" ) );
			layout.SubToken( "$SponsorAddLine1", p.GetString( "SponsorAddLine1" ) );
			layout.SubToken( "$SponsorAddLine2", p.GetString( "SponsorAddLine2" ) );
			layout.SubToken( "$SponsorAddress", p.GetString( "SponsorAddress" ) );
			layout.SubToken( "$SponsorCity", p.GetString( "SponsorCity" ) );
			layout.SubToken( "$SponsorStateCode", p.GetString( "SponsorStateCode" ) );
			layout.SubToken( "$SponsorStateName", p.GetString( "SponsorStateName" ) );
			layout.SubToken( "$SponsorCountry", p.GetString( "SponsorCountry" ) );
			layout.SubToken( "$SponsorZip", p.GetString( "SponsorZip" ) );
			layout.SubToken( "$SponsorLocale", p.GetString( "SponsorLocale" ) );
			layout.SubToken( "$SponsorAddFull", p.GetString( "SponsorAddFull" ) );
			layout.SubToken( "$SponsorPhone", p.GetString( "SponsorPhone" ) );
			layout.SubToken( "$SponsorEMail", p.GetString( "SponsorEMail" ) );
		}

		/// <summary>
		/// save sponsor values in document scripting hash table
		/// </summary>
		public static void ToHash( SortedList h, Packet p )
		{
			// Writes the same sixteen tokens that ToTemplate substitutes; assigning through the
			// SortedList indexer replaces any value already stored under a token.
			h[ "$SponsorNumber" ] = p.GetString( "SponsorNumber" );
			h[ "$SponsorName" ] = p.GetString( "SponsorName" );
			h[ "$SponsorNameReverse" ] = p.GetString( "SponsorNameReverse" );
			h[ "$SponsorNameFormal" ] = p.GetString( "SponsorNameFormal" );
			h[ "$SponsorAddLine1" ] = p.GetString( "SponsorAddLine1" );
			h[ "$SponsorAddLine2" ] = p.GetString( "SponsorAddLine2" );
			h[ "$SponsorAddress" ] = p.GetString( "SponsorAddress" );
			h[ "$SponsorCity" ] = p.GetString( "SponsorCity" );
			h[ "$SponsorStateCode" ] = p.GetString( "SponsorStateCode" );
			h[ "$SponsorStateName" ] = p.GetString( "SponsorStateName" );
			h[ "$SponsorCountry" ] = p.GetString( "SponsorCountry" );
			h[ "$SponsorZip" ] = p.GetString( "SponsorZip" );
			h[ "$SponsorLocale" ] = p.GetString( "SponsorLocale" );
			h[ "$SponsorAddFull" ] = p.GetString( "SponsorAddFull" );
			h[ "$SponsorPhone" ] = p.GetString( "SponsorPhone" );
			h[ "$SponsorEMail" ] = p.GetString( "SponsorEMail" );
		}
	}
}
