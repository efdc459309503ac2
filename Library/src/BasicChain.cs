/*
 * Walks a chain of database records upward from a start record, one lookup per step, and moves
 * chain settings and results to and from a small XML format. BasicChain holds the start and stop
 * points that both variants share. BasicChainList stores each step as a tab-separated text row of
 * chosen fields; BasicChainRead stores each step as a full record cloned from a prototype in its
 * tables list. Parameters-mode MarkupIn is expected before Trace, and Trace refills the result
 * list on every call. Every failure surfaces as a plain Exception prefixed with the class name.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	//=========================
	// Base class of the chains
	//=========================

	public abstract class BasicChain
	{
		/// <summary>
		/// Table and guid of the first record visited. If the start and all stop values are empty,
		/// Trace returns an empty result instead of failing.
		/// </summary>
		public string start_table;
		public string start_guid;
		/// <summary>
		/// Optional stop point. With a guid set, tracing ends at that guid, and if a table is also
		/// set it must match or the trace fails. With only a table set, tracing ends at the first
		/// record of that table. With neither, it runs until the parent links are empty.
		/// </summary>
		public string stop_table;
		public string stop_guid;

		public abstract void	MarkupIn( ChainModeMarkup m, string t );
		public abstract string	MarkupOut( ChainModeMarkup m );
		public abstract void	Trace( Database d );

		public BasicChain()
		{
			start_table = string.Empty;
			start_guid  = string.Empty;
			stop_table  = string.Empty;
			stop_guid   = string.Empty;
		}

		/// <summary>
		/// Returns the named attribute of the named child element, or an empty string when either
		/// is absent, so missing parameters read as empty rather than failing.
		/// </summary>
		protected string Parameter( XmlElement e_root, string e_name, string a_name )
		{
			string par = string.Empty;
			XmlElement e = e_root[e_name];
			if( e != null )
			{
				if( e.HasAttribute(a_name) ) { par = e.GetAttribute(a_name); }
			}
			return par;
		}
	}

	//===============================
	// Chain: Linear list of values
	//===============================

	public class BasicChainList : BasicChain
	{
		/// <summary>
		/// Extra field names copied into each traced row after the table and guid.
		/// </summary>
		public string[] field_name;
		public ArrayList link_list;

		public BasicChainList() : base()
		{
			field_name = new string [0];
			link_list = new ArrayList();
		}
		
		//------------
		// Markup-In
		//------------

		public override void MarkupIn( ChainModeMarkup m, string t )
		{
			// Blank or whitespace-only text leaves all current state untouched.
			if( t.Trim().Length > 0 )
			{
				try
				{
					XmlDocument doc = new System.Xml.XmlDocument();
					try { doc.LoadXml( t ); } catch( Exception ex ) { throw( new Exception("Cannot parse document {" + ex.Message + "}") ); }
					
					// The root element must be named exactly Chain, while the child tags below it
					// are matched ignoring case.
					XmlElement root = doc["Chain"];
					if( root == null ) { throw( new Exception("Element \"Chain\" not found") ); }

					switch( m )
					{
						case ChainModeMarkup.Parameters :
						{
							start_table = Parameter( root, "StartTable", "Name" );
							start_guid  = Parameter( root, "StartGuid",  "Data" );
							stop_table  = Parameter( root, "StopTable",  "Name" );
							stop_guid   = Parameter( root, "StopGuid",   "Data" );
								
							// Field names are gathered into one tab-joined string and then split,
							// so a List with no usable Field elements leaves an empty array.
							field_name = new string [0];
							XmlElement e_list = root[ "List" ];
							if( e_list != null )
							{
								string t_list = string.Empty;

								XmlNodeList nl = e_list.ChildNodes;
								int nl_count = nl.Count;
								for( int i=0; i<nl_count; i++ )
								{
									if( nl[i].NodeType == XmlNodeType.Element )
									{
										if( string.Compare( nl[i].Name, "Field", true ) == 0 )
										{
											XmlElement e_item = (XmlElement) nl[i];
											if( e_item.HasAttribute("Name") )
											{
												if( t_list.Length > 0 ) { t_list += '\t'; }
												t_list += e_item.GetAttribute( "Name" );
											}
										}
									}
								}
								if( t_list.Length > 0 ) { field_name = t_list.Split('\t'); }
							}
							break;
						}
						case ChainModeMarkup.Data :
						{
							// Data mode replaces the results with the Data attribute of each Item
							// directly under Chain; Items without that attribute are skipped.
							link_list.Clear();
							XmlNodeList nl2 = root.ChildNodes;
							int nl2_count = nl2.Count;
							for( int i2=0; i2<nl2_count; i2++ )
							{
								if( nl2[i2].NodeType == XmlNodeType.Element )
								{
									if( string.Compare( nl2[i2].Name, "Item", true ) == 0 )
									{
										XmlElement e_row = (XmlElement) nl2[i2];
										if( e_row.HasAttribute("Data") )
										{
											link_list.Add( e_row.GetAttribute("Data") );
										}
									}
								}
							}
							break;
						}
					}
				}

				catch( Exception ex ) { throw( new Exception( "Library.BasicChainList - " + ex.Message ) ); }
			}
		}

		//-------------
		// Markup-Out
		//-------------

		public override string MarkupOut( ChainModeMarkup m )
		{
			string t = string.Empty;

			t += "<Chain>\r\n";

			switch( m )
			{
				case ChainModeMarkup.Parameters :
				{
					t += "\t<StartTable Name=\"" + start_table + "\" />\r\n"; 
					t += "\t<StartGuid  Data=\""  + start_guid  + "\" />\r\n"; 
					t += "\t<StopTable  Name=\"" + stop_table  + "\" />\r\n"; 
					t += "\t<StopGuid   Data=\""  + stop_guid   + "\" />\r\n"; 
			        
					t += "\t<List>\r\n";
					int fn_c = field_name.Length;
					for( int fn=0; fn<fn_c; fn++ )
					{
						t += "\t\t<Field Name=\"" + MyXMLEscape.Out( field_name[fn] ) + "\" />\r\n";
					}
					t += "\t</List>\r\n";

					break;
				}
				case ChainModeMarkup.Data :
				{
					int count = link_list.Count;
					for( int i=0; i<count; i++ )
					{
						t += "\t<Item Data=\"" + MyXMLEscape.Out( (string) link_list[i] ) + "\" />\r\n";
					}
					break;
				}
			}

			t += "</Chain>\r\n";

			return t;
		}

		//--------
		// Trace
		//--------

		public override void Trace( Database d )
		{
			// Results are cleared first, so a failed trace leaves only the steps gathered before
			// the error.
			link_list.Clear();

			try
			{
				string n_tab = start_table;
				string n_gui = start_guid;
				
				int fn_c = field_name.Length;
				// Columns requested for each step: the parent link first, so the next step can be
				// found, then the user fields. Each returned row splits with column 0 ahead of
				// these, so ParentTable lands at index 1, ParentGuid at 2 and user field i at 3+i.
				string[] fn = new string[ 2 + fn_c];
				fn[0] = "ParentTable";
				fn[1] = "ParentGuid";
				for( int i=0; i<fn_c; i++ ) { fn[ 2 + i ] = field_name[i]; }
				
				bool stop = false;
				while( !stop )
				{
					// With no stop point, the walk ends here once the parent link comes back
					// empty, and a fully empty start gives an empty list. While a stop point is
					// still unmet, an empty link fails on the checks below.
					if( n_tab.Length == 0 && n_gui.Length == 0 && stop_table.Length == 0 && stop_guid.Length == 0 ) { break; }
					if( n_tab.Length == 0 ) { throw( new Exception("Invalid link {No table}") ); }
					if( n_gui.Length == 0 ) { throw( new Exception("Invalid link {No guid}")  ); }

					// Looks up the current record by guid, with single quotes doubled so the guid
					// stays one string literal in the filter.
					ArrayList al = d.List( n_tab, "MyGuid", fn, "MyGuid = '" + n_gui.Replace( "'", "''" ) + "'", string.Empty );

					int al_count = al.Count;
					// Zero matches and several matches both abort the trace; only a unique record
					// lets it continue.
					switch( al_count )
					{
						case 0 :
						{
							throw( new Exception( "Missing link {" + n_tab + "=" + n_gui + "}" ) );
						}		
						case 1 :
						{
							// Example: with field_name {"Title"}, a row for Doc/G5 that splits
							// into [key, Folder, G4, Reports] appends "Doc\tG5\tReports" and moves
							// on to Folder/G4.
							string[] t = ((string)al[0]).Split('\t');
					
							string next_tab = t[1];
							string next_gui = t[2];

							string s = string.Empty;
							s += n_tab + "\t" + n_gui;
							for( int i=0; i<fn_c; i++ )
							{
								s += "\t" + t[ 3 + i ];
							}
							// The current record is added before the stop test, so the stop record
							// itself ends the list.
							link_list.Add( s );

							if( stop_guid.Length > 0 )
							{
								if( string.Compare( stop_guid, n_gui, true ) == 0 )
								{
									if( stop_table.Length > 0 )
									{
										if( string.Compare( stop_table, n_tab, true ) == 0 )
										{
											stop = true;
										}
										else
										{
											throw( new Exception( "Link mismatch {Expected table \"" + stop_table + "\", found \"" + n_tab + "\"}" ) );
										}
									}
									else
									{
										stop = true;
									}
								}
							}
							else
							{
								if( stop_table.Length > 0 )
								{
									if( string.Compare( stop_table, n_tab, true ) == 0 ) { stop = true; }
								}
							}

							// Advance to the parent; if a stop was reached, the loop exits before
							// these values are used.
							n_tab = next_tab;
							n_gui = next_gui;

							break;
						}
						default :
						{
							throw( new Exception( "Multiple links {" + n_tab + "=" + n_gui + "}" ) );
						}
					}
				}
			}

			catch( Exception ex ) { throw( new Exception( "Library.BasicChainList - " + ex.Message ) ); }
		}
	}

	//================================
	// Chain: Linear list of tables
	//================================

	public class BasicChainRead : BasicChain
	{
		/// <summary>
		/// Prototype records, one per known table name. They must be filled before Data-mode
		/// MarkupIn or Trace, which clone them by case-insensitive name match.
		/// </summary>
		public ArrayList tables;
		/// <summary>
		/// Traced or loaded records, start record first, each a clone of a prototype.
		/// </summary>
		public ArrayList links;

		public BasicChainRead() : base()
		{
			tables = new ArrayList();
			links  = new ArrayList();
		}
		
		//------------
		// Markup-In
		//------------

		public override void MarkupIn( ChainModeMarkup m, string t )
		{
			if( t.Trim().Length > 0 )
			{
				try
				{
					XmlDocument doc = new System.Xml.XmlDocument();
					try { doc.LoadXml( t ); } catch( Exception ex ) { throw( new Exception("Cannot parse document {" + ex.Message + "}") ); }
					
					XmlElement root = doc["Chain"];
					if( root == null ) { throw( new Exception("Element \"Chain\" not found") ); }

					switch( m )
					{
						case ChainModeMarkup.Parameters :
						{
							start_table = Parameter( root, "StartTable", "Name" );
							start_guid  = Parameter( root, "StartGuid",  "Data" );
							stop_table  = Parameter( root, "StopTable",  "Name" );
							stop_guid   = Parameter( root, "StopGuid",   "Data" );
							break;
						}
						case ChainModeMarkup.Data :
						{
							// Data mode rebuilds links from the Table elements inside Record; a
							// missing Record leaves links empty.
							links.Clear();
							XmlElement record = root[ "Record" ];
							if( record != null )
							{
								XmlNodeList nl = record.ChildNodes;
								int nl_count = nl.Count;
								for( int i=0; i<nl_count; i++ )
								{
									if( nl[i].NodeType == XmlNodeType.Element )
									{
										if( string.Compare( nl[i].Name, "Table", true ) == 0 )
										{
											XmlElement e_row = (XmlElement) nl[i];
											if( e_row.HasAttribute("Name") )
											{
												string n = e_row.GetAttribute("Name");
												bool found = false;
												foreach( TableBasic tb in tables )
												{
													if( string.Compare( n, tb.MyName, true ) == 0 )
													{
														// Each matching prototype is cloned and then filled
														// from this Table element's own XML, so the loaded
														// record keeps the prototype's type.
														TableBasic t_copy = (TableBasic) tb.Clone(false);
														t_copy.MarkupIn( TableModeMarkup.Parameters, e_row.OuterXml );
														links.Add( t_copy );
														found = true;
													}
												}
												// Unlike missing parameters, an unknown or unnamed
												// Table element aborts the load.
												if( !found ) { throw( new Exception( "Unknown link \"" + n + "\"" ) ); }
											}
											else
											{
												throw( new Exception( "Unidentified link" ) );
											}
										}
									}
								}
							}
							break;
						}
					}
				}

				catch( Exception ex ) { throw( new Exception( "Library.BasicChainRead - " + ex.Message ) ); }
			}
		}

		//-------------
		// Markup-Out
		//-------------

		public override string MarkupOut( ChainModeMarkup m )
		{
			string t = string.Empty;

			t += "<Chain>\r\n";

			switch( m )
			{
				case ChainModeMarkup.Parameters :
				{
					t += "\t<StartTable Name=\"" + start_table + "\" />\r\n"; 
					t += "\t<StartGuid  Data=\""  + start_guid  + "\" />\r\n"; 
					t += "\t<StopTable  Name=\"" + stop_table  + "\" />\r\n"; 
					t += "\t<StopGuid   Data=\""  + stop_guid   + "\" />\r\n"; 
					break;
				}
				case ChainModeMarkup.Data :
				{
					t += "\t<Record>\r\n";
					int count = links.Count;
					for( int i=0; i<count; i++ )
					{
						// Each record writes its own markup inside Record, which Data-mode
						// MarkupIn reads back.
						t += ((TableBasic)links[i]).MarkupOut( TableModeMarkup.Parameters );
					}
					t += "\t</Record>\r\n";
					break;
				}
			}

			t += "</Chain>\r\n";

			return t;
		}

		//--------
		// Trace
		//--------

		public override void Trace( Database d )
		{
			// Cleared first, so a failure keeps the records read before it.
			links.Clear();

			try
			{
				string n_tab = start_table;
				string n_gui = start_guid;
				
				bool stop = false;
				while( !stop )
				{
					if( n_tab.Length == 0 && n_gui.Length == 0 && stop_table.Length == 0 && stop_guid.Length == 0 ) { break; }
					if( n_tab.Length == 0 ) { throw( new Exception("Invalid link {No table}") ); }
					TableBasic tb = null;
					// The table is checked before the guid, so an unknown table is reported even
					// when the guid is empty.
					foreach( TableBasic t in tables ) { if( string.Compare( n_tab, t.MyName, true ) == 0 ) { tb = (TableBasic) t.Clone(false); } }
					if( tb == null ) { throw( new Exception("Invalid link {Unknown table \"" + n_tab + "\"}") ); }
					if( n_gui.Length == 0 ) { throw( new Exception("Invalid link {No guid}") ); }

					// d.Read fills the clone for this guid; the ParentTable and ParentGuid it
					// leaves on the clone give the next step.
					tb.MyGuid = n_gui;
					d.Read( tb );
					links.Add( tb );

					// Same stop rules as BasicChainList: a guid match, optionally confirmed by
					// table, or the first record in stop_table when only a table is set.
					if( stop_guid.Length > 0 )
					{
						if( string.Compare( stop_guid, n_gui, true ) == 0 )
						{
							if( stop_table.Length > 0 )
							{
								if( string.Compare( stop_table, n_tab, true ) == 0 )
								{
									stop = true;
								}
								else
								{
									throw( new Exception( "Link mismatch {Expected table \"" + stop_table + "\", found \"" + n_tab + "\"}" ) );
								}
							}
							else
							{
								stop = true;
							}
						}
					}
					else
					{
						if( stop_table.Length > 0 )
						{
							if( string.Compare( stop_table, n_tab, true ) == 0 ) { stop = true; }
						}
					}

					n_tab = tb.ParentTable;
					n_gui = tb.ParentGuid;
				}
			}

			catch( Exception ex ) { throw( new Exception( "Library.BasicChainRead - " + ex.Message ) ); }
		}
	}
}
