/*
 * Holds company, license and certification records and their XML form. CompanyList and LicenseList
 * parse a root element of child items and add them one by one. They re-sort the whole list by item
 * name after every Add or SetAt, returning where the touched item ended up, and MarkupOut writes
 * items back in that order. Find looks items up by code, ignoring case. CertifyItem reads and
 * writes its own attributes and orders itself by completion date, with no list of its own.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Library;
using DataNetModule;

namespace DataNetUtil
{
	/// <summary>
	/// One company as stored in a CompanyItem element; every field starts empty, so MarkupOut never
	/// writes a null.
	/// </summary>
	public class CompanyItem
	{
		public string code;
		public string name;
		public string number;

		public CompanyItem()
		{
			code                                    = "";
			name                                    = "";
			number                                  = "";
		}
		
		/// <summary>
		/// Only attributes that are present change a field; missing ones keep their current values.
		/// </summary>
		public void MarkupIn(System.Xml.XmlElement e)
		{
			if (e.HasAttribute("Code")) {
				code                                    = e.GetAttribute("Code");
			}
			
			if (e.HasAttribute("Name")) {
				name                                    = e.GetAttribute("Name");
			}
			
			if (e.HasAttribute("Number")) {
				number                                  =e.GetAttribute("Number");
			}
		}
		
		/// <summary>
		/// Each value passes through MyXMLEscape.Out before going between double quotes, and all
		/// three attributes are written even when empty.
		/// </summary>
		public string MarkupOut()
		{
			string markup = string.Empty;

			markup                                  += "<CompanyItem";
			
			markup                                  += " Code=\""
				                                     + MyXMLEscape.Out(code)
				                                     + "\"";

			markup                                  += " Name=\""
				                                     + MyXMLEscape.Out(name)
				                                     + "\"";
			
			markup                                  += " Number=\""
				                                     + MyXMLEscape.Out(number)
				                                     + "\"";
			
			markup                                  += " />";
			
			return markup;
		}
		
		/// <summary>
		/// Orders by name with the culture-aware, case-sensitive String.Compare; the code plays no
		/// part.
		/// </summary>
		public int Compare(CompanyItem that)
		{
			return string.Compare(this.name, that.name);
		}
	}
	
	public class CompanyList
	{
		/// <summary>
		/// Kept in name order by Sort after every Add and SetAt.
		/// </summary>
		public ArrayList            list;
		
		public CompanyList()
		{
			list = new ArrayList();
		}
		
		public CompanyList(string t)
		{
			list = new ArrayList();
			MarkupIn(t);
		}
		
		public int Count
		{
			get {
				return list.Count;
			}
		}
		
		public void Clear()
		{
			list.Clear();
		}
		
		public int Add(CompanyItem item)
		{
			// ArrayList.Add returns the append position, and Sort turns it into the item's
			// position after sorting.
			int indicator = list.Add(item);
			
			// -----
			
			indicator = Sort(indicator);
			
			return indicator;
		}
		
		public CompanyItem GetAt(int i)
		{
			CompanyItem item = (CompanyItem) list[i];
			
			// -----
			
			return item;
		}
		
		public int SetAt(int i, CompanyItem item)
		{
			// Replacing an item can change its name, so the list is re-sorted and the item's new
			// index returned.
			list[i]                                 = item;
			
			// -----
			
			i                                       = Sort(i);
			
			return i;
		}
		
		/// <summary>
		/// Returns the first item whose code matches ignoring case, or null when none does.
		/// </summary>
		public CompanyItem Find(string code)
		{
			CompanyItem item = null;
			
			// -----
			
			int count = list.Count;
			
			for (int i = 0; i < count; i++) {
				CompanyItem this_item = (CompanyItem) list[i];
				
				if (string.Compare(code, this_item.code, true) == 0) {
					item                            = this_item;
					
					break;
				}
			}
			
			return item;
		}

		public void MarkupIn(string t)
		{
			// Empty text leaves the list as it was; parsed items are appended to what
			// is already there, not replacing it.
			if (t.Length > 0) {
				try {
					System.Xml.XmlDocument m = new System.Xml.XmlDocument();
					m.LoadXml(t);

					MarkupIn(m);
				} catch {
					throw;
				}
			}
		}

		public void MarkupIn(System.Xml.XmlDocument d)
		{
			System.Xml.XmlElement e = d.DocumentElement;
			// The root must be CompanyList and each child CompanyItem, both ignoring case; text,
			// comments and other elements are skipped.
			if (e != null
				&& (string.Compare(e.Name, "CompanyList", true) == 0)) {
				for (int i=0; i<e.ChildNodes.Count; i++) {
					if ((e.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
						&&(string.Compare(e.ChildNodes[i].Name, "CompanyItem", true) == 0)) {
						System.Xml.XmlElement e_item = (System.Xml.XmlElement) e.ChildNodes[i];
						CompanyItem item = new CompanyItem();
						item.MarkupIn(e_item);
						// Going through Add keeps the list sorted while it loads.
						Add(item);
					}
				}
			}
		}
		
		public string MarkupOut()
		{
			string markup = string.Empty;

			markup                                  += "<CompanyList>\r\n";
			
			// Writes one tab-indented item per line between the list tags, in sorted order, before
			// MyXMLText.Collapse is applied.
			for (int count=list.Count, i=0; i<count; i++) {
				CompanyItem item = (CompanyItem) list[i];
				markup                              += "\t" + item.MarkupOut() + "\r\n";
			}
			
			markup                                  += "</CompanyList>\r\n";

			markup                                   = MyXMLText.Collapse(markup);

			return markup;
		}
		
		/// <summary>
		/// A full bubble sort by Compare that tracks index i through each swap. Adding A to [B, C]
		/// appends at 2; swapping C and A moves i to 1, swapping B and A moves it to 0, and 0 is
		/// returned.
		/// </summary>
		private int Sort(int i)
		{
			// -----
			
			for (int x=list.Count-1; x>0; x--) {
				for (int y=0; y<x; y++) {
					CompanyItem a                       = (CompanyItem) list[y];
					CompanyItem b                       = (CompanyItem) list[y+1];
					
					if (a.Compare(b) > 0) {
						list[y]                         = b;
						list[y+1]                       = a;
						
						// The item at i moves with every swap that touches it: up when it was the
						// left one, down when it was the right one.
						if (i == y)                     i += 1;
						else if (i == (y+1))            i -= 1;
					}
				}
			}
			
			return i;
		}
	}

	/// <summary>
	/// A license with the same code, name and number attributes as CompanyItem, plus issue and
	/// expiry dates.
	/// </summary>
	public class LicenseItem
	{
		public string code;
		public string name;
		public string number;
		public DateTime d_issue;
		public DateTime d_expire;
		
		public LicenseItem()
		{
			code                                    = "";
			name                                    = "";
			number                                  = "";
			// Dates start at zero ticks, the same as DateTime.MinValue, and are written out as
			// such when never set.
			d_issue                                 = new DateTime(0);
			d_expire                                = new DateTime(0);
		}
		
		public void MarkupIn(System.Xml.XmlElement e)
		{
			if (e.HasAttribute("Code")) {
				code                                    = e.GetAttribute("Code");
			}
			
			if (e.HasAttribute("Name")) {
				name                                    = e.GetAttribute("Name");
			}
			
			if (e.HasAttribute("Number")) {
				number                                  =e.GetAttribute("Number");
			}
			
			if (e.HasAttribute("DateIssue")) {
				d_issue                                 = (DateTime) MyConvert.ToDateTime(e.GetAttribute("DateIssue"));
			}
			
			if (e.HasAttribute("DateExpire")) {
				d_expire                                = (DateTime) MyConvert.ToDateTime(e.GetAttribute("DateExpire"));
			}
		}
		
		public string MarkupOut()
		{
			string markup = string.Empty;

			markup                                  += "<LicenseItem";
			
			markup                                  += " Code=\""
				                                     + MyXMLEscape.Out(code)
				                                     + "\"";

			markup                                  += " Name=\""
				                                     + MyXMLEscape.Out(name)
				                                     + "\"";
			
			markup                                  += " Number=\""
				                                     + MyXMLEscape.Out(number)
				                                     + "\"";
			
			markup                                  += " DateIssue=\""
				                                     + MyConvert.ToString(d_issue)
				                                     + "\"";
			
			markup                                  += " DateExpire=\""
				                                     + MyConvert.ToString(d_expire)
				                                     + "\"";
			
			markup                                  += " />";
			
			return markup;
		}
		
		public int Compare(LicenseItem that)
		{
			return string.Compare(this.name, that.name);
		}
	}
	
	/// <summary>
	/// Same loading, sorting and lookup rules as CompanyList, applied to LicenseItem elements under
	/// a LicenseList root.
	/// </summary>
	public class LicenseList
	{
		public ArrayList            list;
		
		public LicenseList()
		{
			list = new ArrayList();
		}
		
		public LicenseList(string t)
		{
			list = new ArrayList();
			MarkupIn(t);
		}
		
		public int Count
		{
			get {
				return list.Count;
			}
		}
		
		public void Clear()
		{
			list.Clear();
		}
		
		public int Add(LicenseItem item)
		{
			// As in CompanyList.Add, the append position is mapped to the item's sorted position.
			int indicator = list.Add(item);
			
			// -----
			
			indicator = Sort(indicator);
			
			return indicator;
		}
		
		public LicenseItem GetAt(int i)
		{
			LicenseItem item = (LicenseItem) list[i];
			
			// -----
			
			return item;
		}
		
		public int SetAt(int i, LicenseItem item)
		{
			list[i]                                 = item;
			
			// -----
			
			i                                       = Sort(i);
			
			return i;
		}
		
		public LicenseItem Find(string code)
		{
			LicenseItem item = null;
			
			// -----
			
			int count = list.Count;
			
			for (int i = 0; i < count; i++) {
				LicenseItem this_item = (LicenseItem) list[i];
				
				if (string.Compare(code, this_item.code, true) == 0) {
					item                            = this_item;
					
					break;
				}
			}
			
			return item;
		}

		public void MarkupIn(string t)
		{
			if (t.Length > 0) {
				try {
					System.Xml.XmlDocument m = new System.Xml.XmlDocument();
					m.LoadXml(t);

					MarkupIn(m);
				} catch {
					throw;
				}
			}
		}

		public void MarkupIn(System.Xml.XmlDocument d)
		{
			// Root and child names are matched ignoring case; anything else is skipped.
			System.Xml.XmlElement e = d.DocumentElement;
			if (e != null
				&& (string.Compare(e.Name, "LicenseList", true) == 0)) {
				for (int i=0; i<e.ChildNodes.Count; i++) {
					if ((e.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
						&&(string.Compare(e.ChildNodes[i].Name, "LicenseItem", true) == 0)) {
						System.Xml.XmlElement e_item = (System.Xml.XmlElement) e.ChildNodes[i];
						LicenseItem item = new LicenseItem();
						item.MarkupIn(e_item);
						Add(item);
					}
				}
			}
		}
		
		public string MarkupOut()
		{
			string markup = string.Empty;

			markup                                  += "<LicenseList>\r\n";
			
			for (int count=list.Count, i=0; i<count; i++) {
				LicenseItem item = (LicenseItem) list[i];
				markup                              += "\t" + item.MarkupOut() + "\r\n";
			}
			
			markup                                  += "</LicenseList>\r\n";

			markup                                   = MyXMLText.Collapse(markup);

			return markup;
		}
		
		/// <summary>
		/// Same index-tracking bubble sort as CompanyList.Sort, ordering by LicenseItem.Compare.
		/// </summary>
		private int Sort(int i)
		{
			// -----
			
			for (int x=list.Count-1; x>0; x--) {
				for (int y=0; y<x; y++) {
					LicenseItem a                       = (LicenseItem) list[y];
					LicenseItem b                       = (LicenseItem) list[y+1];
					
					if (a.Compare(b) > 0) {
						list[y]                         = b;
						list[y+1]                       = a;
						
						if (i == y)                     i += 1;
						else if (i == (y+1))            i -= 1;
					}
				}
			}
			
			return i;
		}
	}

	/// <summary>
	/// A completed course as stored in a CertifyItem element; hours are a float read and written
	/// with MyConvert.
	/// </summary>
	public class CertifyItem
	{
		public string organization;
		public string c_number;
		public string c_name;
		public string c_text;
		public float c_hours;
		public DateTime d_complete;
		public DateTime d_expire;
		
		public CertifyItem()
		{
			organization                            = "";
			c_number                                = "";
			c_name                                  = "";
			c_text                                  = "";
			c_hours                                 = 0;
			d_complete                              = new DateTime(0);
			d_expire                                = new DateTime(0);
		}
		
		/// <summary>
		/// As with the other items, only attributes that are present replace the defaults.
		/// </summary>
		public void MarkupIn(System.Xml.XmlElement e)
		{
			if (e.HasAttribute("Organization")) {
				organization                            = e.GetAttribute("Organization");
			}
			
			if (e.HasAttribute("CourseNumber")) {
				c_number                                = e.GetAttribute("CourseNumber");
			}
			
			if (e.HasAttribute("CourseName")) {
				c_name                                  = e.GetAttribute("CourseName");
			}
			
			if (e.HasAttribute("CourseText")) {
				c_text                                  = e.GetAttribute("CourseText");
			}
			
			if (e.HasAttribute("CourseHours")) {
				c_hours                                 = MyConvert.ToSingle(e.GetAttribute("CourseHours"));
			}
			
			if (e.HasAttribute("DateComplete")) {
				d_complete                              = (DateTime) MyConvert.ToDateTime(e.GetAttribute("DateComplete"));
			}
			
			if (e.HasAttribute("DateExpire")) {
				d_expire                                = (DateTime) MyConvert.ToDateTime(e.GetAttribute("DateExpire"));
			}
		}
		
		public string MarkupOut()
		{
			string markup = string.Empty;

			markup                                  += "<CertifyItem";
			
			markup                                  += " Organization=\""
				                                     + MyXMLEscape.Out(organization)
				                                     + "\"";

			markup                                  += " CourseNumber=\""
				                                     + MyXMLEscape.Out(c_number)
				                                     + "\"";
			
			markup                                  += " CourseName=\""
				                                     + MyXMLEscape.Out(c_name)
				                                     + "\"";
			
			markup                                  += " CourseText=\""
				                                     + MyXMLEscape.Out(c_text)
				                                     + "\"";
			
			markup                                  += " CourseHours=\""
				                                     + MyConvert.ToString(c_hours)
				                                     + "\"";
			
			markup                                  += " DateComplete=\""
				                                     + MyConvert.ToString(d_complete)
				                                     + "\"";
			
			markup                                  += " DateExpire=\""
				                                     + MyConvert.ToString(d_expire)
				                                     + "\"";
			
			markup                                  += " />";
			
			return markup;
		}
		
		/// <summary>
		/// Later completion dates sort first, so an item completed after another gets -1; equal
		/// dates fall back to the course name with String.Compare.
		/// </summary>
		public int Compare(CertifyItem that)
		{
			int the_compare = 0;

			// sort by completion date
			if (this.d_complete > that.d_complete) {
				the_compare = -1;
			} else if (this.d_complete < that.d_complete) {
				the_compare = 1;
			// sort secondarily by name
			} else {
				the_compare = string.Compare(this.c_name, that.c_name);
			}

			return the_compare;
		}
	}
}
