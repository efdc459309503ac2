using System;
using System.Xml;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// markup out/in for single service item
	/// </summary>
	public class ServiceItem
	{
		/// <summary>
		/// constructor
		/// </summary>
		public ServiceItem()
		{
			code = String.Empty;
			name = String.Empty;
			d_expire = new DateTime( 0 );
		}

		/// <summary>
		/// load from xml element
		/// </summary>
		/// <param name="e">
		/// xml element
		/// </param>
		public void MarkupIn( XmlElement e )
		{
			// data attributes
			if ( e.HasAttribute( "Code" ) ) 
			{
				code = e.GetAttribute( "Code" );
			}
			if ( e.HasAttribute( "Name" ) )
			{
				name = e.GetAttribute( "Name" );
			}
			if ( e.HasAttribute( "DateExpire" ) )
			{
				d_expire = MyConvert.ToDateTime( e.GetAttribute( "DateExpire" ) );
			}
			else
			{
				d_expire = new DateTime( 0 );
			}
		}

		/// <summary>
		/// save to text
		/// </summary>
		/// <returns>
		/// xml text
		/// </returns>
		public string MarkupOut()
		{
			string t = string.Empty;
			t += "<ServiceItem";

			// data attributes
			t += " " + "Code" + "=" + "\"" + MyXMLEscape.Out( code ) +	"\"";
			t += " " + "Name" + "=" + "\"" + MyXMLEscape.Out( name ) +	"\"";
			if ( d_expire.Ticks > 0 )	
			{
				t += " " + "DateExpire" + "=" + "\"" + MyConvert.ToString( d_expire ) +	"\"";
			}
			t += " " + "/" + ">";
			return t;
		}

		/// <summary>
		/// compares one to another where zero means the same
		/// </summary>
		/// <returns>
		/// negative is this &lt; that, positive this &gt; that
		/// </returns>
		public int Compare( ServiceItem that )
		{
			int comp = 0;
			comp = String.Compare( name, that.name );
			return comp;
		}

		public string code;
		public string name;
		public DateTime d_expire;
	}

	/// <summary>
	/// xml list of services
	/// </summary>
	public class ServiceList
	{
		/// <summary>
		/// constructor
		/// </summary>
		public ServiceList()
		{
			list = new System.Collections.ArrayList();
		}

		/// <summary>
		/// constructor, construct from xml text
		/// </summary>
		/// <param name="t">
		/// xml text
		/// </param>
		public ServiceList( string t )
		{
			list = new System.Collections.ArrayList();
			MarkupIn( t );
		}

		/// <summary>
		/// count of items
		/// </summary>
		public int Count 
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>
		/// empties list
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// adds a service item to end of list
		/// </summary>
		/// <param name="item">
		/// a ServiceItem
		/// </param>
		/// <returns>
		/// index to item in list   
		/// </returns>
		public int Add( ServiceItem item  )
		{
			int i = list.Add( item );
			i = Sort( i );
			return i;
		}

		/// <summary>
		/// gets item at index 
		/// </summary>
		/// <param name="i">
		/// index to item in list
		/// </param>
		/// <returns>
		/// ServiceItem item
		/// </returns>
		public ServiceItem GetAt( int i )
		{
			ServiceItem item = (ServiceItem) list[ i ];
			return item;
		}

		/// <summary>
		/// sets item at index
		/// </summary>
		/// <param name="i">
		/// index to item in list
		/// </param>
		/// <param name="item">
		/// ServiceItem to be stored
		/// </param>
		/// <returns>
		/// adjusted index
		/// </returns>
		public int SetAt( int i, ServiceItem item )
		{
			list[ i ] = item;
			i = Sort( i );
			return i;
		}

		/// <summary>
		/// find list item with matching code
		/// </summary>
		/// <param name="code">
		/// service code
		/// </param>
		/// <returns>
		/// ServiceItem item
		/// </returns>
		public ServiceItem Find( string code )
		{
			ServiceItem item = null;
			foreach ( ServiceItem x in list )
			{
				if ( String.Compare( x.code, code, true ) == 0 )
				{
					item = x;
					break;
				}
			}
			return item;
		}

		/// <summary>
		/// reads xml text into object
		/// </summary>
		/// <param name="t">
		/// xml text
		/// </param>
		public void MarkupIn( string t )
		{
			if ( t.Length > 0 )
			{
				try
				{
					XmlDocument x_top = new XmlDocument();
					x_top.XmlResolver = null;
					x_top.LoadXml( t );
					MarkupIn( x_top );
				}
				catch
				{
					throw;
				}
			}
		}

		/// <summary>
		/// reads xml text into object
		/// </summary>
		/// <param name="d">
		/// xml document object
		/// </param>
		public void MarkupIn( XmlDocument d )
		{
			XmlElement e_top = d.DocumentElement;
			if ( e_top != null )
			{
				if ( String.Compare( e_top.Name, "ServiceList", true ) == 0 )
				{
					for ( int i = 0; i < e_top.ChildNodes.Count; i++ )
					{
						if ( 
						( e_top.ChildNodes[ i ].NodeType == XmlNodeType.Element ) &&
						( String.Compare( e_top.ChildNodes[ i ].Name, "ServiceItem", true ) == 0 ) 
						)
						{
							XmlElement e_certify = (XmlElement) e_top.ChildNodes[ i ];
							ServiceItem item = new ServiceItem();
							item.MarkupIn( e_certify );
							Add( item );
						}
					}
				}
			}
		}

		/// <summary>
		/// writes out xml text from object
		/// </summary>
		/// <returns>
		/// xml text
		/// </returns>
		public string MarkupOut()
		{
			string t = String.Empty;

			t += "<ServiceList>\r\n";

			int n = list.Count;
			for ( int i = 0; i < n; i++ )
			{
				ServiceItem item = (ServiceItem) list[ i ];
				t += "\t" + item.MarkupOut() + "\r\n";
			}

			t += "</" + "ServiceList" + ">" + "\r\n";

			return MyXMLText.Collapse( t );
		}

		private int Sort( int i )
		{
			// BUBBLE SORT
			for (int last = list.Count-1; last > 0; --last)
			{
				for (int j = 0; j < last; ++j)
				{
					ServiceItem item1 = (ServiceItem) list[ j ];
					ServiceItem item2 = (ServiceItem) list[ j + 1 ];
					if ( item1.Compare( item2 ) > 0 )
					{
						list[ j ] = item2;
						list[ j + 1 ] = item1;
						if ( i == j ) { i += 1; }
						else if ( i == j + 1 ) { i -= 1; }
					}
				}
			}
			return i;
		}

		public System.Collections.ArrayList list;
	}
}
