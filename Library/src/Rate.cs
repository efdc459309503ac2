using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Globalization;

namespace Library
{
	/// <summary>
	/// A rate class for defining service/product rates conveniently.
	/// </summary>
	/// <remarks>
	/// <para>This class allows rate information to be put into a class for easy access from code.  There is
	/// no subclassing or wrapping requirements and it can be used anywhere without issues.
	/// </para>
	/// <para>A rate table columns are ID-driven. Term index for each ID column is not required to be contiguous.
	/// Index range are defined by the range at creation that is -1 for unbounded range. Indexes also can be known
	/// by using the IndexRange call. Using the general interface of an indexer of an ID-Column
	/// pair that is out of range will result in an Exception.
	/// </para>
	/// </remarks>

	public class Rate
	{
		/// <summary>
		/// A rate column representing a single rate ID in its range of term indexes.
		/// </summary>
		protected class RateColumn
		{
			/// <summary>
			/// The name of the rate ID.
			/// </summary>
			public string ID;

			/// <summary>
			/// The number of the initial term index.
			/// </summary>
			public int i_min;

			/// <summary>
			/// The number of the final term index. If this is defined as -1, there is an unbounded range.
			/// </summary>
			public int i_max;

			/// <summary>
			/// An array of rate values declared to represent rate column values in the range.
			/// </summary>
			public ArrayList data;

			/// <summary>
			/// Class constructor that takes a ID and a range specification for this rate column.
			/// </summary>
			/// <param name="ID">The rate identifier for this column.</param>
			/// <param name="i_min">The index beginning the value range.</param>
			/// <param name="i_max">The index ending the value range.</param>
			public RateColumn(string ID,int i_min,int i_max)
			{
				this.ID = ID;
				this.i_min = i_min;
				this.i_max = i_max;
				this.data = new ArrayList();
			}

			/// <summary>
			/// Class constructor that takes a base rate column on which to copy.
			/// </summary>
			/// <param name="c">A ratecolumn object from which to copy.</param>
			public RateColumn(RateColumn c)
			{
				this.ID = c.ID;
				this.i_min = c.i_min;
				this.i_max = c.i_max;
				this.data = new ArrayList();
				for (int z=c.data.Count,a=0;a<z;a++) {
					this.data.Add(c.data[a]);
				}
			}

			/// <summary>Method for getting a column value for a rate object and index.</summary>
			/// <param name="i">The index value to retrieve.</param>
			/// <returns>A rate object value retrieved for the rate ID and index.</returns>
			public object Get(int i)
			{
				object d=null;
				bool e=false;
				if (this.i_max==-1) {
					if (i<this.i_min) e=true;
				} else if ((i<this.i_min) || (i>this.i_max)) e=true;
				if (e) {
					throw new Exception("Library.RateColumn - Index \"" + i.ToString() + "\" out of range for ID " + this.ID);
				}
				int j=i-this.i_min;
				if (j<this.data.Count) d=this.data[j];
				return d;
			}

			/// <summary>Method for setting a column value at the column and row indices.</summary>
			/// <param name="i">The index value to set a value.</param>
			/// <param name="d">The value to set into data at the column ID and index.</param>
			public void Set(int i,object d)
			{
				bool e=false;
				if (this.i_max==-1) {
					if (i<this.i_min) e=true;
				} else if ((i<this.i_min) || (i>this.i_max)) e=true;
				if (e) {
					throw new Exception("Library.RateColumn - Index \"" + i.ToString() + "\" out of range for ID " + this.ID);
				}
				int j=i-this.i_min;
				if (j<this.data.Count) {
					this.data[j]=d;
				} else if (d!=null) {
					while(this.data.Count<j) this.data.Add(null);
					this.data.Add(d);
				}
			}

			/// <summary>Indexer for getting and setting rate values for a given term index.
			/// <para>The value is retrieved from the rate ID and given range.</para></summary>
			public object this[int i]
			{
				get	{ return this.Get(i);	}
				set	{ this.Set(i,value); }
			}
		}

