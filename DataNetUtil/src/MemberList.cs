/*
 * Holds a group's member links as MemberItem records and collects them in a MemberList that can
 * total amounts, sort, and round-trip through XML. A MemberItem is built in one of two ways. From
 * a link row plus its member row, a Contract parent copies contract fields and asks the contract
 * plug-in for client and fee values. Otherwise it starts empty and is filled by MarkupIn.
 * MemberList.MarkupOut writes one MemberItem element per entry, and MarkupIn reads that shape
 * back, appending to whatever the list already holds. Sort reorders the list in place using
 * MemberItem.Compare.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using Library;

namespace DataNetUtil
{
    /// <summary>
    /// One link between a member and a parent record. A date of zero ticks means the date is unset.
    /// </summary>
    public class MemberItem
    {
        public string my_guid;
        public string parent_table;
        public string parent_guid;
        public DateTime date_link;
        public DateTime date_unlink;
        /// <summary>
        /// Display values for the member. For Contract parents, ClientName, CompanyIndex and
        /// ProductName drive Compare. AmountDue reads the Amount key, which the constructor here
        /// does not set.
        /// </summary>
        public Packet data_member;

        #region Public
        public MemberItem()
        {
            my_guid = string.Empty;
            parent_table = string.Empty;
            parent_guid = string.Empty;
            // Zero ticks marks the date as unset, and MarkupOut leaves out any date attribute
            // whose Ticks is not above zero.
            date_link = new DateTime(0);
            date_unlink = new DateTime(0);
            data_member = new Packet();
        }
        /// <summary>
        /// Link identity and dates come from t_g_link. data_member is filled from t_member only
        /// when ParentTable is exactly Contract, so any other parent table leaves it empty. rpath
        /// is passed through to the contract plug-in calls.
        /// </summary>
        public MemberItem(string rpath, TableBasic t_g_link, TableBasic t_member)
        {
            this.my_guid = t_g_link.MyGuid;
            this.parent_table = t_g_link.ParentTable;
            this.parent_guid = t_g_link.ParentGuid;
            this.date_link = t_g_link["DateLink"].GetDateTime();
            // A null DateUnlink is stored as zero ticks, so MarkupOut omits the attribute for a
            // link that was never unlinked.
            if (t_g_link["DateUnlink"].IsNull)
            {
                this.date_unlink = new System.DateTime(0);
            }
            else
            {
                this.date_unlink = t_g_link["DateUnlink"].GetDateTime();
            }

            this.data_member = new Packet();
            switch (this.parent_table)
            {
                case ("Contract"):
                    this.data_member["Type"] = t_member["Type"].GetString();
                    this.data_member["Class"] = t_member["Class"].GetInt64();
                    this.data_member["CurrencyCode"] = t_member["CurrencyCode"].GetString();
                    
                    this.data_member["PolicyNumber"] = t_member["PolicyNumber"].GetString();
                    this.data_member["CompanyIndex"] = t_member["CompanyIndex"].GetString();
                    this.data_member["CompanyName"] = t_member["CompanyName"].GetString();
                    this.data_member["ProductIndex"] = t_member["ProductIndex"].GetString();
                    this.data_member["ProductName"] = t_member["ProductName"].GetString();

                    // The contract row is pulled into a separate packet so the plug-in calls can
                    // add their Report and PayFee values there rather than in data_member.
                    Packet packet;
                    string contract_type;
                    packet = new Packet();
                    TableContract.Pull(packet, t_member);
                    // The contract Type read from the pulled packet selects which plug-in handles
                    // the two calls below.
                    contract_type = packet.GetString("Type");

                    // After this call the packet is read for the ReportClient, ReportBenefitAmount
                    // and ReportPremium values, which are copied under shorter keys. ClientAge is
                    // computed from the DOB by CalcAgeLast.
                    ContractPlugIn.Invoke(rpath, contract_type, packet, "ReportInfoCurrent");
                    this.data_member["ClientName"] = packet["ReportClientName"];
                    this.data_member["ClientSex"] = packet["ReportClientSex"];
                    this.data_member["ClientDOB"] = packet["ReportClientDOB"];
                    this.data_member["ClientAge"] = Library.PersonAge.CalcAgeLast(packet.GetDateTime("ReportClientDOB"));
                    this.data_member["BenefitAmount"] = packet["ReportBenefitAmount"];
                    this.data_member["PremiumMode"] = packet["ReportPremiumMode"];
                    this.data_member["PremiumAmount"] = packet["ReportPremiumAmount"];

                    // The second call on the same packet is expected to place a PayFee object
                    // under PayFee. That object's document text is stored as UTF-8 bytes, so the
                    // cast below throws if anything else is there.
                    ContractPlugIn.Invoke(rpath, contract_type, packet, "GetPayFee Agent");
                    DataNetCommon.PayFee pay_fee;
                    pay_fee = (DataNetCommon.PayFee)packet["PayFee"];
                    this.data_member["PayFee"] = new UTF8Encoding().GetBytes(pay_fee.DocumentOut());

                    // Closed contracts still become items but carry Ignore set to true.
                    if (t_member["IsClosed"].GetBoolean())
                    {
                        this.data_member["Ignore"] = true;
                    }

                    break;
            }
        }

        public decimal AmountDue { get { return this.data_member.GetDecimal("Amount"); } }

        /// <summary>
        /// Only attributes present on the element overwrite fields. An item made by the default
        /// constructor therefore keeps empty strings and zero dates for any missing attributes. A
        /// DataMember child, if present, is loaded into the existing packet.
        /// </summary>
        public void MarkupIn(XmlElement e)
        {
            XmlElement e_data;

            if (e.HasAttribute("MyGuid"))
            {
                this.my_guid = e.GetAttribute("MyGuid");
            }
            if (e.HasAttribute("ParentTable"))
            {
                this.parent_table = e.GetAttribute("ParentTable");
            }
            if (e.HasAttribute("ParentGuid"))
            {
                this.parent_guid = e.GetAttribute("ParentGuid");
            }
            if (e.HasAttribute("DateLink"))
            {
                this.date_link = MyConvert.ToDateTime(e.GetAttribute("DateLink"));
            }
            if (e.HasAttribute("DateUnlink"))
            {
                this.date_unlink = MyConvert.ToDateTime(e.GetAttribute("DateUnlink"));
            }

            e_data = e["DataMember"];
            if (e_data != null)
            {
                this.data_member.MarkupIn(e_data.OuterXml, e_data.Name);
            }
        }

        /// <summary>
        /// The three identity attributes are always written and the dates only when set. The
        /// DataMember block goes through MyXMLText.Collapse before it is appended, and
        /// MemberItem.MarkupIn reads this same element shape back.
        /// </summary>
        public string MarkupOut()
        {
            string s;

            s = string.Empty;
            s += "<MemberItem";
            s += " MyGuid=\"" + this.my_guid + "\"";
            s += " ParentTable=\"" + this.parent_table + "\"";
            s += " ParentGuid=\"" + this.parent_guid + "\"";
            if (this.date_link.Ticks > 0)
            {
                s += " DateLink=\"" + MyConvert.ToString(this.date_link) + "\"";
            }
            if (this.date_unlink.Ticks > 0)
            {
                s += " DateUnlink=\"" + MyConvert.ToString(this.date_unlink) + "\"";
            }
            s += " >";
            s += MyXMLText.Collapse("<DataMember>\r\n" + this.data_member.MarkupOut(false) + "</DataMember>\r\n");
            s += "</MemberItem>";
            return s;
        }

        /// <summary>
        /// Orders first by parent table, ignoring case. For two Contract items, ties are broken by
        /// client name (ignoring case), then link date, then company index joined with product
        /// name. Items of any other table with equal parent tables compare as 0. Example:
        /// ClientName "Adams" against "baker" gives a negative result, so Adams sorts first.
        /// </summary>
        public int Compare(MemberItem that)
        {
            int compare = 0;
            if (compare == 0) compare = string.Compare(this.parent_table, that.parent_table, true);
            if (compare == 0)
            {
                switch (this.parent_table)
                {
                    case ("Contract"):
                        string c_client;
                        string s_client;

                        c_client = this.data_member.GetString("ClientName");
                        s_client = that.data_member.GetString("ClientName");
                        compare = string.Compare(c_client, s_client, true);

                        if (compare == 0)
                        {
                            compare = DateTime.Compare(this.date_link, that.date_link);
                        }
                        if (compare == 0)
                        {
                            string c_cont;
                            string s_cont;

                            // The tab keeps the two parts apart, so index "AB" with product "C"
                            // differs from index "A" with product "BC".
                            c_cont = this.data_member.GetString("CompanyIndex") + "\t" + this.data_member.GetString("ProductName");
                            s_cont = that.data_member.GetString("CompanyIndex") + "\t" + that.data_member.GetString("ProductName");
                            compare = string.Compare(c_cont, s_cont, true);
                        }
                        break;
                }
            }
            return compare;
        }
        #endregion
    }

    /// <summary>
    /// A group's number and name plus an ArrayList whose entries are cast to MemberItem wherever
    /// they are read.
    /// </summary>
    public class MemberList
    {
        public string group_number;
        public string group_name;
        public ArrayList list;

        #region Public
        public MemberList()
        {
            this.group_number = string.Empty;
            this.group_name = string.Empty;
            this.list = new System.Collections.ArrayList();
        }
        public MemberList(TableBasic t_group)
        {
            this.group_number = t_group["GroupNumber"].GetString();
            this.group_name = t_group["Name"].GetString();
            this.list = new System.Collections.ArrayList();
        }
        /// <summary>
        /// An empty string leaves the list empty; any other text is parsed as MemberList markup.
        /// </summary>
        public MemberList(string t)
        {
            this.group_number = string.Empty;
            this.group_name = string.Empty;
            this.list = new System.Collections.ArrayList();
            this.MarkupIn(t);
        }

        public int Count { get { return this.list.Count; } }

        /// <summary>
        /// Adds each item's AmountDue, so an empty list gives 0.
        /// </summary>
        public decimal AmountDue
        {
            get
            {
                MemberItem item;

                decimal sum;

                int count;
                int index;

                sum = 0m;

                count = this.list.Count;
                for (index = 0; index < count; ++index)
                {
                    item = (MemberItem)this.list[index];
                    sum += item.AmountDue;
                }
                return sum;
            }
        }
        public MemberItem this[int i] { get { return (MemberItem)this.list[i]; } }

        public void Clear()
        {
            this.list.Clear();
        }

        public int Add(MemberItem item)
        {
            int index;
            index = this.list.Add(item);
            return index;
        }

        /// <summary>
        /// Bubble sort in place: each outer pass carries the greatest remaining item up to position
        /// a. Neighbours swap only when Compare returns 1, so items comparing equal keep their
        /// relative order.
        /// </summary>
        public void Sort()
        {
            MemberItem item_a;
            MemberItem item_b;
            int a, b;
            for (a = this.list.Count - 1; a > 0; a--)
            {
                for (b = 0; b < a; b++)
                {
                    item_a = (MemberItem)this.list[b];
                    item_b = (MemberItem)this.list[b + 1];
                    if (item_a.Compare(item_b) == 1)
                    {
                        this.list[b] = item_b;
                        this.list[b + 1] = item_a;
                    }
                }
            }
        }
        /// <summary>
        /// Empty text is ignored. Setting XmlResolver to null stops LoadXml from fetching external
        /// resources, and parse errors propagate to the caller.
        /// </summary>
        public void MarkupIn(string t)
        {
            XmlDocument d;

            if (t.Length > 0)
            {
                try
                {
                    d = new XmlDocument();
                    d.XmlResolver = null;
                    d.LoadXml(t);
                    this.MarkupIn(d);
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// Nothing changes unless the root element is named MemberList (ignoring case). Items are
        /// appended rather than replacing existing ones, so call Clear first for a fresh load.
        /// Non-element children and elements with other names are skipped.
        /// </summary>
        public void MarkupIn(XmlDocument d)
        {
            MemberItem item;
            XmlElement e_list;

            XmlElement e;
            int child;

            e_list = d.DocumentElement;
            if (e_list != null && string.Compare(e_list.Name, "MemberList", true) == 0)
            {
                if (e_list.HasAttribute("GroupNumber"))
                {
                    this.group_number = e_list.GetAttribute("GroupNumber");
                }
                if (e_list.HasAttribute("GroupName"))
                {
                    this.group_name = e_list.GetAttribute("GroupName");
                }

                for (child = 0; child < e_list.ChildNodes.Count; ++child)
                {
                    if (e_list.ChildNodes[child].NodeType == XmlNodeType.Element && string.Compare(e_list.ChildNodes[child].Name, "MemberItem", true) == 0)
                    {
                        e = (XmlElement)e_list.ChildNodes[child];
                        item = new MemberItem();
                        item.MarkupIn(e);
                        this.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// GroupName passes through MyXMLEscape.Out, while GroupNumber is written as it stands.
        /// Items follow in list order, giving the shape that MarkupIn reads back.
        /// </summary>
        public string MarkupOut()
        {
            string s;
            MemberItem item;

            int count;
            int index;

            s = string.Empty;
            s += "<MemberList";
            s += " GroupNumber=\"" + this.group_number + "\"";
            s += " GroupName=\"" + MyXMLEscape.Out(this.group_name) + "\"";
            s += " >";

            count = this.list.Count;
            for (index = 0; index < count; ++index)
            {
                item = (MemberItem)this.list[index];
                s += item.MarkupOut();
            }

            s += "</MemberList>";
            return s;
        }
        #endregion
    }

    /// <summary>
    /// A DRate value plus 100 CRate slots, all zero after construction.
    /// </summary>
    public class LinkRate
    {
        public decimal DRate;
        public decimal[] CRate;

        #region Public
        public LinkRate()
        {
            DRate = 0m;
            CRate = new decimal[100];
        }

        /// <summary>
        /// True as soon as any of the 100 CRate entries is above zero; zero and negative entries
        /// don't count. Example: with only CRate[5] = 0.5, the scan stops at index 5 and returns
        /// true.
        /// </summary>
        public bool HasCommission
        {
            get
            {
                bool has;
                int index;

                has = false;
                for (index = 0; index < 100; ++index)
                {
                    if (CRate[index] > 0m)
                    {
                        has = true;
                        break;
                    }
                }

                return has;
            }
        }
        #endregion
    }
}
