using System;
using Library;
using DataNetModule;


namespace DataNetUtil
{
	/// <summary>
	/// child fields in deposit table
	/// </summary>
	public class TableCreditCard
	{
		/// <summary>
		/// pull fields from table
		/// </summary>
		public static void Pull( Packet p, TableBasic t )
		{
			Pull( p, ModuleData.FromTable( t ) );
		}

		/// <summary>
		/// pull fields from module data	
		/// </summary>
		public static void Pull( Packet p, ModuleData d )
		{
			p[ "CardType" ] = (string) d.GetField( "CardType" );
			p[ "CardNumber" ] = (string) d.GetField( "CardNumber" );
			p[ "CardDateExpire" ] = (DateTime) d.GetField( "CardDateExpire" );
			p[ "CardName" ] = (string) d.GetField( "CardName" );
			p[ "CardSecurity" ] = (string) d.GetField( "CardSecurity" );

			Packet p_data_cardholder = new Packet();
			p_data_cardholder.MarkupIn( (string) d.GetField( "DataCardholder" ), "Packet" );
			p[ "DataCardholder" ] = p_data_cardholder;
		}
	}
}