		/// <summary>A rate folder is used to mark which columns get updated by position in a select.</summary>
		protected class RateFolder
		{
			/// <summary>Stores the position in the select result.</summary>
			public int index;
			/// <summary>Stores the row number at which the initial term index begins.</summary>
			public int offset;
			/// <summary>A ratecolumn that this folder object refers to.</summary>
			public RateColumn c;

			/// <summary>Class constructor taking all stored field on creation.</summary>
			public RateFolder(int index,int offset,RateColumn c)
			{
				this.index=index;
				this.offset=offset;
				this.c=c;
			}
		}

		/// <summary>A markup state is used in the parse callback to mark state transitions.</summary>
		protected class MarkupState
		{
			/// <summary>The root tag name for the rate columns.</summary>
			public string root;
			/// <summary>The state flag defines whether this root is open or closed.</summary>
			public bool open;
			/// <summary>A holder for a rate column currently set or null when none.</summary>
			public Rate.RateColumn c;

			/// <summary>Class constructor taking the root tag as a parameter.</summary>
			public MarkupState(string r)
			{
				this.root=r;
				this.open=false;
				this.c=null;
			}
		}

		private ArrayList columns;

		/// <summary>
		/// Class constructor.
		/// </summary>

		public Rate()
		{
			this.columns=new ArrayList();
		}

		/// <summary>Method to reset the rate object.
		/// <para>This method removes all rate columns.</para></summary>

		public void Reset()
		{
			this.columns.Clear();
		}

		/// <summary>Method to import a rate object.
		/// <para>This method import rate columns from a given rate object to this one.</para></summary>
		/// <param name="r">The rate object from which to import.</param>

		public void Import(Rate r)
		{
			if (this.columns.Count==0) {
				for (int z=r.columns.Count,a=0;a<z;a++) {
					this.columns.Add(new RateColumn((RateColumn)r.columns[a]));
				}
			} else {
				for (int z=r.columns.Count,a=0;a<z;a++) {
					RateColumn c=(RateColumn)r.columns[a];
					int i=this.FindColumn(c.ID);
					if (i==-1) {
						this.columns.Add(new RateColumn(c));
					} else {
						this.columns[i]=new RateColumn(c);
					}
				}
			}
		}

		/// <summary>Method to import rate information from an Excel or Excel-like file.
		/// <para>This method loads data from the file into this rate object. Each sheet
		/// may hold rate columns whose header is formatted as {ID,Row,Min,Max}.
		/// ID is the name of the rate ID.
		/// Row is the data row (starting at 1) holding the value of the starting term index.
		/// Min is the starting term index.
		/// Max is the ending term index. Unbounded ranges can be used by setting it to -1.
		/// </para>
		/// <para>All other columns will be ignored.</para>
		/// </summary>
		/// <param name="fname">The name of the Excel-like file.</param>

		public void LoadWorkbook(string fname)
		{
			if (File.Exists(fname)) this.DoWorkbook(fname);
			else throw new Exception("Library.Rate - File \"" + fname + "\" not found");
		}

		/// <summary>Method to import rate information from an XML file.
		/// <para>This method uses the standard markup input scheme to port information in and out.</para></summary>
		/// <param name="fname">The name of the XML file.</param>
		/// <param name="root">The root tag to current rate information in file.</param>

		public void LoadMarkup(string fname,string root)
		{
			if (File.Exists(fname)) {
				FileStream m=new FileStream(fname,FileMode.Open,FileAccess.Read);
				int i=(int)m.Length;
				byte[] b=new byte[i];
				m.Read(b,0,i);
				m.Close();
				UTF8Encoding m2=new UTF8Encoding();
				string s=m2.GetString(b,0,i);
				this.MarkupIn(s,root);
			} else throw new Exception("Library.Rate - File \"" + fname + "\" not found");
		}

