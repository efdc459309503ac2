// The admin utility plug-in of the AgencyWeb example: the agency keeps its products' rate histories as
// the system note "RateBook" (<RateBook><RateProduct Index=..><Rate Date=.. Data=../>...</RateProduct></RateBook>);
// GetRateBook hands that note back (an empty book where none is kept).
using System;
using System.Text;
using Library;
using DataNetUtil;

namespace UtilityAdmin
{
	public class UtilityAdmin : UtilityPlugIn
	{
		public UtilityAdmin()
		{
			VNum = "1.0";
			Comment = "Web example admin";
		}

		public void GetRateBook(UtilityStore store, Packet data, UtilityProgress progress)
		{
			data["RateBook"] = Encoding.UTF8.GetBytes(store.GetSysNotes("RateBook").OuterXml);
		}
	}
}
