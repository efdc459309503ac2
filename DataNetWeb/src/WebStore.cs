using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using Library;
using DataNetUtil;

namespace DataNetWeb {
/// <summary>Web interface to the database.</summary>
public class WebStore {
	//============================================================ WebStore
	public WebStore() {
		AssemblyInfo MyInfo = new AssemblyInfo();
		RPath = MyInfo.RPath;
		RName = RPath + DataNetWeb.RFile;
		the_store = string.Empty;
		TheDatabase = null;
		TheTables = null;
		the_root = null;
	}
	public WebStore(string my_store) {
		AssemblyInfo MyInfo = new AssemblyInfo();
		RPath = MyInfo.RPath;
		RName = RPath + DataNetWeb.RFile;
		the_store = my_store;
		TheDatabase = null;
		TheTables = null;
		the_root = null;
	}
	public string TheStore {
		get {
			return the_store;
		}
	}
	//=============================================== Table access
	/// <summary>Set of all available tables.</summary>
	public TableBasic TheRoot {
		get {
			LoadRoot();
			return the_root;
		}
	}
	/// <summary>Return a named table from the database.</summary>
	public TableBasic this[string name] {
		get {
			TableBasic result = null;
			LoadTables();
			string index = name.Trim().ToUpper();
			if(TheTables.ContainsKey(index)) {
				result = (TableBasic)TheTables[index];
			}
			return result;
		}
	}
	/// <summary>All the available tables.</summary>
	public string[] Tables {
		get {
			string[] result = new string[0];
			LoadTables();
			string s_tables = string.Empty;
			foreach(string key in TheTables.Keys) {
				if(s_tables.Length > 0) {
					s_tables += '\t';
				}
				s_tables += key;
			}
			if(s_tables.Length > 0) {
				result = s_tables.Split('\t');
			}
			return result;
		}
	}
	//=============================================== store methods
	/// <summary>Validate the store, assigning defaults.</summary>
	public void Validate() {
		LoadDatabase();
		TheDatabase.Validate(true);
	}
	/// <summary>Returns a reference to the named table.</summary>
	public TableBasic GetTable(string name) {
		TableBasic result = this[name];
		if(result == null) {
			throw new Exception("Table \"" + name + "\" not found");
		}
		return result;
	}
	/// <summary>Returns the root user (the system administrator).</summary>
	private TableBasic GetRoot() {
		return TheRoot;
	}
	/// <summary>Returns a branch of the nested xml log.</summary>
	public XmlDocument GetSysNotes(string name) {
		TableBasic MyUser = TheRoot;
		XmlDocument d_result = new XmlDocument();
		d_result.LoadXml("<" + name + "/>");
		XmlDocument d_sys = new XmlDocument();
		d_sys.LoadXml("<SystemNotes/>");
		string t = MyUser["Notes"].GetString();
		if(t.Length > 0) {
			try {
				XmlDocument d_in = new XmlDocument();
				d_in.LoadXml(t);
				if(d_in["SystemNotes"] != null) {
					d_sys = d_in;
				}
			}
			catch {
			}
		}
		XmlElement e_sub = d_sys["SystemNotes"][name];
		if(e_sub != null) {
			d_result.LoadXml(e_sub.OuterXml);
		}
		return d_result;
	}
	/// <summary>Updates a branch of the nested xml log if changed.</summary>
	public bool SetSysNotes(XmlDocument d_set) {
		bool MyChange = false;
		string name = string.Empty;
		if(d_set != null) {
			if(d_set.DocumentElement != null) {
				name = d_set.DocumentElement.Name;
			}
		}
		if(name.Length > 0) {
			TableBasic MyUser = TheRoot;
			XmlDocument d_sys = new XmlDocument();
			d_sys.LoadXml("<SystemNotes/>");
			string t = MyUser["Notes"].GetString();
			if(t.Length > 0) {
				try {
					XmlDocument d_in = new XmlDocument();
					d_in.LoadXml(t);
					if(d_in["SystemNotes"] != null) {
						d_sys = d_in;
					}
				}
				catch {
				}
			}
			XmlElement e_sub = d_sys["SystemNotes"][name];
			if(e_sub != null) {
				d_sys["SystemNotes"].RemoveChild(e_sub);
			}
			d_sys["SystemNotes"].AppendChild(d_sys.ImportNode(d_set.DocumentElement, true));
			string new_sys = d_sys.OuterXml;
			if(new_sys != t) {
				MyUser["Notes"].MyData = new_sys;
				MyChange = Update(MyUser);
			}
		}
		return MyChange;
	}
	/// <summary>Insert a new copy of the table into the database.</summary>
	public void Insert(TableBasic TheTable, string TheSignature, string TheReason) {
		Insert(TheTable, TheSignature, TheReason, null);
	}
	/// <summary>Insert according to limit list into the database.</summary>
	public void Insert(TableBasic TheTable, string TheSignature, string TheReason, ArrayList LimitList) {
		LoadDatabase();
		ContextBasic context = new ContextBasic(0, TheSignature, TheReason);
		TheDatabase.Insert(TheTable, context, LimitList);
	}
	/// <summary>Insert according to batch list into the database.</summary>
	public void BatchInsert(ArrayList BatchList, string TheSignature, string TheReason) {
		LoadDatabase();
		ContextBasic context = new ContextBasic(0, TheSignature, TheReason);
		foreach(BatchBasic MyBatch in BatchList) {
			TheDatabase.Insert(MyBatch.my_table, context, MyBatch.limit_list);
		}
	}
	/// <summary>
	/// Reread the table from the database.
	/// </summary>
	public void Read(TableBasic TheTable) {
		LoadDatabase();
		TheDatabase.Read(TheTable);
	}
	/// <summary>Write to the database according to normal limitations.</summary>
	/// <remarks>Table must be restored to
	/// original condition after call, since we do not
	/// know what the results of the Write would be.  If
	/// the result is not successful, we must Read the
	/// original.</remarks>
	public bool Write(TableBasic TheTable, string TheSignature, string TheReason) {
		return Write(TheTable, TheSignature, TheReason, null);
	}
	/// <summary>Write to the database according to limit list.</summary>
	public bool Write(TableBasic TheTable, string TheSignature, string TheReason, ArrayList LimitList) {
		bool MyChange = false;
		LoadDatabase();
		ContextBasic context = new ContextBasic(0, TheSignature, TheReason);
		long crc = 0;
		CrashBasic crash = (CrashBasic)TheDatabase.Write(TheTable, context, crc, LimitList);
		if(crash == null) {
			MyChange = true;
		}
		else {
			TheDatabase.Read(TheTable);
		}
		return MyChange;
	}
	/// <summary>Update the database according to normal limitations.</summary>
	/// <remarks>Table must be restored to
	/// original condition after call, since we do not
	/// know what the results of the Update would be.  If
	/// the result is not successful, we must Read the
	/// original.</remarks>
	public bool Update(TableBasic TheTable) {
		return Update(TheTable, null);
	}
	/// <summary>Update the database according to limit list.</summary>
	public bool Update(TableBasic TheTable, ArrayList LimitList) {
		bool MyChange = false;
		LoadDatabase();
		ContextBasic context = new ContextBasic();
		long crc = 0;
		CrashBasic crash = (CrashBasic)TheDatabase.Update(TheTable, context, crc, LimitList);
		if(crash == null) {
			MyChange = true;
		}
		else {
			TheDatabase.Read(TheTable);
		}
		return MyChange;
	}
	/// <summary>Update according to batch list.</summary>
	public void BatchUpdate(ArrayList BatchList) {
		LoadDatabase();
		ContextBasic context = new ContextBasic();
		foreach(BatchBasic MyBatch in BatchList) {
			MyBatch.my_crash = (CrashBasic)TheDatabase.Update(MyBatch.my_table, context, MyBatch.crc_replace, MyBatch.limit_list);
		}
	}
	/// <summary>Delete from the database according to normal limitations.</summary>
	/// <remarks>Table must be restored to
	/// original condition after call, since we do not
	/// know what the results of the Delete would be.  If
	/// the result is not successful, we must Read the
	/// original.</remarks>
	public bool Delete(TableBasic TheTable, string TheSignature, string TheReason) {
		return Delete(TheTable, TheSignature, TheReason, null);
	}
	/// <summary>Delete from the database according to limit list.</summary>
	public bool Delete(TableBasic TheTable, string TheSignature, string TheReason, ArrayList LimitList) {
		bool MyChange = false;
		LoadDatabase();
		ContextBasic context = new ContextBasic(0, TheSignature, TheReason);
		long crc = 0;
		CrashBasic crash = (CrashBasic)TheDatabase.Delete(TheTable, context, crc, LimitList);
		if(crash == null) {
			MyChange = true;
		}
		else {
			TheDatabase.Read(TheTable);
		}
		return MyChange;
	}
	/// <summary>Undelete from the database according to normal limitations.</summary>
	/// <remarks>Table must be restored to
	/// original condition after call, since we do not
	/// know what the results of the Undelete would be.  If
	/// the result is not successful, we must Read the
	/// original.</remarks>
	public bool Undelete(TableBasic TheTable, string TheSignature, string TheReason) {
		return Undelete(TheTable, TheSignature, TheReason, null);
	}
	/// <summary>Undelete from the database according to limit list.</summary>
	public bool Undelete(TableBasic TheTable, string TheSignature, string TheReason, ArrayList LimitList) {
		bool MyChange = false;
		LoadDatabase();
		ContextBasic context = new ContextBasic(0, TheSignature, TheReason);
		long crc = 0;
		CrashBasic crash = (CrashBasic)TheDatabase.Undelete(TheTable, context, crc, LimitList);
		if(crash == null) {
			MyChange = true;
		}
		else {
			TheDatabase.Read(TheTable);
		}
		return MyChange;
	}
	/// <summary>Returns a list of tables from a query, according to the query list.</summary>
	public ArrayList Query(ArrayList QueryList) {
		LoadDatabase();
		ArrayList ReturnList = TheDatabase.Query(QueryList);
		return ReturnList;
	}
	/// <summary>Returns concatenated listing fields from the database, according to the list list.</summary>
	public ArrayList List(ArrayList ListList) {
		LoadDatabase();
		ArrayList ReturnList = TheDatabase.List(ListList);
		return ReturnList;
	}
	/// <summary>Returns a record count from the database, according to the list.</summary>
	public int Count(ArrayList CountList) {
		LoadDatabase();
		int MyCount = TheDatabase.Count(CountList);
		return MyCount;
	}
	/// <summary>Returns concatenated listing fields from a chain from the database.</summary>
	public void ChainList(BasicChainList c) {
		LoadDatabase();
		c.Trace(TheDatabase);
	}
	/// <summary>Reread the table from the database by query on the chain.</summary>
	public void ChainRead(BasicChainRead c) {
		LoadDatabase();
		c.Trace(TheDatabase);
	}
	/// <summary>Return parents of tables from the database.</summary>
	public void RootQuery(BasicRootQuery r) {
		LoadDatabase();
		r.GetResult(TheDatabase);
	}
	/// <summary>Return parents of concatenated listing fields from the database.</summary>
	public void RootList(BasicRootList r) {
		LoadDatabase();
		r.GetResult(TheDatabase);
	}
	/// <summary>Returns a tree of guids from the database, according to the query schema.</summary>
	public BasicTreeData Tree(BasicTreeSchema tree_schema, string ParentGuid) {
		LoadDatabase();
		BasicTreeData t_r = tree_schema.Query(ParentGuid, TheDatabase);
		return t_r;
	}
	/// <summary>
	/// Wraps this store in a UtilityStore object.
	/// </summary>
	public UtilityStore GetUtilityStore() {
		UtilityStore MyStore = new UtilityStore();
		MyStore.Signature = "Website";
		MyStore.GetTable += new CallbackUtilStoreGetTable(GetTable);
		MyStore.GetRoot += new CallbackUtilStoreGetRoot(GetRoot);
		MyStore.GetSysNotes += new CallbackUtilStoreGetSysNotes(GetSysNotes);
		MyStore.Query += new CallbackUtilStoreQuery(Query);
		MyStore.List += new CallbackUtilStoreList(List);
		MyStore.Count += new CallbackUtilStoreCount(Count);
		MyStore.Tree += new CallbackUtilStoreTree(Tree);
		MyStore.RootQuery += new CallbackUtilStoreRootQuery(RootQuery);
		MyStore.RootList += new CallbackUtilStoreRootList(RootList);
		MyStore.Read += new CallbackUtilStoreRead(Read);
		MyStore.Write += new CallbackUtilStoreWrite(Write);
		MyStore.Update += new CallbackUtilStoreUpdate(Update);
		MyStore.Insert += new CallbackUtilStoreInsert(Insert);
		MyStore.Delete += new CallbackUtilStoreDelete(Delete);
		MyStore.Undelete += new CallbackUtilStoreUndelete(Undelete);
		return MyStore;
	}
	/// <summary>Notify when user revisions have been saved.</summary>
	public void UserRevised(string guid) {
		if(the_root != null) {
			if(string.Compare(guid, the_root.MyGuid, true) == 0) {
				the_root = null;
			}
		}
	}
	//============================================================ Data
	private void LoadDatabase() {
		if(TheDatabase == null) {
			ResLoad my_res = new ResLoad();
			string set = "Database";
			if(the_store.Length > 0) {
				set += "_" + the_store;
			}
			InitFile MyInit = new InitFile();
			MyInit.FileText(my_res.LoadString(RName + "|" + set + ".Init"));
			//------------------------------------------------------------
			string storage = MyInit.GetString("Storage");
			DataModeStore MyStore;
			switch(storage.ToUpper()) {
			case "LOCAL": MyStore = DataModeStore.THIS_MYSTORE_LOCAL; break;
			case "SERVER": MyStore = DataModeStore.THIS_MYSTORE_SERVER; break;
			default: throw new Exception("Unknown storage \"" + storage + "\"");
			}
			//------------------------------------------------------------
			DataModeAccess MyAccess = DataModeAccess.THIS_MYACCESS_SQL;
			string server = MyInit.GetString("Server");
			string database = MyInit.GetString("Database");
			string user = MyInit.GetString("User");
			string password = MyInit.GetString("Password");
			//------------------------------------------------------------
			switch(MyStore) {
			case DataModeStore.THIS_MYSTORE_LOCAL:
				if(server.Length == 0 && database.IndexOf(':') == -1) {
					string datapath = "Data";
					database = Path.GetFullPath(RPath + "..") + Path.DirectorySeparatorChar + datapath + Path.DirectorySeparatorChar + database;
				}
				break;
			}
			//------------------------------------------------------------
			TheDatabase = new Database(MyStore, MyAccess, server, database, user, password);
		}
	}
	private void LoadTables() {
		if(TheTables == null) {
			LoadDatabase();
			ArrayList all = TheDatabase.GetSchema(new TableBasic());
			TheTables = new Hashtable();
			foreach(TableBasic my_temp in all) {
				string my_name = my_temp.MyName.Trim().ToUpper();
				TheTables.Add(my_name, my_temp);
			}
		}
	}
	private void LoadRoot() {
		if(the_root == null) {
			TableBasic my_temp = GetTable("UserProfile");
			string my_limit = "ParentGuid = ''";
			string my_order = string.Empty;
			ArrayList all_parents = TheDatabase.Query(my_temp, my_limit, my_order);
			switch(all_parents.Count) {
			case 0: throw new Exception("System administrator not found");
			case 1: the_root = (TableBasic)all_parents[0]; break;
			default: throw new Exception("Multiple system administrators");
			}
		}
	}
	private string RPath;
	private string RName;
	private string the_store;
	private Database TheDatabase;
	private Hashtable TheTables;
	private TableBasic the_root;
}//class
}//namespace