		/// <summary>Method to build markup for a rate column.
		/// <para>Information from a specified rate column is collected together to create
		/// a usable string in markup format. This information can then be sent in a packet,
		/// saved to a file, etc. for other usage.</para></summary>
		/// <param name="ID">The rate column to output in markup format.</param>
		/// <returns>The markup text for the rate column.</returns>

		public string MarkupOut(string ID)
		{
			string output="";
			string RateID=ID.Trim();
			if (RateID.Length==0) throw new Exception("Library.Rate - Invalid ID");
			int i=this.FindColumn(RateID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + RateID + "\" not found");
			RateColumn c=(RateColumn)this.columns[i];
			output=output + "\t<" + c.ID + " Min=\"" + MyConvert.ToString(c.i_min) + "\" Max=\"" + MyConvert.ToString(c.i_max) + "\">\r\n";
			for (int n=c.data.Count,a=0;a<n;a++) {
				int b=c.i_min+a;
				object d=c.Get(b);
				if (d!=null) {
					string s=MyConvert.ToString(d);
					output=output + "\t\t<_" + b.ToString() + " Data=\"" + s + "\"/>\r\n";
				}
			}
			output=output + "\t</" + c.ID + ">\r\n";
			return output;
		}

		/// <summary>Method to import rate information from markup.
		/// <para>Information in markup format desribing rate columns is put into this rate object.
		/// The text of the markup can come from a file or memory and is not defined in this method.</para>
		/// </summary>
		/// <param name="text">Text information containing the markup.</param>
		/// <param name="root">The root tag to current rate information in the text.</param>

		public void MarkupIn(string text,string root)
		{
			MyXML x=new MyXML();
			x.FileText(text);
			x.Parse(new EventMyXMLItem(this.MarkupItem),new MarkupState(root));
		}

		/// <summary>Method to check a rate ID for existence.</summary>
		/// <param name="ID">A string value to check.</param>
		/// <returns>True if the ID exists as a rate column in this rate object.</returns>

		public bool Exists(string ID)
		{
			bool e=true;
			string RateID=ID.Trim();
			if (RateID.Length==0) e=false;
			else if (this.FindColumn(RateID)==-1) e=false;
			return e;
		}

		/// <summary>Method to create and declare a rate column for terms.
		/// <para>All rates are driven by a column definition in the ID and range of which all cells interset.</para>
		/// </summary>
		/// <param name="ID">The name of the rate ID to place in the column header.</param>
		/// <param name="IndexMin">First term in the column range.</param>
		/// <param name="IndexMax">Last term in the column range, or -1 to specify an unbounded range.</param>

		public void MakeColumn(string ID,int IndexMin,int IndexMax)
		{
			string RateID=ID.Trim();
			if (RateID.Length==0) throw new Exception("Library.Rate - Invalid ID");
			if ((IndexMin<0) || ((IndexMax<IndexMin) && (IndexMax!=-1))) throw new Exception("Library.Rate - Invalid Index Range");
			if (this.FindColumn(RateID)==-1) {
				RateColumn c=new RateColumn(RateID,IndexMin,IndexMax);
				columns.Add(c);
			} else throw new Exception("Library.Rate - ID \"" + RateID + "\" already exists");
		}

		/// <summary>Method to remove a column from the rate object data.
		/// <para>If the column exists it is removed from the collection. Any subsequent access to
		/// values of that rate column will fail.</para></summary>
		/// <param name="ID">The name of the column to remove.</param>

		public void DropColumn(string ID)
		{
			string RateID=ID.Trim();
			if (RateID.Length==0) throw new Exception("Library.Rate - Invalid ID");
			int i=this.FindColumn(RateID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + RateID + "\" not found");
			this.columns.RemoveAt(i);
		}

		/// <summary>A method to list columns in the rate object.
		/// <para>The column information is returned in an array of strings where each element
		/// contains the identifier and the index term range where the first item
		/// is the adentifier followed by a '(' the starting and ending terms separated by a ','
		/// and terminated with a ')'.</para></summary>
		/// <returns>String array description containing the information for all stored columns.</returns>

