/*
 * Reads a user's data tree from the store, flattens it into a Packet, and drives contract-type
 * plug-ins to work out minimum payments, post credit transactions and reinstate lapsed contracts.
 * Most public operations come in two overloads: one creates its own WebStore and one takes the
 * caller's WebStore, so a series of reads and inserts can run against a single store. The usual
 * path is ReadTree, then MakePacket, then AutoCredit or Reinstate. Those two check the contract
 * state, compute the minimum amount, insert Account and TransItem rows built from plug-in
 * ImportMarkup, number and render each transaction, and reconcile it. Barcode, card type and
 * locale settings are read from init resources on first use and cached in fields. Before a plug-in
 * changes a packet, the packet is often copied by a markup round-trip so that each plug-in call
 * works on its own copy.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;

using Library;
using DataNetCommon;
using DataNetModule;
using DataNetUtil;

namespace DataNetWeb
{
	/// <summary>
	/// The instance holds only resource paths and lazily loaded settings, so one instance can serve
	/// many calls; every contract operation reads its state from the packets and trees passed in.
	/// </summary>
	public class WebAdmin
	{
		/// <summary>
		/// Root resource path; passed to every plug-in call and used as the prefix of RName.
		/// </summary>
		private string RPath;
		/// <summary>
		/// Prefix for init resources, used as "RName|&lt;resource&gt;.Init". Several methods
		/// declare a local RName that hides this field, which is why they write this.RName.
		/// </summary>
		private string RName;
		/// <summary>
		/// A null value means the barcode settings are not loaded yet; LoadBarcode tests this field
		/// alone.
		/// </summary>
		private string BarcodeSystem;
		private ArrayList BarcodeList;
		/// <summary>
		/// A null value means the card type codes are not loaded yet.
		/// </summary>
		private string[] CardTypeCodes;
		/// <summary>
		/// The value -1 means not loaded yet; LoadLocaleFormat replaces it with the configured
		/// value.
		/// </summary>
		private int LocaleFormat;
		
		/// <summary>
		/// Only paths are set here; each cached setting is loaded the first time a method needs it.
		/// </summary>
		public WebAdmin()
		{
			AssemblyInfo my_info = new AssemblyInfo();
			RPath = my_info.RPath;
			RName = RPath + DataNetWeb.RFile;
			BarcodeSystem = null;
			BarcodeList = null;
			CardTypeCodes = null;
			LocaleFormat = -1;
		}
		
		public string GetBarcodeSystem()
		{
			LoadBarcode();
			
			return BarcodeSystem;
		}
		
		public ArrayList GetBarcodeList()
		{
			LoadBarcode();
			
			return BarcodeList;
		}
		
		/// <summary>
		/// Matches the prefix case-insensitively and returns the first field that matches, so "t"
		/// finds a field whose prefix is "T". Returns null when nothing matches.
		/// </summary>
		public DataNetBarcodeField GetBarcodeField(string my_prefix)
		{
			DataNetBarcodeField my_field = null;
			
			LoadBarcode();
			
			// i holds the count and f is the index; the loop stops early at the first match.
			for (int i = BarcodeList.Count, f = 0; f < i; f++)
			{
				DataNetBarcodeField my_test = (DataNetBarcodeField)BarcodeList[f];
				
				if (string.Compare(my_prefix, my_test.the_prefix, true) == 0)
				{
					my_field = my_test;
					
					break;
				}
			}
			
			return my_field;
		}
		
		public TableBasic QueryBarcode(DataNetBarcodeField the_field, long my_identity)
		{
			WebStore Store = new WebStore();
			
			return QueryBarcode(the_field, my_identity, Store);
		}
		
		/// <summary>
		/// Filters on the field's identity column and skips deleted rows. For example,
		/// field_identity PolicyIdentity with identity 42 gives "IsDeleted = 0 AND PolicyIdentity =
		/// 42". Only the long value is concatenated, after conversion by MyConvert. Returns null on
		/// no match and throws on more than one.
		/// </summary>
		public TableBasic QueryBarcode(DataNetBarcodeField the_field, long my_identity, WebStore Store)
		{
			TableBasic my_result = null;
			
			TableBasic table_user = Store.GetTable(the_field.name_table);
			
			string my_ref_init = "IsDeleted = 0 AND " + the_field.field_identity + " = " + MyConvert.ToString(my_identity);
			string my_ref_order = string.Empty;
			
			BasicRootQuery root_query = new BasicRootQuery();
			
			root_query.root_guid = Store.TheRoot.MyGuid;
			root_query.q_list.Add(new QueryItem(table_user, my_ref_init, my_ref_order));
			
			Store.RootQuery(root_query);
			
			switch (root_query.result.Count)
			{
				// Reached for two or more matches, because an identity must pick out one row.
				default:
					throw (new Exception("Mutiple identity match"));
				case 0:
					break;
				case 1:
				{
					my_result = (TableBasic)root_query.result[0];
					
					break;
				}
			}
			
			return my_result;
		}
		
		public BasicTreeData ReadTree(GuidAdmin guid, bool has_stream)
		{
			WebStore Store = new WebStore();
			
			return ReadTree(guid, has_stream, Store);
		}
		
		/// <summary>
		/// Reads the user's profile row into a clone of the store's UserProfile table. It then
		/// builds a schema that Store.Tree expands below the user: Household, with Address and
		/// Person; Person, with Phone, EMail, Identification and Illustration; Illustration, with
		/// Application; Application, with Contract. Account and TransItem are added only when
		/// has_stream is set. The children found are attached to the profile node, so the result
		/// has that node as its single root.
		/// </summary>
		public BasicTreeData ReadTree(GuidAdmin guid, bool has_stream, WebStore Store)
		{
			TableBasic my_table = (TableBasic)Store.GetTable("UserProfile").Clone(false);
			
			my_table.MyGuid = guid.id_user;
			
			Store.Read(my_table);
			
			BasicNodeData my_node = new BasicNodeData(my_table);
			
			BasicTreeSchema root_schema = new BasicTreeSchema();
			
			TableBasic c2 = Store.GetTable("Household");
			// Each GUID filter goes through SqlText, which doubles single quotes: a'b becomes
			// a''b. A null GUID stays null.
			BasicNodeSchema n2 = new BasicNodeSchema(c2, "MyGuid = '" + SqlText(guid.id_household) + "'", "Node");
			
			root_schema.my_child.Add(n2);
			
			TableBasic c3 = Store.GetTable("Address");
			BasicNodeSchema n3 = new BasicNodeSchema(c3, "IsDeleted = 0", "Type");
			
			n2.my_child.Add(n3);
			
			TableBasic c4 = Store.GetTable("Person");
			// Persons are ordered by Relationship and then by Age, oldest first, which decides the
			// order of the person's child nodes.
			BasicNodeSchema n4 = new BasicNodeSchema(c4, "MyGuid = '" + SqlText(guid.id_person) + "'", "Relationship, Age DESC");
			
			n2.my_child.Add(n4);
			
			TableBasic c5 = Store.GetTable("Phone");
			BasicNodeSchema n5 = new BasicNodeSchema(c5, "IsDeleted = 0", "Type");
			
			n4.my_child.Add(n5);
			
			TableBasic c6 = Store.GetTable("EMail");
			BasicNodeSchema n6 = new BasicNodeSchema(c6, "IsDeleted = 0", "Address");
			
			n4.my_child.Add(n6);
			
			TableBasic c7 = Store.GetTable("Identification");
			BasicNodeSchema n7 = new BasicNodeSchema(c7, "IsDeleted = 0", "Type");
			
			n4.my_child.Add(n7);
			
			TableBasic c8 = Store.GetTable("Illustration");
			BasicNodeSchema n8 = new BasicNodeSchema(c8, "MyGuid = '" + SqlText(guid.id_ill) + "'", "Comment, Description");
			
			n4.my_child.Add(n8);
			
			TableBasic c9 = Store.GetTable("Application");
			BasicNodeSchema n9 = new BasicNodeSchema(c9, "MyGuid = '" + SqlText(guid.id_app) + "'", "FormTitle");
			
			n8.my_child.Add(n9);
			
			TableBasic c10 = Store.GetTable("Contract");
			BasicNodeSchema n10 = new BasicNodeSchema(c10, "MyGuid = '" + SqlText(guid.id_contract) + "'", "PolicyIdentity");
			
			n9.my_child.Add(n10);
			
			// Account and TransItem nodes exist only when has_stream is true. GetStatement and
			// UtilityContract.GetLastAccount look for them under the contract node;
			// MakePacket(guid, Store) reads with has_stream false.
			if (has_stream)
			{
				TableBasic c11 = Store.GetTable("Account");
				BasicNodeSchema n11 = new BasicNodeSchema(c11, "IsDeleted = 0", "DateOpened");
				
				n10.my_child.Add(n11);
				
				TableBasic c12 = Store.GetTable("TransItem");
				BasicNodeSchema n12 = new BasicNodeSchema(c12, "IsDeleted = 0", "TransIdentity");
				
				n11.my_child.Add(n12);
			}
			
			// The tree is fetched with the user GUID as parent, which matches the profile row read
			// above.
			BasicTreeData temp_tree = Store.Tree(root_schema, guid.id_user);
			
			// Moves the fetched children under the profile node so FindNode can reach the user and
			// all of its descendants from one root.
			my_node.my_child = temp_tree.my_child;
			
			BasicTreeData my_tree = new BasicTreeData();
			
			my_tree.my_child.Add(my_node);
			
			return my_tree;
		}
		
		public Packet MakePacket(GuidAdmin guid)
		{
			WebStore Store = new WebStore();
			
			return MakePacket(guid, Store);
		}
		
		public Packet MakePacket(GuidAdmin guid, WebStore Store)
		{
			BasicTreeData tree = ReadTree(guid, false, Store);
			
			return MakePacket(guid, tree, Store);
		}
		
		public Packet MakePacket(GuidAdmin guid, BasicTreeData my_data)
		{
			WebStore Store = new WebStore();
			
			return MakePacket(guid, my_data, Store);
		}
		
		/// <summary>
		/// Fills the packet in a fixed order: system notes, fixed signature values, then user,
		/// person, address, phone, e-mail, identification, illustration, application and contract.
		/// Each section is filled only when its node is present in my_data, so missing nodes leave
		/// their keys absent. Illustration and application go into nested packets, while the
		/// contract fields go straight into the main packet. That is why Type and Class are read
		/// from the top level later. The ReportInfoCurrent plug-in action runs last so it sees
		/// every value.
		/// </summary>
		public Packet MakePacket(GuidAdmin guid, BasicTreeData my_data, WebStore Store)
		{			
			Packet my_packet = new Packet();
			
			string SystemParams = "SystemParams";
			
			XmlDocument my_xml_node = Store.GetSysNotes(SystemParams);
			
			my_packet[SystemParams] = my_xml_node.OuterXml;
			
			// Must run before TableUser.Pull and TableAddress.Pull, which take LocaleFormat;
			// otherwise they would receive -1.
			LoadLocaleFormat();
			
			string my_string = "Website";
			
			// MySignature is later read back by AutoCredit and Reinstate and passed to
			// Store.Insert for the rows they create.
			my_packet["MySignature"] = my_string;
			my_packet["MyName"] = my_string;
			my_packet["MyNameReverse"] = my_string;
			
			BasicNodeData n_user = my_data.FindNode(guid.id_user);
			
			if (n_user != null)
			{
				TableBasic p_user = n_user.my_table;
				TableUser.Pull(my_packet, p_user, LocaleFormat);
			}
			
			BasicNodeData n_person = my_data.FindNode(guid.id_person);
			
			if (n_person != null)
			{
				TableBasic p_person = n_person.my_table;
				TablePerson.Pull(my_packet, p_person, "Client");
			}
			
			BasicNodeData n_household = my_data.FindNode(guid.id_household);
			// Address is the household's primary Address child; with no household node there is no
			// address section.
			BasicNodeData n_address = n_household == null ? null : n_household.ChildPrimary("Address");
			
			if (n_address != null)
			{
				TableBasic p_address = n_address.my_table;
				TableAddress.Pull(my_packet, p_address, "Client", LocaleFormat);
			}
			
			// Phone, e-mail and identification are the primary children of the person node and are
			// skipped when there is no person node.
			BasicNodeData n_phone = n_person == null ? null : n_person.ChildPrimary("Phone");
			
			if (n_phone != null)
			{
				TableBasic p_phone = n_phone.my_table;
				TablePhone.Pull(my_packet, p_phone, "Client");
			}
			
			BasicNodeData n_email = n_person == null ? null : n_person.ChildPrimary("EMail");
			
			if (n_email != null)
			{
				TableBasic p_email = n_email.my_table;
				TableEMail.Pull(my_packet, p_email, "Client");
			}
			
			BasicNodeData n_id = n_person == null ? null : n_person.ChildPrimary("Identification");
			
			if (n_id != null)
			{
				TableBasic p_id = n_id.my_table;
				TableID.Pull(my_packet, p_id, "Client");
			}
			
			BasicNodeData n_ill = my_data.FindNode(guid.id_ill);
			
			if (n_ill != null)
			{
				TableBasic p_ill = n_ill.my_table;
				Packet my_data_ill = new Packet();
				TableIll.Pull(my_data_ill, p_ill);
				my_packet["DataIll"] = my_data_ill;
			}
			
			BasicNodeData n_app = my_data.FindNode(guid.id_app);
			
			if (n_app != null)
			{
				TableBasic p_app = n_app.my_table;
				Packet my_data_app = new Packet();
				TableApp.Pull(my_data_app, p_app);
				my_packet["DataApp"] = my_data_app;
				// FormData is copied as a raw string in addition to the nested DataApp packet.
				my_packet["FormData"] = p_app["FormData"].GetString();
			}
			
			BasicNodeData n_contract = my_data.FindNode(guid.id_contract);
			
			if (n_contract != null)
			{
				TableBasic p_contract = n_contract.my_table;
				
				TableContract.Pull(my_packet, p_contract);
				
				string my_type = my_packet.GetString("Type");
				long my_class = my_packet.GetInt64("Class");
				
				// The link list of group members for this contract row is stored as markup text.
				my_packet["LinkList"] = GetMemberLinkList(p_contract.MyName, p_contract.MyGuid, Store).MarkupOut();
				
				// Only class 0 gets a rate product and a statement; any other class skips this
				// step.
				switch (my_class)
				{
					case 0:
					{
						// Products Rate Book
						
						string my_index = my_packet.GetString("ProductIndex");
						// Loads the whole rate book through the UtilityAdmin plug-in on each call
						// and picks the product named by the contract's ProductIndex.
						RateBook book = GetRateHistory(Store);
						RateProduct product = book.GetProduct(my_index);
						my_packet["Rate"] = product.DocumentOut();
						
						// Generate Statement
						
						StatementList statement = GetStatement(Store.GetUtilityStore(), n_contract, my_packet);
						my_packet["StatementList"] = statement.MarkupOut();
						
						break;
					}
				}
				
				// The contract type's plug-in may add or change report values in the finished
				// packet.
				PlugInInvoke(my_type, my_packet, "ReportInfoCurrent");
			}
			
			return my_packet;
		}
		
		public decimal MinAutoCredit(GuidAdmin guid, BasicTreeData my_data)
		{
			return MinAutoCredit(guid, my_data, new WebStore());
		}
		
		/// <summary>
		/// Requires an open contract. For class 0 it finds the statement item whose guid matches
		/// the last account of the class's account type, compared case-insensitively, and returns
		/// that account's FInMin for today's day index. For class 1 it returns Total floored at
		/// zero: a Total of -12.50 gives 0 and 30 gives 30. Any other class, or class 0 without an
		/// account, returns 0.
		/// </summary>
		public decimal MinAutoCredit(GuidAdmin guid, BasicTreeData my_data, WebStore Store)
		{
			Packet my_packet = MakePacket(guid, my_data);
			
			ValidateIsOpen(my_packet);
			
			string my_type = my_packet.GetString("Type");
			long my_class = my_packet.GetInt64("Class");
			
			BasicNodeData n_contract = my_data.FindNode(guid.id_contract);
			
			// Class 0 uses Pennies accounts and every other class uses Decimal accounts, as set in
			// GetAccountType.
			AccountType account_type = GetAccountType(my_class);
			BasicNodeData n_account = UtilityContract.GetLastAccount(n_contract, account_type);
			
			decimal amount_min = 0;
			
			switch (my_class)
			{
				case 0:
				{
					if (n_account != null)
					{
						StatementList list_statement = new StatementList(my_packet.GetString("StatementList"));
						
						int i_day = list_statement.GetIndex(DateTime.Today);
						int i_list = list_statement.Count;
						
						for (int f = 0; f < i_list; f++)
						{
							StatementItem item_statement = list_statement[f];
							
							if (string.Compare(n_account.my_table.MyGuid, item_statement.guid, true) == 0)
							{
								// Gets today's Day entry of the account's statement data, then its
								// LimitCashier sub-packet.
								Packet my_bank_day = item_statement.data.GetPacket("Day", i_day);
								Packet my_bank_limit = my_bank_day.GetPacket("LimitCashier");
								
								amount_min = my_bank_limit.GetDecimal("FInMin");
								
								break;
							}
						}
					}
					break;
				}
				case 1:
				{
					// Dollar Value
					
					decimal dollar_value = my_packet.GetDecimal("Total");
					
					amount_min = Math.Max(0, dollar_value);
					
					break;
				}
			}
			
			return amount_min;
		}
		
		public decimal MinReinstate(GuidAdmin guid, BasicTreeData my_data)
		{
			return MinReinstate(guid, my_data, new WebStore());
		}
		
		/// <summary>
		/// Requires a lapsed contract that the plug-in's CanReinstate action accepts; either check
		/// throws. temp_packet is a markup copy, so the Calculate and NewTransDebit calls in the
		/// class 1 loop do not change my_packet.
		/// </summary>
		public decimal MinReinstate(GuidAdmin guid, BasicTreeData my_data, WebStore Store)
		{
			Packet my_packet = MakePacket(guid, my_data);
			
			ValidateIsLapsed(my_packet);
			
			string my_type = my_packet.GetString("Type");
			long my_class = my_packet.GetInt64("Class");
			
			PlugInInvoke(my_type, my_packet, "CanReinstate");
			
			ValidateCanReinstate(my_packet);
			
			Packet temp_packet = new Packet();
			// MarkupOut(false) output is wrapped in a Packet root so MarkupIn can read it back as
			// a separate copy.
			temp_packet.MarkupIn("<Packet>" + my_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			decimal amount_min = 0;
			
			switch (my_class)
			{
				case 0:
				{
					StatementList list_statement = new StatementList(my_packet.GetString("StatementList"));
					
					int i_day = list_statement.GetIndex(DateTime.Today);
					
					// Today lies outside the statement, so the minimum stays 0.
					if (i_day == -1)
					{
						break;
					}
					
					decimal a_min = list_statement.GetDecimal(AccountType.Pennies, i_day, "Minimum", ListAggregate.Exclude);
					decimal a_test = list_statement.GetDecimal(AccountType.Pennies, i_day, "Test", ListAggregate.Exclude);
					
					// Minimum less Test, floored at zero, for Pennies accounts at today's index.
					// For example, Minimum 500 and Test 320 give 180; Test 600 gives 0.
					amount_min = Math.Max(0, a_min - a_test);
					
					break;
				}
				case 1:
				{
					// Starts from Total and bills forward from DatePaidTo until the bill date
					// reaches today, adding each period's Net.
					decimal est_total = temp_packet.GetDecimal("Total");
					
					DateTime stat_date_paid = temp_packet.GetDateTime("DatePaidTo");
					
					DateTime stat_date_bill = stat_date_paid;
					
					temp_packet["DateBillTo"] = stat_date_bill;
					
					DateTime stat_date_today = DateTime.Today;
					
					// For example, with DatePaidTo on day 0, today on day 70 and 30-day periods of
					// Net 25, the bill date moves 0, 30, 60 and 90. That is three debits, so the
					// result is Total plus 75.
					while (stat_date_bill < stat_date_today)
					{
						PlugInInvoke(my_type, temp_packet, "Calculate");
						
						// Only the first period, which starts exactly at DatePaidTo, is billed
						// with Reinstate set to true.
						bool my_reinstate = stat_date_bill == stat_date_paid;
						
						temp_packet["Reinstate"] = my_reinstate;
						
						PlugInInvoke(my_type, temp_packet, "NewTransDebit");
						
						XmlDocument my_xml = new XmlDocument();
						
						my_xml.LoadXml(temp_packet.GetString("ImportMarkup"));
						
						// NewTransDebit must return markup with a TransItem.TelnoVio root that has
						// Net and PeriodDateTo children carrying Data attributes; the period end
						// becomes the next bill date.
						est_total += MyConvert.ToDecimal(my_xml["TransItem.TelnoVio"]["Net"].GetAttribute("Data"));
						
						stat_date_bill = MyConvert.ToDateTime(my_xml["TransItem.TelnoVio"]["PeriodDateTo"].GetAttribute("Data"));
						
						temp_packet["DateBillTo"] = stat_date_bill;
					}
					
					amount_min = Math.Max(0, est_total);
					
					break;
				}
			}
			
			return amount_min;
		}
		
		/// <summary>
		/// Works on a copy of the data packet. It calls the plug-in named by its Type with the
		/// action "GetPayFee " plus type, so "Card" gives "GetPayFee Card". The plug-in must store
		/// a PayFee object under PayFee, because the value is cast directly.
		/// </summary>
		public PayFee GetPayFee(Packet data_packet, string type)
		{
			Packet payment_packet = new Packet();
			payment_packet.MarkupIn("<Packet>" + data_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			string my_signature = payment_packet.GetString("Type");
			
			PlugInInvoke(my_signature, payment_packet, "GetPayFee " + type);
			
			PayFee my_pay_fee = (PayFee)payment_packet["PayFee"];
			
			return my_pay_fee;
		}
		
		/// <summary>
		/// True only when the PendingIssue flag is set.
		/// </summary>
		public bool IssueBusy(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("PendingIssue"))
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		/// <summary>
		/// Parses the LogIssue approval markup and reports its Lock state.
		/// </summary>
		public bool IssueLock(Packet data_packet)
		{
			bool my_result = false;
			
			ApprovalList log_issue = new ApprovalList(data_packet.GetString("LogIssue"));
			
			if (log_issue.Lock)
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		public bool IsIssued(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("IsIssued"))
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		/// <summary>
		/// Open means issued and not closed; an unissued contract is not open.
		/// </summary>
		public bool IsOpen(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("IsIssued") && (!data_packet.GetBoolean("IsClosed")))
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		public bool IsClosed(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("IsClosed"))
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		/// <summary>
		/// Lapsed means closed with ClosedCode 1, the same test that ValidateIsLapsed applies.
		/// </summary>
		public bool IsLapsed(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("IsClosed") && data_packet.GetInt64("ClosedCode") == 1)
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		public bool ReinstateBusy(Packet data_packet)
		{
			bool my_result = false;
			
			if (data_packet.GetBoolean("PendingReinstate"))
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		/// <summary>
		/// Same as IssueLock, but reads the LogReinstate approval markup.
		/// </summary>
		public bool ReinstateLock(Packet data_packet)
		{
			bool my_result = false;
			
			ApprovalList log_issue = new ApprovalList(data_packet.GetString("LogReinstate"));
			
			if (log_issue.Lock)
			{
				my_result = true;
			}
			
			return my_result;
		}
		
		/// <summary>
		/// Throws rather than returning false when the contract is not lapsed. The plug-in's
		/// CanReinstate action sets the flag on a copy, so data_packet is left unchanged.
		/// </summary>
		public bool CanReinstate(Packet data_packet)
		{
			Packet payment_packet = new Packet();
			payment_packet.MarkupIn("<Packet>" + data_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			ValidateIsLapsed(payment_packet);
			
			string my_type = payment_packet.GetString("Type");
			
			PlugInInvoke(my_type, payment_packet, "CanReinstate");
			
			bool can_result = payment_packet.GetBoolean("CanReinstate");
			
			return can_result;
		}
		
		public string[] GetCardTypeCodes()
		{
			LoadCardType();
			
			return CardTypeCodes;
		}
		
		public InitFile CardCapture(string signature, string c_code, Packet data_payment)
		{
			return CardCapture(signature, c_code, data_payment, string.Empty);
		}
		
		/// <summary>
		/// Loads Capture.Init, or Capture_&lt;my_capture&gt;.Init when a suffix is given; "Test"
		/// gives Capture_Test.Init. An empty Provider returns the init without capturing. The
		/// provider name is compared in upper case, so AuthorizeNet matches, and any other name
		/// throws.
		/// </summary>
		public InitFile CardCapture(string signature, string c_code, Packet data_payment, string my_capture)
		{
			ResLoad RLoad = new ResLoad();
			string RName = "Capture";
			
			if (my_capture.Length > 0)
			{
				RName = RName + "_" + my_capture;
			}
			
			InitFile my_init = new InitFile();
			
			// this.RName is the field prefix; the plain RName here is the local resource name
			// built above.
			my_init.FileText(RLoad.LoadString(this.RName + "|" + RName + ".Init"));
			
			string my_provider = my_init.GetString("Provider").Trim();
			
			if (my_provider.Length > 0)
			{
				switch (my_provider.ToUpper())
				{
					case "AUTHORIZENET":
					{
						AuthorizeNet.Capture(my_init, signature, c_code, data_payment);
						break;
					}
					default:
					{
						throw (new Exception("Credit Card Capture {Unknown provider \"" + my_provider + "\"}"));
					}
				}
			}
			
			return my_init;
		}
		
		public void AutoCredit(string link_res, string link_sponsor, Packet data_payment, GuidAdmin guid, BasicTreeData my_data)
		{
			WebStore Store = new WebStore();
			
			AutoCredit(link_res, link_sponsor, data_payment, guid, my_data, Store);
		}
		
		/// <summary>
		/// Validates that the contract is open, works out the minimum and maximum, checks the
		/// payment against the minimum, and builds the credit through the NewTransCredit plug-in
		/// action. It reuses the last account of the class's type unless there is none or the
		/// plug-in's DoBucket action asks for a new one. It then inserts the TransItem, numbers it,
		/// renders the PrintCredit document, saves it, reconciles it and returns the new GUID in
		/// guid.id_trans.
		/// </summary>
		public void AutoCredit(string link_res, string link_sponsor, Packet data_payment, GuidAdmin guid, BasicTreeData my_data, WebStore Store)
		{
			Packet my_packet = MakePacket(guid, my_data);
			
			string my_signature = my_packet.GetString("MySignature");
			
			ValidateIsOpen(my_packet);
			
			string my_type = my_packet.GetString("Type");
			long my_class = my_packet.GetInt64("Class");
			
			BasicNodeData n_contract = my_data.FindNode(guid.id_contract);
			
			AccountType account_type = GetAccountType(my_class);
			BasicNodeData n_account = UtilityContract.GetLastAccount(n_contract, account_type);
			
			// DataAccount must be present before the plug-in actions run. Without an account it
			// only carries the account type.
			if (n_account == null)
			{
				PacketAccount(my_packet, account_type);
			}
			else
			{
				PacketAccount(my_packet, n_account.my_table, Store.GetUtilityStore());
			}
			
			decimal amount_min = 0;
			// Only class 0 sets a maximum; other classes keep 0.
			decimal amount_max = 0;
			
			switch (my_class)
			{
				case 0:
				{
					if (n_account != null)
					{
						StatementList list_statement = new StatementList(my_packet.GetString("StatementList"));
						
						int i_day = list_statement.GetIndex(DateTime.Today);
						int i_list = list_statement.Count;
						
						for (int f = 0; f < i_list; f++)
						{
							StatementItem item_statement = list_statement[f];
							
							if (string.Compare(n_account.my_table.MyGuid, item_statement.guid, true) == 0)
							{
								Packet my_bank_day = item_statement.data.GetPacket("Day", i_day);
								Packet my_bank_limit = my_bank_day.GetPacket("LimitCashier");
								
								amount_min = my_bank_limit.GetDecimal("FInMin");
								amount_max = my_bank_limit.GetDecimal("FInMax");
								
								break;
							}
						}
					}
					break;
				}
				case 1:
				{
					// Dollar Value
					
					decimal dollar_value = my_packet.GetDecimal("Total");
					
					amount_min = Math.Max(0, dollar_value);
					
					break;
				}
			}
			
			// Throws when the payment's Net is below the minimum; an equal amount is accepted.
			ValidatePayment(data_payment, amount_min);
			
			my_packet["AmountMin"] = amount_min;
			my_packet["AmountMax"] = amount_max;
			
			// Reads the payment fields into the working packet so NewTransCredit sees them
			// together with the contract data.
			my_packet.MarkupIn("<Packet>" + data_payment.MarkupOut(false) + "</Packet>", "Packet");
			
			my_packet["Mute"] = true;
			
			PlugInInvoke(my_type, my_packet, "NewTransCredit");
			
			// The credit markup is saved now because the DoBucket and NewAccount actions below can
			// overwrite ImportMarkup.
			string import_markup = my_packet.GetString("ImportMarkup");
			
			// The action name carries the account type as an integer, so the plug-in can decide
			// per account type whether to open a new account.
			PlugInInvoke(my_type, my_packet, "DoBucket " + ((int)account_type).ToString());
			
			if (my_packet.GetBoolean("DoBucket"))
			{
				n_account = null;
			}
			
			// The new account is built from the plug-in's NewAccount markup and inserted under the
			// contract. It is also added to the in-memory tree so PacketRefresh and GetStatement
			// count it.
			if (n_account == null)
			{
				PlugInInvoke(my_type, my_packet, "NewAccount " + ((int)account_type).ToString());
				
				string insert_account_markup = my_packet.GetString("ImportMarkup");
				
				TableBasic t_account_insert = (TableBasic)Store.GetTable("Account").Clone(false);
				
				ModuleData.NewInternals(t_account_insert);
				t_account_insert["Extension"].MyData = "TelnoVio";
				t_account_insert.New();
				
				t_account_insert.ParentTable = n_contract.my_table.MyName;
				t_account_insert.ParentGuid = n_contract.my_table.MyGuid;
				
				ImportMarkup(t_account_insert, insert_account_markup);
				
				// The reason text names the parent row, for example: Add to "Contract"
				// {Contract=<guid>}.
				Store.Insert(t_account_insert, my_signature, ReasonInsert("Contract", t_account_insert.ParentTable, t_account_insert.ParentGuid));
				
				n_account = new BasicNodeData(t_account_insert);
				n_contract.my_child.Add(n_account);
				
				PacketAccount(my_packet, n_account.my_table, Store.GetUtilityStore());
			}
			
			TableBasic t_trans_in = (TableBasic)Store.GetTable("TransItem").Clone(false);
			
			ModuleData.NewInternals(t_trans_in);
			t_trans_in["Extension"].MyData = "TelnoVio";
			t_trans_in.New();
			
			t_trans_in.ParentTable = n_account.my_table.MyName;
			t_trans_in.ParentGuid = n_account.my_table.MyGuid;
			
			ImportMarkup(t_trans_in, import_markup);
			
			// Empty link values leave ResNumber and SponsorNumber as the markup set them.
			if (link_res.Length > 0)
			{
				t_trans_in["ResNumber"].MyData = link_res;
			}
			
			if (link_sponsor.Length > 0)
			{
				t_trans_in["SponsorNumber"].MyData = link_sponsor;
			}
			
			Store.Insert(t_trans_in, my_signature, ReasonInsert("Account", t_trans_in.ParentTable, t_trans_in.ParentGuid));
			
			BasicNodeData n_trans_in = new BasicNodeData(t_trans_in);
			n_account.my_child.Add(n_trans_in);
			
			// TransNumber reads TransIdentity from the row after Insert. The barcode and the
			// rendered canvas set below are written by the later Store.Update.
			TransNumber(t_trans_in);
			
			// Refreshes the contract and, for class 0, its statement, so the document and the
			// reconciliation see the state after the credit.
			PacketRefresh(Store.GetUtilityStore(), n_contract, my_packet);
			
			TableTrans.Pull(my_packet, t_trans_in);
			
			TransDocument(t_trans_in, my_type, my_packet, "PrintCredit");
			
			Store.Update(t_trans_in);
			
			// Uses the Amount, Method, cashier and TransNumber values now in the packet.
			ReconcileTrans(my_packet, Store);
			
			guid.id_trans = t_trans_in.MyGuid;
		}
		
		public void Reinstate(string link_res, string link_sponsor, Packet data_payment, GuidAdmin guid, BasicTreeData my_data)
		{
			WebStore Store = new WebStore();
			
			Reinstate(link_res, link_sponsor, data_payment, guid, my_data, Store);
		}
		
		/// <summary>
		/// Requires a lapsed contract that the plug-in allows to be reinstated. It posts a class 1
		/// reinstatement debit, if the class calls for one, and then the credit. After that it
		/// records the reinstatement through NewReinstate, then either reopens the contract at once
		/// or marks it pending review, as CanAutoReinstate decides.
		/// </summary>
		public void Reinstate(string link_res, string link_sponsor, Packet data_payment, GuidAdmin guid, BasicTreeData my_data, WebStore Store)
		{
			Packet my_packet = MakePacket(guid, my_data);
			
			string my_signature = my_packet.GetString("MySignature");
			
			ValidateIsLapsed(my_packet);
			
			string my_type = my_packet.GetString("Type");
			long my_class = my_packet.GetInt64("Class");
			
			PlugInInvoke(my_type, my_packet, "CanReinstate");
			
			ValidateCanReinstate(my_packet);
			
			BasicNodeData n_contract = my_data.FindNode(guid.id_contract);
			
			AccountType account_type = GetAccountType(my_class);
			BasicNodeData n_account = UtilityContract.GetLastAccount(n_contract, account_type);
			
			if (n_account == null)
			{
				PacketAccount(my_packet, account_type);
			}
			else
			{
				PacketAccount(my_packet, n_account.my_table, Store.GetUtilityStore());
			}
			
			// Three packets stay separate. my_packet drives DoBucket, NewAccount and NewReinstate;
			// temp_packet builds the credit; and my_packet_reinstate runs the billing loop and the
			// reinstatement debit.
			Packet temp_packet = new Packet();
			temp_packet.MarkupIn("<Packet>" + my_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			Packet my_packet_reinstate = new Packet();
			my_packet_reinstate.MarkupIn("<Packet>" + my_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			decimal amount_min = 0;
			decimal amount_max = 0;
			
			switch (my_class)
			{
				case 0:
				{
					// Minimum Required Balance
					
					StatementList list_statement = new StatementList(my_packet.GetString("StatementList"));
					
					int i_day = list_statement.GetIndex(DateTime.Today);
					
					// Today lies outside the statement, so the minimum stays 0 and any payment
					// passes ValidatePayment.
					if (i_day == -1)
					{
						break;
					}
					
					decimal a_min = list_statement.GetDecimal(AccountType.Pennies, i_day, "Minimum", ListAggregate.Exclude);
					decimal a_test = list_statement.GetDecimal(AccountType.Pennies, i_day, "Test", ListAggregate.Exclude);
					amount_min = Math.Max(0, a_min - a_test);
					
					break;
				}
				case 1:
				{
					// Dollar Value
					
					decimal est_total = my_packet_reinstate.GetDecimal("Total");
					
					DateTime stat_date_paid = my_packet_reinstate.GetDateTime("DatePaidTo");
					
					DateTime stat_date_bill = stat_date_paid;
					
					my_packet_reinstate["DateBillTo"] = stat_date_bill;
					
					DateTime stat_date_today = DateTime.Today;
					
					// Same billing loop as MinReinstate, run on my_packet_reinstate so it ends at
					// the final bill date used by NewTransReinstate.
					while (stat_date_bill < stat_date_today)
					{
						PlugInInvoke(my_type, my_packet_reinstate, "Calculate");
						
						bool my_reinstate = stat_date_bill == stat_date_paid;
						
						my_packet_reinstate["Reinstate"] = my_reinstate;
						
						PlugInInvoke(my_type, my_packet_reinstate, "NewTransDebit");
						
						XmlDocument my_xml = new XmlDocument();
						
						my_xml.LoadXml(my_packet_reinstate.GetString("ImportMarkup"));
						
						est_total += MyConvert.ToDecimal(my_xml["TransItem.TelnoVio"]["Net"].GetAttribute("Data"));
						
						stat_date_bill = MyConvert.ToDateTime(my_xml["TransItem.TelnoVio"]["PeriodDateTo"].GetAttribute("Data"));
						
						my_packet_reinstate["DateBillTo"] = stat_date_bill;
					}
					
					// The credit packet takes the bill date that the billing loop reached.
					temp_packet["DateBillTo"] = stat_date_bill;
					
					amount_min = Math.Max(0, est_total);
					
					break;
				}
			}
			
			ValidatePayment(data_payment, amount_min);
			
			temp_packet["AmountMin"] = amount_min;
			temp_packet["AmountMax"] = amount_max;
			
			temp_packet.MarkupIn("<Packet>" + data_payment.MarkupOut(false) + "</Packet>", "Packet");
			
			temp_packet["Mute"] = true;
			
			PlugInInvoke(my_type, temp_packet, "NewTransCredit");
			
			// The credit markup is saved before the DoBucket and NewAccount actions below can
			// overwrite ImportMarkup.
			string import_credit_markup = temp_packet.GetString("ImportMarkup");
			
			PlugInInvoke(my_type, my_packet, "DoBucket " + ((int)account_type).ToString());
			
			if (my_packet.GetBoolean("DoBucket"))
			{
				n_account = null;
			}
			
			if (n_account == null)
			{
				PlugInInvoke(my_type, my_packet, "NewAccount " + ((int)account_type).ToString());
				
				string insert_account_markup = my_packet.GetString("ImportMarkup");
				
				TableBasic t_account_insert = (TableBasic)Store.GetTable("Account").Clone(false);
				
				ModuleData.NewInternals(t_account_insert);
				t_account_insert["Extension"].MyData = "TelnoVio";
				t_account_insert.New();
				
				t_account_insert.ParentTable = n_contract.my_table.MyName;
				t_account_insert.ParentGuid = n_contract.my_table.MyGuid;
				
				ImportMarkup(t_account_insert, insert_account_markup);
				
				Store.Insert(t_account_insert, my_signature, ReasonInsert("Contract", t_account_insert.ParentTable, t_account_insert.ParentGuid));
				
				n_account = new BasicNodeData(t_account_insert);
				n_contract.my_child.Add(n_account);
				
				PacketAccount(my_packet, n_account.my_table, Store.GetUtilityStore());
				
				// Gives each working packet its own copy of the new account data, so later plug-in
				// changes to one copy do not reach the other.
				Packet data_account = new Packet();
				data_account.MarkupIn("<Packet>" + my_packet.GetPacket("DataAccount").MarkupOut(false) + "</Packet>", "Packet");
				
				temp_packet["DataAccount"] = data_account;
				
				data_account = new Packet();
				data_account.MarkupIn("<Packet>" + my_packet.GetPacket("DataAccount").MarkupOut(false) + "</Packet>", "Packet");
				
				my_packet_reinstate["DataAccount"] = data_account;
			}
			
			switch (my_class)
			{
				case 0:
				{
					break;
				}
				// For class 1 the reinstatement debit is inserted and numbered before the credit
				// row, using the packet that holds the final bill date.
				case 1:
				{
					// Reinstate Statement
					
					PlugInInvoke(my_type, my_packet_reinstate, "NewTransReinstate");
					
					string import_markup = my_packet_reinstate.GetString("ImportMarkup");
					
					TableBasic t_trans_reinstate = (TableBasic)Store.GetTable("TransItem").Clone(false);
					
					ModuleData.NewInternals(t_trans_reinstate);
					t_trans_reinstate["Extension"].MyData = "TelnoVio";
					t_trans_reinstate.New();
					
					t_trans_reinstate.ParentTable = n_account.my_table.MyName;
					t_trans_reinstate.ParentGuid = n_account.my_table.MyGuid;
					
					ImportMarkup(t_trans_reinstate, import_markup);
					
					Store.Insert(t_trans_reinstate, my_signature, ReasonInsert("Account", t_trans_reinstate.ParentTable, t_trans_reinstate.ParentGuid));
					
					BasicNodeData n_trans_reinstate = new BasicNodeData(t_trans_reinstate);
					n_account.my_child.Add(n_trans_reinstate);
					
					TransNumber(t_trans_reinstate);
					
					TableTrans.Pull(my_packet_reinstate, t_trans_reinstate);
					
					TransDocument(t_trans_reinstate, my_type, my_packet_reinstate, "PrintDebit");
					
					Store.Update(t_trans_reinstate);
					
					break;
				}
			}
			
			// New Transaction
			
			TableBasic t_trans_in = (TableBasic)Store.GetTable("TransItem").Clone(false);
			
			ModuleData.NewInternals(t_trans_in);
			t_trans_in["Extension"].MyData = "TelnoVio";
			t_trans_in.New();
			
			t_trans_in.ParentTable = n_account.my_table.MyName;
			t_trans_in.ParentGuid = n_account.my_table.MyGuid;
			
			ImportMarkup(t_trans_in, import_credit_markup);
			
			if (link_res.Length > 0)
			{
				t_trans_in["ResNumber"].MyData = link_res;
			}
			
			if (link_sponsor.Length > 0)
			{
				t_trans_in["SponsorNumber"].MyData = link_sponsor;
			}
			
			Store.Insert(t_trans_in, my_signature, ReasonInsert("Account", t_trans_in.ParentTable, t_trans_in.ParentGuid));
			
			BasicNodeData n_trans_in = new BasicNodeData(t_trans_in);
			n_account.my_child.Add(n_trans_in);
			
			TransNumber(t_trans_in);
			
			// Refreshes the contract into the credit packet after both transactions are in the
			// tree.
			PacketRefresh(Store.GetUtilityStore(), n_contract, temp_packet);
			
			TableTrans.Pull(temp_packet, t_trans_in);
			
			TransDocument(t_trans_in, my_type, temp_packet, "PrintCredit");
			
			Store.Update(t_trans_in);
			
			ReconcileTrans(temp_packet, Store);
			
			guid.id_trans = t_trans_in.MyGuid;
			
			// Reinstatement Flow
			
			TableBasic t_contract = n_contract.my_table;
			
			DateTime this_time = DateTime.Now;
			
			// NewReinstate gets a muted copy, so its plug-in changes stay out of my_packet.
			Packet my_packet_clone = new Packet();
			my_packet_clone.MarkupIn("<Packet>" + my_packet.MarkupOut(false) + "</Packet>", "Packet");
			
			my_packet_clone["Mute"] = true;
			
			string my_review_guid = NewReinstate(my_type, my_packet_clone, t_contract, Store);
			
			bool can_auto_reinstate = CanAutoReinstate(my_type);
			
			// When automatic reinstatement is allowed, an approved entry is added to LogReinstate
			// and every closing field is cleared, which reopens the contract. Otherwise the
			// contract is marked pending, with the review row GUID, which is empty when the
			// plug-in returned no markup.
			if (can_auto_reinstate)
			{
				string my_signature_plus = "Automatic Reinstate";
				
				ApprovalList my_log = new ApprovalList(t_contract["LogReinstate"].GetString());
				ApprovalItem my_approval = new ApprovalItem();
				my_approval.DateRequested = this_time;
				my_approval.DateResolved = this_time;
				my_approval.IsApproved = true;
				my_approval.Signature = my_signature_plus;
				my_log.Add(my_approval);
				
				t_contract["LogReinstate"].MyData = my_log.MarkupOut().OuterXml;
				t_contract["IsClosed"].MyData = false;
				t_contract["DateClosed"].MyData = null;
				t_contract["ClosedBy"].MyData = null;
				t_contract["ClosedReason"].MyData = null;
				t_contract["ClosedCode"].MyData = null;
			}
			else
			{
				t_contract["PendingReinstate"].MyData = true;
				t_contract["DatePendingReinstate"].MyData = this_time;
				t_contract["ReviewGuidReinstate"].MyData = my_review_guid;
			}
			
			// Saves whichever set of contract fields was changed above.
			Store.Update(t_contract);
		}
		
		/// <summary>
		/// Runs only when d_bill is later than d_paid. It sets the Billing Date attribute of the
		/// Stats XML to d_paid when the attribute is missing or later than d_paid, so the date can
		/// only move earlier. For example, a stored day 20 with d_paid day 10 becomes day 10, and a
		/// stored day 5 stays. It returns true only when the text changed and was written to t; the
		/// caller must save t.
		/// </summary>
		public bool UpdateStats(TableBasic t, DateTime d_paid, DateTime d_bill)
		{
			bool my_return = false;
			
			if (d_bill > d_paid)
			{
				// New Stats Billing Date
				XmlDocument my_xml = new XmlDocument();
				
				string my_stats = t["Stats"].GetString();
				
				if (my_stats.Length > 0)
				{
					// Unparsable Stats text is ignored; a Stats root is created when none was
					// loaded.
					try
					{
						my_xml.LoadXml(my_stats);
					}
					catch
					{
					}
				}
				
				XmlElement e_root = my_xml.DocumentElement;
				
				if (e_root == null)
				{
					e_root = my_xml.CreateElement("Stats");
					my_xml.AppendChild(e_root);
				}
				
				XmlElement e_bill = e_root["Billing"];
				
				if (e_bill == null)
				{
					e_bill = my_xml.CreateElement("Billing");
					e_root.AppendChild(e_bill);
				}
				
				bool add_date = false;
				
				if (e_bill.HasAttribute("Date"))
				{
					DateTime my_date = MyConvert.ToDateTime(e_bill.GetAttribute("Date"));
					
					if (my_date > d_paid)
					{
						add_date = true;
					}
				}
				else
				{
					add_date = true;
				}
				
				if (add_date)
				{
					e_bill.SetAttribute("Date", MyConvert.ToString(d_paid));
				}
				
				string my_stats_new = my_xml.OuterXml;
				
				// The new text is compared case-insensitively with the old, so a change in letter
				// case alone is not written.
				if (string.Compare(my_stats, my_stats_new, true) != 0)
				{
					t["Stats"].MyData = my_stats_new;
					
					my_return = true;
				}
			}
			
			return my_return;
		}
		
		public RateBook GetRateHistory()
		{
			WebStore Store = new WebStore();
			
			return GetRateHistory(Store);
		}
		
		/// <summary>
		/// Calls the GetRateBook function of the UtilityAdmin plug-in, which returns the rate book
		/// as a file; its bytes are decoded as UTF-8 into a RateBook.
		/// </summary>
		public RateBook GetRateHistory(WebStore Store)
		{
			string a_name = "UtilityAdmin";
			string f_name = "GetRateBook";
			string f_describe = string.Empty;
			Packet my_data = new Packet();
			
			UtilityInvoke(a_name, f_name, f_describe, my_data, Store);
			
			RateBook book = new RateBook();
			
			book.DocumentIn((new UTF8Encoding()).GetString(my_data.GetFile("RateBook")));
			
			return book;
		}
		
		public LinkList GetMemberLinkList(string the_table, string the_guid)
		{
			WebStore Store = new WebStore();
			
			return GetMemberLinkList(the_table, the_guid, Store);
		}
		
		/// <summary>
		/// Calls the GetMemberLinkList function of the UtilityGroup plug-in with the table and
		/// GUID, and decodes the returned LinkList file as UTF-8.
		/// </summary>
		public LinkList GetMemberLinkList(string the_table, string the_guid, WebStore Store)
		{
			string a_name = "UtilityGroup";
			string f_name = "GetMemberLinkList";
			string f_describe = string.Empty;
			Packet my_data = new Packet();
			my_data["TheTable"] = the_table;
			my_data["TheGuid"] = the_guid;
			UtilityInvoke(a_name, f_name, f_describe, my_data, Store);
			
			LinkList link_list = new LinkList((new UTF8Encoding()).GetString(my_data.GetFile("LinkList")));
			
			return link_list;
		}
		
		/// <summary>
		/// Every contract plug-in call passes through here. The type picks the plug-in, the action
		/// string picks its behaviour, and results come back in the same packet.
		/// </summary>
		public void PlugInInvoke(string type, Packet data, string action)
		{
			ContractPlugIn.Invoke(RPath, type, data, action);
		}
		
		public void UtilityInvoke(string a_name, string f_name, string f_describe, Packet data)
		{
			WebStore Store = new WebStore();
			
			UtilityInvoke(a_name, f_name, f_describe, data, Store);
		}
		
		/// <summary>
		/// Runs the utility plug-in on the store's utility store without a progress callback.
		/// </summary>
		public void UtilityInvoke(string a_name, string f_name, string f_describe, Packet data, WebStore Store)
		{
			UtilityStore store = Store.GetUtilityStore();
			
			UtilityPlugIn.Direct(RPath, a_name, f_name, f_describe, store, data, (UtilityProgress)null);
		}
		
		/// <summary>
		/// Class 0 maps to Pennies and any other value maps to Decimal.
		/// </summary>
		private AccountType GetAccountType(long c_class)
		{
			AccountType my_type;
			
			switch (c_class)
			{
				case 0:
				{
					my_type = AccountType.Pennies;
					break;
				}
				default:
				{
					my_type = AccountType.Decimal;
					break;
				}
			}
			
			return my_type;
		}
		
		private void PacketAccount(Packet p, AccountType account_type)
		{
			Packet p_account = new Packet();
			
			p_account["Type"] = (long)account_type;
			
			p["DataAccount"] = p_account;
		}
		
		/// <summary>
		/// A null account leaves any DataAccount already in the packet unchanged. The rate document
		/// is added only when the account has HasRate set.
		/// </summary>
		private void PacketAccount(Packet p, TableBasic t_account, UtilityStore store)
		{
			if (t_account != null)
			{
				Packet p_account = new Packet();
				
				TableAccount.Pull(p_account, t_account);
				
				if (p_account.GetBoolean("HasRate"))
				{
					RateAccount rate_account = new RateAccount(t_account);
					rate_account.Read(store, t_account.MyName, t_account.MyGuid);
					p_account["Rate"] = rate_account.DocumentOut();
				}
				
				p["DataAccount"] = p_account;
			}
		}
		
		/// <summary>
		/// Recomputes the contract node from the store, pulls it into the packet again and, for
		/// class 0, rebuilds StatementList from the current tree.
		/// </summary>
		private void PacketRefresh(UtilityStore store, BasicNodeData n_contract, Packet p)
		{
			UtilityContract.Refresh(n_contract, store);
			TableContract.Pull(p, n_contract.my_table);
			
			long my_class = p.GetInt64("Class");
			
			switch (my_class)
			{
				case 0:
				{
					StatementList list_statement = GetStatement(store, n_contract, p);
					p["StatementList"] = list_statement.MarkupOut();
					
					break;
				}
			}
		}
		
		/// <summary>
		/// Inserts one row per element, parent first, so each child can take the new row's GUID as
		/// its parent. Child elements whose names contain a dot are detached and imported
		/// recursively under the new row. Other child nodes stay in e and are read into the row by
		/// XmlPull.
		/// </summary>
		private TableBasic ImportElement(TableBasic t_parent, XmlElement e, WebStore Store, string my_signature)
		{
			ArrayList children = new ArrayList();
			
			// Walks backward so removing a node does not shift the nodes still to be visited; the
			// children are therefore collected, and inserted, in reverse document order.
			for (int i = e.ChildNodes.Count; i > 0; i--)
			{
				XmlNode my_node = e.ChildNodes[i - 1];
				
				if (my_node.NodeType == XmlNodeType.Element && my_node.Name.IndexOf('.') != -1)
				{
					children.Add(my_node);
					e.RemoveChild(my_node);
				}
			}
			
			string my_data_type = e.Name;
			string my_data_type_a = string.Empty;
			string my_data_type_b = string.Empty;
			
			// Splits the element name into a table name, used to clone the table, and an
			// extension, stored in the Extension column.
			DataNetType.Split(my_data_type, ref my_data_type_a, ref my_data_type_b);
			
			TableBasic t_insert = (TableBasic)Store.GetTable(my_data_type_a).Clone(false);
			
			ModuleData.NewInternals(t_insert);
			t_insert["Extension"].MyData = my_data_type_b;
			t_insert.New();
			
			t_insert.ParentTable = t_parent.MyName;
			t_insert.ParentGuid = t_parent.MyGuid;
			
			t_insert.XmlPull(e);
			
			Store.Insert(t_insert, my_signature, ReasonInsert(t_parent.MyName, t_insert.ParentTable, t_insert.ParentGuid));
			
			for (int i = children.Count, f = 0; f < i; f++)
			{
				ImportElement(t_insert, (XmlElement)children[f], Store, my_signature);
			}
			
			return t_insert;
		}
		
		/// <summary>
		/// The plug-in gets an empty packet, so the answer depends only on the contract type.
		/// </summary>
		private bool CanAutoReinstate(string type)
		{
			Packet my_packet = new Packet();
			
			PlugInInvoke(type, my_packet, "CanAutoReinstate");
			
			bool my_result = my_packet.GetBoolean("CanAutoReinstate");
			
			return my_result;
		}
		
		/// <summary>
		/// Copies DataPacket and sets MySignature to "Contract" before the NewReinstate action. The
		/// plug-in may change the signature, so it is read back afterwards. It returns the GUID of
		/// the top row imported from the plug-in's markup, or an empty string when there is no
		/// markup.
		/// </summary>
		public string NewReinstate(string the_type, Packet DataPacket, TableBasic t_parent, WebStore Store)
		{
			string my_guid = string.Empty;
			
			Packet my_packet = new Packet();
			
			my_packet.MarkupIn("<Packet>" + DataPacket.MarkupOut(false) + "</Packet>", "Packet");
			my_packet["MySignature"] = "Contract";
			
			PlugInInvoke(the_type, my_packet, "NewReinstate");
			
			string my_markup = my_packet.GetString("ImportMarkup");
			
			if (my_markup.Length > 0)
			{
				XmlDocument my_xml_node = new XmlDocument();
				
				try
				{
					my_xml_node.LoadXml(my_markup);
				}
				catch (Exception e)
				{
					// Wraps the parse error with the plug-in type so the failing plug-in can be
					// identified.
					throw (new Exception("Plug-In=\"" + the_type + "\" Action=\"NewReinstate\" {Cannot parse markup {" + e.Message + "}}"));
				}
				
				string my_signature = my_packet.GetString("MySignature");
				
				TableBasic t_reinstate = ImportElement(t_parent, my_xml_node.DocumentElement, Store, my_signature);
				
				my_guid = t_reinstate.MyGuid;
			}
			
			return my_guid;
		}
		
		/// <summary>
		/// Builds a request for the Statement plug-in action on a copy of p. The request covers
		/// contract DateBillTo to tomorrow, lists the contract's ServiceForm rows as TableService
		/// 0..n, and lists its Account rows as DataAccount 0..n, each with its TransItem rows and,
		/// when rated, its rate. The plug-in must return a StatementList object under
		/// StatementList.
		/// </summary>
		private StatementList GetStatement(UtilityStore store, BasicNodeData n_contract, Packet p)
		{			
			StatementList list_result = new StatementList();
			
			Packet my_packet = new Packet();
			my_packet.MarkupIn("<Packet>" + p.MarkupOut(false) + "</Packet>", "Packet");
			string my_type = my_packet.GetString("Type");
			
			DateTime bill_date = my_packet.GetDateTime("DateBillTo");
			// Tomorrow is used as the stop date so that today falls inside the statement range.
			DateTime today = DateTime.Today.AddDays(1.0);
			
			my_packet["DateStart"] = bill_date;
			my_packet["DateStop"] = today;
			
			int my_count = 0;
			
			for (int f = 0; f < n_contract.Count; f++)
			{
				BasicNodeData n_child = n_contract[f];
				
				if (string.Compare(n_child.my_table.MyName, "ServiceForm", true) == 0)
				{
					// The indexed setter stores entries in order, and my_count restarts at zero
					// for the account list below.
					my_packet["TableService", my_count++] = n_child.my_table;
				}
			}
			
			my_count = 0;
			
			for (int f = 0; f < n_contract.Count; f++)
			{
				BasicNodeData n_a = n_contract[f];
				
				if (string.Compare(n_a.my_table.MyName, "Account", true) == 0)
				{
					Packet p_account = new Packet();
					
					p_account["MyGuid"] = n_a.my_table.MyGuid;
					TableAccount.Pull(p_account, n_a.my_table);
					
					if (p_account.GetBoolean("HasRate"))
					{
						RateAccount rate_account = new RateAccount(n_a.my_table);
						rate_account.Read(store, n_a.my_table.MyName, n_a.my_table.MyGuid);
						p_account["Rate"] = rate_account.DocumentOut();
					}
					
					int my_count_trans = 0;
					
					for (int i = 0; i < n_a.Count; i++)
					{
						BasicNodeData n_child = n_a[i];
						
						if (string.Compare(n_child.my_table.MyName, "TransItem", true) == 0)
						{
							p_account["TableTrans", my_count_trans++] = n_child.my_table;
						}
					}
					
					my_packet["DataAccount", my_count++] = p_account;
				}
			}
			
			PlugInInvoke(my_type, my_packet, "Statement");
			
			list_result = (StatementList)my_packet.GetData("StatementList");
			
			return list_result;
		}
		
		/// <summary>
		/// The init text's BarcodeList holds entries split by '|', each with exactly five
		/// comma-separated parts. For example, "a,b,c,d,e|f,g,h,i,j" gives two fields. An empty
		/// list leaves BarcodeList empty, and an entry with any other count throws.
		/// </summary>
		private void LoadBarcode()
		{
			if (BarcodeSystem == null)
			{
				ResLoad RLoad = new ResLoad();
				string RName = "Barcode.Init";
				
				InitFile init = new InitFile();
				
				init.FileText(RLoad.LoadString(this.RName + "|" + RName));
				
				BarcodeSystem = init.GetString("BarcodeSystem");
				BarcodeList = new ArrayList();
				
				string my_list = init.GetString("BarcodeList");
				
				if (my_list.Length > 0)
				{
					string[] item_list = my_list.Split('|');
					
					foreach (string item in item_list)
					{
						string[] item_fields = item.Split(',');
						
						if (item_fields.Length == 5)
						{
							BarcodeList.Add(new DataNetBarcodeField(item_fields[0], item_fields[1], item_fields[2], item_fields[3], item_fields[4]));
						}
						else
						{
							throw (new Exception("Invalid \"BarcodeList\" field definition."));
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Starts from the built-in CreditCardNumber codes; a non-empty CodeList in CardType.Init,
		/// split on '|', replaces them. Any failure while loading keeps the built-in codes.
		/// </summary>
		private void LoadCardType()
		{
			if (CardTypeCodes == null)
			{
				CardTypeCodes = CreditCardNumber.GetTypeCodes();
				
				try
				{
					ResLoad RLoad = new ResLoad();
					string RName = "CardType.Init";
					
					InitFile init = new InitFile();
					
					init.FileText(RLoad.LoadString(this.RName + "|" + RName));

					string my_list = init.GetString("CodeList");
					
					if (my_list.Length > 0)
					{
						CardTypeCodes = my_list.Split('|');
					}
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// Reads LocaleFormat once; a stored value of -1 would make it read again on the next call.
		/// </summary>
		private void LoadLocaleFormat()
		{
			if (LocaleFormat == -1)
			{
				// Load Locale Format
				ResLoad RLoad = new ResLoad();
				string RName = "LocaleFormat.Init";
				
				InitFile init = new InitFile();
				init.FileText(RLoad.LoadString(this.RName + "|" + RName));
				
				LocaleFormat = init.GetInt32("LocaleFormat");
			}
		}
		
		/// <summary>
		/// For example, ("Account", "Account", "g1") gives: Add to "Account" {Account=g1}.
		/// </summary>
		private string ReasonInsert(string p_tag, string p_table, string p_guid)
		{
			string reason_insert;
			
			reason_insert = "Add to \"" + p_tag + "\" {" + p_table + "=" + p_guid + "}";
			
			return reason_insert;
		}
		
		private string ReasonWrite()
		{
			string reason_write = "Update";
			
			return reason_write;
		}
		
		private string ReasonDelete()
		{
			string reason_delete = "Delete";
			
			return reason_delete;
		}
		
		private string ReasonUndelete()
		{
			string reason_undelete = "Undelete";
			
			return reason_undelete;
		}
		
		/// <summary>
		/// Only IsClosed is tested here, not IsIssued as in IsOpen.
		/// </summary>
		private void ValidateIsOpen(Packet data_bank)
		{
			if (data_bank.GetBoolean("IsClosed"))
			{
				throw (new Exception("The contract is not open."));
			}
		}
		
		private void ValidateIsLapsed(Packet data_bank)
		{
			if (!data_bank.GetBoolean("IsClosed") || data_bank.GetInt64("ClosedCode") != 1)
			{
				throw (new Exception("The contract is not lapsed."));
			}
		}
		
		/// <summary>
		/// Accepts a payment whose Net is equal to or greater than the amount due. A due amount of
		/// 180 rejects 179.99.
		/// </summary>
		private void ValidatePayment(Packet data_payment, decimal amount_due)
		{
			if (data_payment.GetDecimal("Net") < amount_due)
			{
				throw (new Exception("Invalid payment amount."));
			}
		}
		
		private void ValidateCanReinstate(Packet data_bank)
		{
			if (!data_bank.GetBoolean("CanReinstate"))
			{
				throw (new Exception("Cannot reinstate the contract."));
			}
		}
		
		/// <summary>
		/// Any failure to parse or pull is swallowed, including for empty markup, and the row keeps
		/// the values it already had.
		/// </summary>
		private void ImportMarkup(TableBasic t, string markup)
		{
			try
			{
				XmlDocument my_xml_node = new XmlDocument();
				
				my_xml_node.LoadXml(markup);
				
				XmlElement e = my_xml_node.DocumentElement;
				
				if (e != null)
				{
					t.XmlPull(e);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Builds the transaction barcode from the configured system, prefix T, the row's
		/// TransIdentity and width 9 through DataNetBarcode.Join.
		/// </summary>
		private void TransNumber(TableBasic t)
		{
			LoadBarcode();
			
			string bar_system = BarcodeSystem;
			const string prefix = "T";
			long identity = t["TransIdentity"].GetInt64();
			
			string bar_code = DataNetBarcode.Join(bar_system, prefix, identity, 9);
			
			t["TransNumber"].MyData = bar_code;
		}
		
		/// <summary>
		/// Puts a fresh canvas in the packet, lets the plug-in action draw on it, and stores the
		/// JPEG text in the row's TheCanvas column with IsSigned reset to false.
		/// </summary>
		private void TransDocument(TableBasic t, string the_type, Packet data_bank, string action)
		{
			Canvas c1 = new Canvas();
			
			data_bank["TheCanvas"] = c1;
			
			PlugInInvoke(the_type, data_bank, action);
			
			c1.ImageType = "JPEG";
			
			string my_image = c1.TextOut();
			c1.Reset();
			
			t["IsSigned"].MyData = false;
			t["TheCanvas"].MyData = my_image;
		}
		
		private void ReconcileTrans(Packet data_bank, WebStore Store)
		{
			string currency_code = data_bank.GetString("CurrencyCode");
			decimal my_amount = data_bank.GetDecimal("Amount");
			
			// When DataExchange is present, its CodeIn and Amount replace the packet's currency
			// code and amount.
			if (data_bank.TestValue("DataExchange"))
			{
				Packet data_exchange = data_bank.GetPacket("DataExchange");
				
				currency_code = data_exchange.GetString("CodeIn");
				my_amount = data_exchange.GetDecimal("Amount");
			}
			
			long my_method = data_bank.GetInt64("Method");
			string cashier_table = data_bank.GetString("CashierTable");
			string cashier_guid = data_bank.GetString("CashierGuid");
			string my_number = data_bank.GetString("TransNumber");
			
			string id_rec = ReconcileUtil.Add(Store.GetUtilityStore(), currency_code, my_amount, my_method, cashier_table, cashier_guid, string.Empty, string.Empty, string.Empty, my_number);
			
			// A non-empty reconcile id is passed to Store.UserRevised.
			if (id_rec.Length > 0)
			{
				Store.UserRevised(id_rec);
			}
		}
		
		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted filter literal; null stays
		/// null.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
	}
}
