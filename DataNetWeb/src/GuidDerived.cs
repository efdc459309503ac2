/*
 * Extends GuidPerson with more linked record ids: GuidProduct adds illustration and application
 * ids, and GuidAdmin adds contract and transaction ids on top of those. Each level's ChainLink
 * claims its own table names without regard to case and hands any other name to its base, so a
 * lookup walks GuidAdmin, then GuidProduct, then GuidPerson. XmlPull and XmlPush run the base
 * first and then read or append their own child elements, each holding its id in a Data attribute,
 * so one root element carries the fields of every level.
 */
using System.Xml;

namespace DataNetWeb {
/// <summary>GuidProduct extends GuidPerson.</summary>
public class GuidProduct : GuidPerson {
	/// <summary>
	/// Set from an "Illustration" chain link or XML element, and empty until then.
	/// </summary>
	public string id_ill;
	public string id_app;
	//============================================================ GuidProduct
	public GuidProduct() {
		id_ill = string.Empty;
		id_app = string.Empty;
	}
	//============================================ Base Class Override methods
	protected override bool ChainLink(string the_table, string the_guid) {
		// Stays false for the two tables this level handles, so only names passed on to the base
		// can return true.
		bool MyFind = false;
		if(string.Compare(the_table, "Application", true) == 0) {
			id_app = the_guid;
		}
		else if(string.Compare(the_table, "Illustration", true) == 0) {
			id_ill = the_guid;
		}
		else {
			MyFind = base.ChainLink(the_table, the_guid);
		}
		return MyFind;
	}
	//============================================ XML methods
	protected override void XmlPull(XmlElement e_root) {
		// If an element or its Data attribute is missing, the field keeps its current value, which
		// is empty after construction.
		base.XmlPull(e_root);
		XmlElement e_il = e_root["Illustration"];
		if(e_il != null) {
			if(e_il.HasAttribute("Data")) {
				id_ill = e_il.GetAttribute("Data");
			}
		}
		XmlElement e_app = e_root["Application"];
		if(e_app != null) {
			if(e_app.HasAttribute("Data")) {
				id_app = e_app.GetAttribute("Data");
			}
		}
	}
	protected override void XmlPush(XmlElement e_root) {
		// The base appends its children first, so this level's elements follow them. Both elements
		// are written even when the ids are empty.
		base.XmlPush(e_root);
		XmlElement e_il = e_root.OwnerDocument.CreateElement("Illustration");
		e_il.SetAttribute("Data", id_ill);
		XmlElement e_app = e_root.OwnerDocument.CreateElement("Application");
		e_app.SetAttribute("Data", id_app);
		e_root.AppendChild(e_il);
		e_root.AppendChild(e_app);
	}
}//class
//********************************************************* GuidAdmin
/// <summary>GuidAdmin extends GuidProduct.</summary>
public class GuidAdmin : GuidProduct {
	public string id_contract;
	public string id_trans;
	//============================================================ GuidAdmin
	public GuidAdmin() {
		id_contract = string.Empty;
		id_trans = string.Empty;
	}
	//============================================ Base Class Override methods
	protected override bool ChainLink(string the_table, string the_guid) {
		bool MyFind = false;
		// The table name here is "TransItem", but the XML element that carries the same id is
		// named "Transaction" in both XmlPull and XmlPush.
		if(string.Compare(the_table, "TransItem", true) == 0) {
			id_trans = the_guid;
		}
		else if(string.Compare(the_table, "Contract", true) == 0) {
			id_contract = the_guid;
		}
		else {
			MyFind = base.ChainLink(the_table, the_guid);
		}
		return MyFind;
	}
	//============================================ XML methods
	protected override void XmlPull(XmlElement e_root) {
		base.XmlPull(e_root);
		XmlElement e_con = e_root["Contract"];
		if(e_con != null) {
			if(e_con.HasAttribute("Data")) {
				id_contract = e_con.GetAttribute("Data");
			}
		}
		XmlElement e_tran = e_root["Transaction"];
		if(e_tran != null) {
			if(e_tran.HasAttribute("Data")) {
				id_trans = e_tran.GetAttribute("Data");
			}
		}
	}
	protected override void XmlPush(XmlElement e_root) {
		base.XmlPush(e_root);
		XmlElement e_con = e_root.OwnerDocument.CreateElement("Contract");
		e_con.SetAttribute("Data", id_contract);
		XmlElement e_tran = e_root.OwnerDocument.CreateElement("Transaction");
		e_tran.SetAttribute("Data", id_trans);
		e_root.AppendChild(e_con);
		e_root.AppendChild(e_tran);
	}
}//class
}//namespace
