/*
 * Client for a remote database service. Each method that talks to the service builds an XML
 * request with Gate, Service (always "Database"), Command and Parameter elements, collapses it
 * with MyXMLText.Collapse, and signs it with a Base64 MD5 digest of the request text followed by
 * the_key. It then hands request and signature to a ManagerObj taken from proxy_setup and set up
 * with this instance's URL and timeout. The reply is loaded into an XmlDocument: a top-level Error
 * element becomes an exception, and otherwise the method reads its own reply element back into the
 * caller's objects, a returned list or a count. Record methods wrap one TableBasic in a BatchBasic
 * and delegate to the matching Batch method, which sends all batches in one request and routes
 * each reply element back to its batch. The instance fields are read again on every call, so they
 * must be set before the first request; nothing else is kept between calls.
 */
namespace Library {
	using System;
	using System.Collections;
	using System.Xml;
	using System.Windows.Forms;
	using System.Text;
	using System.Security.Cryptography;

	/// <summary>
	/// Holds only connection settings. The per-call results live in the BatchBasic, TableBasic,
	/// chain and root objects that callers pass in, or in the lists and counts that the methods
	/// return.
	/// </summary>
	public class DatabaseService {
		/// <summary>
		/// Source of the ManagerObj used for each request. GetManager is called once per method
		/// call, and the returned manager's Status, Parent, LangElement, Url and Timeout are
		/// overwritten each time before Service runs.
		/// </summary>
		public ProxySetup proxy_setup;
		/// <summary>
		/// Copied into the manager's Url and Timeout before every request. No method here checks or
		/// changes them, so an empty URL or a zero timeout goes to the manager exactly as stored.
		/// </summary>
		public string the_url;
		public int the_timeout;
		/// <summary>
		/// Written into the Gate element at the top of every request, so it is also part of the
		/// signed text.
		/// </summary>
		public string the_gate;
		/// <summary>
		/// Used only as a suffix when hashing the request for the signature. The key is never
		/// written into the request text that goes to the manager.
		/// </summary>
		public string the_key;
		/// <summary>
		/// Written into the Database element of every request's Parameter block, so one instance
		/// addresses exactly one database.
		/// </summary>
		public string name_database;

		/// <summary>
		/// Creates its own ProxySetup and leaves every string field empty and the timeout at 0. The
		/// caller must fill the_url, the_gate, the_key and name_database before any request.
		/// </summary>
		public DatabaseService() {
			this.proxy_setup = new ProxySetup();
			this.the_url = String.Empty;
			this.the_timeout = 0;
			this.the_gate = String.Empty;
			this.the_key = String.Empty;
			this.name_database = String.Empty;
		}

		/// <summary>
		/// Shares the caller's ProxySetup instead of creating one, so several services can draw
		/// managers from the same setup. The other fields still start empty or at 0 and must be set
		/// afterwards.
		/// </summary>
		public DatabaseService(ProxySetup proxy_setup) {
			this.proxy_setup = proxy_setup;
			this.the_url = String.Empty;
			this.the_timeout = 0;
			this.the_gate = String.Empty;
			this.the_key = String.Empty;
			this.name_database = String.Empty;
		}

		/// <summary>
		/// Stores every argument as given, with no checks. A null string here would later be
		/// concatenated into the request as an empty piece of text.
		/// </summary>
		public DatabaseService(ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string name_database) {
			this.proxy_setup = proxy_setup;
			this.the_url = the_url;
			this.the_timeout = the_timeout;
			this.the_gate = the_gate;
			this.the_key = the_key;
			this.name_database = name_database;
		}

		/// <summary>
		/// Sends a Credential command that names the database and the given guid. Nothing is
		/// returned: the call counts as successful when the reply has no Error element, and it
		/// throws otherwise.
		/// </summary>
		public void Credential(Form form_parent, XmlElement lang_element, string my_status, string my_guid) {
			try
			{
				string my_service = "Database";
				string my_command = "Credential";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;

				// The tabs and CRLFs only make the template readable. The text is collapsed before
				// it is signed and sent.
				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<Credential Name=\"" + my_guid + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				// The digest must be taken over the collapsed text, because that exact string is
				// what Service receives. Editing my_request after this point would make the
				// signature describe different text.
				my_request = MyXMLText.Collapse(my_request);
				// The request text and the_key are joined and UTF-8 encoded, then hashed with MD5.
				// The 16-byte digest becomes a 24-character Base64 string that ends in "==",
				// because 16 bytes fill five full 3-byte groups plus one byte.
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				// All manager settings are assigned before Service is called, because that call is
				// where they are used. The status text, parent form and language element come from
				// the caller unchanged.
				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				// LoadXml throws on any reply that is not well-formed XML. The catch below turns
				// that into a prefixed message.
				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				// The string indexer returns the first child element with that name, or null. The
				// test therefore looks only for an Error directly under the Data root, and that
				// element's Data attribute becomes the message. A reply with no Data root makes
				// the chained lookup throw, and that is wrapped too.
				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}
			}
			catch (Exception ex)
			{
				// Only the message text is kept, with no inner exception attached. A server error
				// therefore reaches the caller as "DatabaseService.Credential - " followed by the
				// server's text.
				throw new Exception("DatabaseService.Credential - " + ex.Message);
			}
		}

