/*
 * Reads and writes the household and person records that hang under one user profile. ReadTree
 * builds a tree query rooted at the user: one household, its non-deleted addresses, one person,
 * and that person's non-deleted phones, e-mails and identifications. MakePacket flattens the child
 * that ChildPrimary picks for each kind into a Packet, and reads a locale format from a resource
 * file while the cached value is unset. AutoStoreResolve goes the other way: it takes contact
 * fields from a packet and looks for an existing client person under the agent by name, sex and
 * birth date or age. It then either updates that person and spouse or inserts a new household,
 * person and optional spouse, finds or adds the household address and the person's phone and
 * e-mail, and returns the person row. The overloads that take neither a WebStore nor tree data
 * create a new WebStore per call.
 */
using System;
using System.Xml;
using System.Collections;
using System.Data;

using Library;
using DataNetCommon;

namespace DataNetWeb {

  ///<summary>
  ///Tool for working with person related data
  ///</summary>
  public class WebPerson {

    /// <summary>
    /// Resource path taken from AssemblyInfo when the instance is built; RName is built from it.
    /// </summary>
    private string RPath;
    /// <summary>
    /// Resource name (RPath plus DataNetWeb.RFile) that LoadLocaleFormat puts in front of its
    /// resource key.
    /// </summary>
    private string RName;

    /// <summary>
    /// Locale format number passed to the user and address pulls; -1 means not loaded yet, and
    /// LoadLocaleFormat fills it on first use.
    /// </summary>
    private int LocaleFormat;

    ///<summary>
    ///Create instance of tool
    ///</summary>
    public WebPerson() {
      AssemblyInfo tAssemblyInfo = new AssemblyInfo();
      RPath = tAssemblyInfo.RPath;
      RName = RPath + DataNetWeb.RFile;
      // This sentinel means the resource file is read by the first MakePacket call, not by the
      // constructor.
      LocaleFormat = -1;
    }

    ///<summary>
    ///<para>Read portions of database tables that</para>
    ///<para>1.contain the specified user and person</para>
    ///<para>2.are related to the specified user and person</para>
    ///</summary>
    ///<param name="guid">id chain for specified user and person</param>
    public BasicTreeData ReadTree(GuidPerson guid) {
      // Uses a fresh store for this one read; pass a WebStore to the other overload to share one
      // across calls.
      WebStore tStore = new WebStore();
      return (ReadTree(guid, tStore));
    }

    ///<summary>
    ///<para>Read portions of database tables that</para>
    ///<para>1.contain the specified user and person</para>
    ///<para>2.are related to the specified user and person</para>
    ///</summary>
    ///<param name="guid">id chain for specified user and person</param>
    ///<param name="Store">database object to use for read operations</param>
    public BasicTreeData ReadTree(GuidPerson guid, WebStore Store) {
      TableBasic tUserProfile, tHousehold, tAddress, tPerson, tPhone, tEMail, tIdentification;
      BasicNodeData tMyUser;
      BasicTreeSchema tBasicTreeSchema;
      BasicNodeSchema tNodeHousehold;
      BasicNodeSchema tNodeSubAddress, tNodePerson;
      BasicNodeSchema tNodeSubPhone, tNodeSubEMail, tNodeSubID;
      BasicTreeData tTreeData, tTmp;

      //define UserProfile table query and read row from database
      tUserProfile = (TableBasic) ((Table) Store.GetTable("UserProfile")).Clone(false);
      // The user profile row is fetched directly by its guid rather than through the tree, because
      // it becomes the root node that the tree results are hung under below.
      tUserProfile.MyGuid = guid.id_user;
      Store.Read(tUserProfile);
      // Wraps the profile row as a node so the query's top-level nodes can be attached to it
      // later.
      tMyUser = new BasicNodeData(tUserProfile);

      //start my tree declaration
      tBasicTreeSchema = new BasicTreeSchema();

      //define Household query
      tHousehold = Store.GetTable("Household");
      // The household node is limited to the one household in the guid chain; the guid is escaped
      // before it goes inside the quoted filter.
      tNodeHousehold = new BasicNodeSchema(tHousehold, "MyGuid = '"+SQLEscape.Out(guid.id_household)+"'", "Node");
      // Schema nesting: Household at the top, Address and Person below it, and Phone, EMail and
      // Identification below Person; the tree query follows this nesting.
      tBasicTreeSchema.my_child.Add(tNodeHousehold);

      //define Address query
      tAddress = Store.GetTable("Address");
      // Only non-deleted addresses of the household; the third argument names the column list used
      // with this node (Type here).
      tNodeSubAddress = new BasicNodeSchema(tAddress, "IsDeleted = 0", "Type");
      tNodeHousehold.my_child.Add(tNodeSubAddress);

      //define Person query
      tPerson = Store.GetTable("Person");
      // Only the person named in the guid chain is read, not the other members of the household.
      tNodePerson = new BasicNodeSchema(tPerson, "MyGuid = '"+SQLEscape.Out(guid.id_person)+"'", "Relationship, Age DESC");
      tNodeHousehold.my_child.Add(tNodePerson);

      //define Phone query
      tPhone = Store.GetTable("Phone");
      // Phone, e-mail and identification nodes are children of the person node, so they are read
      // only for that one person and only where not deleted.
      tNodeSubPhone = new BasicNodeSchema(tPhone, "IsDeleted = 0", "Type");
      tNodePerson.my_child.Add(tNodeSubPhone);

      //define EMail query
      tEMail = Store.GetTable("EMail");
      tNodeSubEMail = new BasicNodeSchema(tEMail, "IsDeleted = 0", "Address");
      tNodePerson.my_child.Add(tNodeSubEMail);

      //define Identification query
      tIdentification = Store.GetTable("Identification");
      tNodeSubID = new BasicNodeSchema(tIdentification, "IsDeleted = 0", "Type");
      tNodePerson.my_child.Add(tNodeSubID);

      //execute query and get results
      tTreeData = Store.Tree(tBasicTreeSchema, guid.id_user);

      //manipulate new results
      tMyUser.my_child = tTreeData.my_child;

      //export to tree result
      tTmp = new BasicTreeData();
      // The query result's top-level nodes are moved under the user node read earlier. That user
      // node becomes the single child of a new tree, giving User, then Household, then Address and
      // Person, then Phone, EMail and Identification, which is the shape MakePacket searches.
      tTmp.my_child.Add(tMyUser);

      return (tTmp);
    }

