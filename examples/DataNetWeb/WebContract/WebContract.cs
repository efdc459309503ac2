// The contract-type plug-in that the AgencyWeb example's contract names (Type "WebContract"): a
// contract valued in dollars (Class 1) that takes credits into one account and prints a receipt.
using System;
using Library;

namespace WebContract
{
	public class WebContract : DataNetUtil.ContractPlugIn
	{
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

		// the receipt of the credit on the canvas that the caller gives
		public void PrintCredit(Packet data)
		{
			Canvas c = (Canvas)data["TheCanvas"];
			c.PutText("Receipt " + data.GetString("TransNumber") + ": " + data.GetDecimal("Net").ToString("C"));
		}
	}
}
