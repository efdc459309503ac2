// The contract-type plug-in that the AgencyWeb example's contract names (Type "WebContract"): a
// contract valued in dollars (Class 1) that takes credits into one account and prints a receipt; it
// bills a premium each month from the date paid to, and a fee on the first month of a reinstatement.
using System;
using Library;

namespace WebContract
{
	public class WebContract : DataNetUtil.ContractPlugIn
	{
		const decimal Premium = 50m, FeeReinstate = 25m;

		public WebContract()
		{
			VNum = "1.0";
			Comment = "Web example contract";
		}

		public void ReportInfoCurrent(Packet data)
		{
			data["ReportStatus"] = data.GetBoolean("IsClosed") ? "Closed" : "Open";
		}

		// the credit as a TransItem record of the payment
		public void NewTransCredit(Packet data)
		{
			data["ImportMarkup"] = "<TransItem.TelnoVio>"
				+ "<DateTrans Data=\"" + MyConvert.ToString(DateTime.Today) + "\"/>"
				+ "<Net Data=\"" + MyConvert.ToString(data.GetDecimal("Net")) + "\"/>"
				+ "<Amount Data=\"" + MyConvert.ToString(data.GetDecimal("Amount")) + "\"/>"
				+ "<CurrencyCode Data=\"" + data.GetString("CurrencyCode") + "\"/>"
				+ "<Method Data=\"" + data.GetInt64("Method") + "\"/>"
				+ "</TransItem.TelnoVio>";
		}

		public void DoBucket(Packet data, string account_type)
		{
			data["DoBucket"] = false;
		}

		public void NewAccount(Packet data, string account_type)
		{
			data["ImportMarkup"] = "<Account.TelnoVio><Type Data=\"" + account_type + "\"/><DateOpened Data=\"" + MyConvert.ToString(DateTime.Today) + "\"/></Account.TelnoVio>";
		}

		// a lapsed contract may come back unless a reinstatement waits for review
		public void CanReinstate(Packet data)
		{
			data["CanReinstate"] = !data.GetBoolean("PendingReinstate");
		}

		public void CanAutoReinstate(Packet data)
		{
			data["CanAutoReinstate"] = true;
		}

		// reinstated at once: no review record
		public void NewReinstate(Packet data)
		{
			data["ImportMarkup"] = string.Empty;
		}

		// the premium of the month billed from DateBillTo
		public void Calculate(Packet data)
		{
			data["Premium"] = Premium;
		}

		// the month's bill, with the fee when it is the first month of a reinstatement
		public void NewTransDebit(Packet data)
		{
			DateTime from = data.GetDateTime("DateBillTo");
			data["ImportMarkup"] = Trans(from, from.AddMonths(1), data.GetDecimal("Premium") + (data.GetBoolean("Reinstate") ? FeeReinstate : 0m));
		}

		// the reinstatement statement: every month billed from the date paid to up to DateBillTo, and the fee
		public void NewTransReinstate(Packet data)
		{
			DateTime from = data.GetDateTime("DatePaidTo"), to = data.GetDateTime("DateBillTo");
			decimal net = FeeReinstate;
			for (DateTime d = from; d < to; d = d.AddMonths(1))
				net += Premium;
			data["ImportMarkup"] = Trans(from, to, net);
		}

		string Trans(DateTime from, DateTime to, decimal net)
		{
			return "<TransItem.TelnoVio><DateTrans Data=\"" + MyConvert.ToString(from) + "\"/><Net Data=\"" + MyConvert.ToString(net)
				+ "\"/><PeriodDateTo Data=\"" + MyConvert.ToString(to) + "\"/></TransItem.TelnoVio>";
		}

		public void PrintDebit(Packet data)
		{
			Canvas c = (Canvas)data["TheCanvas"];
			c.PutText("Statement " + data.GetString("TransNumber") + ": " + data.GetDecimal("Net").ToString("C"));
		}

		// the receipt of the credit on the canvas that the caller gives
		public void PrintCredit(Packet data)
		{
			Canvas c = (Canvas)data["TheCanvas"];
			c.PutText("Receipt " + data.GetString("TransNumber") + ": " + data.GetDecimal("Net").ToString("C"));
		}
	}
}
