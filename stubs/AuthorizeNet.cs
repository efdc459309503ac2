// Stand-in for the Authorize.Net card-payment gateway, which can't be reached here. It answers every
// capture as a declined card would: nothing is charged and the capture fails with the gateway's
// decline message.
using System;
using Library;

namespace DataNetUtil
{
	public class AuthorizeNet
	{
		public static void Capture(InitFile init, string signature, string c_code, Packet data_payment)
		{
			data_payment["ClearedState"] = (long)PaymentCleared.Bounced;
			data_payment["ClearedReason"] = "This transaction has been declined.";
			throw new Exception("Credit Card Capture {AuthorizeNet: This transaction has been declined.}");
		}
	}
}
