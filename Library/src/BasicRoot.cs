/*
 * Filters database records down to those that lie under one root record, by climbing each record's
 * ParentTable/ParentGuid links until the root guid, a dead end or an excluded deleted node is
 * reached. BasicRoot holds the root guid, the deleted-record switch and the result list.
 * BasicRootQuery starts from records returned by a query list and also stores on each kept record
 * the path it climbed; BasicRootList starts from tab-separated rows of one table. Both walk the
 * results backwards, cache decided table/guid pairs so shared ancestors are looked up once, and
 * report progress from 0 to 100. Parameters must be loaded through MarkupIn before GetResult.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	//======================
	// Base class of roots
	//======================

	public abstract class BasicRoot
	{
		public string    root_guid;
		/// <summary>
		/// When false, a deleted record or deleted ancestor met while climbing ends the climb, and
		/// the record is rejected.
		/// </summary>
		public bool      keep_deleted;
		public ArrayList result;

		public abstract void MarkupIn( RootModeMarkup m, string t );
		public abstract string MarkupOut( RootModeMarkup m );

		public abstract void GetResult( Database d, BasicQueryProgress progress );
		/// <summary>
		/// Convenience overload with no progress reporting.
		/// </summary>
		public void GetResult( Database d )
		{
			GetResult( d, (BasicQueryProgress) null );
		}

		public BasicRoot()
		{
			root_guid    = string.Empty;
			keep_deleted = false;

			result = new ArrayList();
		}

		//---------------
		// Helper tools
		//---------------

		protected string NextStep( string next_table, string next_guid )
		{
			// Builds the cache key "table,guid" for a step. It returns empty when either part is
			// empty, so a walk that ran off the top yields no key, and solution lookups stop
			// there.
			string NS = string.Empty;
			if( next_table.Length > 0 && next_guid.Length > 0 )
			{
				NS = next_table + "," + next_guid;
			}
			return NS;
		}
	}

	//=====================
	// Root computed types
	//=====================

	public class BasicRootQuery : BasicRoot
	{
		/// <summary>
		/// Queries whose results form the candidate set; each QueryItem's table also serves as the
		/// prototype for records loaded in Data mode.
		/// </summary>
		public ArrayList q_list;

		public BasicRootQuery() : base()
		{
			q_list = new ArrayList();
		}
		
		//------------
		// Markup-In
		//------------

		public override void MarkupIn( RootModeMarkup m, string t )
		{
			if( t.Trim().Length > 0 )
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					try { doc.LoadXml( t ); } catch( Exception ex ) { throw( new Exception("Cannot parse document {" + ex.Message + "}") ); }
					
					XmlElement root = doc["Root"];
					if( root == null ) { throw( new Exception("Element \"Root\" not found") ); }
					
					// Guid is required in both modes. KeepDeleted is optional and keeps its
					// current value when absent.
					if( root.HasAttribute("Guid") ) { root_guid = root.GetAttribute("Guid"); }
						else { throw( new Exception("Attribute \"Guid\" not found in element \"Root\"") ); }
					if( root.HasAttribute("KeepDeleted") ) { keep_deleted = MyConvert.ToBoolean( root.GetAttribute("KeepDeleted") ); }

					switch( m )
					{
						case RootModeMarkup.Parameters :
						{
							XmlElement e_ql = root[ "QueryList" ];
							if( e_ql == null ) { throw( new Exception("Element \"QueryList\" not found") ); }

							q_list.Clear();
							int ql_c = e_ql.ChildNodes.Count;
							for( int ql=0; ql<ql_c; ql++ )
							{
								XmlNode node = e_ql.ChildNodes[ql];
								if( node.NodeType == XmlNodeType.Element )
								{
									if( string.Compare( node.Name, "QueryItem", true ) == 0 )
									{
										XmlElement e_row = (XmlElement) node;

										string tab = string.Empty;
										if( e_row.HasAttribute("Table") ) { tab = e_row.GetAttribute("Table"); }
										
										string wher = string.Empty;
										if( e_row.HasAttribute("Where") ) { wher = e_row.GetAttribute("Where"); }
										
										string orde = string.Empty;
										if( e_row.HasAttribute("Order") ) { orde = e_row.GetAttribute("Order"); }

										string excl = string.Empty;
										if( e_row.HasAttribute("Exclude") ) { excl = e_row.GetAttribute("Exclude"); }

										// Exclude is a comma-separated list; an empty attribute
										// gives an empty array rather than one empty entry.
										q_list.Add( new QueryItem( new TableBasic( tab ), wher, orde, excl.Length > 0 ? excl.Split(',') : new string[0] ) );
									}
								}
							}
							break;
						}
						case RootModeMarkup.Data :
						{
							// Table elements are matched to the query items by name, and the first
							// match wins. Names with no match are skipped without error, so q_list
							// must already be loaded.
							result.Clear();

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
												foreach( QueryItem q in q_list )
												{
													if( string.Compare( n, q.t.MyName, true ) == 0 )
													{
														TableBasic t_copy = (TableBasic) q.t.Clone( false );
														t_copy.MarkupIn( TableModeMarkup.Parameters, e_row.OuterXml );
														result.Add( t_copy );
														break;
													}
												}
											}
										}
									}
								}
							}
							break;
						}
					}
				}

				catch( Exception ex ) { throw( new Exception( "Library.BasicRootQuery - " + ex.Message ) ); }
			}
		}

		//-------------
		// Markup-Out
		//-------------

		public override string MarkupOut( RootModeMarkup m )
		{
			string t = string.Empty;

			t += "<Root Guid=\"" + root_guid + "\" KeepDeleted=\"" + keep_deleted.ToString() + "\" >\r\n";

			switch( m )
			{
				case RootModeMarkup.Parameters :
				{
					t += "\t<QueryList>\r\n";
					foreach( QueryItem q in q_list )
					{
						t += "\t\t" + q.MarkupOut() + "\r\n";
					}
					t += "\t</QueryList>\r\n";
					break;
				}
				case RootModeMarkup.Data :
				{
					t += "\t<Record>\r\n";
					int result_c = result.Count;
					for( int i=0; i<result_c; i++ ) { t +=  ((TableBasic)result[i]).MarkupOut( TableModeMarkup.Parameters ); }
					t += "\t</Record>\r\n";
					break;
				}
			}

			t += "</Root>\r\n";

			return t;
		}

		//--------------
		// Get result
		//--------------

		public override void GetResult( Database d, BasicQueryProgress progress )
		{
			// The query replaces the result list wholesale before filtering.
			result = d.Query( q_list );

			if( progress != null ) { progress.Invoke(0); }

			try
			{
				// Columns needed to climb one step: the parent link plus the deleted flag.
				// Returned rows split with column 0 first, so these land at indexes 1 to 3.
				string[] fn = new string[] { "ParentTable", "ParentGuid", "IsDeleted" };

				// already_checked maps a "table,guid" key to whether that key reaches the root.
				// already_checked_solution maps each key to the next key climbed, which gives the
				// path for later records that hit the cache.
				Hashtable already_checked = new Hashtable();
				Hashtable already_checked_solution = new Hashtable();

				int result_c = result.Count;
				// Walks backwards so that RemoveAt on the current index never shifts records still
				// to be visited.
				for( int ri2=result_c; ri2>0; ri2-- )
				{
					int ri = ri2-1;
					// For four results, progress runs 0, 25, 50, 75, then 100 after the loop. An
					// empty result skips the loop, so there is no division by zero.
					if( progress != null ) { progress.Invoke( (100 * (result_c-ri2) ) / result_c ); }

					TableBasic t = (TableBasic) result[ri];
					bool pass = false;
					ArrayList to_mark_false = new ArrayList();

					//--------------
					// Virtual step
					//--------------

					string this_tab = t.MyName;
					string this_gui = t.MyGuid;
					string n_tab = this_tab;
					string n_gui = this_gui;

					// A record that is the root itself passes at once and adds no cache entry.
					if( string.Compare( this_gui, root_guid, true ) == 0 )
					{
						pass = true;
					}
					else
					{
						// Otherwise the record's own key is checked in the cache first; a hit
						// reuses the earlier decision without any lookup.
						string NS3 = NextStep( this_tab, this_gui );
						object pass3 = already_checked[ NS3 ];
						if( pass3 == null )
						{
							to_mark_false.Add( NS3 );

							//--------------------------
							// Trace parents hierarchy
							//--------------------------

							n_tab = t.ParentTable;
							n_gui = t.ParentGuid;
							bool   n_del = t.IsDeleted;
							
							// Climbs while a parent guid exists and the current node is not a
							// deleted node being excluded; running out of parents leaves pass
							// false. The first check uses the record's own IsDeleted flag, and
							// later checks use the flag of each fetched parent.
							while( !( n_del && !keep_deleted ) && n_gui.Length > 0 )
							{
								if( string.Compare( n_gui, root_guid, true ) == 0 ) { pass = true; break; }

								string NS2 = NextStep( n_tab, n_gui );
								object pass2 = already_checked[ NS2 ];
								// A cached ancestor settles the record with that ancestor's
								// answer.
								if( pass2 != null )
								{
									pass = (bool) pass2;
									break;
								}
								else
								{
									// Every key visited on this climb is recorded, so all of them
									// receive the same outcome below.
									to_mark_false.Add( NS2 );

									// Fetches the single parent row by guid, with quotes doubled;
									// no row or several rows abort the whole filter.
									ArrayList parent = d.List( n_tab, "MyGuid", fn, "MyGuid = '" + n_gui.Replace( "'", "''" ) + "'", string.Empty );
									int parent_count = parent.Count;
									switch( parent_count )
									{
										case 0 :
										{
											throw( new Exception( "Missing link {" + n_tab + "=" + n_gui + "}" ) );
										}		
										case 1 :
										{
											string[] t_parent = ((string)parent[0]).Split('\t');

											n_tab = t_parent[1];
											n_gui = t_parent[2];
											n_del = ( MyConvert.ToInt32( t_parent[3] ) == 0 ? false : true );
											break;
										}
										default :
										{
											throw( new Exception( "Multiple links {" + n_tab + "=" + n_gui + "}" ) );
										}
									}
								}
							}
						}
						else
						{
							pass = (bool) pass3;
						}
					}

					//--------------
					// Mark checked
					//--------------

					for( int t_ind=0; t_ind<to_mark_false.Count; t_ind++ )
					{
						// Each visited key gets this record's outcome and is linked to the next
						// visited key; the last key links to where the climb stopped. Example:
						// Doc,G3 climbs to Folder,G2, whose parent Folder,G1 is the root. The list
						// is [Doc,G3, Folder,G2], with Doc,G3 linked to Folder,G2 and Folder,G2
						// linked to Folder,G1.
						already_checked.Add( to_mark_false[t_ind], pass );
						if( t_ind == (to_mark_false.Count-1) )
						{
							// The last one points to where the trace stopped
							already_checked_solution.Add( to_mark_false[t_ind], NextStep( n_tab, n_gui ) );
						}
						else
						{
							// else, skip to the next one
							already_checked_solution.Add( to_mark_false[t_ind], to_mark_false[t_ind + 1] );
						}
					}

					//-----------------------------
					// Remove if parents not found
					//-----------------------------

					if( !pass )
					{
						// Rejected records are dropped in place; removing index ri shifts nothing
						// still pending.
						result.RemoveAt( ri );
					}

					//-------------------------------------------------------
					// Evaluate solution path of determination, for parents
					//-------------------------------------------------------

					else
					{
						// Follows the solution links from this record's key until a key has no
						// entry, joining the visited keys with tabs. In the example, Tag becomes
						// "Folder,G2\tFolder,G1", because keys with the root guid never get an
						// entry. A record that hits the cache gets the path recorded by the
						// earlier climb.
						string NS5 = NextStep( t.MyName, t.MyGuid );
						string E_solution = string.Empty;
						while( true )
						{
							object NS6 = already_checked_solution[ NS5 ];
							if( ( NS6 is string ) == false ) { break; }
							NS5 = (string) NS6;

							if( E_solution.Length > 0 ) { E_solution += "\t"; }
							E_solution += NS5;
						}
						t.Tag = E_solution;
					}
				}
			}

			catch( Exception ex ) { throw( new Exception( "Library.BasicRootQuery - " + ex.Message ) ); }

			if( progress != null ) { progress.Invoke(100); }
		}
	}

	//---------------------

	public class BasicRootList : BasicRoot
	{
		/// <summary>
		/// Table to list. field_name must include ParentTable, ParentGuid and IsDeleted, which
		/// GetResult locates by position.
		/// </summary>
		public string   table_name;
		public string[] field_name;
		/// <summary>
		/// Filter and sort text passed straight to d.List.
		/// </summary>
		public string   where;
		public string   order;

		public BasicRootList() : base()
		{
			table_name = string.Empty;
			field_name = new string [0];
			where      = string.Empty;
			order      = string.Empty;
		}
		
		//------------
		// Markup-In
		//------------

		public override void MarkupIn( RootModeMarkup m, string t )
		{
			if( t.Trim().Length > 0 )
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					try { doc.LoadXml( t ); } catch( Exception ex ) { throw( new Exception("Cannot parse document {" + ex.Message + "}") ); }
					
					XmlElement root = doc["Root"];
					if( root == null ) { throw( new Exception("Element \"Root\" not found") ); }
					
					if( root.HasAttribute("Guid") ) { root_guid = root.GetAttribute("Guid"); }
						else { throw( new Exception("Attribute \"Guid\" not found in element \"Root\"") ); }
					if( root.HasAttribute("KeepDeleted") ) { keep_deleted = MyConvert.ToBoolean( root.GetAttribute("KeepDeleted") ); }

					switch( m )
					{
						case RootModeMarkup.Parameters :
						{
							table_name = Parameter( root, "Table", "Name" );
								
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
								
							where = Parameter( root, "Where", "Data" );
							order = Parameter( root, "Order", "Data" );

							break;
						}
						case RootModeMarkup.Data :
						{
							// Data mode reads Item elements directly under Root; results here are
							// tab-separated row strings, not records.
							result.Clear();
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
											result.Add( e_row.GetAttribute("Data") );
										}
									}
								}
							}
							break;
						}
					}
				}

				catch( Exception ex ) { throw( new Exception( "Library.BasicRootList  - " + ex.Message ) ); }
			}
		}

		//-------------
		// Markup-Out
		//-------------

		public override string MarkupOut( RootModeMarkup m )
		{
			string t = string.Empty;

			t += "<Root Guid=\"" + root_guid + "\" KeepDeleted=\"" + keep_deleted.ToString() + "\" >\r\n";

			switch( m )
			{
				case RootModeMarkup.Parameters :
				{
					t += "\t<Table Name=\"" + table_name + "\" />\r\n";
			        
					t += "\t<List>\r\n";
					int fn_c = field_name.Length;
					for( int fn=0; fn<fn_c; fn++ )
					{
						t += "\t\t<Field Name=\"" + MyXMLEscape.Out( field_name[fn] ) + "\" />\r\n";
					}
					t += "\t</List>\r\n";

					t += "\t<Where Data=\"" + MyXMLEscape.Out( where ) + "\" />\r\n";
					t += "\t<Order Data=\"" + MyXMLEscape.Out( order ) + "\" />\r\n";

					break;
				}
				case RootModeMarkup.Data :
				{
					int result_c = result.Count;
					for( int i=0; i<result_c; i++ )
					{
						t += "\t<Item Data=\"" + MyXMLEscape.Out( (string) result[i] ) + "\" />\r\n";
					}
					break;
				}
			}

			t += "</Root>\r\n";

			return t;
		}

		//--------------
		// Get result
		//--------------

		public override void GetResult( Database d, BasicQueryProgress progress )
		{
			int i;

			// Finds each required field's position in field_name, ignoring case, and fails before
			// any query if one is missing.
			int fn_parent_tab = -1;
			for( i=0; i<field_name.Length; i++ ) { if( string.Compare( field_name[i], "ParentTable", true ) == 0 ) { fn_parent_tab = i; break; } }
			if( fn_parent_tab == -1 ) { throw( new Exception("\"ParentTable\" not found in field list") ); }

			int fn_parent_gui = -1;
			for( i=0; i<field_name.Length; i++ ) { if( string.Compare( field_name[i], "ParentGuid", true ) == 0 ) { fn_parent_gui = i; break; } }
			if( fn_parent_gui == -1 ) { throw( new Exception("\"ParentGuid\" not found in field list") ); }

			int fn_is_del = -1;
			for( i=0; i<field_name.Length; i++ ) { if( string.Compare( field_name[i], "IsDeleted", true ) == 0 ) { fn_is_del = i; break; } }
			if( fn_is_del == -1 ) { throw( new Exception("\"IsDeleted\" not found in field list") ); }

			// Each row splits with its guid at index 0 and field i at index i+1, which is why the
			// parent columns below are read at position plus one.
			result = d.List( table_name, "MyGuid", field_name, where, order );

			if( progress != null ) { progress.Invoke(0); }

			try
			{
				string[] fn = new string[] { "ParentTable", "ParentGuid", "IsDeleted" };
				Hashtable already_checked = new Hashtable();

				int result_c = result.Count;
				for( int ri2=result_c; ri2>0; ri2-- )
				{
					int ri = ri2-1;
					if( progress != null ) { progress.Invoke( (100 * (result_c-ri2)) / result_c ); }

					string s = (string) result[ri];
					string[] t = s.Split('\t');
					bool pass = false;
					ArrayList to_mark_false = new ArrayList();

					//--------------
					// Virtual step
					//--------------

					string this_tab = table_name;
					// Column 0 is taken as this row's guid, and table_name is the table for every
					// row.
					string this_gui = t[0];

					if( string.Compare( this_gui, root_guid, true ) == 0 )
					{
						pass = true;
					}
					else
					{
						string NS3 = NextStep( this_tab, this_gui );
						object pass3 = already_checked[ NS3 ];
						if( pass3 == null )
						{
							to_mark_false.Add( NS3 );

							//--------------------------
							// Trace parents hierarchy
							//--------------------------

							string n_tab = t[ fn_parent_tab + 1 ];
							string n_gui = t[ fn_parent_gui + 1 ];
							// The row's own IsDeleted field gates the first climbing step.
							bool   n_del = ( MyConvert.ToInt32( t[ fn_is_del  + 1 ] ) == 0 ? false : true );
							
							// Same climb as BasicRootQuery: it stops at the root guid, at a cached
							// key, at an empty parent guid, or at an excluded deleted node.
							while( !( n_del && !keep_deleted ) && n_gui.Length > 0 )
							{
								if( string.Compare( n_gui, root_guid, true ) == 0 ) { pass = true; break; }

								string NS2 = NextStep( n_tab, n_gui );
								object pass2 = already_checked[ NS2 ];
								if( pass2 != null )
								{
									pass = (bool) pass2;
									break;
								}
								else
								{
									to_mark_false.Add( NS2 );

									ArrayList parent = d.List( n_tab, "MyGuid", fn, "MyGuid = '" + n_gui.Replace( "'", "''" ) + "'", string.Empty );
									int parent_count = parent.Count;
									switch( parent_count )
									{
										case 0 :
										{
											throw( new Exception( "Missing link {" + n_tab + "=" + n_gui + "}" ) );
										}		
										case 1 :
										{
											string[] t_parent = ((string)parent[0]).Split('\t');

											n_tab = t_parent[1];
											n_gui = t_parent[2];
											n_del = ( MyConvert.ToInt32( t_parent[3] ) == 0 ? false : true );
											break;
										}
										default :
										{
											throw( new Exception( "Multiple links {" + n_tab + "=" + n_gui + "}" ) );
										}
									}
								}
							}
						}
						else
						{
							pass = (bool) pass3;
						}
					}

					//--------------
					// Mark checked
					//--------------

					for( int t_ind=0; t_ind<to_mark_false.Count; t_ind++ )
					{
						// Unlike BasicRootQuery, only the pass/fail outcome is cached, and no path
						// is kept on the rows.
						already_checked.Add( to_mark_false[t_ind], pass );
					}

					//-----------------------------
					// Remove if parents not found
					//-----------------------------

					if( !pass )
					{
						// Rows are removed from the end toward the start, so the pending indexes
						// stay valid.
						result.RemoveAt( ri );
					}
				}
			}

			catch( Exception ex ) { throw( new Exception( "Library.BasicRootList  - " + ex.Message ) ); }

			if( progress != null ) { progress.Invoke(100); }
		}

		//---------------
		// Helper tools
		//---------------

		protected string Parameter( XmlElement e_root, string e_name, string a_name )
		{
			// Returns the attribute value, or an empty string when the element or the attribute is
			// absent.
			string par = string.Empty;
			XmlElement e = e_root[e_name];
			if( e != null )
			{
				if( e.HasAttribute(a_name) ) { par = e.GetAttribute(a_name); }
			}
			return par;
		}
	}
}
