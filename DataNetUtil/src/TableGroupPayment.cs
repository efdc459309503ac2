/*
 * Moves one payment record into a Packet and from there into template or lookup-table
 * substitutions. Pull copies the common, method-specific, cleared and receipt fields,
 * PullMemberList and PullCanvas decode the two base64 blobs on their own, and Drop removes every
 * key those three can set. ToTemplate and ToHash read the packet and produce the same $ tokens, so
 * a new field needs changes in Pull, Drop and both outputs. Each TableBasic overload converts with
 * ModuleData.FromTable and forwards.
 */
using System;
using System.Globalization;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// Purpose:    Implement Payment table
	/// </summary>
	public class TableGroupPayment
	{
		public static void Pull(Library.Packet p, Library.TableBasic t)
		{
			TableGroupPayment.Pull(p, DataNetModule.ModuleData.FromTable(t));
		}

		/// <summary>
		/// Each cast unboxes a field, so a stored type other than the cast's throws
		/// InvalidCastException. Which optional keys end up in the packet depends on the method and
		/// the cleared state.
		/// </summary>
		public static void Pull(Library.Packet p, DataNetModule.ModuleData d)
		{
			// Common fields
			p["DateDue"] = (DateTime)d.GetField("DateDue");
				string code = (string)d.GetField("CurrencyCode");
			p["CurrencyCode"] = code;
			// The currency name is looked up from the code, not read from the record.
			p["CurrencyName"] = TextForm.GetCurrencyName(code);
			p["Amount"] = (decimal)d.GetField("Amount");
			p["Payer"] = (string)d.GetField("Payer");

			// Payment method
			long method = (long)d.GetField("Method");
			p["Method"] = method;

			bool includingBank = false;
			bool includingCheck = false;
			bool includingCard = false;
			// The flags choose the extra groups: Cash adds none, Check adds bank and check,
			// Deposit adds bank only, and Card adds card and cardholder. Any other method value
			// also adds none.
			switch (method)
			{
				case (long)PaymentMethod.Cash:
				break;

				case (long)PaymentMethod.Check:
				includingBank = true;
				includingCheck = true;
				break;

				case (long)PaymentMethod.Deposit:
				includingBank = true;
				break;

				case (long)PaymentMethod.Card:
				includingCard = true;
				break;
			}

			// Bank
			if (includingBank)
			{
				p["BankName"] = (string)d.GetField("BankName");
				p["BankRouting"] = (string)d.GetField("BankRouting");
				p["AccountNumber"] = (string)d.GetField("AccountNumber");
			}

			// Check
			if (includingCheck)
			{
				p["CheckNumber"] = (string)d.GetField("CheckNumber");
			}

			// Card
			if (includingCard)
			{
				p["CardType"] = (string)d.GetField("CardType");
				p["CardNumber"] = (string)d.GetField("CardNumber");
				p["CardDateExpire"] = (DateTime)d.GetField("CardDateExpire");
				p["CardName"] = (string)d.GetField("CardName");
				p["CardSecurity"] = (string)d.GetField("CardSecurity");

				// Cardholder
				{
					Packet ph = new Packet();
					// DataCardholder holds Packet markup. It is parsed into a nested packet,
					// stored whole, and also flattened into Holder keys, so callers can read
					// either form.
					ph.MarkupIn((string)d.GetField("DataCardholder"), "Packet");
					p["DataCardholder"] = ph;
					p["HolderNameFirst"] = ph.GetString("NameFirst");
					p["HolderNameMiddle"] = ph.GetString("NameMiddle");
					p["HolderNameLast"] = ph.GetString("NameLast");
					p["HolderName"] = ph.GetString("Name");
					p["HolderAddLine1"] = ph.GetString("AddLine1");
					p["HolderAddLine2"] = ph.GetString("AddLine2");
					p["HolderAddress"] = ph.GetString("Address");
					p["HolderCity"] = ph.GetString("City");
					p["HolderStateCode"] = ph.GetString("StateCode");
					p["HolderStateName"] = ph.GetString("StateName");
					p["HolderCountry"] = ph.GetString("Country");
					p["HolderZip"] = ph.GetString("Zip");
					p["HolderLocale"] = ph.GetString("Locale");
					p["HolderPhone"] = ph.GetString("Phone");
					p["HolderEMail"] = ph.GetString("EMail");
					p["HolderNotifyLetter"] = ph.GetBoolean("NotifyLetter");
					p["HolderNotifyPhone"] = ph.GetBoolean("NotifyPhone");
					p["HolderNotifyEMail"] = ph.GetBoolean("NotifyEMail");
				}
			}

			// Cleared
			{
				long clearedState = (long)d.GetField("ClearedState");
				// None writes no cleared keys and Future writes only the state. Any other state
				// also writes the clearing date, who cleared it, the number and the capture, and
				// the reason is added only for Bounced.
				if (clearedState != (long)PaymentCleared.None)
				{
					p["ClearedState"] = clearedState;
					if (clearedState != (long)PaymentCleared.Future)
					{
						p["DateCleared"] = (DateTime)d.GetField("DateCleared");
						p["ClearedBy"] = (string)d.GetField("ClearedBy");
						p["ClearedNumber"] = (string)d.GetField("ClearedNumber");
						if (clearedState == (long)PaymentCleared.Bounced)
							p["ClearedReason"] = (string)d.GetField("ClearedReason");
						p["ClearedCapture"] = (string)d.GetField("ClearedCapture");
					}
				}
			}

			// Receipt
			p["DateReceived"] = (DateTime)d.GetField("DateReceived");
			p["ReceivedAt"] = (string)d.GetField("ReceivedAt");
			p["CashierTable"] = (string)d.GetField("CashierTable");
			p["CashierGuid"] = (string)d.GetField("CashierGuid");
			p["CashierName"] = (string)d.GetField("CashierName");
		}

		/// <summary>
		/// Kept separate from Pull, so Pull by itself never loads the member list.
		/// </summary>
		public static void PullMemberList(Library.Packet p, Library.TableBasic t)
		{
			TableGroupPayment.PullMemberList(p, DataNetModule.ModuleData.FromTable(t));
		}

		public static void PullMemberList(Library.Packet p, DataNetModule.ModuleData d)
		{
			// Member list
			string b64 = (string)d.GetField("MemberList");
			// An empty field leaves MemberList unset, and text that is not valid base64 makes
			// FromBase64String throw FormatException.
			if (b64.Length > 0)
			{
				byte[] memberListData = Convert.FromBase64String(b64);
				p["MemberList"] = memberListData;
			}
		}

		public static void PullCanvas(Library.Packet p, Library.TableBasic t)
		{
			TableGroupPayment.PullCanvas(p, DataNetModule.ModuleData.FromTable(t));
		}

		public static void PullCanvas(Library.Packet p, DataNetModule.ModuleData d)
		{
			string b64 = (string)d.GetField("TheCanvas");
			// Same rule as the member list: an empty field means no TheCanvas key, and invalid
			// base64 throws.
			if (b64.Length > 0)
			{
				byte[] canvasData = Convert.FromBase64String(b64);
				p["TheCanvas"] = canvasData;
			}
		}

		/// <summary>
		/// Removes every key that Pull, PullMemberList and PullCanvas can set; a key added to any
		/// of them needs a matching DropValue here.
		/// </summary>
		public static void Drop(Library.Packet p)
		{
			/* Drop common fields */
			p.DropValue("DateDue");
			p.DropValue("CurrencyCode");
			p.DropValue("CurrencyName");
			p.DropValue("Amount");
			p.DropValue("Payer");
			p.DropValue("Method");

			/* Drop bank */
			p.DropValue("BankName");
			p.DropValue("BankRouting");
			p.DropValue("AccountNumber");

			/* Drop check */
			p.DropValue("CheckNumber");

			/* Drop card */
			p.DropValue("CardType");
			p.DropValue("CardNumber");
			p.DropValue("CardDateExpire");
			p.DropValue("CardName");
			p.DropValue("CardSecurity");
			p.DropValue("DataCardholder");
			p.DropValue("HolderNameFirst");
			p.DropValue("HolderNameMiddle");
			p.DropValue("HolderNameLast");
			p.DropValue("HolderName");
			p.DropValue("HolderAddLine1");
			p.DropValue("HolderAddLine2");
			p.DropValue("HolderAddress");
			p.DropValue("HolderCity");
			p.DropValue("HolderStateCode");
			p.DropValue("HolderStateName");
			p.DropValue("HolderCountry");
			p.DropValue("HolderZip");
			p.DropValue("HolderLocale");
			p.DropValue("HolderPhone");
			p.DropValue("HolderEMail");
			p.DropValue("HolderNotifyLetter");
			p.DropValue("HolderNotifyPhone");
			p.DropValue("HolderNotifyEMail");

			/* Drop receipt */
			p.DropValue("ClearedState");
			p.DropValue("DateCleared");
			p.DropValue("ClearedBy");
			p.DropValue("ClearedNumber");
			p.DropValue("ClearedReason");
			p.DropValue("ClearedCapture");
			p.DropValue("DateReceived");
			p.DropValue("ReceivedAt");
			p.DropValue("CashierTable");
			p.DropValue("CashierGuid");
			p.DropValue("CashierName");

			/* Drop blobs */
			p.DropValue("MemberList");
			p.DropValue("TheCanvas");
		}

		// Template substitutions
		public static void ToTemplate(Template layout, Packet p)
		{
			// Common fields
			layout.SubToken("$DateDue", p.GetDateTime("DateDue").ToString("d"));
			string amountCode = p.GetString("CurrencyCode");
			string amountName = p.GetString("CurrencyName");
			layout.SubToken("$AmountCode", amountCode);
			layout.SubToken("$AmountName", amountName);
			// The amount is formatted by TextForm.SetDollar using the NumberFormatInfo looked up
			// for the packet's currency code.
			NumberFormatInfo ni = TextForm.GetCurrencyInfo(amountCode);
			layout.SubToken("$Amount", TextForm.SetDollar(p.GetDecimal("Amount"), 2, ni));
			layout.SubToken("$Payer", p.GetString("Payer"));

			// Bank
			layout.SubToken("$BankName", p.GetString("BankName"));
			// Bank, check and card tokens are substituted for every payment method, not only for
			// the method Pull filled them for.
			layout.SubToken("$BankRouting", p.GetString("BankRouting"));
			layout.SubToken("$AccountNumber", p.GetString("AccountNumber"));

			// Check
			layout.SubToken("$CheckNumber", p.GetString("CheckNumber"));

			// Card
			string ct = p.GetString("CardType");
			// Card type and number go through CreditCardNumber for display instead of being
			// inserted as stored.
			string typeName = CreditCardNumber.GetTypeName(ct);
			layout.SubToken("$CardType", typeName);
			string cn = p.GetString("CardNumber");
			layout.SubToken("$CardNumber", CreditCardNumber.Display(cn, ct));
			string cardDate = string.Empty;
			// The expiry token is empty unless the packet holds CardDateExpire, which Pull sets
			// only for card payments.
			if (p.TestValue("CardDateExpire"))
				cardDate = CreditCardDate.ToString(p.GetDateTime("CardDateExpire"));
			layout.SubToken("$CardDate", cardDate);
			string holderName = p.GetString("CardName");
			layout.SubToken("$CardName", holderName);
			string cs = p.GetString("CardSecurity");
			layout.SubToken("$CardSecurity", CreditCardSecurity.Display(cs));
			
			// Cardholder
			{
				// Cardholder tokens come from the nested DataCardholder packet, not from the
				// flattened Holder keys. Name tokens are always substituted, while address, lines,
				// locale, phone and e-mail are substituted only when non-empty.
				Packet ph = p.GetPacket("DataCardholder");
				layout.SubToken("$HolderNameFirst", ph.GetString("NameFirst"));
				layout.SubToken("$HolderNameMiddle", ph.GetString("NameMiddle"));
				layout.SubToken("$HolderNameLast", ph.GetString("NameLast"));
				layout.SubToken("$HolderName", ph.GetString("Name"));
				string address = ph.GetString("Address");
				string addLine1 = ph.GetString("AddLine1");
				string addLine2 = ph.GetString("AddLine2");
				string locale = ph.GetString("Locale");
				if (address.Length > 0)
					layout.SubToken("$HolderAddress", address);
				if (addLine1.Length > 0)
					layout.SubToken("$HolderAddLine1", addLine1);
				if (addLine2.Length > 0)
					layout.SubToken("$HolderAddLine2", addLine2);
				if (locale.Length > 0)
					layout.SubToken("$HolderLocale", locale);
				string phone = ph.GetString("Phone");
				if (phone.Length > 0)
					layout.SubToken("$HolderPhone", phone);
				string eMail = ph.GetString("EMail");
				if (eMail.Length > 0)
					layout.SubToken("$HolderEMail", eMail);
			}

			// Cleared
			{
				long clearedState = p.GetInt64("ClearedState");
				// Only the Cleared and Bounced states fill the cleared tokens, and ClearedBy and
				// ClearedCapture are never substituted.
				if (clearedState == (long)PaymentCleared.Cleared ||
					clearedState == (long)PaymentCleared.Bounced)
				{
					layout.SubToken("$DateCleared", p.GetDateTime("DateCleared").ToString("d"));
					layout.SubToken("$ClearedNumber", p.GetString("ClearedNumber"));
					layout.SubToken("$ClearedReason", p.GetString("ClearedReason"));
				}
			}

			// Receipt
			layout.SubToken("$DateReceived", p.GetDateTime("DateReceived").ToString("d"));
			// The $CashierBranch token takes the ReceivedAt value, and CashierTable and
			// CashierGuid are not output.
			layout.SubToken("$CashierBranch", p.GetString("ReceivedAt"));
			layout.SubToken("$CashierName", p.GetString("CashierName"));
		}

		// Hash substitutions
		public static void ToHash(System.Collections.SortedList h, Packet p)
		{
			// Common fields
			h["$DateDue"] = p.GetDateTime("DateDue").ToString("d");
			// ToHash matches ToTemplate key for key but stores each value in h under the token
			// name instead of substituting it, so the two must be changed together.
			string amountCode = p.GetString("CurrencyCode");
			string amountName = p.GetString("CurrencyName");
			h["$AmountCode"] = amountCode;
			h["$AmountName"] = amountName;
			NumberFormatInfo ni = TextForm.GetCurrencyInfo(amountCode);
			h["$Amount"] = TextForm.SetDollar(p.GetDecimal("Amount"), 2, ni);
			h["$Payer"] = p.GetString("Payer");

			// Bank
			h["$BankName"] = p.GetString("BankName");
			h["$BankRouting"] = p.GetString("BankRouting");
			h["$AccountNumber"] = p.GetString("AccountNumber");

			// Check
			h["$CheckNumber"] = p.GetString("CheckNumber");

			// Card
			string ct = p.GetString("CardType");
			string typeName = CreditCardNumber.GetTypeName(ct);
			h["$CardType"] = typeName;
			string cn = p.GetString("CardNumber");
			h["$CardNumber"] = CreditCardNumber.Display(cn, ct);
			string cardDate = string.Empty;
			// As in ToTemplate, $CardDate is always present in h but is empty when there is no
			// expiry date.
			if (p.TestValue("CardDateExpire"))
				cardDate = CreditCardDate.ToString(p.GetDateTime("CardDateExpire"));
			h["$CardDate"] = cardDate;
			h["$CardName"] = p.GetString("CardName");
			string cs = p.GetString("CardSecurity");
			h["$CardSecurity"] = CreditCardSecurity.Display(cs);

			// Cardholder
			{
				Packet ph = p.GetPacket("DataCardholder");
				h["$HolderNameFirst"] = ph.GetString("NameFirst");
				h["$HolderNameMiddle"] = ph.GetString("NameMiddle");
				h["$HolderNameLast"] = ph.GetString("NameLast");
				h["$HolderName"] = ph.GetString("Name");
				string address = ph.GetString("Address");
				string addLine1 = ph.GetString("AddLine1");
				string addLine2 = ph.GetString("AddLine2");
				string locale = ph.GetString("Locale");
				// Holder address, line, locale, phone and e-mail keys are added only when
				// non-empty, so they may be missing from h while the name keys are always there.
				if (address.Length > 0)
					h["$HolderAddress"] = address;
				if (addLine1.Length > 0)
					h["$HolderAddLine1"] = addLine1;
				if (addLine2.Length > 0)
					h["$HolderAddLine2"] = addLine2;
				if (locale.Length > 0)
					h["$HolderLocale"] = locale;
				string phone = ph.GetString("Phone");
				if (phone.Length > 0)
					h["$HolderPhone"] = phone;
				string eMail = ph.GetString("EMail");
				if (eMail.Length > 0)
					h["$HolderEMail"] = eMail;
			}

			// Cleared
			{
				long clearedState = p.GetInt64("ClearedState");
				// For any other cleared state, the $DateCleared, $ClearedNumber and $ClearedReason
				// keys are not added at all.
				if (clearedState == (long)PaymentCleared.Cleared ||
					clearedState == (long)PaymentCleared.Bounced)
				{
					h["$DateCleared"] = p.GetDateTime("DateCleared").ToString("d");
					h["$ClearedNumber"] = p.GetString("ClearedNumber");
					h["$ClearedReason"] = p.GetString("ClearedReason");
				}
			}

			// Receipt
			h["$DateReceived"] = p.GetDateTime("DateReceived").ToString("d");
			// ReceivedAt is stored under $CashierBranch, matching the template token.
			h["$CashierBranch"] = p.GetString("ReceivedAt");
			h["$CashierName"] = p.GetString("CashierName");
		}
	}
}
