// The group utility plug-in of the AgencyWeb example: the example's contracts belong to no group,
// so a contract's member link list is empty.
using System;
using System.Text;
using Library;
using DataNetUtil;

namespace UtilityGroup
{
	public class UtilityGroup : UtilityPlugIn
	{
		public UtilityGroup()
		{
			VNum = "1.0";
			Comment = "Web example groups";
		}

		public void GetMemberLinkList(UtilityStore store, Packet data, UtilityProgress progress)
		{
			data["LinkList"] = Encoding.UTF8.GetBytes(new LinkList().MarkupOut());
		}
	}
}
