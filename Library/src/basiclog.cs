/*
 * Holds a record's change history as an ordered list of entries, each with a date, action,
 * security flags, signature and reason, and converts it to and from markup text. BasicLogBook owns
 * the list and, after every change, rescans it in GetKeyEntry to cache the indices of the create,
 * last-write and delete entries, which the date properties read. Parsing goes through MyXML, which
 * calls MarkupItem for each tag with a MarkupState that tracks whether the Log root is open.
 * Entries added there skip the rescan, so MarkupIn runs it once parsing ends.
 */
using System;
using System.Collections;
using Library;

namespace Library {
	/// <summary>
	/// Summary description for BasicLogEntry.
	/// </summary>
	public class BasicLogEntry {
		private string the_date;
		private string the_action;
		private int the_security;
		private string the_signature;
		private string the_reason;
		// --- Construction ---
		//
		public BasicLogEntry(
			string the_date,
			string the_action,
			int the_security,
			string the_signature,
			string the_reason)
		{
			this.the_date = the_date;
			this.the_action = the_action;
			this.the_security = the_security;
			this.the_signature = the_signature;
			this.the_reason = the_reason;
		}

		public BasicLogEntry(
			string the_date,
			string the_action,
			ContextBasic c)
		{
			this.the_date = the_date;
			this.the_action = the_action;
			this.the_security = c.the_security;
			this.the_signature = c.the_signature;
			this.the_reason = c.the_reason;
		}
		// --- Attributes ---
		//
		public static int SecurityLock = 1;
		// --- Properties ---
		//
		// For the BasicLogEntry
		public static String MarkupRoot {
			get {return "Entry";}
		}
		// For the entry
		public String TheDate {
			get {return the_date;}
		}
		public String TheAction {
			get {return the_action;}
		}
		public int TheSecurity {
			get {return the_security;}
		}
		public String TheSignature {
			get {return the_signature;}
		}
		public String TheReason {
			get {return the_reason;}
		}
		/// <summary>
		/// Writes one self-closing, tab-indented Entry element ending in CRLF, with every value
		/// passed through MyXMLEscape.Out. An entry whose action is empty or only whitespace yields
		/// an empty string, so it is dropped from the saved log.
		/// </summary>
		public String MarkupOut {
			get {
				String Programs;
				Programs  = "";
				if (the_action.Trim().Length > 0) {
					// Log entry
					Programs += "	<" + MarkupRoot;
					Programs += " Date=\"" + MyXMLEscape.Out(the_date) + "\"";
					Programs += " Action=\"" + MyXMLEscape.Out(the_action) + "\"";
					Programs += " Security=\"" +
						MyXMLEscape.Out(MyConvert.ToString(the_security)) + "\"";
					Programs += " Signature=\"" + MyXMLEscape.Out(the_signature) + "\"";
					Programs += " Reason=\"" + MyXMLEscape.Out(the_reason) + "\"";
					Programs += "/>\r\n";
				}
				return Programs;
			}
		}
		// --- Methods ---
		//
		public bool Match(BasicLogEntry that)
		{
			bool answer;
			if (the_date == that.the_date
				& the_action == that.the_action
				& the_security == that.the_security
				& the_signature == that.the_signature
				& the_reason == that.the_reason)	answer = true;
			else												answer = false;
			return answer;
		}
	}

	/// <summary>
	/// Summary description for BasicLogBook.
	/// </summary>
	public class BasicLogBook {
		//
		protected class MarkupState {
			public string root;
			public bool open;
			public MarkupState(string r) {
				root = r;
				open = false;
			}
		}
		//
		// --- Attributes ---
		//
		private long data_crc;
		private ArrayList entry_array;
		/// <summary>
		/// Indices into entry_array, set only by GetKeyEntry; each is -1 when no such entry exists.
		/// </summary>
		private int i_create;
		private int i_lastwrite;
		private int i_delete;
		//
		// --- Construction ---
		//
		public BasicLogBook()
		{
			data_crc = -1;
			entry_array = new ArrayList();
			GetKeyEntry();
		}

		public BasicLogBook(
			string t)
		{
			data_crc = -1;
			entry_array = new ArrayList();
			MarkupIn(t);
		}
		// --- Properties ---
		//
		public long DataCRC {
			set {data_crc = value;}
			get {return data_crc;}
		}
		public int EntryCount {
			get {return entry_array.Count;}
		}
		public int IndexCreate {
			get {return i_create;}
		}
		public int IndexLastWrite {
			get {return i_lastwrite;}
		}
		public int IndexDelete {
			get {return i_delete;}
		}
		public DateTime DateCreate {
			get {
				// DateTime(0) stands for a missing create entry, so callers get the minimum date
				// rather than an index error; the other two date properties follow the same rule.
				DateTime answer = new DateTime(0);
				if (i_create != -1) {
					BasicLogEntry x = (BasicLogEntry)entry_array[i_create];
					answer = MyConvert.ToDateTime(x.TheDate);
				}
				return answer;
			}
		}
		public DateTime DateLastWrite {
			get {
				DateTime answer = new DateTime(0);
				if (i_lastwrite != -1) {
					BasicLogEntry x = (BasicLogEntry)entry_array[i_lastwrite];
					answer = MyConvert.ToDateTime(x.TheDate);
				}
				return answer;
			}
		}
		public DateTime DateDelete {
			get {
				DateTime answer = new DateTime(0);
				if (i_delete != -1) {
					BasicLogEntry x = (BasicLogEntry)entry_array[i_delete];
					answer = MyConvert.ToDateTime(x.TheDate);
				}
				return answer;
			}
		}
		// For the BasicLogBook
		public static String MarkupRoot {
			get {return "Log";}
		}
		// --- Methods ---
		//
		public void EntryClear()
		{
			entry_array.Clear();
			GetKeyEntry();
		}

