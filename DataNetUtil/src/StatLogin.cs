using System;
using System.Xml;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// stores last user login time and place
	/// </summary>
	public class StatLogin
	{
		/// <summary>
		/// constructor
		/// </summary>
		public StatLogin()
		{
			date = new DateTime( 0 );
			venue = string.Empty;
		}

		/// <summary>
		/// constructor for date and venue
		/// </summary>
		public StatLogin( DateTime date, string venue )
		{
			this.date = date;
			this.venue = venue;
		}

		/// <summary> 
		/// display text 
		/// </summary>
		public string Text
		{
			get
			{
				string t = string.Empty;
				if ( date.Ticks > 0 )
				{
					t += date.ToString( "g" );
					if ( venue.Length > 0 )
					{
						t += " - " + venue;
					}
				}
				return t;
			}
		}

		/// <summary>
		/// load values from xml element
		/// </summary>
		public void Pull( XmlElement e_login )
		{
			if ( e_login.HasAttribute( "Date" ) )
			{
				date = MyConvert.ToDateTime( e_login.GetAttribute( "Date" ) );
			}
			if ( e_login.HasAttribute( "Venue" ) )
			{
				venue = e_login.GetAttribute( "Venue" );
			}
		}

		/// <summary>
		/// write values to xml element
		/// </summary>
		public void Push( XmlElement e_login )
		{
			e_login.SetAttribute( "Date", MyConvert.ToString( date ) );
			e_login.SetAttribute( "Venue", venue );
		}

		/// <summary>
		/// write stats to xml element
		/// </summary>
		public void Revise( XmlElement e_stats )
		{
			XmlElement e_login = e_stats[ Element ];
			if ( e_login == null )
			{
				e_login = e_stats.OwnerDocument.CreateElement( Element );
				e_stats.AppendChild( e_login );
			}
			e_login.RemoveAll();
			Push( e_login );
		}

		/// <summary>
		/// last login stat xml element name
		/// </summary>
		public static string Element = "LastLogin";

		/// <summary>
		/// stat: last login date
		/// </summary>
		public DateTime date;

		/// <summary>
		/// stat: last login venue
		/// </summary>
		public string venue;
	}
}
