// Stands in for a contract-type plug-in of the agency system (one per product; none ships in this
// repository): what a product's plug-in reports of a contract from its application's FormData
// (client, benefit, premium) and the fee it charges on a payment.
using System;
using Library;
using DataNetCommon;

namespace ContractSample
{
	public class ContractSample : DataNetUtil.ContractPlugIn
	{
		public ContractSample()
		{
			VNum = "1.0";
			Comment = "Contract sample";
		}

		public void ReportInfoCurrent(Packet data)
		{
			Packet form = new Packet();
			form.MarkupIn(data.GetString("FormData"), "Packet");
			data["ReportClientName"] = form.GetString("ClientName");
			data["ReportClientSex"] = form.GetInt32("ClientSex");
			data["ReportClientDOB"] = form.GetDateTime("ClientDOB");
			data["ReportBenefitAmount"] = form.GetDecimal("BenefitAmount");
			data["ReportPremiumMode"] = form.GetInt32("PremiumMode");
			data["ReportPremiumAmount"] = form.GetDecimal("PremiumAmount");
		}

		public void GetPayFee(Packet data, string payer)
		{
			PayFee fee = new PayFee();
			fee.Fixed = 1.50m;
			fee.Percent = 2m;
			data["PayFee"] = fee;
		}
	}
}
