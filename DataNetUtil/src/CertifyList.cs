using System;
using System.Xml;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// A list of CertifyItem objects, each a collection of facts describing a state license.
	/// </summary>
	public class CertifyList
	{
		/// <summary>
		/// constructor, creates empty CertifyList
		/// </summary>
		public CertifyList()
		{
			list = new System.Collections.ArrayList();
		}

		/// <summary>
		/// constructor, creates and loads a CertifyList from its markup form
		/// </summary>
		/// <param name="t">
		/// text to be marked into CertifyList
		/// </param>
		public CertifyList( string t )
		{
			list = new System.Collections.ArrayList();
			MarkupIn( t );
		}

		public int Count 
		{
			get
			{
				return list.Count;
			}
		}

		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// adds a certify item to end of list
		/// </summary>
		/// <param name="item">
		/// a CertifyItem
		/// </param>
		/// <returns>
		/// index to item in list   
		/// </returns>
		public int Add( CertifyItem item  )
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
		/// CertifyItem item
		/// </returns>
		public CertifyItem GetAt( int i )
		{
			CertifyItem item = (CertifyItem) list[ i ];
			return item;
		}

		/// <summary>
		/// sets item at index
		/// </summary>
		/// <param name="i">
		/// index to item in list
		/// </param>
		/// <param name="item">
		/// CertifyItem to be stored
		/// </param>
		/// <returns>
		/// adjusted index
		/// </returns>
		public int SetAt( int i, CertifyItem item )
		{
			list[ i ] = item;
			i = Sort( i );
			return i;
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
				if ( String.Compare( e_top.Name, "CertifyList", true ) == 0 )
				{
					for ( int i = 0; i < e_top.ChildNodes.Count; i++ )
					{
						if ( 
						( e_top.ChildNodes[ i ].NodeType == XmlNodeType.Element ) &&
						( String.Compare( e_top.ChildNodes[ i ].Name, "CertifyItem", true ) == 0 ) 
						)
						{
							XmlElement e_certify = (XmlElement) e_top.ChildNodes[ i ];
							CertifyItem item = new CertifyItem();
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

			t += "<CertifyList>\r\n";

			int n = list.Count;
			for ( int i = 0; i < n; i++ )
			{
				CertifyItem item = (CertifyItem) list[ i ];
				t += "\t" + item.MarkupOut() + "\r\n";
			}

			t += "</" + "CertifyList" + ">" + "\r\n";

			return MyXMLText.Collapse( t );
		}

		private int Sort( int i )
		{
			// BUBBLE SORT
			for (int last = list.Count-1; last > 0; --last)
			{
				for (int j = 0; j < last; ++j)
				{
					CertifyItem item1 = (CertifyItem) list[ j ];
					CertifyItem item2 = (CertifyItem) list[ j + 1 ];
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
