/*
 * Records a conflict between two versions of a record's change history, "this" and "that", along
 * with the table, key and CRCs kept by the Crash base, and saves and restores it as markup. When
 * built from two log texts, Conflict finds the first entry where the logs differ and decides
 * whether this side may replace that side. When it may not, it forces KeepThat. The pending action
 * and signature are stored and written back, but Conflict does not use them.
 */
using System;
using System.Windows.Forms;
using Library;

namespace Library {
	/// <summary>
	/// Summary description for CrashBasic.
	/// </summary>
	public class CrashBasic : Crash {
		// --- Construction ---
		//
		public CrashBasic() {
			this_log = new BasicLogBook();
			that_log = new BasicLogBook();
			index = 0;
			can_replace = false;
			p_action = "";
			p_signature = "";
		}

		public CrashBasic(
			string table_name,
			object key_data,
			long this_crc,
			long that_crc,
			string this_text,
			string that_text) : base(
			table_name,
			key_data,
			this_crc,
			that_crc)
		{
			this_log = new BasicLogBook(this_text);
			that_log = new BasicLogBook(that_text);
			// Conflict must run after both logs are parsed, because it compares them.
			Conflict();
			p_action = "";
			p_signature = "";
		}

		public CrashBasic(
			string table_name,
			object key_data,
			long this_crc,
			long that_crc,
			string this_text,
			string that_text,
			string p_action,
			string p_signature) : base(
			table_name,
			key_data,
			this_crc,
			that_crc)
		{
			this_log = new BasicLogBook(this_text);
			that_log = new BasicLogBook(that_text);
			Conflict();
			this.p_action = p_action;
			this.p_signature = p_signature;
		}
		// --- Attributes ---
		//
		public BasicLogBook this_log;
		public BasicLogBook that_log;
		/// <summary>
		/// index is the first position where the two logs differ. can_replace is false when any
		/// entry of that log from index onwards carries SecurityLock.
		/// </summary>
		public int index;
		public bool can_replace;
		public string p_action;
		public string p_signature;
		// --- Methods ---
		//
		public override string MarkupOut()
		{
			string Programs;
			//
			Programs  = "";
			Programs += "<" + Crash.MarkupRoot + ">\r\n";
			Programs += BaseMarkup();
			Programs += "	<ThisLog>\r\n" + this_log.MarkupOut() + "	</ThisLog>\r\n";
			Programs += "	<ThatLog>\r\n" + that_log.MarkupOut() + "	</ThatLog>\r\n";
			Programs += "	<Index Data=\"" + MyConvert.ToString(index) + "\"/>\r\n";
			Programs += "	<CanReplace Data=\"" + MyConvert.ToString(can_replace) + "\"/>\r\n";
			Programs += "	<PendingAction Data=\"" + MyXMLEscape.Out(p_action) + "\"/>\r\n";
			Programs += "	<PendingSignature Data=\"" + MyXMLEscape.Out(p_signature) + "\"/>\r\n";
			Programs += "</" + Crash.MarkupRoot + ">\r\n";
			return Programs;
		}
		/// <summary>
		/// Does not reset any field first, so elements absent from the text leave their current
		/// values in place.
		/// </summary>
		public override void MarkupIn(string t)
		{
			MyXML Mine = new MyXML();
			Mine.FileText(t);
			Mine.Parse(
				new EventMyXMLItem(MarkupItem),
				new MarkupState(Crash.MarkupRoot));
		}
		protected class MarkupState {
			public string root;
			public bool open;
			/// <summary>
			/// True while inside ThisLog or ThatLog, so the next stop tag ends that wrapper instead
			/// of the root.
			/// </summary>
			public bool log;
			public MarkupState(string r) {
				root = r;
				open = false;
				log = false;
			}
		}
		/// <summary>
		/// Example: a this log of A,B,C and a that log of A,B,D,E give index 2. D and E are then
		/// checked, and if either has the SecurityLock bit, can_replace becomes false and
		/// mode_resolve is forced to KeepThat. If that log has no entries past index, can_replace
		/// stays true.
		/// </summary>
		private void Conflict()
		{
			index = 0;
			// Find first different entry
			while (index < this_log.EntryCount && index < that_log.EntryCount
				&& this_log[index].Match(that_log[index])) ++index;
			// Test for security lock on difference
			can_replace = true;
			int count = that_log.EntryCount;
			if (count > index) {
				for (int i = index; i < count; ++i) {
					if ((that_log[i].TheSecurity & BasicLogEntry.SecurityLock) != 0)
					{can_replace = false; break;}
				}
			}
			// No replace, default to persisted log
			if (!can_replace) this.mode_resolve = CrashModeResolve.KeepThat;
		}
		/// <summary>
		/// Child element names are matched case-sensitively, unlike the root, and any unknown name
		/// throws.
		/// </summary>
		private void MarkupItem(object user, object item)
		{
			MarkupState MS = (MarkupState)user;
			if (MS.open) {
				if (item is MyXMLTagStart) {
					MyXMLTagStart Start = (MyXMLTagStart)item;
					if (MS.log)	throw new Exception(
									"Library.CrashBasic - Markup error {Unexpected element}");
					string name = Start.name;
					switch (name) {
						case "ThisLog" :
							// Hands the tag's parent to the log, which parses its own Log element.
							// MS.log then rejects any other element until the wrapper's stop tag.
							this_log.MarkupIn(Start.parent);
							MS.log = true;
							break;
						case "ThatLog" :
							that_log.MarkupIn(Start.parent);
							MS.log = true;
							break;
						default :
							throw new Exception(
								"Library.CrashBasic - Markup error {Unknown element \"" + name + "\"}");
						}
				} else if (item is MyXMLTagEmpty) {
					MyXMLTagEmpty Empty = (MyXMLTagEmpty)item;
					if (MS.log)	throw new Exception(
									"Library.CrashBasic - Markup error {Unexpected element}");
					string name = Empty.name;
					switch (name) {
						//
						// Crash base-class elements
						case "Table" :
							this.table_name = Empty.list.Get("Name", "", "String").GetString();
							break;
						case "Key" :
							this.key_data = Empty.list.Get("Data", "", "Null").GetObject();
							break;
						case "ThisCRC" :
							this.this_crc = Empty.list.Get("Data", "0", "Integer").GetInt64();
							break;
						case "ThatCRC" :
							this.that_crc = Empty.list.Get("Data", "0", "Integer").GetInt64();
							break;
						case "Resolve" :
							// Resolve values other than 0 or 1 leave mode_resolve unchanged.
							switch (Empty.list.Get("Data", "0", "Integer").GetInt32()) {
								case 0 : this.mode_resolve = CrashModeResolve.KeepThis; break;
								case 1 : this.mode_resolve = CrashModeResolve.KeepThat; break;
							}
							break;
						case "Index" :
							index = Empty.list.Get("Data", "0", "Integer").GetInt32();
							break;
						case "CanReplace" :
							can_replace = Empty.list.Get("Data", "False", "Boolean").GetBoolean();
							break;
						case "PendingAction" :
							this.p_action = Empty.list.Get("Data", "", "String").GetString();
							break;
						case "PendingSignature" :
							this.p_signature = Empty.list.Get("Data", "", "String").GetString();
							break;
						default :
							throw new Exception(
								"Library.CrashBasic - Markup error {Unknown element \"" + name + "\"}");
					}
				} else if (item is MyXMLTagStop) {
					if (MS.log) {
						MS.log = false;
					} else {
						MS.open = false;
					}
				}
			} else {
				if (item is MyXMLTagStart) {
					MyXMLTagStart Start = (MyXMLTagStart)item;
					string name = Start.name;
					if (string.Compare(name, MS.root, true) == 0) {
						MS.open = true;
					} else {
						throw new Exception(
							"Library.CrashBasic - Markup error {Invalid root \"" +
							name + "\" (expected \"" + MS.root + "\")}");
					}
				}
			}
		}
	}
}