    ///<summary>
    ///<para>Make a packet containing portions of database tables that</para>
    ///<para>1.contain the specified user and person</para>
    ///<para>2.are related to the specified user and person</para>
    ///<para>Please use a tree based packet format for compatibility with XmlEdit and more.</para>
    ///</summary>
    ///<param name="guid">id chain for specified user and person</param>
    public Packet MakePacket(GuidPerson guid) {
      // Creates its own store, so the tree is read and flattened in one call.
      WebStore tStore = new WebStore();
      return (MakePacket(guid, tStore));
    }

    ///<summary>
    ///<para>Make a packet containing portions of database tables that</para>
    ///<para>1.contain the specified user and person</para>
    ///<para>2.are related to the specified user and person</para>
    ///<para>Please use a tree based packet format for compatibility with XmlEdit and more.</para>
    ///</summary>
    ///<param name="guid">id chain for specified user and person</param>
    ///<param name="Store">database object to use for read operations</param>
    public Packet MakePacket(GuidPerson guid, WebStore Store) {
      BasicTreeData tTmp;

      // Reads the tree first, then hands it to the in-memory overload, so both paths build the
      // packet the same way from the same data.
      tTmp = ReadTree(guid, Store);
      return (MakePacket(guid, tTmp));
    }

    ///<summary>
    ///<para>Make a packet containing portions of database tables that</para>
    ///<para>1.contain the specified user and person</para>
    ///<para>2.are related to the specified user and person</para>
    ///<para>in memory result from tree query</para>
    ///<para>Please use a tree based packet format for compatibility with XmlEdit and more.</para>
    ///</summary>
    ///<param name="guid">id chain for specified user and person</param>
    ///<param name="my_data">in memory result from tree query</param>
    public Packet MakePacket(GuidPerson guid, BasicTreeData my_data) {
      BasicNodeData tNodeUser, tNodePerson;
      BasicNodeData tNodeAddress;
      BasicNodeData tNodePhone, tNodeEMail, tNodeID;

      TableBasic tUserProfile, tPerson;
      TableBasic tAddress;
      TableBasic tPhone, tEMail, tID;

      Packet tReturn;
      string tValue;

      // The three name keys start as the literal "Website" before any table is pulled into the
      // packet.
      tReturn = new Packet();
      // Loads the locale format only while the cached value is -1; later calls reuse it.
      LoadLocaleFormat();
      tValue = "Website";
      tReturn["MySignature"] = tValue;
      tReturn["MyName"] = tValue;
      tReturn["MyNameReverse"] = tValue;

      // Nodes are found by guid anywhere in the tree; a missing user, person or household leaves
      // that section out of the packet without an error.
      tNodeUser = my_data.FindNode(guid.id_user);
      if (tNodeUser != null) {
        tUserProfile = tNodeUser.my_table;
        // User fields are pulled with the locale format and no prefix argument, while the
        // person-level tables below all use the "Client" prefix.
        DataNetUtil.TableUser.Pull(tReturn, tUserProfile, LocaleFormat);
      }

      tNodePerson = my_data.FindNode(guid.id_person);
      if (tNodePerson != null) {
        tPerson = tNodePerson.my_table;
        DataNetUtil.TablePerson.Pull(tReturn, tPerson, "Client");
      }

      // The address comes from the household node, not the person: the household is found by guid
      // and ChildPrimary picks one of its Address children, and a null from either step skips the
      // address.
      tNodeAddress = my_data.FindNode(guid.id_household);
      if (tNodeAddress != null) {
        tNodeAddress = tNodeAddress.ChildPrimary("Address");
      }
      if (tNodeAddress != null) {
        tAddress = tNodeAddress.my_table;
        DataNetUtil.TableAddress.Pull(tReturn, tAddress, "Client", LocaleFormat);
      }

      // Phone, e-mail and identification are taken from the person node, so when no person node
      // was found all three are skipped.
      tNodePhone = (tNodePerson != null) ? tNodePerson.ChildPrimary("Phone") : null;
      if (tNodePhone != null) {
        tPhone = tNodePhone.my_table;
        DataNetUtil.TablePhone.Pull(tReturn, tPhone, "Client");
      }

      tNodeEMail = (tNodePerson != null) ? tNodePerson.ChildPrimary("EMail") : null;
      if (tNodeEMail != null) {
        tEMail = tNodeEMail.my_table;
        DataNetUtil.TableEMail.Pull(tReturn, tEMail, "Client");
      }

      tNodeID = (tNodePerson != null) ? tNodePerson.ChildPrimary("Identification") : null;
      if (tNodeID != null) {
        tID = tNodeID.my_table;
        DataNetUtil.TableID.Pull(tReturn, tID, "Client");
      }

      return tReturn;
    }

    ///<summary>
    ///Find or add a Household and Person by primary contact information from packet
    ///</summary>
    ///<param name="my_signature">identity of calling code</param>
    ///<param name="data_person">packet containing contact information</param>
    ///<param name="data_in">packet containing additional information about contact</param>
    public TableBasic AutoStoreResolve(string my_signature, Packet data_person, Packet data_in) {
      // Creates a store for this call; the overload below does every lookup and write through it.
      WebStore tStore = new WebStore();
      return (AutoStoreResolve(my_signature, data_person, data_in, tStore));
    }