		public int EntryAdd(BasicLogEntry e)
		{
			int answer;
			answer = entry_array.Add(e);
			GetKeyEntry();
			return answer;
		}

		public BasicLogEntry EntryGet(int i)
		{
			BasicLogEntry answer;
			int LowerBound = 0;
			int UpperBound = entry_array.Count - 1;
			// Valid indices are 0 to Count-1, so an empty book throws for every index.
			if (i < LowerBound | i > UpperBound)	throw new Exception(
				"Library.BasicLogBook - Invalid entry index");
			answer = (BasicLogEntry)entry_array[i];
			return answer;
		}
		public BasicLogEntry this[int i] {
			get {return EntryGet(i);}
		}

		public string MarkupOut()
		{
			String Out;
			String Att;
			int Count;
			int i;
			//
			Out =  "";
			Att = "";
			if (data_crc != -1) Att += " DataCRC=\"" + MyConvert.ToString(data_crc) + "\"";
			Out += "<" + MarkupRoot + Att + ">\r\n";
			Count = entry_array.Count;
			if (Count > 0) {
				for (i = 0; i < Count; ++i) {
					Out += ((BasicLogEntry)entry_array[i]).MarkupOut;
				}
			}
			Out += "</" + MarkupRoot + ">\r\n";
			return Out;
		}
		/// <summary>
		/// Clears the old entries and CRC first, so that parsing replaces the book rather than
		/// appending to it. GetKeyEntry must run after Parse because MarkupItem adds entries
		/// straight to the list.
		/// </summary>
		public void MarkupIn(string t)
		{
			DataCRC = -1;
			EntryClear();
			MyXML Mine = new MyXML();
			Mine.FileText(t);
			Mine.Parse(
				new EventMyXMLItem(MarkupItem),
				new MarkupState(MarkupRoot));
			GetKeyEntry();
		}
		/// <summary>
		/// Does the same, but with a parser that is already set up; CrashBasic uses it for the logs
		/// nested inside its own markup.
		/// </summary>
		public void MarkupIn(MyXML p)
		{
			DataCRC = -1;
			EntryClear();
			p.Parse(
				new EventMyXMLItem(MarkupItem),
				new MarkupState(MarkupRoot));
			GetKeyEntry();
		}
		public override string ToString()
		{
			return MyXMLText.Collapse(MarkupOut());
		}
		/// <summary>
		/// Called for each parsed item. Before the root is open, only start tags are checked: the
		/// name must match MS.root ignoring case or it throws, and a DataCRC attribute, if present,
		/// is read.
		/// </summary>
		private void MarkupItem(object user, object item)
		{
			MarkupState MS = (MarkupState)user;
			// Inside the root, a nested start tag throws. Empty Entry tags become entries, with
			// missing attributes defaulting to empty text or security 0. Other empty tags are
			// ignored, and a stop tag closes the root.
			if (MS.open) {
				if (item is MyXMLTagStart) {
					MyXMLTagStart Start = (MyXMLTagStart)item;
					throw new Exception("Library.BasicLogBook - Markup error {Unexpected element}");
				} else if (item is MyXMLTagEmpty) {
					MyXMLTagEmpty Empty = (MyXMLTagEmpty)item;
					string name = Empty.name;
					if (string.Compare(name, BasicLogEntry.MarkupRoot, true) == 0) {
						string the_date = Empty.list.Get("Date", "", "String").GetString();
						string the_action = Empty.list.Get("Action", "", "String").GetString();
						int the_security = Empty.list.Get("Security", "0", "Int32").GetInt32();
						string the_signature = Empty.list.Get("Signature", "", "String").GetString();
						string the_reason = Empty.list.Get("Reason", "", "String").GetString();
						entry_array.Add(new BasicLogEntry(the_date, the_action, the_security, the_signature, the_reason));
					}
				} else if (item is MyXMLTagStop) {
					MS.open = false;
				}
			} else {
				if (item is MyXMLTagStart) {
					MyXMLTagStart Start = (MyXMLTagStart)item;
					string name = Start.name;
					if (string.Compare(name, MS.root, true) == 0) {
						MS.open = true;
						MyXMLAtt Mine = Start.list.Find("DataCRC");
						if (Mine != null) {
							data_crc = Mine.GetInt64();
						}
					} else {
						throw new Exception(
							"Library.BasicLogBook - Markup error {Invalid root \"" +
							name + "\" (expected \"" + MS.root + "\")}");
					}
				}
			}
		}
		/// <summary>
		/// Scans the whole list in order, matching action names without regard to case. The first
		/// Insert is the create entry, the latest Insert or Write is the last write, and the latest
		/// Delete is the delete entry unless an Undelete follows it. For Insert, Write, Delete,
		/// Undelete, Write the result is create 0, last write 4 and delete -1.
		/// </summary>
		private void GetKeyEntry()
		{
			int count;
			int i;
			//
			i_create = -1;
			i_lastwrite = -1;
			i_delete = -1;
			count = entry_array.Count;
			for (i = 0; i < count; ++i) {
				BasicLogEntry e = (BasicLogEntry)entry_array[i];
				if (string.Compare(e.TheAction, "Insert", true) == 0) {
					if (i_create == -1)	i_create = i;
					i_lastwrite = i;
				}
				if (string.Compare(e.TheAction, "Write", true) == 0) {
					i_lastwrite = i;
				}
				if (string.Compare(e.TheAction, "Delete", true) == 0) {
					i_delete = i;
				}
				if (string.Compare(e.TheAction, "Undelete", true) == 0) {
					i_delete = -1;
				}
			}
		}
	}
}
