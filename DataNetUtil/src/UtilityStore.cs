using System.Windows.Forms;
using System.Security.Cryptography;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This class packages a database for a plug-in.
	/// </summary>
	public class UtilityStore
	{
		/// <summary>
		/// The signature of the store.
		/// </summary>
		public string Signature;
		/// <summary>
		/// If not null, direct the plug-in to operate on this local database.
		/// </summary>
		public UtilityLocal Local;
		/// <summary>
		/// If not null, direct the plug-in to use the remote utility specified in this structure.
		/// </summary>
		public UtilityRemote Remote;
		/// <summary>
		/// Get a basic table.
		/// </summary>
		public CallbackUtilStoreGetTable GetTable;
		/// <summary>
		/// Get the root table.
		/// </summary>
		public CallbackUtilStoreGetRoot GetRoot;
		/// <summary>
		/// Get the system notes for the database.
		/// </summary>
		public CallbackUtilStoreGetSysNotes GetSysNotes;
		/// <summary>
		/// Query the database.
		/// </summary>
		public CallbackUtilStoreQuery Query;
		/// <summary>
		/// List the database.
		/// </summary>
		public CallbackUtilStoreList List;
		/// <summary>
		/// Count the database.
		/// </summary>
		public CallbackUtilStoreCount Count;
		/// <summary>
		/// Tree the database.
		/// </summary>
		public CallbackUtilStoreTree Tree;
		/// <summary>
		/// Process a root query.
		/// </summary>
		public CallbackUtilStoreRootQuery RootQuery;
		/// <summary>
		/// Process a root list.
		/// </summary>
		public CallbackUtilStoreRootList RootList;
		/// <summary>
		/// Read a table.
		/// </summary>
		public CallbackUtilStoreRead Read;
		/// <summary>
		/// Write to a table.
		/// </summary>
		public CallbackUtilStoreWrite Write;
		/// <summary>
		/// Update a table.
		/// </summary>
		public CallbackUtilStoreUpdate Update;
		/// <summary>
		/// Insert to a table.
		/// </summary>
		public CallbackUtilStoreInsert Insert;
		/// <summary>
		/// Do a logical delete.
		/// </summary>
		public CallbackUtilStoreDelete Delete;
		/// <summary>
		/// Undo a logical deletion.
		/// </summary>
		public CallbackUtilStoreUndelete Undelete;
		public UtilityStore()
		{
			Signature = string.Empty;
			Local = null;
			Remote = null;
		}
	}
}