		public string[] ListColumn()
		{
			string[] rtn=new string[0];
			string output="";
			for (int z=this.columns.Count,a=0;a<z;a++) {
				RateColumn c=(RateColumn)this.columns[a];
				if (output.Length>0) output=output + (char)9;
				output=output + c.ID + "(" + c.i_min.ToString() + "," + c.i_max.ToString() + ")";
			}
			if (output.Length!=0) rtn=output.Split('\t');
			return rtn;
		}

		private int FindColumn(string ID)
		{
			int i=-1;
			for (int z=this.columns.Count,a=0;a<z;a++) {
				if (string.Compare(ID,((RateColumn)this.columns[a]).ID,true)==0) {
					i=a;
					break;
				}
			}
			return i;
		}

		/// <summary>Method to find a term index from a type called lookup.
		/// <para>A column ID is passed and an index into that column is returned containing the object</para></summary>
		/// <param name="ID">A column name to search.</param>
		/// <param name="d">An object value to find in the column.</param>
		/// <param name="DefIndex">Whenever the column or value is not found, this value is returned.</param>
		/// <returns>The term index where the value is found, else default value is returned.</returns>

		public int FindIndex(string ID,object d,int DefIndex)
		{
			int i=DefIndex;
			for (int z=this.columns.Count,a=0;a<z;a++) {
				RateColumn c=(RateColumn)this.columns[a];
				if (string.Compare(ID,c.ID,true)==0) {
					int last=(c.i_max==-1)?c.i_min+c.data.Count-1:c.i_max;
					for (int n=c.i_min;n<=last;n++) {
						if (d.Equals(c.Get(n))) {
							i=n;
							break;
						}
					}
					break;
				}
			}
			return i;
		}

		private void DoWorkbook(string file)
		{
			string provider="Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + file + "; Extended Properties=Excel 8.0;";
			OleDbConnection x=new OleDbConnection(provider);
			x.Open();
			try {
				DataTable dbt=x.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[]{null,null,null,"TABLE"});
				ArrayList array=new ArrayList();
				int cindex=0;
				int findex=0;
				for (int i=0;i<dbt.Columns.Count;i++) {
					switch(dbt.Columns[i].ColumnName) {
						case "TABLE_TYPE":
							cindex=i;
							break;
						case "TABLE_NAME":
							findex=i;
							break;
					}
				}
				for (int i=0;i<dbt.Rows.Count;i++) {
					if (dbt.Rows[i].ItemArray[cindex].ToString()=="TABLE") {
						array.Add(dbt.Rows[i].ItemArray[findex].ToString());
					}
				}
				this.GetColumns(provider,array);
			} finally {
				x.Close();
			}
		}