    ///<summary>
    ///Find or add a Household and Person by primary contact information from packet
    ///</summary>
    ///<param name="my_signature">identity of calling code</param>
    ///<param name="data_person">packet containing contact information</param>
    ///<param name="data_in">packet containing additional information about contact</param>
    ///<param name="Store">database object to use for read operations</param>
    public TableBasic AutoStoreResolve(string my_signature, Packet data_person, Packet data_in, WebStore Store) {

      // A client last name is the one required field. It feeds the candidate query, the household
      // family and the household node, and an empty value throws before anything is read or
      // written.
      if (data_person.GetString("ClientNameLast").Length == 0) {
        throw new Exception("AutoStoreResolve - \"ClientNameLast\" required");
      }

      //read fields from source packet that contains contact "value"
      string tAgentTable = data_person.GetString("AgentTable");
      // Agent table, guid and tag identify the owner: the guid roots the search and parents a new
      // household, and the tag appears only in audit text.
      string tAgentGuid = data_person.GetString("AgentGuid");
      string tAgentTag = data_person.GetString("AgentTag");
      string tC_NameFirst = data_person.GetString("ClientNameFirst");
      string tC_NameMiddle = data_person.GetString("ClientNameMiddle");
      string tC_NameLast = data_person.GetString("ClientNameLast");
      int tC_Sex = data_person.GetInt32("ClientSex");
      // A DateTime with zero ticks stands for no birth date; later checks test Ticks > 0 rather
      // than null.
      DateTime tC_DOB = new DateTime(0);
      if (data_person.TestValue("ClientDOB")) {
        tC_DOB = data_person.GetDateTime("ClientDOB");
      }
      // ClientAge is read in every case and is the value compared when a birth date is missing on
      // either side.
      int tC_Age = data_person.GetInt32("ClientAge");
      int tC_LifeExpAge = 0;
      if (data_person.TestValue("ClientLifeExpAge")) {
        tC_LifeExpAge = data_person.GetInt32("ClientLifeExpAge");
      }
      string tC_AddLine1 = data_person.GetString("ClientAddLine1");
      string tC_AddLine2 = data_person.GetString("ClientAddLine2");
      if (tC_AddLine1.Length == 0 && tC_AddLine2.Length == 0) {
        tC_AddLine1 = data_person.GetString("ClientAddress");
      }
      string tC_City = data_person.GetString("ClientCity");
      string tC_StateCode = data_person.GetString("ClientStateCode");
      string tC_StateName = data_person.GetString("ClientStateName");
      string tC_Country = data_person.GetString("ClientCountry");
      string tC_Zip = data_person.GetString("ClientZip");
      string tC_Phone = data_person.GetString("ClientPhone");
      string tC_EMail = data_person.GetString("ClientEMail");

      //read fields from source packet that may contain additional contact "value"
      string tS_NameFirst = String.Empty;
      string tS_NameMiddle = String.Empty;
      string tS_NameLast = String.Empty;
      int tS_Sex = 0;
      DateTime tS_DOB = new DateTime(0);
      int tS_Age = 0;
      int tS_LifeExpAge = 0;
      bool tGotSpouse = false;
      // Spouse fields are read only when data_in has a SpouseName value; the presence test is on
      // SpouseName, while the values come from the split SpouseNameFirst, SpouseNameMiddle and
      // SpouseNameLast keys.
      if (data_in.TestValue("SpouseName")) {
        tS_NameFirst = data_in.GetString("SpouseNameFirst");
        tS_NameMiddle = data_in.GetString("SpouseNameMiddle");
        tS_NameLast = data_in.GetString("SpouseNameLast");
        tS_Sex = data_in.GetInt32("SpouseSex");
        if (data_in.TestValue("SpouseDOB")) {
          tS_DOB = data_in.GetDateTime("SpouseDOB");
        }
        tS_Age = data_in.GetInt32("SpouseAge");
        if (data_in.TestValue("SpouseLifeExpAge")) {
          tS_LifeExpAge = data_in.GetInt32("SpouseLifeExpAge");
        }
        tGotSpouse = true;
      }

      //build contact family "value" from read data
      string tHousehold_Family = tC_NameLast;

      //build contact family node "value" from read data
      string tHousehold_Node = tC_NameLast;

      //build client name "value" from read data
      string tClient_Name = PersonName.NameFirst(tC_NameFirst, tC_NameMiddle);
      // The spouse's given names join the household node only when the spouse's last name equals
      // the client's, compared case-insensitively.
      string tSpouse_Name = String.Empty;
      if (tGotSpouse && String.Compare(tS_NameLast, tC_NameLast, true) == 0) {
        tSpouse_Name = PersonName.NameFirst(tS_NameFirst, tS_NameMiddle);
      }

      //build node "value" from read data
      if (tClient_Name.Length > 0 || tSpouse_Name.Length > 0) {
        // Builds the household node label. Example: last name "Smith", client name "John" and
        // spouse name "Mary" give "Smith, John and Mary"; with no spouse name it is "Smith, John";
        // with both empty it stays "Smith".
        string join = String.Empty;
        if (tClient_Name.Length > 0 && tSpouse_Name.Length > 0) {
          join = " and ";
        }
        tHousehold_Node = tHousehold_Node + ", " + tClient_Name + join + tSpouse_Name;
      }

      //read tables for query
      TableBasic tUserProfile, tHousehold;
      TableBasic tPerson, tAddress, tPhone, tEMail;
      // Table definitions are looked up once and reused both as query targets and as templates for
      // the clones that become new rows.
      tUserProfile   = Store["UserProfile"];
      tHousehold     = Store["Household"];
      tPerson        = Store["Person"];
      tAddress       = Store["Address"];
      tPhone         = Store["Phone"];
      tEMail         = Store["EMail"];

      //run query to get person candidates
      BasicRootQuery tQuery = new BasicRootQuery();
      // Candidates are searched under the agent's guid. They are limited to non-deleted persons
      // with the same sex, names matched by SQLWhere.Name, and relationship 0, the value the
      // inserts below give the client (the spouse gets 1).
      tQuery.root_guid = tAgentGuid;
      tQuery.q_list.Add(new QueryItem(tPerson,
        "IsDeleted = 0 AND "+SQLWhere.Name(tC_NameFirst, tC_NameMiddle, tC_NameLast)+" AND Sex = "+tC_Sex+" AND Relationship = 0",
        "NameLast, NameFirst, NameMiddle"));
      Store.RootQuery(tQuery);

      //find best person candidates
      TableBasic tMatch = null;
      // A candidate counts only if its user guid equals the agent guid and its last name matches.
      // Its sex must also match, and either both birth dates are known and equal or, when either
      // is unknown, the ages are equal. Matching first and middle names add 1 each and an exact
      // birth date adds 10. Example: same first name, different middle name and same birth date
      // score 1 + 0 + 10 = 11.
      int tMatchScore = 0;
      int I,S;
      for (I=0,S=tQuery.result.Count;I<S;I++) {
        TableBasic tCandidate = (TableBasic) tQuery.result[I];

        //read candidate data
        string cr_NameFirst = tCandidate["NameFirst"].GetString();
        string cr_NameMiddle = tCandidate["NameMiddle"].GetString();
        string cr_NameLast= tCandidate["NameLast"].GetString();
        int cr_Sex = tCandidate["Sex"].GetInt32();
        DateTime cr_DOB = new DateTime(0);
        int cr_Age = 0;
        // When the candidate stores no birth date its Age column is used; otherwise its age is
        // recomputed from DateBirth so it can be compared with the packet's age.
        if (tCandidate["HasDOB"].GetInt32() == 0) {
          cr_Age = tCandidate["Age"].GetInt32();
        }
        else {
          cr_DOB = tCandidate["DateBirth"].GetDateTime();
          cr_Age = PersonAge.CalcAgeLast(cr_DOB);
        }

        //read guids for candidate
        GuidPerson cr_guid = new GuidPerson();
        // The guid chain parsed from the row is kept in Tag, so the winning candidate's user,
        // household and person ids are still available after the loop.
        cr_guid.ParseChain(tCandidate);
        tCandidate.Tag = cr_guid;

        //evaluate the match for this candidate
        int cr_match = 0;
        if (String.Compare(cr_guid.id_user, tAgentGuid, true) == 0 && String.Compare(cr_NameLast , tC_NameLast, true) == 0) {
          if (String.Compare(cr_NameFirst, tC_NameFirst, true) == 0) {
            cr_match++;
          }
          if (String.Compare(cr_NameMiddle, tC_NameMiddle, true) == 0) {
            cr_match++;
          }
          if (cr_Sex == tC_Sex) {
            bool cr_is_match = false;
            // If both birth dates are known but differ, the age branch is not tried, so the
            // candidate is rejected even when the ages agree.
            if (cr_DOB.Ticks > 0 && tC_DOB.Ticks > 0) {
              if (cr_DOB == tC_DOB) {
                cr_is_match = true;
                cr_match += 10; //exact birthday match
              }
            }
            else if (cr_Age == tC_Age) {
              cr_is_match = true;
            }
            if (cr_is_match == true) {
              // The first accepted candidate is taken even with a score of 0; a later one replaces
              // it only with a strictly higher score, so ties keep the earlier result in the list.
              if (tMatch == null || cr_match > tMatchScore) {
                tMatch = tCandidate;
                tMatchScore = cr_match;
              }
            }
          }
        }//compare user
      }//for each candidate

      //if no candidates are found, candidates are not a good enough match, we need to create a new person and household

      //read source values
      string tAvalue = tAgentTable; //source agent table
      string tGvalue = tAgentGuid;  //source agent person
      string tEvalue = tAgentTag;   //shown to agent when error occurs

      TableBasic tRow;
      BasicLogBook tLogbook;
      BasicLogEntry tLogEntry;
      XmlDocument tStat;
      XmlElement tBranch;
      XmlElement tLastAdd;

      GuidPerson guid;

      TableBasic tNewHousehold, tNewPerson;

      // No accepted candidate: insert a new household under the agent, the client with
      // relationship 0 and, if given, the spouse with relationship 1, then record the addition in
      // the user profile's statistics.
      if (tMatch == null) {
        //create new household and person and write to database
        TableBasic tNewSpouse;
        string tParentTable, tParentGuid, tMyName;

        //create and write new household
        tNewHousehold = (TableBasic) ((Table) tHousehold).Clone(false);
        // Extension is set before New(), the same order used for every new row created in this
        // method.
        tNewHousehold["Extension"].MyData = "TelnoVio";
        tNewHousehold.New();
        // The household's parent is the agent table and guid taken from the packet.
        tNewHousehold.ParentTable = tAvalue;
        tNewHousehold.ParentGuid = tGvalue;
        tNewHousehold["Family"].MyData = tHousehold_Family;
        tNewHousehold["Node"].MyData = tHousehold_Node;

        // The audit text quotes the agent tag and then the parent link in braces as table=guid.
        Store.Insert(tNewHousehold, my_signature, "Add to \""+tEvalue+"\" {"+tAvalue+"="+tGvalue+"}");

        //write statistics record starting...
        tLogbook = tNewHousehold.TheLogbook;
        // The household's creation log entry is read after the insert. Its date and signature seed
        // a Stats XML made of a Stats element holding one Add element, which is saved with a
        // second write.
        tLogEntry = tLogbook[tLogbook.IndexCreate];
        tStat = new XmlDocument();
        tBranch = tStat.CreateElement("Stats");
        tStat.AppendChild(tBranch);
        tLastAdd = tStat.CreateElement("Add");
        tBranch.AppendChild(tLastAdd);
        tLastAdd.SetAttribute("Date",tLogEntry.TheDate);
        tLastAdd.SetAttribute("Signature",tLogEntry.TheSignature);
        tNewHousehold["Stats"].MyData = tStat.OuterXml;
        Store.Update(tNewHousehold);
        //write statistics record...end

        //create and write first person
        tParentTable = tNewHousehold.MyName;
        // Person rows hang under the new household: the parent link is the household's table name
        // and guid, and the audit label quotes its family name.
        tParentGuid = tNewHousehold.MyGuid;
        tMyName = "Household \"" + tNewHousehold["Family"].GetString() + "\"";
        tNewPerson = (TableBasic) ((Table) tPerson).Clone(false);
        tNewPerson["Extension"].MyData = "TelnoVio";
        tNewPerson.New();
        tNewPerson.ParentTable = tParentTable;
        tNewPerson.ParentGuid = tParentGuid;
        tNewPerson["NameFirst"].MyData = tC_NameFirst;
        tNewPerson["NameMiddle"].MyData = tC_NameMiddle;
        tNewPerson["NameLast"].MyData = tC_NameLast;
        // Node holds the display name that NameFullReverse builds from the three name parts.
        tNewPerson["Node"].MyData = PersonName.NameFullReverse(tC_NameFirst, tC_NameMiddle, tC_NameLast);
        tNewPerson["Sex"].MyData = tC_Sex;
        // The birth date is stored only when known; HasDOB tells the candidate loop whether to
        // read DateBirth or Age.
        if (tC_DOB.Ticks > 0) {
          tNewPerson["HasDOB"].MyData = 1;
          tNewPerson["DateBirth"].MyData = tC_DOB;
        }
        else {
          tNewPerson["HasDOB"].MyData = 0;
        }
        tNewPerson["Age"].MyData = tC_Age;
        tNewPerson["LifeExpAge"].MyData = tC_LifeExpAge;
        tNewPerson["Relationship"].MyData = 0;
        Store.Insert(tNewPerson, my_signature, "Add to \""+tMyName+"\" {"+tParentTable+"="+tParentGuid+"}");

        // The spouse goes into the same household with relationship 1, under the same birth date
        // rule as the client.
        if (tGotSpouse) {
          //create and write second person
          tNewSpouse = (TableBasic) ((Table) tPerson).Clone(false);
          tNewSpouse["Extension"].MyData = "TelnoVio";
          tNewSpouse.New();
          tNewSpouse.ParentTable = tParentTable;
          tNewSpouse.ParentGuid = tParentGuid;
          tNewSpouse["NameFirst"].MyData = tS_NameFirst;
          tNewSpouse["NameMiddle"].MyData = tS_NameMiddle;
          tNewSpouse["NameLast"].MyData = tS_NameLast;
          tNewSpouse["Node"].MyData = PersonName.NameFullReverse(tS_NameFirst, tS_NameMiddle, tS_NameLast);
          tNewSpouse["Sex"].MyData = tS_Sex;
          if (tS_DOB.Ticks > 0) {
            tNewSpouse["HasDOB"].MyData = 1;
            tNewSpouse["DateBirth"].MyData = tS_DOB;
          }
          else {
            tNewSpouse["HasDOB"].MyData = 0;
          }
          tNewSpouse["Age"].MyData = tS_Age;
          tNewSpouse["LifeExpAge"].MyData = tS_LifeExpAge;
          tNewSpouse["Relationship"].MyData = 1;
          Store.Insert(tNewSpouse, my_signature, "Add to \""+tMyName+"\" {"+tParentTable+"="+tParentGuid+"}");
        }

        //get guids to tree data
        guid = new GuidPerson();
        // The returned person carries the guid chain in Tag, as a matched candidate does, so
        // callers get the same shape from either branch.
        guid.id_user       = tGvalue;
        guid.id_household  = tNewHousehold.MyGuid;
        guid.id_person     = tNewPerson.MyGuid;
        tNewPerson.Tag     = guid;

        //write statistics record
        tRow    = (TableBasic) ((Table) tUserProfile).Clone(false);
        // Reads the agent's user profile so its Stats can record this addition.
        tRow.MyGuid = tGvalue;
        Store.Read(tRow);
        string tOldStat = tRow["Stats"].GetString();
        // Statistics are updated only when the profile already has Stats text; an empty field is
        // left unchanged. A parse failure is ignored, and the Stats element is then looked up and
        // created if absent.
        if (tOldStat.Length > 0) {
          XmlDocument tNewStat = new XmlDocument();
          try {
            tNewStat.LoadXml(tOldStat);
          }
          catch {
          }

          XmlElement tStatDoc = tNewStat["Stats"];
          if (tStatDoc == null) {
            tStatDoc = tNewStat.CreateElement("Stats");
            tNewStat.AppendChild(tStatDoc);
          }

          XmlElement tLast = tStatDoc["LastAdd"];
          if (tLast == null) {
            tLast = tNewStat.CreateElement("LastAdd");
            tStatDoc.AppendChild(tLast);
          }
          // LastAdd is overwritten for each new household with its type, node label and the
          // creation entry's date and signature.
          tLast.SetAttribute("Type",DataNetType.Join(tNewHousehold.MyName, tNewHousehold["Extension"].GetString()));
          tLast.SetAttribute("Node",tNewHousehold["Node"].GetString());
          tLast.SetAttribute("Date",tLogEntry.TheDate);
          tLast.SetAttribute("Signature",tLogEntry.TheSignature);

          XmlElement tNodCount;
          tNodCount = tStatDoc["Count"];
          if (tNodCount == null) {
            tNodCount = tNewStat.CreateElement("Count");
            tStatDoc.AppendChild(tNodCount);
          }

          ArrayList tCandidate = new ArrayList();
          // Counts households that match the new household's WhereAll and share its parent guid,
          // meaning households under this agent, and stores the number in the Total attribute of
          // Count.
          CountItem tCountItem = new CountItem(tHousehold.MyName, "MyGuid", tNewHousehold.WhereAll + " AND ParentGuid = '"+SQLEscape.Out(tNewHousehold.ParentGuid)+"'");
          tCandidate.Add(tCountItem);
          int tTotal = Store.Count(tCandidate);
          tNodCount.SetAttribute("Total", tTotal.ToString());

          string tNewStatValue = tNewStat.OuterXml;
          // Writes back only when the serialized XML differs from the text that was read.
          if (tNewStatValue != tOldStat) {
            tRow["Stats"].MyData = tNewStatValue;
            Store.Update(tRow);
          }

        }
        //write statistics record...end
      }
      else {
        //found a household and person, we can verify data or insert additional data, but it's already there so we don't have to create it

        guid = (GuidPerson) tMatch.Tag;
        // A match reuses the candidate row returned by the query, together with the guid chain the
        // loop stored in its Tag.
        tNewPerson = tMatch;

        bool changed;

        //read household
        tNewHousehold = (TableBasic) ((Table) tHousehold).Clone(false);
        tNewHousehold.MyGuid = guid.id_household;
        Store.Read(tNewHousehold);

        changed = false;
        if (String.Compare(tNewHousehold["Family"].GetString(), tHousehold_Family, true) != 0) {
          tNewHousehold["Family"].MyData = tHousehold_Family;
          changed = true;
        }
        if (String.Compare(tNewHousehold["Node"].GetString(), tHousehold_Node, true) != 0) {
          tNewHousehold["Node"].MyData = tHousehold_Node;
          changed = true;
        }
        if (changed == true) {
          Store.Update(tNewHousehold);
        }

        changed = false;

        string cur_NameFirst  = tMatch["NameFirst"].GetString();
        string cur_NameMiddle = tMatch["NameMiddle"].GetString();
        string cur_NameLast   = tMatch["NameLast"].GetString();

        // Given names only grow: a longer packet value replaces the stored one, and a shorter or
        // empty one is ignored. Example: stored "J" with packet "John" is updated; stored "John"
        // with packet "J" keeps "John".
        if (cur_NameFirst.Length < tC_NameFirst.Length) {
          cur_NameFirst = tC_NameFirst;
          tMatch["NameFirst"].MyData = cur_NameFirst;
          changed = true;
        }
        if (cur_NameMiddle.Length < tC_NameMiddle.Length) {
          cur_NameMiddle = tC_NameMiddle;
          tMatch["NameMiddle"].MyData = cur_NameMiddle;
          changed = true;
        }
        // Node is rebuilt here, before the birth date and life expectancy checks can set changed,
        // so it is recomputed only when a name changed.
        if (changed == true) {
          tMatch["Node"].MyData = PersonName.NameFullReverse(cur_NameFirst, cur_NameMiddle, cur_NameLast);
        }

        // A birth date is added only when none is stored; an existing date is never replaced, and
        // Age is left as it is.
        if (tMatch["HasDOB"].GetInt32() == 0 && tC_DOB.Ticks > 0) {
          tMatch["HasDOB"].MyData = 1;
          tMatch["DateBirth"].MyData = tC_DOB;
          changed = true;
        }

        // Life expectancy is replaced only by a positive packet value.
        if (tC_LifeExpAge > 0 && tMatch["LifeExpAge"].GetInt32() != tC_LifeExpAge) {
          tMatch["LifeExpAge"].MyData = tC_LifeExpAge;
          changed = true;
        }

        if (changed == true) {
          string tComment = "Update";
          // Existing rows are saved with Store.Write and the comment "Update", whereas new rows go
          // through Store.Insert.
          Store.Write(tMatch, my_signature, tComment);
        }

        //read spouse
        if (tGotSpouse) {
          // Looks for existing spouse rows (relationship 1, not deleted) in the matched household;
          // only the first result is updated.
          ArrayList tSpouseQuery = new ArrayList();
          tSpouseQuery.Add(new QueryItem(tPerson,
            "ParentGuid = '"+tNewHousehold.MyGuid+"' AND IsDeleted = 0 AND Relationship = "+1,
            "NameLast, NameFirst, NameMiddle"));
          ArrayList tSpouseResult = Store.Query(tSpouseQuery);
          if (tSpouseResult.Count > 0) {
            TableBasic tSpouseData = (TableBasic) tSpouseResult[0];
            changed = false;
            // Unlike the client's fields, spouse fields are replaced by the packet values whenever
            // they differ, including empty names and a zero life expectancy when SpouseLifeExpAge
            // is absent.
            if (String.Compare(tSpouseData["NameFirst"].GetString(), tS_NameFirst, true) != 0) {
              tSpouseData["NameFirst"].MyData = tS_NameFirst;
              changed = true;
            }
            if (String.Compare(tSpouseData["NameMiddle"].GetString(), tS_NameMiddle, true) != 0) {
              tSpouseData["NameMiddle"].MyData = tS_NameMiddle;
              changed = true;
            }
            if (String.Compare(tSpouseData["NameLast"].GetString(), tS_NameLast, true) != 0) {
              tSpouseData["NameLast"].MyData = tS_NameLast;
              changed = true;
            }
            if (changed == true) {
              tSpouseData["Node"].MyData = PersonName.NameFullReverse(tS_NameFirst, tS_NameMiddle, tS_NameLast);
            }

            // With a packet birth date, HasDOB, DateBirth and Age are all set when the stored date
            // differs. Without one, a stored date is cleared to null and Age is synced to the
            // packet age.
            if (tS_DOB.Ticks > 0) {
              if (tSpouseData["HasDOB"].GetInt32() != 1 || tSpouseData["DateBirth"].GetDateTime() != tS_DOB) {
                tSpouseData["HasDOB"].MyData = 1;
                tSpouseData["DateBirth"].MyData = tS_DOB;
                tSpouseData["Age"].MyData = tS_Age;
                changed = true;
              }
            }
            else {
              if (tSpouseData["HasDOB"].GetInt32() != 0) {
                tSpouseData["HasDOB"].MyData = 0;
                tSpouseData["DateBirth"].MyData = null;
                changed = true;
              }
              if (tSpouseData["Age"].GetInt32() != tS_Age) {
                tSpouseData["Age"].MyData = tS_Age;
                changed = true;
              }
            }

            if (tSpouseData["LifeExpAge"].GetInt32() != tS_LifeExpAge) {
              tSpouseData["LifeExpAge"].MyData = tS_LifeExpAge;
              changed = true;
            }

            if (tSpouseData["Sex"].GetInt32() != tS_Sex) {
              tSpouseData["Sex"].MyData = tS_Sex;
              changed = true;
            }

            if (changed == true) {
              string tComment = "Update";
              Store.Write(tSpouseData, my_signature, tComment);
            }
          }
          else {
            // No spouse row exists yet, so one is inserted with relationship 1 and the same fields
            // as in the new-household branch.
            string tParentTable, tParentGuid, tMyName;

            //create and write new spouse
            tParentTable = tNewHousehold.MyName;
            tParentGuid = tNewHousehold.MyGuid;
            tMyName = "Household \"" + tNewHousehold["Family"].GetString() + "\"";
            TableBasic tNewSpouse;
            tNewSpouse = (TableBasic) ((Table) tPerson).Clone(false);
            tNewSpouse["Extension"].MyData = "TelnoVio";
            tNewSpouse.New();
            tNewSpouse.ParentTable = tParentTable;
            tNewSpouse.ParentGuid = tParentGuid;
            tNewSpouse["NameFirst"].MyData = tS_NameFirst;
            tNewSpouse["NameMiddle"].MyData = tS_NameMiddle;
            tNewSpouse["NameLast"].MyData = tS_NameLast;
            tNewSpouse["Node"].MyData = PersonName.NameFullReverse(tS_NameFirst, tS_NameMiddle, tS_NameLast);
            tNewSpouse["Sex"].MyData = tS_Sex;
            if (tS_DOB.Ticks > 0) {
              tNewSpouse["HasDOB"].MyData = 1;
              tNewSpouse["DateBirth"].MyData = tS_DOB;
            }
            else {
              tNewSpouse["HasDOB"].MyData = 0;
            }
            tNewSpouse["Age"].MyData = tS_Age;
            tNewSpouse["LifeExpAge"].MyData = tS_LifeExpAge;
            tNewSpouse["Relationship"].MyData = 1;
            Store.Insert(tNewSpouse, my_signature, "Add to \""+tMyName+"\" {"+tParentTable+"="+tParentGuid+"}");
          }
        }
      }//found a household and person

      //done with household and person, now setup contact data

      //setup contact address
      if (tC_AddLine1.Length > 0) {
        ArrayList tAddressQuery = new ArrayList();
        tAddressQuery.Add(new QueryItem(tAddress,
          "ParentGuid = '"+tNewHousehold.MyGuid+"' AND IsDeleted = 0 AND Address = '"+SQLEscape.Out(tC_AddLine1)+"'",
          "Type"));
        ArrayList tAddressResult = Store.Query(tAddressQuery);
        if (tAddressResult.Count == 0) {
          // A new address is added as non-primary, of type Home, with every packet address field,
          // empty ones included.
          string tParentTable = tNewHousehold.MyName;
          string tParentGuid = tNewHousehold.MyGuid;
          string tMyName = "Household \"" + tNewHousehold["Family"].GetString() + "\"";
          TableBasic tNewAddress = (TableBasic) ((Table) tAddress).Clone(false);
          tNewAddress["Extension"].MyData = "TelnoVio";
          tNewAddress.New();
          tNewAddress.ParentTable = tParentTable;
          tNewAddress.ParentGuid = tParentGuid;
          tNewAddress["IsPrimary"].MyData = false;
          tNewAddress["Type"].MyData = "Home";
          tNewAddress["Address"].MyData = tC_AddLine1;
          tNewAddress["Address2"].MyData = tC_AddLine2;
          tNewAddress["City"].MyData = tC_City;
          tNewAddress["StateCode"].MyData = tC_StateCode;
          tNewAddress["StateName"].MyData = tC_StateName;
          tNewAddress["Country"].MyData = tC_Country;
          tNewAddress["Zip"].MyData = tC_Zip;
          Store.Insert(tNewAddress, my_signature, "Add to \""+tMyName+"\" {"+tParentTable+"="+tParentGuid+"}");
        }
        else {
          // Only the first matching address is updated, and only with packet values that are
          // non-empty and differ case-sensitively; StateName is copied along whenever StateCode
          // changes.
          TableBasic tExistingAddress = (TableBasic) tAddressResult[0];

          bool changed = false;
          string curAddress  = tExistingAddress["Address"].GetString();
          string curAddress2 = tExistingAddress["Address2"].GetString();
          string curCity     = tExistingAddress["City"].GetString();
          string curState    = tExistingAddress["StateCode"].GetString();
          string curCountry  = tExistingAddress["Country"].GetString();
          string curZip      = tExistingAddress["Zip"].GetString();
          if (tC_AddLine1.Length > 0 && String.Compare(tC_AddLine1, curAddress) != 0) {
            tExistingAddress["Address"].MyData = tC_AddLine1;
            changed = true;
          }
          if (tC_AddLine2.Length > 0 && String.Compare(tC_AddLine2, curAddress2) != 0) {
            tExistingAddress["Address2"].MyData = tC_AddLine2;
            changed = true;
          }
          if (tC_City.Length > 0 && String.Compare(tC_City, curCity) != 0) {
            tExistingAddress["City"].MyData = tC_City;
            changed = true;
          }
          if (tC_StateCode.Length > 0 && String.Compare(tC_StateCode, curState) != 0) {
            tExistingAddress["StateCode"].MyData = tC_StateCode;
            tExistingAddress["StateName"].MyData = tC_StateName;
            changed = true;
          }
          if (tC_Country.Length > 0 && String.Compare(tC_Country, curCountry) != 0) {
            tExistingAddress["Country"].MyData = tC_Country;
            changed = true;
          }
          if (tC_Zip.Length > 0 && String.Compare(tC_Zip, curZip) != 0) {
            tExistingAddress["Zip"].MyData = tC_Zip;
            changed = true;
          }
          if (changed == true) {
            string tComment = "Update";
            Store.Write(tExistingAddress, my_signature, tComment);
          }
        }
      }

      //setup contact phone number
      if (tC_Phone.Length > 0) {
        // Phones belong to the person and are matched on a normalized number made by
        // GenNormalize.Filter with GenNormalizeChar.Number; if nothing is left after filtering,
        // the phone is skipped.
        string curValue = GenNormalize.Filter(tC_Phone,GenNormalizeChar.Number);
        if (curValue.Length > 0) {
          ArrayList tPhoneQuery = new ArrayList();
          tPhoneQuery.Add(new QueryItem(tPhone,
            "ParentGuid = '"+tNewPerson.MyGuid+"' AND IsDeleted = 0 AND MyNumberNormal = '"+SQLEscape.Out(curValue)+"'",
            "Type"));
          ArrayList tPhoneResult = Store.Query(tPhoneQuery);
          if (tPhoneResult.Count == 0) {
            string tParentTable = tNewPerson.MyName;
            string tParentGuid = tNewPerson.MyGuid;
            string tParentName = tNewPerson["Node"].GetString();
            TableBasic tNewPhone = (TableBasic) ((Table) tPhone).Clone(false);
            tNewPhone["Extension"].MyData = "TelnoVio";
            tNewPhone.New();
            tNewPhone.ParentTable = tParentTable;
            tNewPhone.ParentGuid = tParentGuid;
            // A new phone keeps the number as entered in MyNumber and the filtered form in
            // MyNumberNormal, the column that later lookups compare.
            tNewPhone["IsPrimary"].MyData = false;
            tNewPhone["Type"].MyData = "Home";
            tNewPhone["MyNumber"].MyData = tC_Phone;
            tNewPhone["MyNumberNormal"].MyData = curValue;
            Store.Insert(tNewPhone, my_signature, "Add to \""+tParentName+"\" {"+tParentTable+"="+tParentGuid+"}");
          }
          else {
            // A phone found by its normalized form has only its entered text refreshed, so a
            // different formatting of the same number overwrites MyNumber.
            TableBasic tExistingPhone = (TableBasic) tPhoneResult[0];

            bool changed = false;
            string curPhone = tExistingPhone["MyNumber"].GetString();
            if (tC_Phone.Length > 0 && String.Compare(tC_Phone, curPhone) != 0) {
              tExistingPhone["MyNumber"].MyData = tC_Phone;
              changed = true;
            }
            if (changed == true) {
              string tComment = "Update";
              Store.Write(tExistingPhone, my_signature, tComment);
            }
          }
        }
      }

      //setup contact e-mail
      if (tC_EMail.Length > 0) {
        // E-mails belong to the person and are matched by exact address among its non-deleted
        // rows.
        string curValue = tC_EMail;
        ArrayList tEMailQuery = new ArrayList();
        tEMailQuery.Add(new QueryItem(tEMail,
          "ParentGuid = '"+tNewPerson.MyGuid+"' AND IsDeleted = 0 AND Address = '"+SQLEscape.Out(curValue)+"'",
          "Address"));
        ArrayList tEMailResult = Store.Query(tEMailQuery);
        if (tEMailResult.Count == 0) {
          string tParentTable = tNewPerson.MyName;
          string tParentGuid = tNewPerson.MyGuid;
          string tParentName = tNewPerson["Node"].GetString();
          TableBasic tNewEMail = (TableBasic) ((Table) tEMail).Clone(false);
          tNewEMail["Extension"].MyData = "TelnoVio";
          tNewEMail.New();
          tNewEMail.ParentTable = tParentTable;
          tNewEMail.ParentGuid = tParentGuid;
          tNewEMail["IsPrimary"].MyData = false;
          tNewEMail["Address"].MyData = tC_EMail;
          Store.Insert(tNewEMail, my_signature, "Add to \""+tParentName+"\" {"+tParentTable+"="+tParentGuid+"}");
        }
        else {
          // An existing e-mail row is rewritten only if its stored text differs case-sensitively
          // from the packet value.
          TableBasic tExistingEMail = (TableBasic) tEMailResult[0];

          bool changed = false;
          string curEMail = tExistingEMail["Address"].GetString();
          if (tC_EMail.Length > 0 && String.Compare(tC_EMail, curEMail) != 0) {
            tExistingEMail["Address"].MyData = tC_EMail;
            changed = true;
          }
          if (changed == true) {
            string tComment = "Update";
            Store.Write(tExistingEMail, my_signature, tComment);
          }
        }
      }

      // Returns the matched or newly inserted person row; in both branches its Tag holds the user,
      // household and person guid chain.
      return (tNewPerson);
    }

    private void LoadLocaleFormat() {
      // Reads the resource only while the value is -1; the resource text is parsed as init-file
      // text and its LocaleFormat entry is cached for this instance.
      if (LocaleFormat == -1) {
        ResLoad R = new ResLoad();
        // The key is RName, a pipe, then the entry name.
        string str_RName = RName + "|" + "LocaleFormat.Init";
        InitFile Init = new InitFile();
        Init.FileText(R.LoadString(str_RName));
        LocaleFormat = Init.GetInt32("LocaleFormat");
      }
    }

  }

}
