/*
 * Splits a user profile row into agent keys taken from its Office fields and broker keys taken
 * from its Company fields, then copies four agent keys into a document template or a scripting
 * hash. Pull has to run before ToTemplate or ToHash, which only read the packet. The six number
 * and list keys are written only when their source field is not null, so a packet reused across
 * rows can keep an earlier row's values for those keys.
 */
using System.Collections;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// child fields in user profile
	/// </summary>
	public class TableUser
	{
		/// <summary>
		/// load packet with user values 
		/// </summary>
		/// <param name="p">
		/// packet to be filled
		/// </param>
		/// <param name="t">
		/// user profile table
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
		/// load packet with user values 
		/// </summary>
		/// <param name="p">
		/// packet to be filled
		/// </param>
		/// <param name="d">
		/// user profile module data
		/// </param>
		/// <param name="locale_form">
		/// address locale form
		/// </param>
		public static void Pull( Packet p, ModuleData d, int locale_form )
		{
			// CompanyNumber is stored here as AgentNumber, while the "My" mapping for user
			// profiles stores the same field as MyNumber.
			if ( !d.IsNull( "CompanyNumber" ) )
			{
				p[ "AgentNumber" ] = (string) d.GetField( "CompanyNumber" );
			}

			if (!d.IsNull("ProducerNumber"))
			{
				p["ProducerNumber"] = (string)d.GetField("ProducerNumber");
			}

			// The list fields are copied as raw text; nothing here parses them.
			if ( !d.IsNull( "CompanyList" ) )
			{
				p[ "AgentCompanyList" ] = (string) d.GetField( "CompanyList" );
			}

			if ( !d.IsNull( "LicenseList" ) )
			{
				p[ "AgentLicenseList" ] = (string) d.GetField( "LicenseList" );
			}

			if ( !d.IsNull( "CertifyList" ) )
			{
				p[ "AgentCertifyList" ] = (string) d.GetField( "CertifyList" );
			}

			if ( !d.IsNull( "ServiceList" ) )
			{
				p[ "AgentServiceList" ] = (string) d.GetField( "ServiceList" );
			}

			// From here on every key is written on each call, null field or not.
			p[ "AgentName" ] = ComposeData.NameFull( d, string.Empty );
			p[ "AgentNameReverse" ] = ComposeData.NameFullReverse( d, string.Empty );
			p[ "AgentNameFormal" ] = ComposeData.NameFormal( d, string.Empty );
			p[ "AgentAgency" ] = (string) d.GetField( "OfficeName" );
			p[ "AgentAddLine1" ] = (string) d.GetField( "OfficeAddress" );
			p[ "AgentAddLine2" ] = (string) d.GetField( "OfficeAddress2" );
			p[ "AgentAddress" ] = ComposeData.Address( d, "Office" );
			p[ "AgentCity" ] = (string) d.GetField( "OfficeCity" );
			p[ "AgentStateCode" ] = (string) d.GetField( "OfficeStateCode" );
			p[ "AgentStateName" ] = (string) d.GetField( "OfficeStateName" );
			p[ "AgentCountry" ] = (string) d.GetField( "OfficeCountry" );
			p[ "AgentZip" ] = (string) d.GetField( "OfficeZip" );
			// locale_form goes to both the agent and the broker address calls, so the two
			// addresses use the same form.
			p[ "AgentLocale" ] = ComposeData.Locale( d, "Office", locale_form );
			p[ "AgentAddFull" ] = ComposeData.AddFull( d, "Office", locale_form );

			p[ "AgentPhone" ] = (string) d.GetField( "OfficePhone" );
			p[ "AgentEMail" ] = (string) d.GetField( "OfficeEMail" );

			// The Company fields become Broker keys, the same fields the "My" mapping uses as
			// office fields for a provider row.
			p[ "BrokerName" ] = (string) d.GetField( "CompanyName" );
			p[ "BrokerAddLine1" ] = (string) d.GetField( "CompanyAddress" );
			p[ "BrokerAddLine2" ] = (string) d.GetField( "CompanyAddress2" );
			p[ "BrokerAddress" ] = ComposeData.Address( d, "Company" );
			p[ "BrokerCity" ] = (string) d.GetField( "CompanyCity" );
			p[ "BrokerStateCode" ] = (string) d.GetField( "CompanyStateCode" );
			p[ "BrokerStateName" ] = (string) d.GetField( "CompanyStateName" );
			p[ "BrokerCountry" ] = (string) d.GetField( "CompanyCountry" );
			p[ "BrokerZip" ] = (string) d.GetField( "CompanyZip" );
			p[ "BrokerLocale" ] = ComposeData.Locale( d, "Company", locale_form );
			p[ "BrokerAddFull" ] = ComposeData.AddFull( d, "Company", locale_form );

			p[ "BrokerPhone" ] = (string) d.GetField( "CompanyPhone" );
			p[ "BrokerEMail" ] = (string) d.GetField( "CompanyEMail" );
		}

		/// <summary>
		/// substitute user values in document template
		/// </summary>
		public static void ToTemplate( Template layout, Packet p )
		{
			// Only four agent keys are substituted; the broker, number and list keys are not used
			// by this method.
			layout.SubToken( "$AgentName", p.GetString( "AgentName" ) );
			layout.SubToken( "$AgentNameReverse", p.GetString( "AgentNameReverse" ) );
			layout.SubToken( "$AgentAgency", p.GetString( "AgentAgency" ) );
			layout.SubToken( "$AgentAddFull", p.GetString( "AgentAddFull" ) );
		}

		/// <summary>
		/// save user values in document scripting hash table
		/// </summary>
		public static void ToHash( SortedList h, Packet p )
		{
			// Stores the same four tokens that ToTemplate substitutes; existing entries under
			// these tokens are replaced.
			h[ "$AgentName" ] = p.GetString( "AgentName" );
			h[ "$AgentNameReverse" ] = p.GetString( "AgentNameReverse" );
			h[ "$AgentAgency" ] = p.GetString( "AgentAgency" );
			h[ "$AgentAddFull" ] = p.GetString( "AgentAddFull" );
		}
	}
}