		private void GetColumns(string provider,ArrayList list)
		{
			OleDbConnection conn=new OleDbConnection(provider);
			conn.Open();
			try {
				for (int m=list.Count,i=0;i<m;i++) {
					ArrayList array=new ArrayList();
					string command="SELECT * FROM `" + (string)list[i] + "`";
					OleDbCommand cmd=new OleDbCommand(command,conn);
					OleDbDataAdapter da=new OleDbDataAdapter(cmd);
					DataTable dbt=new DataTable((string)list[i]);
					da.FillSchema(dbt,SchemaType.Source);
					for (int n=dbt.Columns.Count,j=0;j<n;j++) {
						string ID=dbt.Columns[j].ColumnName;
						int len=ID.Length;
						if (len>0) {
							len--;
							if ((ID[0]==(char)123) && (ID[len]==(char)125)) {
								string[] rType=ID.Substring(1,len-1).Split(',');
								if (rType.Length==4) {
									string s=rType[0].Trim();
									if (s.Length!=0) {
										try {
											int type=MyConvert.ToInt32(rType[1].Trim());
											int ind1=MyConvert.ToInt32(rType[2].Trim());
											int ind2=MyConvert.ToInt32(rType[3].Trim());
											if ((type>=1) && (ind1>=0) && ((ind2>=ind1) || (ind2==-1))) {
												RateColumn c=new RateColumn(s,ind1,ind2);
												int xi=this.FindColumn(s);
												if (xi==-1) this.columns.Add(c);
												else this.columns[xi]=c;
												array.Add(new RateFolder(j,type,c));
											}
										} catch (Exception) {}
									}
								}
							}
						}
					}
					int count=array.Count;
					if (count>0) {
						OleDbDataReader rs;
						rs=cmd.ExecuteReader();
						try {
							object d;
							int index,n=0;
							while (rs.Read()) {
								n++;
								for (int z=array.Count,j=0;j<z;j++) {
									RateFolder xrf=(RateFolder)array[j];
									if (n>=xrf.offset) {
										index=xrf.c.i_min+(n-xrf.offset);
										if ((index<=xrf.c.i_max) || (xrf.c.i_max==-1)) {
											d=rs[xrf.index];
											if (d is DBNull) {
												d=null;
											} else if ((d is short) || (d is int) || (d is long) || (d is float) || (d is double) || (d is decimal)) {
												if (Convert.ToDecimal(d)==0) d=null;
											}
											xrf.c.Set(index,d);
										}
									}
								}
							}
						} finally {
							rs.Close();
						}
					}
				}
			} finally {
				conn.Close();
			}
		}

		private void MarkupItem(object user,object item)
		{
			MarkupState s=(MarkupState)user;
			if (s.open) {
				if (item is MyXMLTagStart) {
					MyXMLTagStart t=(MyXMLTagStart)item;
					if (s.c==null) {
						string name=t.name;
						int min=t.list.Get("Min","","").GetInt32();
						int max=t.list.Get("Max","","").GetInt32();
						if (min>=0) {
							if ((max>=min) || (max==-1)) {
								Rate.RateColumn x=new Rate.RateColumn(name,min,max);
								int xi=this.FindColumn(name);
								if (xi==-1) this.columns.Add(x);
								else this.columns[xi]=x;
								s.c=x;
							}
						}
					} else throw new Exception("Library.Rate - Markup error {Column must be in the root}");
				} else if (item is MyXMLTagEmpty) {
					MyXMLTagEmpty t=(MyXMLTagEmpty)item;
					if (t.name[0]=='_') {
						if (s.c!=null) {
							int index=0;
							try {
								index=Convert.ToInt32(t.name.Substring(1),NumberFormatInfo.InvariantInfo);
							} catch (Exception) {
								throw new Exception("Library.Rate - Markup error {Rate index \"" + t.name + "\" is invalid}");
							}
							object o=null;
							MyXMLAtt d=t.list.Find("Data");
							if (d!=null) o=AutoType.Data(d.data,d.type);
							s.c.Set(index,o);
						} else throw new Exception("Library.Rate - Markup error {Rate index \"" + t.name + "\" must be in a column}");
					}
				} else if (item is MyXMLTagStop) {
					if (s.c==null) s.open=false;
					else s.c=null;
				}
			} else {
				if (item is MyXMLTagStart) {
					MyXMLTagStart m=(MyXMLTagStart)item;
					if (String.Compare(m.name,s.root,true)==0) s.open=true;
				}
			}
		}

		/// <summary>Method to get the index range for a rate column.
		/// <para>The values IndexMin and IndexMax are passed by reference and filled in with
		/// the min and max terms for the given rate column indentifier.</para></summary>
		/// <param name="ID">The string value to find the rate column.</param>
		/// <param name="IndexMin">The value reference to fill in the IndexMin value.</param>
		/// <param name="IndexMax">The value reference to fill in the IndexMax value.</param>

		public void IndexRange(string ID,ref int IndexMin,ref int IndexMax)
		{
			string RateID=ID.Trim();
			if (RateID.Length==0) throw new Exception("Library.Rate - Invalid ID");
			int i=this.FindColumn(RateID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + RateID + "\" not found");
			RateColumn c=(RateColumn)this.columns[i];
			IndexMin=c.i_min;
			IndexMax=c.i_max;
		}

