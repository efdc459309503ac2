/*
 * Keeps a cashier's account total, and the copy of it in the user's Stats XML, in step with cash
 * transaction items. Add walks a payment's holder up to its UserProfile row and converts the
 * amount into the cashier's currency. It then finds or opens the account, inserts a class 1 item,
 * re-sums every live item through ReconcileStream.Total, and writes the account and the user's
 * stats. Delete and Undelete flip the first matching class 1 item and pass its account to Total,
 * which writes only when the sum changed. ReconcileStat carries the currency and balance between
 * the user row and the XML.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Library;
using DataNetModule;
using DataNetCommon;

namespace DataNetUtil
{
	/// <summary>
	/// Holds one cashier currency and balance, read from and written to a CashierAccount element
	/// inside the user's Stats XML.
	/// </summary>
	public class ReconcileStat
	{
		/// <summary>
		/// Child element name used by Revise; StatGet and StatSet spell the same name as a literal,
		/// so all three must stay equal.
		/// </summary>
		static public string Element = "CashierAccount";

		public string currency_code;
		public decimal the_balance;

		public ReconcileStat(ModCashier cashier)
		{
			currency_code = cashier.CurrencyCode;
			// Starts from the cashier's Amount only when HasLimit is set, otherwise zero; Pull or
			// the callers overwrite it when a stored or computed balance exists.
			the_balance = (cashier.HasLimit ? cashier.Amount : 0);
		}

		// the local values are default-initialized if not stored
		public bool Pull(System.Xml.XmlElement e)
		{
			// Returns true while the constructor values are kept. The currency match ignores case,
			// so a stored "abc" matches "ABC", while a missing or different currency leaves both
			// fields untouched.
			bool the_default = true;

			if (e.HasAttribute("CurrencyCode")
				&& (string.Compare(currency_code,e.GetAttribute("CurrencyCode"),true) == 0)) {
				if (e.HasAttribute("Balance")) {
					the_balance = MyConvert.ToDecimal(
						e.GetAttribute("Balance"));
				}

				// The element counts as stored even without a Balance attribute, and then the
				// constructor balance stays.
				the_default = false;
			}

			return the_default;
		}

		// forces all values to manifest
		public void Push(System.Xml.XmlElement e)
		{
			e.SetAttribute("CurrencyCode",currency_code);
			// Both attributes are always written, so an element written here always satisfies Pull
			// for the same currency.
			e.SetAttribute("Balance",MyConvert.ToString(the_balance));
		}

		// discards original if necessary
		public void Revise(System.Xml.XmlElement e_stats)
		{
			System.Xml.XmlElement e_stat = e_stats[Element];
			if (e_stat == null) {
				e_stat = e_stats.OwnerDocument.CreateElement(Element);
				e_stats.AppendChild(e_stat);
			}

			// RemoveAll drops every attribute and child of the old element first, so only the two
			// pushed attributes survive.
			e_stat.RemoveAll();
			Push(e_stat);
		}
	}

	/// <summary>
	/// Static helpers that keep CashAccount totals and user stats in step with CashTransItem rows,
	/// all reading and writing through the UtilityStore passed in.
	/// </summary>
	public class ReconcileUtil
	{
		// if the amount is outside the cashier's currency then
		// a conversion is performed.  the exchange rates are
		// sourced from the system parameters

		// the cash transaction item created will carry exchange
		// data (if used) so if the data must be recomputed then
		// the transaction item must be removed and re-added

		// returns a guid if the balance was modified
		static public string Add(
			UtilityStore store,
			string currency_code,
			decimal the_amount,
			long the_method,
			string cash_table,
			string cash_guid,
			string g_num,
			string p_guid,
			string r_num,
			string t_num)
		{
			// Holds the user guid returned on success; it stays empty when the payment is skipped,
			// the cashier has no account, or an update fails.
			string g_user = string.Empty;

			// One or two of the group, reservation and transaction numbers must be set: none, or
			// all three at once, throws before anything is read. For example, group plus
			// reservation passes.
			if (((g_num.Length == 0) && (r_num.Length == 0) && (t_num.Length == 0))
				||((g_num.Length > 0) && (r_num.Length > 0) && (t_num.Length > 0))) {
				throw new Exception("Invalid link");
			}

			// ignore the transaction if it was collected via
			// indirect accessor PaymentMethod.Sum or if no
			// cashier guid was supplied

			if ((the_method == 0)
				&& (cash_table.Length > 0)
				&& (cash_guid.Length > 0)) {
				// resolve a terminal node to a user

				while (string.Compare(cash_table,"UserProfile",true) != 0) {
					// Each pass reads the row named by table and guid and steps to its parent,
					// stopping once the table name equals UserProfile ignoring case; a UserProfile
					// start skips the loop.
					TableBasic t_element
						= (TableBasic) store.GetTable(cash_table).Clone(false);
					t_element.MyGuid = cash_guid;
					store.Read(t_element);
					cash_table = t_element.ParentTable;
					cash_guid = t_element.ParentGuid;
				}

				TableBasic t_user
					= (TableBasic) store.GetTable("UserProfile").Clone(false);
				t_user.MyGuid = cash_guid;
				// After the loop cash_guid names the user row, whose Cashier markup decides
				// whether this payment touches an account at all.
				store.Read(t_user);

				// load user cashier information

				ModCashier cashier = new ModCashier();
				cashier.Enable = true;
				cashier.MarkupIn(t_user["Cashier"].GetString());

				if (cashier.HasAccount) {
					// Stays equal to the amount when the currencies already match, and then no
					// exchange packet is attached to the item.
					decimal the_conversion = the_amount;

					Packet p_data = null;

					// the cash reconcile accessor works only with cash-system
					// currency values, not the historical currency for some user
					// according to the clock.  (this is an internal operation.)

					// thus, if the user's current currency code does not match
					// the transaction currency code then a computation has to
					// be performed

					if (string.Compare(cashier.CurrencyCode,currency_code,true) != 0) {
						string data_table = "SystemParams";
						System.Xml.XmlDocument data_node
							= store.GetSysNotes(data_table);

						ExchangeList exchange = new ExchangeList();
						exchange.MarkupIn(
							data_node.DocumentElement["Exchange"]);

						decimal rate_a = exchange.GetRate(currency_code);
						decimal rate_b = exchange.GetRate(cashier.CurrencyCode);

						// Codes, rates and the original amount are kept with the item so the
						// conversion can be traced later.
						p_data = new Packet();
						p_data["CodeIn"] = currency_code;
						p_data["CodeOut"] = cashier.CurrencyCode;
						p_data["RateIn"] = rate_a;
						p_data["RateOut"] = rate_b;
						p_data["Amount"] = the_amount;

						// Divides by the incoming rate and multiplies by the cashier's rate, then
						// rounds to two places with the default to-even midpoint rule: 100 at
						// rate_a 2 and rate_b 3 gives 150.
						the_conversion = Math.Round(
							the_amount / rate_a * rate_b,
							2);
					}

					// locate the cashier's account

					string link_node = string.Empty;
					string link_name = string.Empty;
					string link_guid = string.Empty;

					string this_user = store.Signature;
					string this_comment = string.Empty;
					DateTime this_clock = DateTime.Now;
					string the_creator = store.Signature;

					TableBasic t_cashier = store.GetTable("CashAccount");

					// Looks only for a live account of this user in the cashier's current
					// currency; an account in another currency is ignored and a new one opened.
					ArrayList q_list = new ArrayList();
					q_list.Add(
						new QueryItem(t_cashier,
							"ParentGuid = '" + Quote(t_user.MyGuid) + "'"
							+ " AND IsDeleted = 0"
							+ " AND CurrencyCode = '" + Quote(cashier.CurrencyCode) + "'"));

					ArrayList s_list = store.Query(q_list);

					TableBasic t_account = null;

					if (s_list.Count > 0) {
						t_account = (TableBasic) s_list[0];
					} else {
						// Opening a new account: the user's Node, name and guid form the audit
						// comment and the parent link.
						link_node = t_user["Node"].GetString();
						link_name = t_user.MyName;
						link_guid = t_user.MyGuid;

						this_comment
							= "Add to \""
							+ link_node
							+ "\" {"
							+ link_name
							+ "="
							+ link_guid
							+ "}";

						t_account
							= (TableBasic) t_cashier.Clone(false);
						ModuleData.NewInternals(t_account);
						t_account["Extension"].MyData = "Internal";
						t_account.New();
						t_account.ParentTable = link_name;
						t_account.ParentGuid = link_guid;
						t_account["DateOpened"].MyData = this_clock;
						t_account["OpenedBy"].MyData = the_creator;
						t_account["CurrencyCode"].MyData = cashier.CurrencyCode;
						// Starts at zero; the real total is written after the item is inserted and
						// all items re-summed.
						t_account["Total"].MyData = 0;

						// The account must exist before the item below is inserted, because the
						// item takes its MyName and MyGuid as parent.
						store.Insert(t_account,this_user,this_comment,null);
					}

					// create the transaction item

					TableBasic t_item = store.GetTable("CashTransItem");

					link_node = "Account";
					link_name = t_account.MyName;
					link_guid = t_account.MyGuid;

					this_comment
						= "Add to \""
						+ link_node
						+ "\" {"
						+ link_name
						+ "="
						+ link_guid
						+ "}";

					TableBasic t_transitem
						= (TableBasic) t_item.Clone(false);
					ModuleData.NewInternals(t_transitem);
					t_transitem["Extension"].MyData = "Internal";
					t_transitem.New();
					t_transitem.ParentTable = link_name;
					t_transitem.ParentGuid = link_guid;
					t_transitem["DateCreated"].MyData = this_clock;
					t_transitem["CreatedBy"].MyData = the_creator;
					// Class 1 marks an item created here: ReconcileStream.Total adds class 1
					// amounts, and Delete and Undelete match only class 1.
					t_transitem["Class"].MyData = (Int64) 1;

					// For groups, p_guid is stored with the number and is what Delete and Undelete
					// later match on.
					if (g_num.Length > 0) {
						t_transitem["GroupNumber"].MyData = g_num;
						t_transitem["GroupPaymentGuid"].MyData = p_guid;
					}

					if (r_num.Length > 0) {
						t_transitem["ResNumber"].MyData = r_num;
					}

					if (t_num.Length > 0) {
						t_transitem["TransNumber"].MyData = t_num;
					}

					t_transitem["Amount"].MyData = the_conversion;

					if (p_data != null) {
						t_transitem["DataExchange"].MyData
							= "<Packet>\r\n"
							+ p_data.MarkupOut(false)
							+ "</Packet>\r\n";
					}

					store.Insert(t_transitem,this_user,this_comment,null);

					// summarize the total balance

					ArrayList i_list = new ArrayList();
					// Re-sums every live item of the account, including the new one, rather than
					// adding the amount to the old total.
					i_list.Add(
						new QueryItem(t_item,
							"ParentGuid = '" + Quote(t_account.MyGuid) + "'"
							+ " AND IsDeleted = 0",
							"CashIdentity"));

					ArrayList j_list = store.Query(i_list);
					Packet p_summary = ReconcileStream.Total(j_list);

					// The account is written back even when the total did not change, unlike in
					// Total below.
					t_account["Total"].MyData = p_summary.GetDecimal("Total");

					// end if the update fails

					if (store.Update(t_account,null)) {
						// the cashier's stats (not transaction total) is
						// an approximation - no retroactive maintanence
						// is done of this item

						ReconcileStat stats
							= new ReconcileStat(cashier);
						// Replaces the constructor balance with the fresh account total before
						// StatSet writes it into the user's Stats.
						stats.the_balance
							= t_account["Total"].GetDecimal();
						StatSet(t_user,stats);

						// The user row is saved even when StatSet reports no change; only a
						// successful save yields the user guid.
						if (store.Update(t_user,null)) {
							g_user = t_user.MyGuid;
						}
					}
				}
			}

			return g_user;
		}

		// returns a guid if the balance was modified
		static public string Delete(
			UtilityStore store,
			string g_num,
			string p_guid,
			string r_num,
			string t_num)
		{
			// Receives the user guid from Total, not an account guid; empty when nothing matched
			// or the delete failed.
			string g_cash_a = string.Empty;

			if (((g_num.Length == 0) && (r_num.Length == 0) && (t_num.Length == 0))
				||((g_num.Length > 0) && (r_num.Length > 0) && (t_num.Length > 0))) {
				throw new Exception("Invalid link");
			}

			// find the designated items

			TableBasic t_item = store.GetTable("CashTransItem");

			// Adds an AND clause per link given; a group link matches on the payment guid p_guid,
			// not on the group number.
			string k_query = string.Empty;

			if (g_num.Length > 0) {
				k_query = k_query + " AND GroupPaymentGuid = '" + Quote(p_guid) + "'";
			}

			if (r_num.Length > 0) {
				k_query = k_query + " AND ResNumber = '" + Quote(r_num) + "'";
			}

			if (t_num.Length > 0) {
				k_query = k_query + " AND TransNumber = '" + Quote(t_num) + "'";
			}

			ArrayList q_list = new ArrayList();
			q_list.Add(
				new QueryItem(t_item,
					"IsDeleted = 0"
					+ " AND Class = 1"
					+ k_query));

			ArrayList s_list
				= store.Query(q_list);

			// delete the first designated item

			if (s_list.Count > 0) {
				// Only the first match is deleted even when several items share the link; its
				// ParentGuid is the account to re-total.
				TableBasic t_entry = (TableBasic) s_list[0];

				string this_user = store.Signature;
				string this_comment = "Delete";

				// end if the delete fails

				if (store.Delete(t_entry,this_user,this_comment,null)) {
					g_cash_a = Total(store,t_entry.ParentGuid);
				}
			}

			return g_cash_a;
		}

		// returns a guid if the balance was modified
		static public string Undelete(
			UtilityStore store,
			string g_num,
			string p_guid,
			string r_num,
			string t_num)
		{
			// Mirrors Delete but searches deleted items and restores the first one, then re-totals
			// its account.
			string g_cash_a = string.Empty;

			if (((g_num.Length == 0) && (r_num.Length == 0) && (t_num.Length == 0))
				||((g_num.Length > 0) && (r_num.Length > 0) && (t_num.Length > 0))) {
				throw new Exception("Invalid link");
			}

			// find the designated items

			TableBasic t_item = store.GetTable("CashTransItem");

			string k_query = string.Empty;

			if (g_num.Length > 0) {
				k_query = k_query + " AND GroupPaymentGuid = '" + Quote(p_guid) + "'";
			}

			if (r_num.Length > 0) {
				k_query = k_query + " AND ResNumber = '" + Quote(r_num) + "'";
			}

			if (t_num.Length > 0) {
				k_query = k_query + " AND TransNumber = '" + Quote(t_num) + "'";
			}

			ArrayList q_list = new ArrayList();
			q_list.Add(
				new QueryItem(t_item,
					"IsDeleted = 1"
					+ " AND Class = 1"
					+ k_query));

			ArrayList s_list
				= store.Query(q_list);

			// update the first designated item

			if (s_list.Count > 0) {
				TableBasic t_entry = (TableBasic) s_list[0];

				string this_user = store.Signature;
				string this_comment = "Undelete";

				// end if the undelete fails

				if (store.Undelete(t_entry,this_user,this_comment,null)) {
					g_cash_a = Total(store,t_entry.ParentGuid);
				}
			}

			return g_cash_a;
		}

		// updates the balance of a cashier account
		// returns a (valid) guid if the balance was modified
		static public string Total(
			UtilityStore store,
			string g_cash_a)
		{
			// Returns the user guid only when the total changed, the account saved, the currencies
			// matched and the user row saved; every other path returns empty.
			string p_user = string.Empty;

			// fetch the cash account

			TableBasic t_account = (TableBasic) store.GetTable("CashAccount").Clone(false);
			t_account.MyGuid = g_cash_a;
			store.Read(t_account);

			// fetch the cash transaction items

			TableBasic t_entry = store.GetTable("CashTransItem");

			ArrayList q_list = new ArrayList();
			q_list.Add(
				new QueryItem(t_entry,
					"ParentGuid = '" + Quote(t_account.MyGuid) + "'"
					+ " AND IsDeleted = 0",
					"CashIdentity"));

			ArrayList s_list
				= store.Query(q_list);

			Packet p_total
				= ReconcileStream.Total(s_list);

			// part 1 - update the account balance

			// if the balance has changed then
			// store the new amount

			if (t_account["Total"].GetDecimal()
				!= p_total.GetDecimal("Total")) {
				// Nothing is written when the recomputed sum equals the stored total, so a repeat
				// call with no item change returns empty.
				t_account["Total"].MyData
					= p_total.GetDecimal("Total");

				// end if the store fails

				if (store.Update(t_account,null)) {
					// part 2 - update the user balance

					string g_user = t_account.ParentGuid;

					// The account's ParentGuid is read as the user row, the parent that Add sets.
					TableBasic t_user = (TableBasic) store.GetTable("UserProfile").Clone(false);
					t_user.MyGuid = g_user;
					store.Read(t_user);

					// load user cashier information

					ModCashier cashier = new ModCashier();
					cashier.Enable = true;
					cashier.MarkupIn(t_user["Cashier"].GetString());

					// the cashier's stats (not transaction total) is
					// an approximation - no retroactive maintanence
					// is done of this item

					// if the account's currency differs from the
					// user's currency then no update is performed

					if (cashier.HasAccount
						&& (string.Compare(
								cashier.CurrencyCode,
								t_account["CurrencyCode"].GetString(),
								true) == 0)) {
						// Stats are refreshed only while the cashier's current currency equals
						// this account's; an old-currency account leaves the stats alone.
						ReconcileStat c_user = new ReconcileStat(cashier);
						c_user.the_balance = t_account["Total"].GetDecimal();
						StatSet(t_user,c_user);

						if (store.Update(t_user,null)) {
							p_user = t_user.MyGuid;
						}
					}

					// end part 2
				}
			}
			// end part 1

			return p_user;
		}

		// loads the local stats of a cashier

		static public void StatSync(
			UtilityStore store,
			string g_user,
			ReconcileStat my_stats)
		{
			// Reset first so a user with no matching account reads as zero.
			my_stats.the_balance = 0;

			TableBasic t_account = store.GetTable("CashAccount");

			ArrayList q_list = new ArrayList();
			q_list.Add(
				new QueryItem(t_account,
					"ParentGuid = '" + Quote(g_user) + "'"
					+ " AND IsDeleted = 0"
					+ " AND CurrencyCode = '" + Quote(my_stats.currency_code) + "'"));

			ArrayList t_list = store.Query(q_list);

			// Takes the first live account of the user in the stats currency, the same match Add
			// uses.
			if (t_list.Count > 0) {
				TableBasic v_account = (TableBasic) t_list[0];
				my_stats.the_balance = v_account["Total"].GetDecimal();
			}
		}

		// extracts a set of local stats of a cashier

		// the local stats are default-initialized if not stored

		static public bool StatGet(
			TableBasic t_user,
			ReconcileStat my_stats)
		{
			string the_document = t_user["Stats"].GetString();

			bool the_default
				= StatGet(my_stats,the_document);

			return the_default;
		}

		// the local stats are default-initialized if not stored

		static public bool StatGet(
			ReconcileStat my_stats,
			string Stats)
		{
			// True means the stats kept their constructed values: empty text, malformed XML, a
			// missing element, or a currency mismatch in Pull.
			bool the_default = true;

			if (Stats.Length > 0) {
				// Parse errors are swallowed, so a corrupt Stats value acts like no stored stats.
				try {
					System.Xml.XmlDocument my_document = new System.Xml.XmlDocument();
					my_document.LoadXml(Stats);

					System.Xml.XmlElement e_stats = my_document["Stats"];
					if (e_stats != null) {
						System.Xml.XmlElement e_stat = e_stats["CashierAccount"];

						if (e_stat != null) {
							the_default = my_stats.Pull(e_stat);
						}
					}
				} catch {
				}
			}

			return the_default;
		}

		// stores the local stats of a cashier in the user table

		static public bool StatSet(
			TableBasic t_user,
			ReconcileStat my_stats)
		{
			// Returns true only when the Stats text changed; the caller still has to save the user
			// row.
			bool the_change = false;

			// fetch the present xml document

			System.Xml.XmlDocument my_document = new System.Xml.XmlDocument();
			string the_document = t_user["Stats"].GetString();

			if (the_document.Length > 0) {
				// A Stats value that fails to parse is ignored, and the elements below are created
				// as needed.
				try {
					my_document.LoadXml(the_document);
				} catch {
				}
			}

			// xml node access begin

			System.Xml.XmlElement e_stats = my_document["Stats"];
			if (e_stats == null) {
				e_stats = my_document.CreateElement("Stats");
				my_document.AppendChild(e_stats);
			}

			System.Xml.XmlElement e_stat = e_stats["CashierAccount"];
			if (e_stat == null) {
				e_stat = e_stats.OwnerDocument.CreateElement("CashierAccount");
				e_stats.AppendChild(e_stat);
			}

			// Push overwrites CurrencyCode and Balance but leaves any other attribute on an
			// existing element in place.
			my_stats.Push(e_stat);

			// xml node access end

			// end update if anything changed

			string the_new_document = my_document.OuterXml;

			// The old and new texts are compared ignoring case before the field is written.
			if (string.Compare(the_new_document,the_document,true) != 0) {
				t_user["Stats"].MyData = the_new_document;
				the_change = true;
			}

			return the_change;
		}

		static private string Quote(string value)
		{
			// Doubles each single quote for the SQL literal, and turns null into an empty string.
			return (value == null ? string.Empty : value.Replace("'","''"));
		}
	}

	/// <summary>
	/// Turns a list of cash transaction rows into a packet holding the row count, a running balance
	/// per row and the total.
	/// </summary>
	public class ReconcileStream
	{
		static public Packet Total(ArrayList s_cash_t)
		{
			Packet total = new Packet();

			decimal the_total = 0;
			// Count is the number of rows passed in, including rows whose class adds nothing.
			int tax = s_cash_t.Count;
			total["Count"] = tax;

			for (int i=0; i<tax; i++) {
				TableBasic t_cash_t = (TableBasic) s_cash_t[i];
				long the_class = t_cash_t["Class"].GetInt64();
				decimal the_amount = t_cash_t["Amount"].GetDecimal();

				// Class 0 subtracts unless ClearedState is 3, class 1 adds, and other classes
				// change nothing: class 1 of 100, class 0 of 30 and class 0 of 20 in state 3 give
				// balances 100, 70, 70 and total 70.
				switch (the_class) {
				case 0:
					long the_cleared_state
						= t_cash_t["ClearedState"].GetInt64();
					// disputes are discounted from totals
					if (the_cleared_state != 3) {
						the_total -= the_amount;
					}
					break;
				case 1:
					the_total += the_amount;
					break;
				}

				// Entry i is the running total after row i, so row order shapes these entries but
				// not the final total.
				total["Balance",i] = the_total;
			}

			total["Total"] = the_total;
			return total;
		}
	}
}
