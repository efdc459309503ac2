/*
 * Appends activity records as rows to monthly Excel workbooks through the Jet OLE DB provider.
 * ActivityLogEntry stamps itself with the current time and holds an event string plus five
 * Packets. ActivityLogFile resolves a log folder one level above the assembly's resource path.
 * Append_XLS then picks a year-month workbook, copies in a template through ResLoad when that
 * workbook is missing, builds a quoted value list whose trailing columns depend on the log kind,
 * and inserts that list into the Log sheet.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using Library;

namespace WebPage
{
	public class ActivityLogEntry
	{
		public DateTime TheDate;
		public String TextDate;
		public String TextTime;
		public String TheEvent;
		public Packet DataAgent, DataClient, DataProduct, DataIn, DataOut;

		public ActivityLogEntry()
		{
			// The time is taken when the entry is constructed, not when it is written; "d" and "t"
			// give the current culture's short date and short time text.
			TheDate = DateTime.Now;
			TextDate = TheDate.ToString("d");
			TextTime = TheDate.ToString("t");
			TheEvent = String.Empty;
			DataAgent = new Packet();
			DataClient = new Packet();
			DataProduct = new Packet();
			DataIn = new Packet();
			DataOut = new Packet();
		}

		/// <summary>
		/// Append_XLS reads DataAgent, DataClient and DataProduct for every kind, and reads DataIn
		/// or DataOut for the TA, FIA and SPIWL kinds, so these should hold packets.
		/// </summary>
		public ActivityLogEntry( String the_event, Packet data_agent, Packet data_client, Packet data_product, Packet data_in, Packet data_out )
		{
			TheDate = DateTime.Now;
			TextDate = TheDate.ToString("d");
			TextTime = TheDate.ToString("t");
			TheEvent = the_event;
			DataAgent = data_agent;
			DataClient = data_client;
			DataProduct = data_product;
			DataIn = data_in;
			DataOut = data_out;
		}
	}

	public class ActivityLogFile
	{
		// Root Path
		String r_path;
		String r_file;
		String r_name;

		// Log Path
		String l_path, l_folder;

		public ActivityLogFile()
		{
			AssemblyInfo s = new AssemblyInfo();
			r_path = s.RPath;
			r_file = "WebPageActivity.NETRes";
			// r_name is the prefix of the extract spec that Append_XLS passes to ResLoad.
			r_name = r_path + r_file;
			// Goes through the property rather than the field so that l_path is computed as well.
			LogFolder = "Log";
		}

		public String LogFolder
		{
			get { return l_folder; }
			set
			{
				l_folder = value;
				// For example, an r_path of C:\site\bin\ becomes C:\site after GetFullPath, so
				// l_path is C:\site\Log\; the trailing separator matters because Append_XLS
				// appends the file name directly.
				l_path = System.IO.Path.Combine( System.IO.Path.GetFullPath( r_path + ".." ), l_folder ) + System.IO.Path.DirectorySeparatorChar;
			}
		}

		public void Append_XLS( String LogMaster, ActivityLogEntry e )
		{
			// Month 3 of year Y gives "Y-03.xls", so there is one workbook per month.
			String tmp = l_path + e.TheDate.Year.ToString() + "-" + e.TheDate.Month.ToString().PadLeft( 2, '0' ) + ".xls";
			// The first write of a month creates the workbook from a template named LogMaster +
			// ".xls", which needs a Log sheet whose columns match the values built below.
			if( ! File.Exists( tmp ) )
			{
				ResLoad r = new ResLoad();
				r.Extract( r_name + "|" + LogMaster + ".xls", tmp );
			}
			String strCon = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + tmp + "; Extended Properties=Excel 8.0;";
			OleDbConnection myOleCon = new OleDbConnection( strCon );
			
			String sheet = "Log";

			String save = "";
			// Each value is single-quoted with its embedded quotes doubled, and an empty value is
			// written as a single space.
			save += "'" + ( e.TextDate.Length == 0 ? " " : e.TextDate.Replace( "'", "''" ) ) + "'";
			save += ",'" + ( e.TextTime.Length == 0 ? " " : e.TextTime.Replace( "'", "''" ) ) + "'";
			save += ",'" + ( e.TheEvent.Length == 0 ? " " : e.TheEvent.Replace( "'", "''" ) ) + "'";

			String agent_name = e.DataAgent.GetString( "AgentName" );
			String agent_phone = e.DataAgent.GetString( "AgentPhone" );
			String agent_email = e.DataAgent.GetString( "AgentEMail" );
			String agent_number = e.DataAgent.GetString( "AgentNumber" );

			save += ",'" + ( agent_name.Length == 0 ? " " : agent_name.Replace( "'", "''" ) ) + "'";
			save += ",'" + ( agent_phone.Length == 0 ? " " : agent_phone.Replace( "'", "''" ) ) + "'";
			save += ",'" + ( agent_email.Length == 0 ? " " : agent_email.Replace( "'", "''" ) ) + "'";
			save += ",'" + ( agent_number.Length == 0 ? " " : agent_number.Replace( "'", "''" ) ) + "'";

			String client_name = e.DataClient.GetString( "ClientName" );
			int client_sex = e.DataClient.GetInt32( "ClientSex" );
			int client_age = e.DataClient.GetInt32( "ClientAge" );

			String str = client_name;

			// Sex 0 reads as Male and any other value as Female, so "Ann" with sex 1 and age 40
			// gives "Ann (Female, Age 40)"; an empty name leaves sex and age out.
			if( str.Length > 0 )
				str = client_name + " (" + ( client_sex == 0 ? "Male" : "Female" ) + ", Age " + client_age.ToString() + ")";

			save += ",'" + ( str.Length == 0 ? " " : str.Replace( "'", "''" ) ) + "'";

			String client_state = e.DataClient.GetString( "ClientStateCode" );

			save += ",'" + ( client_state.Length == 0 ? " " : client_state.Replace( "'", "''" ) ) + "'";

			// The "[SM]" marker is stripped from the product name before it is stored.
			String product_name = e.DataProduct.GetString( "ProductName" ).Replace( "[SM]", String.Empty );

			save += ",'" + ( product_name.Length == 0 ? " " : product_name.Replace( "'", "''" ) ) + "'";

			// The shared part has ten columns. TERM, UL and unmatched kinds add none, TA adds 2,
			// FIA adds 4 and SPIWL adds 7. The match ignores case, while the template name keeps
			// LogMaster's own case.
			switch( LogMaster.ToUpper() )
			{
				case "TERM":
				case "UL":
				{
					break;
				}

				case "TA":
				{
					String Premium = e.DataIn.GetString( "TextPremium" );
					String Withdrawal = e.DataIn.GetString( "TextWithdrawal" );

					save += ",'" + ( Premium.Length == 0 ? " " : Premium.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Withdrawal.Length == 0 ? " " : Withdrawal.Replace( "'", "''" ) ) + "'";

					break;
				}

				case "FIA":
				{
					String Premium = e.DataIn.GetString( "TextPremium" );
					String Withdrawal = e.DataIn.GetString( "TextWithdrawal" );
					String Strats = e.DataIn.GetString( "TextStratList" );
					String Rider = e.DataIn.GetString( "TextRider" );

					save += ",'" + ( Premium.Length == 0 ? " " : Premium.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Withdrawal.Length == 0 ? " " : Withdrawal.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Strats.Length == 0 ? " " : Strats.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Rider.Length == 0 ? " " : Rider.Replace( "'", "''" ) ) + "'";

					break;
				}

				case "SPIWL":
				{
					String Class = e.DataIn.GetString( "TextClass" );
					// Amount and Premium come from the output packet, and the other fields come
					// from the input packet.
					String Amount = e.DataOut.GetString( "TextAmount" );
					String Type = e.DataIn.GetString( "TextType" );
					String Premium = e.DataOut.GetString( "TextPremium" );
					String SPIA = e.DataIn.GetString( "TextSPIA" );
					String Withhold = e.DataIn.GetString( "TextWithhold" );
					String Strats = e.DataIn.GetString( "TextStratList" );

					save += ",'" + ( Class.Length == 0 ? " " : Class.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Amount.Length == 0 ? " " : Amount.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Type.Length == 0 ? " " : Type.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Premium.Length == 0 ? " " : Premium.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( SPIA.Length == 0 ? " " : SPIA.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Withhold.Length == 0 ? " " : Withhold.Replace( "'", "''" ) ) + "'";
					save += ",'" + ( Strats.Length == 0 ? " " : Strats.Replace( "'", "''" ) ) + "'";

					break;
				}
			}

			// There is no column list, so the values fill the sheet's columns in order.
			OleDbCommand myCommand = new OleDbCommand( "INSERT INTO `" + sheet + "$` VALUES (" + save + ")", myOleCon );
			
			// The connection is opened only for the insert, and the finally block closes it even
			// if the insert throws.
			myOleCon.Open();
			try
			{
				myCommand.ExecuteNonQuery();
			}
			finally
			{
				myOleCon.Close();
			}
		}
	}
}