		/// <summary>Method to get the number of rate objects contained in a rate column.
		/// <para>For a bounded rate column the size of its defined range is returned.
		/// For an unbounded rate column the number of values actually stored is returned.</para>
		/// </summary>
		/// <param name="ID">The rate column to search.</param>
		/// <returns>The number of rate objects in the rate column.</returns>

		public int DataCount(string ID)
		{
			int c=0;
			string RateID=ID.Trim();
			if (RateID.Length==0) throw new Exception("Library.Rate - Invalid ID");
			int i=this.FindColumn(RateID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + RateID + "\" not found");
			RateColumn rc=(RateColumn)this.columns[i];
			if (rc.i_max==-1) c=rc.data.Count;
			else c=rc.i_max-rc.i_min+1;
			return c;
		}

		/// <summary>Gets the value of a rate from a rate column.</summary>
		/// <param name="ID">The rate column to search.</param>
		/// <param name="Index">The term to get the rate within the defined range.</param>
		/// <returns>An object value for the rate if found or null if not found in rate column.</returns>

		public object GetObject(string ID,int Index)
		{
			object d=null;
			int i=this.FindColumn(ID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + ID + "\" not found");
			d=((RateColumn)this.columns[i]).Get(Index);
			return d;
		}

		/// <summary>Sets the value of a rate from a rate column.</summary>
		/// <param name="ID">The rate column to search.</param>
		/// <param name="Index">The term to get the rate within the defined range.</param>
		/// <param name="d">The value of the object to set into the rate column.</param>

		public void SetObject(string ID,int Index,object d)
		{
			int i=this.FindColumn(ID);
			if (i==-1) throw new Exception("Library.Rate - ID \"" + ID + "\" not found");
			((RateColumn)this.columns[i]).Set(Index,d);
		}

		/// <summary>Gets a rate for a term.
		/// <para>This method attempts to get a value for the given parameters as a MyConvert method.</para>
		/// </summary>
		/// <param name="ID">The rate column to search.</param>
		/// <param name="Index">The term to get the rate within the defined range.</param>
		/// <returns>A decimal rate for the rate if found or a zero value if not found in rate column.</returns>

		public decimal GetRate(string ID,int Index)
		{
			return MyConvert.ToDecimal(this.GetObject(ID,Index));
		}

		/// <summary>Sets a rate for a term.</summary>
		/// <param name="ID">The rate column to search.</param>
		/// <param name="Index">The term to set the rate within the defined range.</param>
		/// <param name="r">The rate to set for the term.</param>

		public void SetRate(string ID,int Index,decimal r)
		{
			this.SetObject(ID,Index,r);
		}

		/// <summary>An indexer to get and set rate from rate columns in this table</summary>
		/// <param name="ID">The rate column to search.</param>
		/// <param name="Index">The term to get or set the rate within the defined range.</param>
		/// <returns>A decimal rate for the rate if found or a zero value if not found in rate column.</returns>

		public decimal this[string ID,int Index]
		{
			get { return this.GetRate(ID,Index); }
			set	{ this.SetRate(ID,Index,value); }
		}

		/// <summary>Gets a packet for a given term filling in the cell values.</summary>
		/// <param name="Index">The term to retrieve rate information for.</param>
		/// <returns>A packet with the cell values for a given term.</returns>

		public Packet GetPacket(int Index)
		{
			Packet rp=new Packet();
			for (int z=this.columns.Count,a=0;a<z;a++) {
				RateColumn c=(RateColumn)this.columns[a];
				if ((Index>=c.i_min) && ((Index<=c.i_max) || (c.i_max==-1))) {
					object o=null;
					int n=Index-c.i_min;
					if (n<c.data.Count) o=c.data[n];
					rp[c.ID]=o;
				}
			}
			return rp;
		}
	}
}
