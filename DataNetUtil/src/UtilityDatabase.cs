/*
 * Opens a local database described by a "<name>.Init" file under "<r_path>Database/<name>/" and
 * exposes it as a UtilityStore whose callbacks route to the private SubStore methods. Table
 * definitions come from XML files next to that Init file and are cached by name, and each caller
 * gets a fresh clone. The root is the single UserProfile row with an empty ParentGuid; it is
 * cached after the first lookup and is the source of the system notes. Write, update, delete and
 * undelete return false when the database reports a crash, and they re-read the table in that
 * case.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This class packages a local database into a store.
	/// </summary>
	public class UtilityDatabase
	{
		private string r_path;
		/// <summary>
		/// Built from r_path, which must end with a separator: for r_path "C:\App\" this gives
		/// "C:\App\Database\".
		/// </summary>
		private string w_path;
		private string d_name;
		private Database database;
		/// <summary>
		/// Cache of parsed tables keyed by table name, filled by SubStoreGetTable.
		/// </summary>
		private Hashtable tables;
		/// <summary>
		/// Stays null until SubStoreGetRoot finds exactly one root row.
		/// </summary>
		private TableBasic the_root;
		/// <summary>
		/// Make an object that lets the plug-in operate on a local database.
		/// </summary>
		public UtilityDatabase(string r_path, string d_name)
		{
			this.r_path = r_path;
			this.w_path = r_path + "Database" + Path.DirectorySeparatorChar;
			this.d_name = d_name;
			database = null;
			// Throw an error if the database does not exist.
			string plan;
			// For d_name "Shop" this is w_path + "Shop\Shop.Init".
			plan = w_path + d_name + Path.DirectorySeparatorChar + d_name + ".Init";
			if (File.Exists(plan)) {
				InitFile binder = new InitFile();
				binder.FileLoad(plan);
				// Stays InterimSql when ModeStore is any value other than 0 or 1.
				DataModeStore s = DataModeStore.InterimSql;
				int v_s = binder.GetInt32("ModeStore");
				switch (v_s) {
				case 0:
					s = DataModeStore.InterimSql;
					break;
				case 1:
					s = DataModeStore.AdoNetSql;
					break;
				}
				// Stays OleDb when ModeAccess is any value other than 0, 1 or 2.
				DataModeAccess a = DataModeAccess.OleDb;
				int v_a = binder.GetInt32("ModeAccess");
				switch (v_a) {
				case 0:
					a = DataModeAccess.OleDb;
					break;
				case 1:
					a = DataModeAccess.OleDbWinCE;
					break;
				case 2:
					a = DataModeAccess.SqlClient;
					break;
				}
				string server = binder.GetString("MyServer");
				string database_name = binder.GetString("MyDatabase");
				// For InterimSql with no server, a name without a colon is taken as relative to
				// w_path: "Shop.mdb" becomes w_path + "Shop.mdb", while "C:\Shop.mdb" is kept as
				// is.
				if (
					s == DataModeStore.InterimSql &&
					server.Length == 0 &&
					database_name.IndexOf(':') == -1
					) {
					database_name = w_path + database_name;
				}
				string user = binder.GetString("MyUser");
				string password = binder.GetString("MyPassword");
				database = new Database(s,a,server,database_name,user,password);
			}
			else {
				// Without the Init file no database is built and construction fails.
				throw new Exception(
					"UtilityDatabse - Database \"" + d_name + "\" not found"
					);
			}
			tables = new Hashtable();
			the_root = null;
		}
		/// <summary>
		/// This makes a simple store, without details on the remote services.
		/// </summary>
		public UtilityStore GetUtilityStore()
		{
			UtilityStore tool = new UtilityStore();
			// Remote is left null, so UtilityPlugIn.Indirect hands this store straight to Direct.
			tool.Signature = "Web Service";
			tool.GetTable += new CallbackUtilStoreGetTable(SubStoreGetTable);
			tool.GetRoot += new CallbackUtilStoreGetRoot(SubStoreGetRoot);
			tool.GetSysNotes += new CallbackUtilStoreGetSysNotes(SubStoreGetSysNotes);
			tool.Query += new CallbackUtilStoreQuery(SubStoreQuery);
			tool.List += new CallbackUtilStoreList(SubStoreList);
			tool.Count += new CallbackUtilStoreCount(SubStoreCount);
			tool.Tree += new CallbackUtilStoreTree(SubStoreTree);
			tool.RootQuery += new CallbackUtilStoreRootQuery(SubStoreRootQuery);
			tool.RootList += new CallbackUtilStoreRootList(SubStoreRootList);
			tool.Read += new CallbackUtilStoreRead(SubStoreRead);
			tool.Write += new CallbackUtilStoreWrite(SubStoreWrite);
			tool.Update += new CallbackUtilStoreUpdate(SubStoreUpdate);
			tool.Insert += new CallbackUtilStoreInsert(SubStoreInsert);
			tool.Delete += new CallbackUtilStoreDelete(SubStoreDelete);
			tool.Undelete += new CallbackUtilStoreUndelete(SubStoreUndelete);
			return tool;
		}
		/// <summary>
		/// Return a basic table with empty data rows.
		/// </summary>
		private TableBasic SubStoreGetTable(string n)
		{
			TableBasic t;
			// The Hashtable indexer yields null for a name that is not cached yet.
			t = (TableBasic) tables[n];
			if (t == null) {
				string path;
				path = w_path + d_name + Path.DirectorySeparatorChar + n + ".XML";
				if (File.Exists(path)) {
					byte[] array;
                    System.IO.FileStream stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read);
					int length;
					length = (int) stream.Length;
					array = new byte[length];
					// Reads the whole file in one call and decodes it as UTF-8 before parsing it
					// as human-readable XML markup.
					stream.Read(array,0,length);
					stream.Close();
					string text = System.Text.Encoding.UTF8.GetString(array, 0, length );
					t = new TableBasic();
					t.MarkupIn(TableModeMarkup.XmlHuman,text);
					tables[n] = t;
				}
				else {
					throw new Exception(
						"UtilityDatabase - Table \"" + n + "\" not found"
						);
				}
			}
			// Returns a Clone(false) of the cached table on each call, not the cached instance
			// itself.
			return (TableBasic) t.Clone(false);
		}
		/// <summary>
		/// This gets the root table.
		/// </summary>
		private TableBasic SubStoreGetRoot()
		{
			TableBasic root = the_root;
			if (root == null) {
				TableBasic table = SubStoreGetTable("UserProfile");
				string rule = "ParentGuid = ''";
				ArrayList list = new ArrayList();
				list.Add(new QueryItem(table,rule));
				ArrayList result = SubStoreQuery(list);
				// Exactly one match is required; an exception leaves the_root null, so the next
				// call queries again.
				switch (result.Count) {
					case 0:
						throw new Exception("System administrator not found");
					case 1:
						root = (TableBasic) result[0];
						break;
					default:
						throw new Exception("Multiple system administrators");
				}
				the_root = root;
			}
			return root;
		}
		/// <summary>
		/// This is the get system notes callback.
		/// </summary>
		private XmlDocument SubStoreGetSysNotes(string name)
		{
			TableBasic root;
			XmlDocument e;
			XmlDocument request;
			XmlDocument notes;
			string text;
			XmlElement read;
			root = SubStoreGetRoot();
			request = new XmlDocument();
			// The default reply is an empty element named after the request, for example
			// "<Backup/>" for name "Backup".
			request.LoadXml("<" + name + "/>");
			notes = new XmlDocument();
			notes.LoadXml("<SystemNotes/>");
			text = 
				root["Notes"].GetString();
			// The Notes text is used only if it parses and its root is SystemNotes; bad XML is
			// ignored and the empty SystemNotes is kept.
			if (text.Length > 0) {
				try {
					e = new XmlDocument();
					e.LoadXml(text);
					if (e["SystemNotes"] != null) {
						notes = e;
					}
				}
				catch {
				}
			}
			// A child of SystemNotes with the requested name replaces the default reply with its
			// own markup.
			read = notes["SystemNotes"][name];
			if (read != null) {
				request.LoadXml(read.OuterXml);
			}
			return request;
		}
		private ArrayList SubStoreQuery(ArrayList list)
		{
			return database.Query(list);
		}
		private ArrayList SubStoreList(ArrayList list)
		{
			return database.List(list);
		}
		private int SubStoreCount(ArrayList list)
		{
			return database.Count(list);
		}
		private BasicTreeData SubStoreTree(
			BasicTreeSchema my_schema,
			string parent_guid)
		{
			BasicTreeData schema = my_schema.Query(parent_guid,database);
			return schema;
		}
		private void SubStoreRootQuery(BasicRootQuery root)
		{
			root.GetResult(database);
		}
		private void SubStoreRootList(BasicRootList root)
		{
			root.GetResult(database);
		}
		private void SubStoreRead(TableBasic t)
		{
			database.Read(t);
		}
		private bool SubStoreWrite(
			TableBasic t,
			string the_signature,
			string the_reason,
			ArrayList limit_list
			)
		{
			bool result = false;
			// Context carries zero, the signature and the reason, and the stamp is zero.
			ContextBasic context = new ContextBasic(0,the_signature,the_reason);
			long the_stamp = 0L;
			CrashBasic crash = (CrashBasic)
				database.Write((Table) t,context,the_stamp,limit_list);
			// A null crash means success; otherwise the table is re-read from the database.
			if (crash == null) {
				result = true;
			}
			else {
				database.Read(t);
			}
			return result;
		}
		private bool SubStoreUpdate(
			TableBasic t,
			ArrayList limit_list
			)
		{
			bool result = false;
			// Update uses a default context with no signature or reason.
			ContextBasic context = new ContextBasic();
			long the_stamp = 0L;
			CrashBasic crash = (CrashBasic)
				database.Update((Table) t,context,the_stamp,limit_list);
			if (crash == null) {
				result = true;
			}
			else {
				database.Read(t);
			}
			return result;
		}
		private void SubStoreInsert(
			TableBasic t,
			string the_signature,
			string the_reason,
			ArrayList limit_list
			)
		{
			ContextBasic context = new ContextBasic(0,the_signature,the_reason);
			// Insert reports no status; any failure shows only as an exception from the database.
			database.Insert((Table) t,context,limit_list);
			return;
		}
		private bool SubStoreDelete(
			TableBasic t,
			string the_signature,
			string the_reason,
			ArrayList limit_list)
		{
			bool result = false;
			ContextBasic context = new ContextBasic(0,the_signature,the_reason);
			long the_stamp = 0L;
			CrashBasic crash = (CrashBasic)
				database.Delete((Table) t,context,the_stamp,limit_list);
			if (crash == null) {
				result = true;
			}
			else {
				database.Read(t);
			}
			return result;
		}
		private bool SubStoreUndelete(
			TableBasic t,
			string the_signature,
			string the_reason,
			ArrayList limit_list)
		{
			bool result = false;
			ContextBasic context = new ContextBasic(0,the_signature,the_reason);
			long the_stamp = 0L;
			CrashBasic crash = (CrashBasic)
				database.Undelete((Table) t,context,the_stamp,limit_list);
			if (crash == null) {
				result = true;
			}
			else {
				database.Read(t);
			}
			return result;
		}
	}
}
