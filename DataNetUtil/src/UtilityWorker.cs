/*
 * Runs a background utility job described by one row of the AsyncProcess table in the AsyncWorker
 * database, found by MyGuid. The key constructor loads the job's target database, assembly,
 * function, description and data packet from that row. Start opens the target database, runs the
 * plug-in function with CallbackProgress as its progress hook, and writes completion, progress 100
 * and the resulting packet back to the row. Fail records a stop time and message instead. Each
 * worker-row step opens its own connection and wraps errors as "Cannot access worker record".
 * UtilityDataParam reads a database's .Init file and builds its connection string.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Data;

namespace DataNetUtil
{
    public class UtilityWorker
    {
        public string r_path;
        public string async_key;
        public string d_name;
        public string a_name;
        public string f_name;
        public string f_describe;
        public Library.Packet data;
        /// <summary>
        /// Last percent written by CallbackProgress. It starts at 0, so a first report of 0 writes
        /// nothing.
        /// </summary>
        public int progress;

        #region Public
        public static string WorkerDatabase { get { return "AsyncWorker"; } }
        public static string WorkerTable { get { return "AsyncProcess"; } }

        /// <summary>
        /// RPath is concatenated directly, so it must end with a directory separator. Example:
        /// RPath "C:\App\" with DName "Sales" reads C:\App\Database\Sales\Sales.Init. A missing
        /// file throws.
        /// </summary>
        public static UtilityDataParam GetParameters(string RPath, string DName)
        {
            UtilityDataParam param = null;
            string file_path;
            Library.InitFile t_initfile;

            file_path = RPath + "Database" + Path.DirectorySeparatorChar + DName + Path.DirectorySeparatorChar + DName + ".Init";
            if (System.IO.File.Exists(file_path))
            {
                t_initfile = new Library.InitFile();
                t_initfile.FileLoad(file_path);
                param = new UtilityDataParam(t_initfile);
                // A local store with no server and no colon in the database value is taken as
                // relative to the Database folder. Example: "Main" becomes RPath +
                // "Database\Main".
                if (param.mode_store == Library.DataModeStore.Local && param.the_server.Length == 0 && param.the_database.IndexOf(':') == -1)
                {
                    param.the_database = RPath + "Database" + Path.DirectorySeparatorChar + param.the_database;
                }
            }
            else throw new System.Exception("DataNetUtil.UtilityWorker - Database \"" + DName + "\" not found");

            return param;
        }
        /// <summary>
        /// Loads the .Init parameters and lets them construct the Library.Database.
        /// </summary>
        public static Library.Database GetDatabase(string RPath, string DName)
        {
            UtilityDataParam param;
            Library.Database dabase;

            param = UtilityWorker.GetParameters(RPath, DName);
            dabase = param.GetDatabase();
            
            return dabase;
        }
        /// <summary>
        /// Reads Database\DName\TName.XML, decodes it as UTF-8 and loads it as a table definition.
        /// A missing file throws.
        /// </summary>
        public static Library.TableBasic GetTable(string RPath, string DName, string TName)
        {
            Library.TableBasic t_table = null;
            string file_path;
            FileStream file_stream;
            int file_length;
            byte[] file_data;
            string file_text;
            UTF8Encoding encode;

            file_path = RPath + "Database" + Path.DirectorySeparatorChar + DName + Path.DirectorySeparatorChar + TName + ".XML";
            if (File.Exists(file_path))
            {
                file_stream = new System.IO.FileStream(file_path, FileMode.Open, FileAccess.Read);
                file_length = (int)file_stream.Length;
                file_data = new byte[file_length];
                file_stream.Read(file_data, 0, file_length);
                file_stream.Close();
                encode = new System.Text.UTF8Encoding();
                file_text = encode.GetString(file_data, 0, file_length);

                t_table = new Library.TableBasic();
                t_table.MarkupIn(Library.TableModeMarkup.Table, file_text);
            }
            else throw new System.Exception("DataNetUtil.UtilityWorker - Table \"" + TName + "\" not found");

            return t_table;
        }        

        /// <summary>
        /// Loads the job description for async_key. The worker database must be a network store:
        /// Local throws before any connection is made.
        /// </summary>
        public UtilityWorker(string r_path, string async_key)
        {
            UtilityDataParam param;
            string conn_string;
            string d_name, t_name, worker_key;
            SqlConnection con;
            SqlCommand proc;
            SqlDataAdapter adap;
            SqlCommandBuilder buil;
            DataTable rows;

            this.r_path = r_path;
            this.async_key = async_key;

            d_name = UtilityWorker.WorkerDatabase;
            t_name = UtilityWorker.WorkerTable;
            worker_key = this.async_key;

            param = UtilityWorker.GetParameters(this.r_path, d_name);
            if (param.mode_store == Library.DataModeStore.Local) throw new System.Exception("UtilityWorker - DataModeStore.Local not supported.");
            conn_string = param.GetConnectString();

            try
            {
                // find a worker profile
                con = new SqlConnection(conn_string);
                con.Open();
                try
                {
                    // The table name comes from the fixed WorkerTable property, and the key is
                    // bound as a parameter.
                    proc = new SqlCommand("SELECT * FROM " + t_name + " WHERE MyGuid = @MyGuid", con);
                    proc.Parameters.AddWithValue("@MyGuid", worker_key);
                    adap = new SqlDataAdapter(proc);
                    buil = new SqlCommandBuilder(adap);
                    rows = new DataTable(t_name);
                    adap.Fill(rows);

                    // Exactly one row must match the key. None and duplicates both throw and end
                    // up wrapped by the outer catch.
                    if (rows.Rows.Count == 0)
                    {
                        throw new System.Exception("Key not found");
                    }
                    if (rows.Rows.Count > 1)
                    {
                        throw new System.Exception("Multiple records respond to the key");
                    }

                    this.d_name = Library.MyConvert.ToString(rows.Rows[0]["DatabaseName"]);
                    this.a_name = Library.MyConvert.ToString(rows.Rows[0]["AssemblyName"]);
                    this.f_name = Library.MyConvert.ToString(rows.Rows[0]["FunctionName"]);
                    this.f_describe = Library.MyConvert.ToString(rows.Rows[0]["FunctionDescribe"]);
                    this.data = new Library.Packet();
                    // The DataPacket column holds Packet markup with a Packet root, the form Start
                    // writes back.
                    this.data.MarkupIn(Library.MyConvert.ToString(rows.Rows[0]["DataPacket"]), "Packet");

                    con.Close();
                }
                catch
                {
                    // Closes the connection before rethrowing, so the outer catch only has to
                    // rewrap the message.
                    con.Close();
                    throw;
                }
            }
            catch (System.Exception e)
            {
                // Only the caught exception's message survives, inside braces; its type and stack
                // are replaced.
                throw new System.Exception("UtilityWorker - Cannot access worker record {" + e.Message + "}");
            }
            this.progress = 0;
        }
        /// <summary>
        /// Builds a worker from supplied values without reading the worker table. data is copied by
        /// writing it out and reading it into a new Packet, so the plug-in's changes don't reach
        /// the caller's packet.
        /// </summary>
        public UtilityWorker(string r_path, string async_key, string d_name, string a_name, string f_name, string f_describe, Library.Packet data)
        {
            this.r_path = r_path;
            this.async_key = async_key;
            this.d_name = d_name;
            this.a_name = a_name;
            this.f_name = f_name;
            this.f_describe = f_describe;
            this.data = new Library.Packet();
            this.data.MarkupIn("<Packet>" + data.MarkupOut(false) + "</Packet>", "Packet");
            this.progress = 0;
        }

        /// <summary>
        /// Runs the job, then marks the worker row complete. If Direct throws, the row is not
        /// updated here and the exception passes to the caller.
        /// </summary>
        public void Start()
        {
            UtilityDatabase u_dbase;
            UtilityStore u_store;

            u_dbase = new UtilityDatabase(this.r_path, this.d_name);
            u_store = u_dbase.GetUtilityStore();

            // The plug-in receives this.data and may change it. Whatever it holds afterwards is
            // stored in DataPacket below, and CallbackProgress lets the plug-in report percentages
            // while it runs.
            UtilityPlugIn.Direct(this.r_path, this.a_name, this.f_name, this.f_describe, u_store, this.data, CallbackProgress);

            string d_name;
            string t_name;
            string async_key;
            UtilityDataParam param;
            string conn_string;
            SqlConnection con;
            SqlTransaction tran;
            SqlCommand proc;
            SqlDataAdapter adap;
            SqlCommandBuilder buil;
            DataTable rows;


            d_name = UtilityWorker.WorkerDatabase;
            t_name = UtilityWorker.WorkerTable;
            async_key = this.async_key;

            param = UtilityWorker.GetParameters(this.r_path, d_name);
            if (param.mode_store == Library.DataModeStore.Local) throw new System.Exception("UtilityWorker - DataModeStore.Local not supported.");
            conn_string = param.GetConnectString();

            try
            {
                // find a worker profile
                con = new SqlConnection(conn_string);
                con.Open();
                // Reading and updating the row happen in one transaction, which is rolled back on
                // any failure, including a missing or duplicate key.
                tran = con.BeginTransaction();

                try
                {
                    proc = new SqlCommand("SELECT * FROM " + t_name + " WHERE MyGuid = @MyGuid", con, tran);
                    proc.Parameters.AddWithValue("@MyGuid", async_key);
                    adap = new SqlDataAdapter(proc);
                    // SqlCommandBuilder attaches to the adapter so adap.Update can generate the
                    // UPDATE for the changed row. That requires the SELECT to return the table's
                    // key column.
                    buil = new SqlCommandBuilder(adap);
                    rows = new DataTable(t_name);
                    adap.Fill(rows);

                    if (rows.Rows.Count == 0)
                    {
                        throw new System.Exception("Key not found");
                    }
                    if (rows.Rows.Count > 1)
                    {
                        throw new System.Exception("Multiple records respond to the key");
                    }

                    // DateStop uses local time. Progress is forced to 100 whatever the plug-in
                    // last reported.
                    rows.Rows[0]["DateStop"] = System.DateTime.Now;
                    rows.Rows[0]["Progress"] = 100;
                    rows.Rows[0]["IsComplete"] = 1;
                    rows.Rows[0]["DataPacket"] = "<Packet>\r\n" + this.data.MarkupOut(false) + "</Packet>\r\n";
                    adap.Update(rows);
                    tran.Commit();

                    con.Close();
                }
                catch
                {
                    tran.Rollback();
                    con.Close();
                    throw;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception("UtilityWorker - Cannot access worker record {" + e.Message + "}");
            }
        }

        /// <summary>
        /// Records a failure on the worker row: sets only DateStop and ExceptionThrown, leaving
        /// Progress, IsComplete and DataPacket as they were.
        /// </summary>
        public void Fail(string message)
        {
            string d_name;
            string t_name;
            string async_key;
            UtilityDataParam param;
            string conn_string;
            SqlConnection con;
            SqlTransaction tran;
            SqlCommand proc;
            SqlDataAdapter adap;
            SqlCommandBuilder buil;
            DataTable rows;

            d_name = UtilityWorker.WorkerDatabase;
            t_name = UtilityWorker.WorkerTable;
            async_key = this.async_key;

            param = UtilityWorker.GetParameters(this.r_path, d_name);
            if (param.mode_store == Library.DataModeStore.Local) throw new System.Exception("UtilityWorker - DataModeStore.Local not supported.");
            conn_string = param.GetConnectString();

            try
            {
                // find a worker profile
                con = new SqlConnection(conn_string);
                con.Open();
                tran = con.BeginTransaction();

                try
                {
                    proc = new SqlCommand("SELECT * FROM " + t_name + " WHERE MyGuid = @MyGuid", con, tran);
                    proc.Parameters.AddWithValue("@MyGuid", async_key);
                    adap = new SqlDataAdapter(proc);
                    buil = new SqlCommandBuilder(adap);
                    rows = new DataTable(t_name);
                    adap.Fill(rows);

                    if (rows.Rows.Count == 0)
                    {
                        throw new System.Exception("Key not found");
                    }
                    if (rows.Rows.Count > 1)
                    {
                        throw new System.Exception("Multiple records respond to the key");
                    }

                    rows.Rows[0]["DateStop"] = System.DateTime.Now;
                    rows.Rows[0]["ExceptionThrown"] = message;
                    adap.Update(rows);
                    tran.Commit();

                    con.Close();
                }
                catch
                {
                    tran.Rollback();
                    con.Close();
                    throw;
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception("UtilityWorker - Cannot access worker record {" + e.Message + "}");
            }
        }

        /// <summary>
        /// Writes a new percent to the worker row only when it differs from the last one, so
        /// repeated reports don't hit the database. progress is updated before the write, so a
        /// failed write is not retried for the same percent.
        /// </summary>
        public bool CallbackProgress(int percent)
        {
            string d_name;
            string t_name;
            UtilityDataParam param;
            string conn_string;
            SqlConnection con;
            SqlTransaction tran;
            SqlCommand proc;
            SqlDataAdapter adap;
            SqlCommandBuilder buil;
            DataTable rows;

            if (this.progress != percent)
            {
                this.progress = percent;

                d_name = UtilityWorker.WorkerDatabase;
                t_name = UtilityWorker.WorkerTable;
                param = UtilityWorker.GetParameters(this.r_path, d_name);
                if (param.mode_store == Library.DataModeStore.Local) throw new System.Exception("UtilityWorker - DataModeStore.Local not supported.");
                conn_string = param.GetConnectString();

                try
                {
                    // find a worker profile
                    con = new SqlConnection(conn_string);
                    con.Open();
                    tran = con.BeginTransaction();

                    try
                    {
                        proc = new SqlCommand("SELECT * FROM " + t_name + " WHERE MyGuid = @MyGuid", con, tran);
                        // Binds the worker's async_key field, since this method declares no key of
                        // its own.
                        proc.Parameters.AddWithValue("@MyGuid", async_key);
                        adap = new SqlDataAdapter(proc);
                        buil = new SqlCommandBuilder(adap);
                        rows = new DataTable(t_name);
                        adap.Fill(rows);

                        if (rows.Rows.Count == 0)
                        {
                            throw new System.Exception("Key not found");
                        }
                        if (rows.Rows.Count > 1)
                        {
                            throw new System.Exception("Multiple records respond to the key");
                        }

                        rows.Rows[0]["Progress"] = percent;
                        adap.Update(rows);
                        tran.Commit();

                        con.Close();
                    }
                    catch
                    {
                        tran.Rollback();
                        con.Close();
                        throw;
                    }
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("UtilityWorker - Cannot access worker record {" + e.Message + "}");
                }
            }
            // Returns false on every path.
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Connection settings for one database, loaded from its .Init file. A default instance is a
    /// local store with local access and empty strings.
    /// </summary>
    public class UtilityDataParam
    {
        public Library.DataModeStore mode_store;
        public Library.DataModeAccess mode_access;
        public string the_server;
        public string the_database;
        public string the_user;
        public string the_password;

        #region Public
        public UtilityDataParam()
        {
            mode_store = Library.DataModeStore.Local;
            mode_access = Library.DataModeAccess.Local;
            the_server = string.Empty;
            the_database = string.Empty;
            the_user = string.Empty;
            the_password = string.Empty;
        }
        public UtilityDataParam(Library.InitFile i_file)
        {
            this.LoadParameters(i_file);
        }

        /// <summary>
        /// ModeStore 1 means Network and any other value Local. ModeAccess 1 means Network, 2
        /// Private, and anything else Local.
        /// </summary>
        public void LoadParameters(Library.InitFile i_file)
        {
            int t_modestore;

            t_modestore = i_file.GetInt32("ModeStore");
            switch (t_modestore)
            {
                case 1: this.mode_store = Library.DataModeStore.Network; break;
                default: this.mode_store = Library.DataModeStore.Local; break;
            }
            switch (i_file.GetInt32("ModeAccess"))
            {
                case 1: this.mode_access = Library.DataModeAccess.Network; break;
                case 2: this.mode_access = Library.DataModeAccess.Private; break;
                default: this.mode_access = Library.DataModeAccess.Local; break;
            }
            this.the_server = i_file.GetString("MyServer");
            this.the_database = i_file.GetString("MyDatabase");
            this.the_user = i_file.GetString("MyUser");
            this.the_password = i_file.GetString("MyPassword");
        }

        /// <summary>
        /// A Local store yields an OLE DB connection string built by concatenation. A Network store
        /// yields a SqlClient string from SqlConnectionStringBuilder. Any other store value returns
        /// the empty string.
        /// </summary>
        public string GetConnectString()
        {
            string connect_string = string.Empty;

            string database_file;
            string open_mode;
            System.Data.SqlClient.SqlConnectionStringBuilder csb;
            switch (this.mode_store)
            {
                case (Library.DataModeStore.Local):
                    // locate this database in local file system
                    database_file = string.Empty;
                    // Example: server "host" with database "C:\Data\x" gives \\host\C:\Data\x, and
                    // replacing the colon yields \\host\C$\Data\x.
                    if (this.the_server.Length > 0)
                    {
                        // server doesn't make sense for MS-Access, but it can be used to define full path
                        database_file = ("\\\\" + this.the_server + "\\" + this.the_database).Replace(":", "$");
                    }
                    else
                    {
                        database_file = this.the_database;
                    }
                    
                    // control database access
                    open_mode = string.Empty;
                    // An access mode matching none of the three cases leaves Mode empty in the
                    // string.
                    switch (this.mode_access)
                    {
                        case (Library.DataModeAccess.Local): open_mode = "1"; break; // Read Only
                        case (Library.DataModeAccess.Network): open_mode = "3"; break; // Read/Write
                        case (Library.DataModeAccess.Private): open_mode = "12"; break; // Exclusive
                    }
                    connect_string =
                          "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + database_file + "; Mode=" + open_mode + "; Jet OLEDB:Database Password=" + the_password + ";";
                    break;

                case (Library.DataModeStore.Network):
                    // connect to SQL server
                    csb = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    csb.DataSource = this.the_server;
                    csb.InitialCatalog = this.the_database;
                    csb.UserID = this.the_user;
                    csb.Password = this.the_password;
                    connect_string = csb.ToString();
                    break;
            }
            return connect_string;
        }

        /// <summary>
        /// Hands all six settings to Library.Database, which then owns the connection handling.
        /// </summary>
        public Library.Database GetDatabase()
        {
            return new Library.Database(this.mode_store, this.mode_access, this.the_server, this.the_database, this.the_user, this.the_password);
        }
        #endregion
    }
}
