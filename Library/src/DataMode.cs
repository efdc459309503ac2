namespace Library
{
	/// <summary>
	/// Where a Database keeps its tables. The Init files give it as a number (ModeStore: 0 or 1)
	/// or a word (Storage: LOCAL or SERVER); each pair of names below is one value.
	/// </summary>
	public enum DataModeStore
	{
		/// <summary>A database file on this machine (Access over Jet, or SQLite).</summary>
		Local = 0,
		InterimSql = Local,
		THIS_MYSTORE_LOCAL = Local,
		/// <summary>A database server (SQL Server, or PostgreSQL).</summary>
		Server = 1,
		Network = Server,
		AdoNetSql = Server,
		THIS_MYSTORE_SERVER = Server,
	}

	/// <summary>
	/// How a Database opens its store; the Init files give it as the number ModeAccess (0, 1, 2).
	/// </summary>
	public enum DataModeAccess
	{
		/// <summary>The OleDb provider, shared access.</summary>
		OleDb = 0,
		Local = OleDb,
		/// <summary>Read and write access.</summary>
		OleDbWinCE = 1,
		Network = OleDbWinCE,
		Access_ReadWrite = OleDbWinCE,
		THIS_MYACCESS_SQL = OleDbWinCE,
		/// <summary>The SqlClient provider, exclusive access for a local file.</summary>
		SqlClient = 2,
		Private = SqlClient,
	}

	/// <summary>
	/// The forms of a table's markup: Whole carries a record (header, logbook and field values),
	/// Query carries the definition of the fields (one empty element per field).
	/// </summary>
	public enum TableModeMarkup
	{
		Whole = 0,
		Normal = Whole,
		Record = Whole,
		Parameters = Whole,
		Query = 1,
		Schema = Query,
		Table = Query,
		Parameter = Query,
		XmlHuman = Query,
	}

	/// <summary>
	/// Which side of a Crash is kept: this (the caller's) or that (the stored one).
	/// </summary>
	public enum CrashModeResolve
	{
		KeepThis = 0,
		KeepThat = 1,
	}
}