		/// <summary>
		/// Requests the database schema and turns each table definition in the reply into a new
		/// TableBasic. The list is empty when the reply has no Schema element or no matching
		/// children.
		/// </summary>
		public ArrayList GetSchema(Form form_parent, XmlElement lang_element, string my_status) {
			ArrayList my_list = new ArrayList();

			try
			{
				string my_service = "Database";
				string my_command = "GetSchema";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement schema_element;
				XmlNodeList schema_nodelist;
				int schema_count;
				int schema_idx;
				TableBasic my_table;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				// A missing Schema element is not an error here: the method just returns the empty
				// list created at the top.
				schema_element = my_xmldocument["Data"]["Schema"];

				if (schema_element != null)
				{
					schema_nodelist = schema_element.ChildNodes;
					schema_count = schema_nodelist.Count;
					for (schema_idx = 0; schema_idx < schema_count; schema_idx++)
					{
						// ChildNodes also holds whitespace, text and comment nodes, so only
						// element nodes are looked at.
						if (schema_nodelist[schema_idx].NodeType == XmlNodeType.Element)
						{
							// The name is compared with Table.MarkupRoot ignoring case. Children
							// with any other name under Schema are skipped silently.
							if (String.Compare(schema_nodelist[schema_idx].Name, Table.MarkupRoot, true) == 0)
							{
								my_table = new TableBasic();
								// Each table is filled from its own element's OuterXml in Schema
								// mode, so one malformed table aborts the whole call through the
								// catch. In that case the partial list is lost.
								my_table.MarkupIn(TableModeMarkup.Schema, schema_nodelist[schema_idx].OuterXml);

								my_list.Add(my_table);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.GetSchema - " + ex.Message);
			}

			// Reached only when nothing threw, so callers get either the full parsed list or an
			// exception, never a partial result.
			return my_list;
		}

		/// <summary>
		/// Single-table form of BatchRevise. Exceptions from BatchRevise pass through with its own
		/// prefix, while a per-table error that the batch call stored on the item is raised here
		/// with this method's prefix.
		/// </summary>
		public void TableRevise(Form form_parent, XmlElement lang_element, string my_status, TableBasic my_table) {
			BatchBasic my_batch = new BatchBasic(my_table);
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchRevise(form_parent, lang_element, my_status, my_list);

			// BatchRevise records an Error element for an item on that item instead of throwing.
			// For the single-item case this check is what turns that stored text into an
			// exception.
			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.TableRevise - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Sends the schema markup of every batch's table in one TableRevise request, then updates
		/// each table from the reply. Reply elements are matched to batches by table name, through
		/// BatchByName, and not by guid.
		/// </summary>
		public void BatchRevise(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				// An empty list sends nothing and returns quietly, so no request is made for zero
				// batches.
				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						// Every item is checked before anything is sent, so one bad entry anywhere
						// stops the whole request. For example, a string at index 2 of three items
						// fails as "DatabaseService.BatchRevise - Item 2 is not a "BatchBasic"".
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							// Only the table's schema markup is sent for a revise. Any limit_list,
							// chain or crc data on the batch is not part of this request.
							item_text = item_text + ((BatchBasic)my_list[item_idx]).my_table.MarkupOut(TableModeMarkup.Schema);
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "TableRevise";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;

					// The joined table markup is placed inside a Schema element under Parameter,
					// in list order.
					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Schema>\r\n"
						+ 		item_text
						+ "		</Schema>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					// Per-table results come back as children of a Record element. When that
					// element is absent the batches are left as they were and no error is raised.
					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									// The reply table's Name attribute picks the batch. A name
									// that matches no batch, or only an earlier batch with the
									// same name, is applied to the first match or dropped.
									my_idx = this.BatchByName(my_list, ((XmlElement)record_nodelist[item_idx]).GetAttribute("Name"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_table.MarkupIn(TableModeMarkup.Schema, record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									// An item error names its table through a Table child's Name
									// attribute. Its Text child's Data attribute is stored on the
									// batch, and later errors for the same table replace earlier
									// ones.
									my_idx = this.BatchByName(my_list, record_nodelist[item_idx]["Table"].GetAttribute("Name"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchRevise - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with a null limit_list, so the batch is sent without one.
		/// </summary>
		public void RecordInsert(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context) {
			this.RecordInsert(form_parent, lang_element, my_status, my_table, context, null);
		}
			
		/// <summary>
		/// Wraps the table in a BatchBasic built without a crc value, attaches the optional limit
		/// list and delegates to BatchInsert. Only a per-item error stored on the batch is raised
		/// from here.
		/// </summary>
		public void RecordInsert(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, ArrayList limit_list) {
			BatchBasic my_batch = new BatchBasic(my_table);
			
			// Set before the batch is passed on, because BatchInsert builds each item's markup
			// from the whole batch through MarkupOut.
			my_batch.limit_list = limit_list;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchInsert(form_parent, lang_element, my_status, my_list, context);

			// BatchInsert does not throw for an Error element that belongs to one item, so without
			// this check a rejected insert would return as if it had succeeded.
			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordInsert - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Inserts every batch in one RecordInsert request, together with a Log block taken from
		/// context. Reply elements are routed back to their batches by guid. Per-item errors are
		/// stored on the batches and not thrown.
		/// </summary>
		public void BatchInsert(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							// Unlike the revise and read requests, insert, delete, undelete, write
							// and update send each batch's own MarkupOut, which can carry its
							// limit list and crc value along with the table.
							item_text = item_text + ((BatchBasic)my_list[item_idx]).MarkupOut();
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}
						
					string my_service = "Database";
					string my_command = "RecordInsert";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;

					// The Log block is built from context for every item in the request. The
					// signature and reason go through MyXMLEscape.Out before being placed in
					// attributes, and the security value goes through MyConvert.ToString.
					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									// Returned tables are matched by their MyGuid child's Data
									// attribute, ignoring case. The matching batch then reads the
									// whole element back through its own MarkupIn.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									// Item errors here carry the guid in a Key child, not in a
									// MyGuid child. An error whose key matches no batch is
									// ignored.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchInsert - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with a null limit_list.
		/// </summary>
		public CrashBasic RecordDelete(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace) {
			return this.RecordDelete(form_parent, lang_element, my_status, my_table, context, crc_replace, null);
		}
			
		/// <summary>
		/// Builds a batch that carries crc_replace, delegates to BatchDelete, raises any per-item
		/// error, and returns the crash report attached to the batch.
		/// </summary>
		public CrashBasic RecordDelete(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list) {
			// The two-argument BatchBasic constructor is used for every change that replaces an
			// existing record: delete, undelete, write and update. Insert, read, log and revise
			// use the one-argument form.
			BatchBasic my_batch = new BatchBasic(my_table, crc_replace);
			
			my_batch.limit_list = limit_list;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchDelete(form_parent, lang_element, my_status, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordDelete - " + my_batch.my_error);
			}

			// my_crash is only assigned by BatchDelete when the reply carries a crash element
			// keyed to this batch. Otherwise the caller gets whatever value the batch was
			// constructed with.
			return my_batch.my_crash;
		}

		/// <summary>
		/// Same flow as BatchInsert under the RecordDelete command. The reply may also hold a crash
		/// element for an item, which is parsed into a new CrashBasic and attached to that batch.
		/// </summary>
		public void BatchDelete(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							item_text = item_text + ((BatchBasic)my_list[item_idx]).MarkupOut();
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}
						
					string my_service = "Database";
					// The command name is the only difference in the request text between delete,
					// undelete, write and update.
					string my_command = "RecordDelete";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;
					CrashBasic crash;

					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								// The element name is tested in the order table, crash root,
								// Error, and the first match wins. An element whose name matches
								// none of them is skipped.
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, Crash.MarkupRoot, true) == 0)
								{
									// A crash element identifies its batch through a Key child,
									// like an Error element does.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										// A fresh CrashBasic is made for each crash element, so a
										// second crash for the same guid replaces the first on the
										// batch instead of merging with it.
										crash = new CrashBasic();

										crash.MarkupIn(record_nodelist[item_idx].OuterXml);

										((BatchBasic)my_list[my_idx]).my_crash = crash;
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchDelete - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with a null limit_list.
		/// </summary>
		public CrashBasic RecordUndelete(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace) {
			// Returns the crash report from the longer overload unchanged.
			return this.RecordUndelete(form_parent, lang_element, my_status, my_table, context, crc_replace, null);
		}
			
		/// <summary>
		/// Same wrapping as RecordDelete but through BatchUndelete. The crash report comes back to
		/// the caller and is not thrown.
		/// </summary>
		public CrashBasic RecordUndelete(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list) {
			BatchBasic my_batch = new BatchBasic(my_table, crc_replace);
			
			my_batch.limit_list = limit_list;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchUndelete(form_parent, lang_element, my_status, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordUndelete - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Batch undelete. The request layout and the reply routing match BatchDelete and differ
		/// only in the command name and the exception prefix.
		/// </summary>
		public void BatchUndelete(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							item_text = item_text + ((BatchBasic)my_list[item_idx]).MarkupOut();
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}
						
					string my_service = "Database";
					// Only this command name separates the undelete request from the delete
					// request.
					string my_command = "RecordUndelete";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;
					CrashBasic crash;

					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									// The table element's guid is read from its MyGuid child, so a
									// table element without one makes the lookup throw, and the
									// catch wraps that failure.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, Crash.MarkupRoot, true) == 0)
								{
									// Crash elements are matched by the Key child's guid, ignoring
									// case.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										// Each crash gets its own CrashBasic, filled from the
										// element's full markup.
										crash = new CrashBasic();

										crash.MarkupIn(record_nodelist[item_idx].OuterXml);

										((BatchBasic)my_list[my_idx]).my_crash = crash;
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in validation, sending or parsing reaches the caller with this
				// prefix. Batches already updated before the failure keep their new contents.
				throw new Exception("DatabaseService.BatchUndelete - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with no chain, so the read request carries no Chain attribute for this table.
		/// </summary>
		public void RecordRead(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table) {
			this.RecordRead(form_parent, lang_element, my_status, my_table, null);
		}
		
		/// <summary>
		/// Reads a single record identified by the table's name and guid, optionally along with
		/// chain data. The table and chain are updated in place through the batch.
		/// </summary>
		public void RecordRead(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, BasicChainList my_chain) {
			BatchBasic my_batch = new BatchBasic(my_table);

			// A non-null chain makes BatchRead add an encoded Chain attribute and decode the
			// reply's Chain attribute back into this same object.
			my_batch.my_chain = my_chain;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchRead(form_parent, lang_element, my_status, my_list);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordRead - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Reads every batch's record in one RecordRead request. Only each table's name and guid
		/// are sent, plus an optional encoded chain. Returned tables are loaded back through
		/// MarkupIn, and chain data goes into each batch's my_chain.
		/// </summary>
		public void BatchRead(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							// The batch is read through a local variable because several of its
							// members are used to build the item markup.
							BatchBasic bb = (BatchBasic)my_list[item_idx];

							string item_chain = String.Empty;

							// The chain's parameter markup is collapsed, UTF-8 encoded and Base64
							// encoded before going into an attribute. Base64 uses only letters,
							// digits, '+', '/' and '=', so the nested markup cannot break the
							// attribute's quotes or angle brackets.
							if (bb.my_chain != null)
							{
								item_chain = item_chain
									+ " Chain=\""
									+ Convert.ToBase64String(new UTF8Encoding().GetBytes(MyXMLText.Collapse(bb.my_chain.MarkupOut(ChainModeMarkup.Parameters))))
									+ "\""
								;
							}

							// The Chain attribute, when present, sits inside the table start tag.
							// Without a chain, item_chain is empty and the tag just gets an extra
							// space, which XML allows.
							string item_string = String.Empty;

							// The table's name and guid are written as given, with no escaping,
							// and the guid is the key that the reply is matched on.
							item_string = item_string + "<" + Table.MarkupRoot + " Name=\"" + bb.my_table.MyName + "\" " + item_chain + " >\r\n";

							item_string = item_string + "	<MyGuid Data=\"" + bb.my_table.MyGuid + "\"/>\r\n";

							item_string = item_string + "</" + Table.MarkupRoot + ">\r\n";

							item_text = item_text + item_string;
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					string my_command = "RecordRead";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;
					XmlElement table_element;
					BatchBasic bb2;

					// Unlike the write commands, a read sends no Log block. The batches go
					// straight into the Record element.
					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									table_element = (XmlElement)record_nodelist[item_idx];

									// The same MyGuid child that was sent is read back to find the
									// batch, ignoring case.
									my_idx = this.BatchByGuid(my_list, table_element["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										bb2 = (BatchBasic)my_list[my_idx];

										// The batch's MarkupIn takes the whole table element,
										// which loads the record data before any chain is handled.
										bb2.MarkupIn(table_element.OuterXml);
										
										// A Chain attribute on the reply is decoded the opposite
										// way from the request: Base64 to bytes, bytes to UTF-8
										// text, then Data-mode MarkupIn. my_chain is used
										// directly, so the reply should carry Chain only for items
										// that sent one.
										if (table_element.HasAttribute("Chain"))
										{
											bb2.my_chain.MarkupIn(ChainModeMarkup.Data, new UTF8Encoding().GetString(Convert.FromBase64String(table_element.GetAttribute("Chain"))));
										}
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									// Read errors are keyed by a Key child and stored on the
									// batch, the same way as for the write commands.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchRead - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with a null limit_list.
		/// </summary>
		public CrashBasic RecordWrite(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace) {
			return this.RecordWrite(form_parent, lang_element, my_status, my_table, context, crc_replace, null);
		}
			
		/// <summary>
		/// Same wrapping as RecordDelete but through BatchWrite. It returns the crash report for
		/// the record, if the reply contained one.
		/// </summary>
		public CrashBasic RecordWrite(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list) {
			BatchBasic my_batch = new BatchBasic(my_table, crc_replace);
			
			my_batch.limit_list = limit_list;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchWrite(form_parent, lang_element, my_status, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordWrite - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Batch write. The request and reply handling match BatchDelete, with the RecordWrite
		/// command and its own exception prefix.
		/// </summary>
		public void BatchWrite(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							item_text = item_text + ((BatchBasic)my_list[item_idx]).MarkupOut();
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}
						
					string my_service = "Database";
					// Only this command name separates the write request from delete, undelete and
					// update.
					string my_command = "RecordWrite";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;
					CrashBasic crash;

					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, Crash.MarkupRoot, true) == 0)
								{
									// A crash for a written record is matched by its Key guid and
									// stored on the batch for RecordWrite to return.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										crash = new CrashBasic();

										crash.MarkupIn(record_nodelist[item_idx].OuterXml);

										((BatchBasic)my_list[my_idx]).my_crash = crash;
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Like the other batch methods, this one leaves per-item errors on the batches.
				// Only a request-level Error or a processing failure gets here.
				throw new Exception("DatabaseService.BatchWrite - " + ex.Message);
			}
		}

		/// <summary>
		/// Delegates with a null limit_list.
		/// </summary>
		public CrashBasic RecordUpdate(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace) {
			return this.RecordUpdate(form_parent, lang_element, my_status, my_table, context, crc_replace, null);
		}
			
		/// <summary>
		/// Same wrapping as RecordWrite but through BatchUpdate.
		/// </summary>
		public CrashBasic RecordUpdate(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context, long crc_replace, ArrayList limit_list) {
			BatchBasic my_batch = new BatchBasic(my_table, crc_replace);
			
			my_batch.limit_list = limit_list;
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchUpdate(form_parent, lang_element, my_status, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordUpdate - " + my_batch.my_error);
			}

			return my_batch.my_crash;
		}

		/// <summary>
		/// Batch update. The request and reply handling match BatchWrite, with the RecordUpdate
		/// command.
		/// </summary>
		public void BatchUpdate(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							item_text = item_text + ((BatchBasic)my_list[item_idx]).MarkupOut();
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}
						
					string my_service = "Database";
					// Only this command name separates the update request from the write request.
					string my_command = "RecordUpdate";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;
					CrashBasic crash;

					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, Crash.MarkupRoot, true) == 0)
								{
									// A crash element for an update is keyed by guid and stored on
									// the batch. Parsing its markup is left to
									// CrashBasic.MarkupIn.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										crash = new CrashBasic();

										crash.MarkupIn(record_nodelist[item_idx].OuterXml);

										((BatchBasic)my_list[my_idx]).my_crash = crash;
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchUpdate - " + ex.Message);
			}
		}

		/// <summary>
		/// Asks for the log of a single record. The batch is built without a crc value or a limit
		/// list, and only a per-item error is raised from here.
		/// </summary>
		public void RecordLog(Form form_parent, System.Xml.XmlElement lang_element, string my_status, TableBasic my_table, ContextBasic context) {
			BatchBasic my_batch = new BatchBasic(my_table);
			
			ArrayList my_list = new ArrayList();

			my_list.Add(my_batch);

			this.BatchLog(form_parent, lang_element, my_status, my_list, context);

			if (my_batch.my_error.Length > 0)
			{
				throw new Exception("DatabaseService.RecordLog - " + my_batch.my_error);
			}
		}

		/// <summary>
		/// Sends only each table's name and guid, as BatchRead does, but under a Log block taken
		/// from context and the RecordLog command. Returned table elements are loaded back into
		/// their batches by guid.
		/// </summary>
		public void BatchLog(Form form_parent, XmlElement lang_element, string my_status, ArrayList my_list, ContextBasic context) {
			try
			{
				int my_idx;
				int my_count = my_list.Count;

				if (my_count > 0)
				{
					int item_idx;
					string item_text = String.Empty;

					for (item_idx = 0; item_idx < my_count; item_idx++)
					{
						if (my_list[item_idx] == null)
						{
							throw new Exception("Item " + item_idx.ToString() + " is missing");
						}

						if (my_list[item_idx] is BatchBasic)
						{
							BatchBasic bb = (BatchBasic)my_list[item_idx];

							string item_string = String.Empty;

							// No Chain attribute is written here, even when a batch has a chain
							// set.
							item_string = item_string + "<" + Table.MarkupRoot + " Name=\"" + bb.my_table.MyName + "\">\r\n";

							item_string = item_string + "	<MyGuid Data=\"" + bb.my_table.MyGuid + "\"/>\r\n";

							item_string = item_string + "</" + Table.MarkupRoot + ">\r\n";

							item_text = item_text + item_string;
						}
						else
						{
							throw new Exception("Item " + item_idx.ToString() + " is not a \"BatchBasic\"");
						}
					}

					string my_service = "Database";
					// The Log block in this request carries the caller's context, the same as for
					// the write commands, even though the records are only identified and not
					// changed.
					string my_command = "RecordLog";
					string my_request;
					string my_signature;
					XmlDocument my_xmldocument;
					ManagerObj my_manager;
					XmlElement record_element;
					XmlNodeList record_nodelist;

					my_request = ""
						+ "<Data>\r\n"
						+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
						+ "	<Service Data=\"" + my_service + "\" />\r\n"
						+ "	<Command Data=\"" + my_command + "\" />\r\n"
						+ "	<Parameter>\r\n"
						+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
						+ "		<Log>\r\n"
						+ "			<Security Data=\"" + MyConvert.ToString(context.the_security) + "\" />\r\n"
						+ "			<Signature Data=\"" + MyXMLEscape.Out(context.the_signature) + "\" />\r\n"
						+ "			<Reason Data=\"" + MyXMLEscape.Out(context.the_reason) + "\" />\r\n"
						+ "		</Log>\r\n"
						+ "		<Record>\r\n"
						+ 			item_text
						+ "		</Record>\r\n"
						+ "	</Parameter>\r\n"
						+ "</Data>\r\n"
					;

					my_request = MyXMLText.Collapse(my_request);
					my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

					my_xmldocument = new XmlDocument();

					my_manager = this.proxy_setup.GetManager();
					my_manager.Status = my_status;
					my_manager.Parent = form_parent;
					my_manager.LangElement = lang_element;
					my_manager.Url = this.the_url;
					my_manager.Timeout = this.the_timeout;

					my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

					if (my_xmldocument["Data"]["Error"] != null)
					{
						throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
					}

					record_element = my_xmldocument["Data"]["Record"];

					if (record_element != null)
					{
						record_nodelist = record_element.ChildNodes;
						my_count = record_nodelist.Count;
						for (item_idx = 0; item_idx < my_count; item_idx++)
						{
							if (record_nodelist[item_idx].NodeType == XmlNodeType.Element)
							{
								if (String.Compare(record_nodelist[item_idx].Name, Table.MarkupRoot, true) == 0)
								{
									// A returned table element is matched by its MyGuid child and
									// loaded through the batch's MarkupIn, which is how the log
									// data reaches the caller's table.
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["MyGuid"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).MarkupIn(record_nodelist[item_idx].OuterXml);
									}
								}
								else
								if (String.Compare(record_nodelist[item_idx].Name, "Error", true) == 0)
								{
									my_idx = this.BatchByGuid(my_list, record_nodelist[item_idx]["Key"].GetAttribute("Data"));

									if (my_idx != -1)
									{
										((BatchBasic)my_list[my_idx]).my_error = record_nodelist[item_idx]["Text"].GetAttribute("Data");
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.BatchLog - " + ex.Message);
			}
		}

		/// <summary>
		/// Queries one table with a where clause and an order clause, and returns a new TableBasic
		/// for each record in the reply. my_table itself is not changed; it is only the template
		/// for the clones.
		/// </summary>
		public ArrayList DataQuery(Form form_parent, XmlElement lang_element, string my_status, TableBasic my_table, string where, string order) {
			ArrayList my_list = new ArrayList();

			try
			{
				string name_table = my_table.MyName;
				string my_service = "Database";
				string my_command = "DataQuery";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement record_element;
				XmlNodeList record_nodelist;
				int record_count;
				int record_idx;
				TableBasic table_on;

				// Only where and order go through MyXMLEscape.Out. The table name comes from
				// my_table.MyName and is placed in the Name attribute as is.
				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<Table Name=\"" + name_table + "\" />\r\n"
					+ "		<Where Data=\"" + MyXMLEscape.Out(where) + "\" />\r\n"
					+ "		<Order Data=\"" + MyXMLEscape.Out(order) + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				record_element = my_xmldocument["Data"]["Record"];

				if (record_element != null)
				{
					record_nodelist = record_element.ChildNodes;
					record_count = record_nodelist.Count;
					for (record_idx = 0; record_idx < record_count; record_idx++)
					{
						if (record_nodelist[record_idx].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(record_nodelist[record_idx].Name, Table.MarkupRoot, true) == 0)
							{
								// Each record gets its own clone of the template, made with
								// Clone(false), so the returned tables are separate objects. The
								// cast assumes Clone returns a TableBasic.
								table_on = (TableBasic)my_table.Clone(false);

								// Record mode loads row data into the clone, in contrast with the
								// Schema mode used by GetSchema and the revise methods.
								table_on.MarkupIn(TableModeMarkup.Record, record_nodelist[record_idx].OuterXml);

								my_list.Add(table_on);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataQuery - " + ex.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Runs several table queries in one DataQuery request, and returns the clones of whichever
		/// query's table each returned record belongs to, in reply order.
		/// </summary>
		public ArrayList DataQuery(Form form_parent, XmlElement lang_element, string my_status, ArrayList q_list) {
			ArrayList my_list = new ArrayList();

			try
			{
				string sub_request = string.Empty;
				
				// An empty list still sends a request, with an empty QueryList element.
				if (q_list.Count == 0)
				{
					sub_request = sub_request
						+ "\t\t<QueryList/>"
						;
				}
				else
				{
					sub_request = sub_request
						+ "\t\t<QueryList>"
						;
					
					// The foreach casts each entry to QueryItem, so any other entry type throws
					// InvalidCastException before the request is sent, and the catch wraps it.
					foreach (QueryItem i in q_list)
					{
						sub_request = sub_request
							+ "\t\t\t" + i.MarkupOut() + "\r\n"
							;
					}
					
					sub_request = sub_request
						+ "\t\t</QueryList>"
						;
				}
				
				string my_service = "Database";
				string my_command = "DataQuery";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement record_element;
				XmlNodeList record_nodelist;
				int record_count;
				int record_idx;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ 		sub_request
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				record_element = my_xmldocument["Data"]["Record"];

				if (record_element != null)
				{
					record_nodelist = record_element.ChildNodes;
					record_count = record_nodelist.Count;
					for (record_idx = 0; record_idx < record_count; record_idx++)
					{
						XmlNode xn = record_nodelist[record_idx];

						if (xn.NodeType == XmlNodeType.Element)
						{
							if (String.Compare(xn.Name, Table.MarkupRoot, true) == 0)
							{
								XmlElement xe = (XmlElement)xn;

								// A returned table element without a Name attribute cannot be tied
								// to any query and is skipped.
								if (xe.HasAttribute("Name"))
								{
									string my_name = xe.GetAttribute("Name");

									// The first query whose table name matches, ignoring case,
									// supplies the template. If two queries use the same table,
									// all of that table's records are cloned from the first one.
									foreach (QueryItem i in q_list)
									{
										if (String.Compare(my_name, i.t.MyName, true) == 0)
										{
											TableBasic table_on = (TableBasic)i.t.Clone(false);

											table_on.MarkupIn(TableModeMarkup.Record, xn.OuterXml);

											my_list.Add(table_on);
											
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataQuery - " + ex.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Asks for the values of one key field from a table, filtered and ordered, and returns
		/// them as strings from the reply's Item elements. field_list adds Field elements to the
		/// request.
		/// </summary>
		public ArrayList DataList(Form form_parent, XmlElement lang_element, string my_status, string name_table, string key_field, string[] field_list, string where, string order) {
			ArrayList my_list = new ArrayList();

			try
			{
				string sub_request = string.Empty;
				
				// An empty field array sends an empty List element. A null array throws on Length
				// and is wrapped by the catch.
				if (field_list.Length == 0)
				{
					sub_request = sub_request
						+ "<List/>"
						;
				}
				else
				{
					sub_request = sub_request
						+ "<List>"
						;

					foreach (string i in field_list)
					{
						sub_request = sub_request
							+ "<Field Name=\"" + i + "\" />"
							;
					}

					sub_request = sub_request
						+ "</List>"
						;
				}

				string my_service = "Database";
				string my_command = "DataList";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement list_element;
				XmlNodeList list_nodelist;
				int list_count;
				int list_idx;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<Table Name=\"" + name_table + "\" />\r\n"
					+ "		<Key Name=\"" + key_field + "\" />\r\n"
					+ 		sub_request
					+ "		<Where Data=\"" + MyXMLEscape.Out(where) + "\" />\r\n"
					+ "		<Order Data=\"" + MyXMLEscape.Out(order) + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				// Values come back as Item children of a List element. Without a List element the
				// result is an empty list and not an error.
				list_element = my_xmldocument["Data"]["List"];

				if (list_element != null)
				{
					list_nodelist = list_element.ChildNodes;
					list_count = list_nodelist.Count;
					for (list_idx = 0; list_idx < list_count; list_idx++)
					{
						if (list_nodelist[list_idx].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(list_nodelist[list_idx].Name, "Item", true) == 0)
							{
								XmlElement item_element = (XmlElement)list_nodelist[list_idx];
								// Items without a Data attribute are skipped, so the result can
								// hold fewer entries than there are Item elements. An empty Data
								// attribute is still added as an empty string.
								if (item_element.HasAttribute("Data"))
								{
									my_list.Add(item_element.GetAttribute("Data"));

								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataList - " + ex.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Runs several list requests at once, with each ListItem writing its own markup. All
		/// values from every Item element come back in one flat list of strings.
		/// </summary>
		public ArrayList DataList(Form form_parent, XmlElement lang_element, string my_status, ArrayList l_list) {
			ArrayList my_list = new ArrayList();

			try
			{
				string sub_request = string.Empty;
				
				// An empty list still sends a request, with an empty ListList element.
				if (l_list.Count == 0)
				{
					sub_request = sub_request
						+ "\t\t<ListList/>"
						;
				}
				else
				{
					sub_request = sub_request
						+ "\t\t<ListList>"
						;
					
					// Each entry is cast to ListItem by the foreach. A wrong entry type fails
					// before sending.
					foreach (ListItem i in l_list)
					{
						sub_request = sub_request
							+ "\t\t\t" + i.MarkupOut() + "\r\n"
							;
					}
					
					sub_request = sub_request
						+ "\t\t</ListList>"
						;
				}

				string my_service = "Database";
				string my_command = "DataList";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement list_element;
				XmlNodeList list_nodelist;
				int list_count;
				int list_idx;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ 		sub_request
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				// The reply is read the same way as in the single-table overload. Values are not
				// grouped per ListItem, so the caller must know how the reply orders them.
				list_element = my_xmldocument["Data"]["List"];

				if (list_element != null)
				{
					list_nodelist = list_element.ChildNodes;
					list_count = list_nodelist.Count;
					for (list_idx = 0; list_idx < list_count; list_idx++)
					{
						if (list_nodelist[list_idx].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(list_nodelist[list_idx].Name, "Item", true) == 0)
							{
								XmlElement item_element = (XmlElement)list_nodelist[list_idx];
								if (item_element.HasAttribute("Data"))
								{
									my_list.Add(item_element.GetAttribute("Data"));

								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataList - " + ex.Message);
			}

			return my_list;
		}

		/// <summary>
		/// Counts with an empty where clause.
		/// </summary>
		public int DataCount(Form form_parent, XmlElement lang_element, string my_status, string name_table, string key_field) {				
			return this.DataCount(form_parent, lang_element, my_status, name_table, key_field, string.Empty);
		}
			
		/// <summary>
		/// Asks the service to count the rows of one table by its key field, with an optional
		/// escaped where clause.
		/// </summary>
		public int DataCount(Form form_parent, XmlElement lang_element, string my_status, string name_table, string key_field, string where) {
			// Stays -1 when the reply has no Count element, so a caller can tell "no answer" apart
			// from a real count of 0.
			int count = -1;
				
			try
			{
				string my_service = "Database";
				string my_command = "DataCount";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement count_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<Table Name=\"" + name_table + "\" />\r\n"
					+ "		<Key Name=\"" + key_field + "\" />\r\n"
					+ "		<Where Data=\"" + MyXMLEscape.Out(where) + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				count_element = my_xmldocument["Data"]["Count"];

				if (count_element != null)
				{
					// The value is read from the Count element's Data attribute and converted with
					// MyConvert.ToInt32.
					count = MyConvert.ToInt32(my_xmldocument["Data"]["Count"].GetAttribute("Data"));
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataCount - " + ex.Message);
			}

			return count;
		}

		/// <summary>
		/// Counts several tables in one request. The reply's total is returned, and each CountItem
		/// gets its own count, matched by position.
		/// </summary>
		public int DataCount(Form form_parent, XmlElement lang_element, string my_status, ArrayList c_list) {
			int count = -1;

			try
			{
				string sub_request = string.Empty;
				
				if (c_list.Count == 0)
				{
					sub_request = sub_request
						+ "\t\t<CountList/>"
						;
				}
				else
				{
					sub_request = sub_request
						+ "\t\t<CountList>"
						;
					
					foreach (CountItem i in c_list)
					{
						// Each count item's table and key are written as attributes as they are,
						// and its where clause is escaped first.
						sub_request = sub_request
							+ "\t\t\t<CountItem Table=\"" + i.table_name + "\" Key=\"" + i.key_field + "\" Where=\"" + MyXMLEscape.Out(i.where) + "\" />\r\n"
							;
					}
					
					sub_request = sub_request
						+ "\t\t</CountList>"
						;
				}
					
				string my_service = "Database";
				string my_command = "DataCount";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement count_element;
				XmlNodeList count_nodelist;
				int count_index;
				int count_count;
				int count_idx;
				XmlElement item_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ 		sub_request
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				count_element = my_xmldocument["Data"]["Count"];

				if (count_element != null)
				{
					// The returned total comes from the Count element's Data attribute. Per-item
					// counts are read from its Item children below.
					count = MyConvert.ToInt32(my_xmldocument["Data"]["Count"].GetAttribute("Data"));
					
					count_nodelist = count_element.ChildNodes;
					
					// Item elements are matched to c_list by position, not by any key, so the
					// reply must list them in request order.
					count_index = 0;
					
					count_count = count_nodelist.Count;
					for (count_idx = 0; count_idx < count_count; count_idx++)
					{
						if (count_nodelist[count_idx].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(count_nodelist[count_idx].Name, "Item", true) == 0)
							{
								item_element = (XmlElement)count_nodelist[count_idx];
								
								// count_index moves forward for every Item, with or without Data,
								// so positions stay aligned. For example, with three items and
								// replies Data="5", no Data, Data="7", items 0 and 2 get 5 and 7
								// while item 1 keeps its earlier count. An extra Item beyond
								// c_list makes the indexer throw, and that failure is wrapped.
								if (item_element.HasAttribute("Data"))
								{
									((CountItem)c_list[count_index]).count = MyConvert.ToInt32(item_element.GetAttribute("Data"));
								}
								
								count_index++;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataCount - " + ex.Message);
			}

			return count;
		}
		
		/// <summary>
		/// Sends the chain's parameter markup as it is, without Base64 encoding, and loads the
		/// reply's Chain element back into the same object in Data mode. Results come back only
		/// through my_chain.
		/// </summary>
		public void DataChainList(Form form_parent, XmlElement lang_element, string my_status, BasicChainList my_chain) {
			try
			{
				string my_service = "Database";
				string my_command = "DataChainList";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement chain_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ my_chain.MarkupOut(ChainModeMarkup.Parameters)
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				chain_element = my_xmldocument["Data"]["Chain"];

				if (chain_element != null)
				{
					// A missing Chain element leaves my_chain as it was, so a caller cannot tell
					// an empty answer from an unchanged object.
					my_chain.MarkupIn(ChainModeMarkup.Data, chain_element.OuterXml);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataChainList - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Same round trip as DataChainList but for a BasicChainRead and the DataChainRead command.
		/// The argument is both the request's source and the result's destination.
		/// </summary>
		public void DataChainRead(Form form_parent, XmlElement lang_element, string my_status, BasicChainRead my_chain) {
			try
			{
				string my_service = "Database";
				string my_command = "DataChainRead";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement chain_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ my_chain.MarkupOut(ChainModeMarkup.Parameters)
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				chain_element = my_xmldocument["Data"]["Chain"];

				if (chain_element != null)
				{
					// The whole Chain element, with its own tag, is handed to MarkupIn.
					my_chain.MarkupIn(ChainModeMarkup.Data, chain_element.OuterXml);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataChainRead - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Sends the root object's parameter markup and loads the reply's Root element back into
		/// the same object in Data mode.
		/// </summary>
		public void DataRootQuery(Form form_parent, XmlElement lang_element, string my_status, BasicRootQuery my_root) {
			try
			{
				string my_service = "Database";
				string my_command = "DataRootQuery";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement root_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ my_root.MarkupOut(RootModeMarkup.Parameters)
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				root_element = my_xmldocument["Data"]["Root"];

				if (root_element != null)
				{
					// Without a Root element my_root is left unchanged and no error is raised.
					my_root.MarkupIn(RootModeMarkup.Data, root_element.OuterXml);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataRootQuery - " + ex.Message);
			}
		}

		/// <summary>
		/// Same round trip as DataRootQuery but for a BasicRootList and the DataRootList command.
		/// </summary>
		public void DataRootList(Form form_parent, XmlElement lang_element, string my_status, BasicRootList my_root) {
			try
			{
				string my_service = "Database";
				string my_command = "DataRootList";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement root_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ my_root.MarkupOut(RootModeMarkup.Parameters)
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				root_element = my_xmldocument["Data"]["Root"];

				if (root_element != null)
				{
					// The reply is written back into the argument, so callers read the result from
					// my_root after the call.
					my_root.MarkupIn(RootModeMarkup.Data, root_element.OuterXml);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataRootList - " + ex.Message);
			}
		}

		/// <summary>
		/// Requests the tree nodes under parent_guid, described by tree_schema's markup, and
		/// returns the data produced by tree_schema.Parse.
		/// </summary>
		public BasicTreeData DataTree(Form form_parent, System.Xml.XmlElement lang_element, string my_status, BasicTreeSchema tree_schema, string parent_guid) {
			// Returned as it is when the reply has no Tree element, so callers get an empty
			// BasicTreeData object instead of null.
			BasicTreeData my_tree_data = new BasicTreeData();
			
			try
			{
				string my_service = "Database";
				string my_command = "DataTree";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement tree_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<MyGuid Data=\"" + parent_guid + "\" />\r\n"
					+ tree_schema.MarkupOut()
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				tree_element = my_xmldocument["Data"]["Tree"];

				if (tree_element != null)
				{
					// Parse is given the whole Tree element and replaces the default object with
					// its result.
					my_tree_data = tree_schema.Parse(tree_element.OuterXml);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.DataTree - " + ex.Message);
			}

			return my_tree_data;
		}

		/// <summary>
		/// Sends a PingIdentity command for one table and identity name, and returns the integer
		/// from the reply's PingIdentity element.
		/// </summary>
		public int PingIdentity(Form form_parent, System.Xml.XmlElement lang_element, string my_status, string name_table, string name_identity) {
			// Stays -1 when the reply has no PingIdentity element.
			int count = -1;

			try
			{
				string my_service = "Database";
				string my_command = "PingIdentity";
				string my_request;
				string my_signature;
				XmlDocument my_xmldocument;
				ManagerObj my_manager;
				XmlElement count_element;

				my_request = ""
					+ "<Data>\r\n"
					+ "	<Gate Data=\"" + this.the_gate + "\" />\r\n"
					+ "	<Service Data=\"" + my_service + "\" />\r\n"
					+ "	<Command Data=\"" + my_command + "\" />\r\n"
					+ "	<Parameter>\r\n"
					+ "		<Database Name=\"" + this.name_database + "\" />\r\n"
					+ "		<Table Name=\"" + name_table + "\" />\r\n"
					+ "		<Identity Name=\"" + name_identity + "\" />\r\n"
					+ "	</Parameter>\r\n"
					+ "</Data>\r\n"
				;

				my_request = MyXMLText.Collapse(my_request);
				my_signature = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(my_request + this.the_key)));

				my_xmldocument = new XmlDocument();

				my_manager = this.proxy_setup.GetManager();
				my_manager.Status = my_status;
				my_manager.Parent = form_parent;
				my_manager.LangElement = lang_element;
				my_manager.Url = this.the_url;
				my_manager.Timeout = this.the_timeout;

				my_xmldocument.LoadXml(my_manager.Service(my_request, my_signature));

				if (my_xmldocument["Data"]["Error"] != null)
				{
					throw new Exception(my_xmldocument["Data"]["Error"].GetAttribute("Data"));
				}

				count_element = my_xmldocument["Data"]["PingIdentity"];

				if (count_element != null)
				{
					// The value is taken from the Data attribute of the same element checked above
					// and converted with MyConvert.ToInt32.
					count = MyConvert.ToInt32(my_xmldocument["Data"]["PingIdentity"].GetAttribute("Data"));
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DatabaseService.PingIdentity - " + ex.Message);
			}

			return count;
		}

		/// <summary>
		/// Finds the first batch whose MyName equals the given name, ignoring case. It returns -1
		/// when there is none, and callers treat -1 as "ignore this reply element".
		/// </summary>
		private int BatchByName(ArrayList my_list, string my_name) {
			int my_index = -1;
			
			int my_count = my_list.Count;
			
			for (int my_idx = 0; my_idx < my_count; my_idx++)
			{
				// The cast assumes every entry is a BatchBasic, which the batch methods check
				// before any request is sent.
				if (String.Compare(my_name, ((BatchBasic)my_list[my_idx]).MyName, true) == 0)
				{
					my_index = my_idx;
					
					break;
				}
			}
			
			return my_index;
		}

		/// <summary>
		/// Finds the first batch whose MyGuid equals the given guid, ignoring case, or returns -1.
		/// Duplicate guids in one list mean that only the first of those batches ever receives
		/// results.
		/// </summary>
		private int BatchByGuid(ArrayList my_list, string my_guid) {
			int my_index = -1;
			
			int my_count = my_list.Count;
			
			for (int my_idx = 0; my_idx < my_count; my_idx++)
			{
				// The comparison ignores case, so guids that differ only in letter case still
				// match.
				if (String.Compare(my_guid, ((BatchBasic)my_list[my_idx]).MyGuid, true) == 0)
				{
					my_index = my_idx;
					
					break;
				}
			}
			
			return my_index;
		}
	}
}
