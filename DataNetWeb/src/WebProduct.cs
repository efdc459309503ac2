/*
 * Serves the website's product and client pages. It reads product profiles and trims their
 * top-level records with case-insensitive filters, and works out issue-age ranges. It hands a
 * profile to the calculation, graph and print loaders, and reads or writes a client's household,
 * person, address, phone and e-mail records through a WebStore. Settings such as the state list,
 * default state and unlock pass come from .Init texts in a resource keyed by the assembly folder
 * and the DataNetWeb.RFile value. Every filter clears the profile's Root, lists its records, drops
 * the ones that fail and then puts Root back, while the state list is loaded once per instance and
 * cached.
 */
using System;
using System.Xml;
using System.Collections;
using Library;
using DataNetCommon;
using DataNetModule;

namespace DataNetWeb
{
   public class WebProduct
   {
      #region Members

      /// <summary>
      /// Folder of the assembly, taken from AssemblyInfo.RPath; profile file names are appended to
      /// it, and it is passed as is to the calc, graph and print loaders.
      /// </summary>
      private string FPath;
      /// <summary>
      /// Resource key prefix: FPath followed by DataNetWeb.RFile. Each load appends a "|" and an
      /// item name, such as "|StateList.Init" or "|HomeOffice.Init".
      /// </summary>
      private string FName;

      /// <summary>
      /// Cached state list, null until the first LoadStateList call builds it; after that every
      /// state lookup on this instance reads the same list.
      /// </summary>
      private StateList TheStateList;

      #endregion Members

      #region Constructors

      /// <summary>
      /// Only fixes the paths and clears the cache; no resource is read here, so a missing resource
      /// shows up later, when a property or the state list is first used.
      /// </summary>
      public WebProduct()
      {
         AssemblyInfo ainfo = new AssemblyInfo();

         FPath = ainfo.RPath;
         FName = FPath + DataNetWeb.RFile;

         TheStateList = null;
      }

      #endregion Constructors

      #region Tagged State Values

      #region DefaultState

      /// <summary>
      /// Loads DefaultState.Init and reads its DefaultState key on every get, with no caching; any
      /// failure while loading or reading returns an empty string. LoadStateList uses this value as
      /// the list's default.
      /// </summary>
      public String DefaultState
      {
         get
         {
            string ss = string.Empty;

            try
            {
               ResLoad rload = new ResLoad();
               InitFile init = new InitFile();
               init.FileText(rload.LoadString(FName + "|DefaultState.Init"));
               ss = init.GetString("DefaultState");
            }
            catch
            {
            }

            return ss;
         }
      }

      #endregion DefaultState

      #region UnlockPass

      /// <summary>
      /// Loads HomeOffice.Init and reads UnlockPass each time the property is read; failures are
      /// swallowed and give an empty string, so a caller can't tell a missing setting from a load
      /// error.
      /// </summary>
      public String UnlockPass
      {
         get
         {
            string ss = string.Empty;

            try
            {
               ResLoad rload = new ResLoad();
               InitFile init = new InitFile();
               init.FileText(rload.LoadString(FName + "|HomeOffice.Init"));
               ss = init.GetString("UnlockPass");
            }
            catch
            {
            }

            return ss;
         }
      }

      #endregion UnlockPass

      #endregion Tagged State Values

      #region GetStateList

      /// <summary>
      /// Builds the cached list on first use, then hands back a new StateList constructed from it.
      /// </summary>
      public StateList GetStateList()
      {
         //load the statelist
         LoadStateList();
         //return a copy
         return new StateList(TheStateList);
      }

      #endregion GetStateList

      #region GetStateName

      /// <summary>
      /// Linear search of the cached states, matching the code without regard to case, so "tx"
      /// finds an entry coded "TX". Returns that entry's name, or an empty string when no code
      /// matches.
      /// </summary>
      public string GetStateName(string state_code)
      {
         //default return
         string ss = string.Empty;
         
         //load the statelist
         LoadStateList();

         //loop the states
         for(int i = TheStateList.States.Count, j = 0 ; j < i ; j++)
         {
            StateItem si = (StateItem)TheStateList.States[j];

            //is this the one?
            if(string.Compare(state_code, si.StateCode, true) == 0)
            {
               //yes, return its name
               ss = si.StateName;
               break;
            }
         }

         //return our find
         return ss;
      }

      #endregion GetStateName

      #region LoadXXX

      #region LoadProdMarkup

      /// <summary>
      /// Reads profile markup from the file named f, appended directly to the assembly folder, with
      /// "Profile" passed as LoadMarkup's second argument.
      /// </summary>
      public ProdProfile LoadProdMarkup(string f)
      {
         ProdProfile p = new ProdProfile();
         p.LoadMarkup(FPath + f, "Profile");
         return p;
      }

      #endregion LoadProdMarkup

      #region LoadProdResource

      /// <summary>
      /// Same as LoadProdMarkup but goes through LoadResource, again using FPath + f.
      /// </summary>
      public ProdProfile LoadProdResource(string f)
      {
         ProdProfile p = new ProdProfile();
         p.LoadResource(FPath + f);
         return p;
      }

      #endregion LoadProdResource

      #endregion LoadXXX

      #region FilterXXX

      #region FilterIndex

      /// <summary>
      /// Splits the comma list exactly as given: entries are not trimmed, so "a, b" yields " b",
      /// which won't match an Index of "b".
      /// </summary>
      public void FilterIndex(ProdProfile p, string filter)
      {
         FilterIndex(p, filter.Split(','));
      }

      /// <summary>
      /// Keeps only top-level records whose Index value equals one of the filter entries, ignoring
      /// case; every other record is dropped from p itself.
      /// </summary>
      public void FilterIndex(ProdProfile p, string[] filter)
      {
         string root = p.Root;
         // Clearing Root makes ListRecord and the folder + ".Index" keys resolve from the top of
         // the profile; the saved value is put back at the end.
         p.Root = string.Empty;
         // The folder names are captured as an array before any drop, so removing records inside
         // the loop doesn't disturb the iteration.
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            string index = p.GetString(folder + ".Index");

            bool hit = false;
            // i holds the entry count and j walks the entries; the first case-insensitive match
            // sets hit and ends the search.
            for(int i = filter.Length, j = 0 ; j < i ; j++)
            {
               if(string.Compare(index, filter[j], true) == 0)
               {
                  hit = true;
                  break;
               }
            }

            if(hit == false)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterIndex

      #region FilterCompany

      /// <summary>
      /// Comma list handled as in FilterIndex, with the same untrimmed entries, and matched against
      /// each record's Company.
      /// </summary>
      public void FilterCompany(ProdProfile p, string filter)
      {
         FilterCompany(p, filter.Split(','));
      }

      /// <summary>
      /// Keeps only records whose Company equals a filter entry, ignoring case, using the same
      /// clear-Root, list, drop, restore sequence as FilterIndex.
      /// </summary>
      public void FilterCompany(ProdProfile p, string[] filter)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            string company = p.GetString(folder + ".Company");

            bool hit = false;
            for(int i = filter.Length, j = 0 ; j < i ; j++)
            {
               if(string.Compare(company, filter[j], true) == 0)
               {
                  hit = true;
                  break;
               }
            }

            if(hit == false)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterCompany

      #region FilterClass

      /// <summary>
      /// Comma list handled as in FilterIndex, matched against each record's Class.
      /// </summary>
      public void FilterClass(ProdProfile p, string filter)
      {
         FilterClass(p, filter.Split(','));
      }

      /// <summary>
      /// Keeps only records whose Class equals one of the entries, ignoring case; unmatched records
      /// are dropped.
      /// </summary>
      public void FilterClass(ProdProfile p, string[] filter)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            string gclass = p.GetString(folder + ".Class");

            bool hit = false;
            for(int i = filter.Length, j = 0 ; j < i ; j++)
            {
               if(string.Compare(gclass, filter[j], true) == 0)
               {
                  hit = true;
                  break;
               }
            }

            if(hit == false)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterClass

      #region FilterType

      /// <summary>
      /// Comma list handled as in FilterIndex, matched against each record's Type.
      /// </summary>
      public void FilterType(ProdProfile p, string filter)
      {
         FilterType(p, filter.Split(','));
      }

      /// <summary>
      /// Keeps only records whose Type equals one of the entries, ignoring case; unmatched records
      /// are dropped.
      /// </summary>
      public void FilterType(ProdProfile p, string[] filter)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            string gtype = p.GetString(folder + ".Type");

            bool hit = false;
            for(int i = filter.Length, j = 0 ; j < i ; j++)
            {
               if(string.Compare(gtype, filter[j], true) == 0)
               {
                  hit = true;
                  break;
               }
            }

            if(hit == false)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterType

      #region FilterDOP

      /// <summary>
      /// Keeps records that are on offer on the date dop: DateOn must be a DateTime not after dop,
      /// and DateOff, when it is a DateTime, must be after dop. A record with no DateOn is dropped;
      /// one with no DateOff has no end.
      /// </summary>
      public void FilterDOP(ProdProfile p, DateTime dop)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            object obj1 = p.GetData(folder + ".DateOn");
            object obj2 = p.GetData(folder + ".DateOff");

            bool hit = false;
            // Example: DateOn on day 10 and DateOff on day 20. A dop of day 15 passes the first
            // test and fails the second, so hit stays false and the record is kept; a dop of day
            // 20 sets hit and drops it, so DateOff is exclusive.
            if(obj1 is DateTime && dop >= (DateTime)obj1)
            {
               if(obj2 is DateTime && dop >= (DateTime)obj2)
               {
                  hit = true;
               }
            }
            else
            {
               // Reached when DateOn is missing, not a DateTime, or later than dop.
               hit = true;
            }

            if(hit)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterDOP

      #region FilterDOB

      /// <summary>
      /// Drops records whose issue-age band doesn't contain the client's age at dop. Age().Mode
      /// chooses the calculation: 0 uses PersonAge.CalcAgeLast, 1 uses CalcAgeNearest, and any
      /// other mode leaves age at 0, so only bands that include 0 survive.
      /// </summary>
      public void FilterDOB(ProdProfile p, DateTime dop, DateTime dob)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            int num_n = p.GetInt32(folder + ".Age().IssueMin");
            int num_x = p.GetInt32(folder + ".Age().IssueMax");
            int mode = p.GetInt32(folder + ".Age().Mode");

            int age = 0;
            switch(mode)
            {
               case 0:
                  age =  PersonAge.CalcAgeLast(dob, dop);
                  break;
               case 1:
                  age =  PersonAge.CalcAgeNearest(dob, dop);
                  break;
            }

            // Both bounds are inclusive: with IssueMin 18 and IssueMax 65, ages 18 and 65 stay,
            // while 17 or 66 cause a drop.
            if(age < num_n || age > num_x)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      /// <summary>
      /// State-aware form: for each record it reads the age block under StateSpecific(state), and
      /// falls back to the record's general Age() block when that block has no Root key.
      /// </summary>
      public void FilterDOB(ProdProfile p, DateTime dop, DateTime dob, String state)
      {
         string root = p.Root;
         p.Root = string.Empty;
         // qual is built once, and search is reset to it for every record because an earlier
         // record may have cleared it. With state "TX", keys read like
         // F1.StateSpecific(TX).Age().IssueMin.
         string search, qual = ".StateSpecific(" + state + ")";
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            search = qual;
            if(p.Exists(folder + search + ".Age().Root") == false)
            {
               search = string.Empty;
            }
            int num_n = p.GetInt32(folder + search + ".Age().IssueMin");
            int num_x = p.GetInt32(folder + search + ".Age().IssueMax");
            int mode = p.GetInt32(folder + search + ".Age().Mode");

            int age = 0;
            switch(mode)
            {
               case 0:
                  age =  PersonAge.CalcAgeLast(dob, dop);
                  break;
               case 1:
                  age =  PersonAge.CalcAgeNearest(dob, dop);
                  break;
            }

            if(age < num_n || age > num_x)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterDOB

      #region FilterState

      /// <summary>
      /// Keeps records whose State() entry under the filter key reads as non-zero; filter is a
      /// single key, not a comma list, and is used as given.
      /// </summary>
      public void FilterState(ProdProfile p, string filter)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         foreach(string folder in folders)
         {
            int state = p.GetInt32(folder + ".State()." + filter);
            if(state == 0)
            {
               p.DropRecord(folder);
            }
         }
         p.Root = root;
      }

      #endregion FilterState

      #endregion FilterXXX

      #region GetXXX

      #region GetAgeRange

      /// <summary>
      /// Widens age_min and age_max to cover every top-level record's IssueMin and IssueMax. The
      /// first record seeds both values, so the caller's inputs are overwritten, and with no
      /// records they come back unchanged. Example: bands 18 to 60 and 0 to 75 give 0 and 75.
      /// </summary>
      public void GetAgeRange(ProdProfile p, ref int age_min, ref int age_max)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string[] folders = p.ListRecord(string.Empty);
         for(int i = folders.Length, j = 0 ; j < i ; j++)
         {
            int num_n = p.GetInt32(folders[j] + ".Age().IssueMin");
            int num_x = p.GetInt32(folders[j] + ".Age().IssueMax");
            if(j == 0)
            {
               age_min = num_n;
               age_max = num_x;
            }
            else
            {
               age_min = Math.Min(age_min, num_n);
               age_max = Math.Max(age_max, num_x);
            }
         }
         p.Root = root;
      }

      #endregion GetAgeRange

      #region GetAgeRange

      /// <summary>
      /// Same span, but each record's band comes from its StateSpecific(state) Age() block when
      /// that block's Root exists, otherwise from the general block, as in the state form of
      /// FilterDOB.
      /// </summary>
      public void GetAgeRange(ProdProfile p, ref int age_min, ref int age_max, String state)
      {
         string root = p.Root;
         p.Root = string.Empty;
         string search, qual = ".StateSpecific(" + state + ")";
         string[] folders = p.ListRecord(string.Empty);
         for(int i = folders.Length, j = 0 ; j < i ; j++)
         {
            search = qual;
            if(p.Exists(folders[j] + search + ".Age().Root") == false)
            {
               search = string.Empty;
            }
            int num_n = p.GetInt32(folders[j] + search + ".Age().IssueMin");
            int num_x = p.GetInt32(folders[j] + search + ".Age().IssueMax");
            if(j == 0)
            {
               age_min = num_n;
               age_max = num_x;
            }
            else
            {
               age_min = Math.Min(age_min, num_n);
               age_max = Math.Max(age_max, num_x);
            }
         }
         p.Root = root;
      }

      #endregion GetAgeRange

      #endregion GetXXX

      #region InvokeXXX

      /// <summary>
      /// Passes the assembly folder and the object name stored under the profile's ObjCalc key to
      /// ProdCalcLoad, along with the profile, the three packets and the action string.
      /// </summary>
      public void InvokeCalc(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, string action)
      {
         ProdCalcLoad.Invoke(FPath, p.GetString("ObjCalc"), p, DataPerson, DataIn, DataOut, action);
      }

      /// <summary>
      /// Graph counterpart: the ObjGraph key names the object, and the options packet and the Graph
      /// g are passed along as well.
      /// </summary>
      public void InvokeGraph(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph g)
      {
         ProdGraphLoad.Invoke(FPath, p.GetString("ObjGraph"), p, DataPerson, DataIn, DataOut, DataOption, g);
      }

      /// <summary>
      /// Print counterpart: ObjPrint names the object, and the options packet and the Canvas c are
      /// passed along.
      /// </summary>
      public void InvokePrint(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas c)
      {
         ProdPrintLoad.Invoke(FPath, p.GetString("ObjPrint"), p, DataPerson, DataIn, DataOut, DataOption, c);
      }

      #endregion InvokeXXX

      #region ReadTreeIllXXX

      #region ReadTreeIll

      /// <summary>
      /// Convenience overload that opens a new WebStore for this one call.
      /// </summary>
      public ProdClientList ReadTreeIll(string id_agent, string table, string extension, string comment)
      {
         WebStore Store = new WebStore();
         return ReadTreeIll(id_agent, table, extension, comment, Store);
      }

      /// <summary>
      /// Two-stage read: a root query under the agent id fetches non-deleted Person rows with
      /// Relationship 0, sorted by Node. One product query per client is then batched into part_q
      /// and run in a single Store.Query call. The returned list holds every client item first,
      /// followed by every product item.
      /// </summary>
      public ProdClientList ReadTreeIll(string id_agent, string table, string extension, string comment, WebStore Store)
      {
         ProdClientList clientlist = new ProdClientList();

         //tell store about our products and types
         Table client_table = Store["Person"];
         Table product_table = Store[table];

         //query
         BasicRootQuery query = new BasicRootQuery();

         //for root
         query.root_guid = id_agent;

         //for first query
         string p1 = "IsDeleted = 0 AND Relationship = 0";
         string o1 = "Node";
         string[] f1 = {"Photo"};
         query.q_list.Add(new QueryItem(client_table, p1, o1, f1));

         //read query into store
         Store.RootQuery(query);
         
         //storage
         ArrayList part_q = new ArrayList();

         //put results into our packet in client-product pairs
         //and the products can be pre-sorted to speed up gui activity
         foreach(TableBasic client in query.result)
         {
            //add client to export visible 
            clientlist.Add(new ProdClientItem(client));

            //for second query
            string p2 = "ParentGuid = '" + client.MyGuid + "'" +
               " AND IsDeleted = 0" +
               " AND Extension = '" + Quote(extension) + "'" +
               " AND Comment = '" + Quote(comment) + "'";
            // Each client's products are asked for newest first by DateActivity. Extension and
            // Comment pass through Quote, so a value like it's becomes it''s inside the literal.
            string o2 = "DateActivity DESC";
            string[] f2 =
            {"SourceFunds", "DataIn", "DataOut", "DataOptPrint", "TheCanvas", "TheGraphs"};
            part_q.Add(new QueryItem(product_table, p2, o2, f2));
         }

         // With no clients, no product query is made and the list comes back empty.
         if(part_q.Count > 0)
         {
            //read query into store
            ArrayList focused = Store.Query(part_q);

            //and hide in export opaque 
            foreach(TableBasic product in focused)
            {
               clientlist.Add(new ProdIllItem(product));
            }
         }

         return clientlist;
      }

      #endregion ReadTreeIll

      #region ReadTreeIllDate

      /// <summary>
      /// All these overloads funnel into the DateTime form: a TimeSpan is subtracted from today's
      /// date, months are counted back with AddMonths, and overloads without a store open a new
      /// WebStore.
      /// </summary>
      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, TimeSpan span)
      {
         WebStore Store = new WebStore();
         return ReadTreeIllDate(id_agent, table, extension, comment, span, Store);
      }

      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, TimeSpan span, WebStore Store)
      {
         // Example: a span of 30 days gives the date 30 days before today, at midnight.
         DateTime date = DateTime.Today - span;
         return ReadTreeIllDate(id_agent, table, extension, comment, date, Store);
      }

      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, int months)
      {
         WebStore Store = new WebStore();
         return ReadTreeIllDate(id_agent, table, extension, comment, months, Store);
      }

      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, int months, WebStore Store)
      {
         // AddMonths clamps to the month's last day, so one month back from the 31st of a month
         // lands on the last day of the shorter month before it.
         DateTime date = DateTime.Today.AddMonths(-months);
         return ReadTreeIllDate(id_agent, table, extension, comment, date, Store);
      }

      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, DateTime date)
      {
         WebStore Store = new WebStore();
         return ReadTreeIllDate(id_agent, table, extension, comment, date, Store);
      }

      /// <summary>
      /// Like ReadTreeIll, but a client is listed only when a count of its non-deleted product rows
      /// with the given extension and a DateActivity after date is above zero, and its product
      /// query adds the same date limit. The count leaves out Comment, so a client can be listed
      /// even when none of its recent rows match comment.
      /// </summary>
      public ProdClientList ReadTreeIllDate(string id_agent, string table, string extension, string comment, DateTime date, WebStore Store)
      {
         ProdClientList clientlist = new ProdClientList();

         //tell store about our products and types
         Table client_table = Store["Person"];
         Table product_table = Store[table];

         //query
         BasicRootQuery query = new BasicRootQuery();

         //for root
         query.root_guid = id_agent;

         //for first query
         string p1 = "IsDeleted = 0 AND Relationship = 0";
         string o1 = "Node";
         string[] f1 = {"Photo"};
         query.q_list.Add(new QueryItem(client_table, p1, o1, f1));

         //read query into store
         Store.RootQuery(query);
         
         //storage
         ArrayList part_q = new ArrayList();

         //put results into our packet in client-product pairs
         //and the products can be pre-sorted to speed up gui activity
         foreach(TableBasic client in query.result)
         {
            //are there any recent product rows?
            ArrayList part_c = new ArrayList();
            // The date goes in as yyyy-MM-dd between # marks, and the comparison is strict, so
            // rows dated exactly on date are excluded. One Store.Count call is made for each
            // client.
            part_c.Add(new CountItem(table, "MyGuid", "ParentGuid = '" + client.MyGuid + "'" +
               " AND IsDeleted = 0" +
               " AND Extension = '" + Quote(extension) + "'" +
               " AND DateActivity > #" + date.ToString("yyyy-MM-dd") + "#"));
            if(Store.Count(part_c) > 0)
            {
               //add client to export visible 
               clientlist.Add(new ProdClientItem(client));

               //for second query
               string p2 = "ParentGuid = '" + client.MyGuid + "'" +
                  " AND IsDeleted = 0" +
                  " AND Extension = '" + Quote(extension) + "'" +
                  " AND Comment = '" + Quote(comment) + "'" +
                  " AND DateActivity > #" + date.ToString("yyyy-MM-dd") + "#";
               string o2 = "DateActivity DESC";
               string[] f2 =
               {"SourceFunds", "DataIn", "DataOut", "DataOptPrint", "TheCanvas", "TheGraphs"};
               part_q.Add(new QueryItem(product_table, p2, o2, f2));
            }
         }

         if(part_q.Count > 0)
         {
            //read query into store
            ArrayList focused = Store.Query(part_q);

            //and hide in export opaque 
            foreach(TableBasic product in focused)
            {
               clientlist.Add(new ProdIllItem(product));
            }
         }

         return clientlist;
      }

      #endregion ReadTreeIllDate

      #endregion ReadTreeIllXXX

      #region ClientXXX

      /// <summary>
      /// Convenience overload that opens a new WebStore for this one call.
      /// </summary>
      public Packet ClientRead(string id_household, string id_person)
      {
         WebStore Store = new WebStore();
         return ClientRead(id_household, id_person, Store);
      }

      /// <summary>
      /// Builds a tree under the household: its non-deleted addresses by Type, the Person whose
      /// MyGuid equals id_person, and that person's non-deleted phones and e-mails. IDHousehold is
      /// always set; the person, primary phone, primary e-mail and primary address keys, plus
      /// whatever each Pull adds for "Client", appear only when those records are found.
      /// </summary>
      public Packet ClientRead(string id_household, string id_person, WebStore Store)
      {
         // Passed to TableAddress.Pull as 0; nothing in this method changes it.
         int highlight_mode = 0;

         Packet pout = new Packet();

         //set up a schema based upon our Household
         BasicTreeSchema schema_h = new BasicTreeSchema();

         //add all of our addresses
         TableBasic table_x = Store.GetTable("Address");
         BasicNodeSchema schema_x = new BasicNodeSchema(table_x, "IsDeleted = 0", "Type");
         schema_h.my_child.Add(schema_x);

         //set up a schema based around any Person
         TableBasic table_per = Store.GetTable("Person");
         // The person is chosen by its quoted id; the order by Relationship and then Age
         // descending only matters if more than one row matches.
         BasicNodeSchema schema_per = new BasicNodeSchema(table_per, "MyGuid = '" + Quote(id_person) + "'", "Relationship, Age DESC");
         schema_h.my_child.Add(schema_per);

         //add all of said person's phones
         TableBasic table_ph = Store.GetTable("Phone");
         BasicNodeSchema schema_ph = new BasicNodeSchema(table_ph, "IsDeleted = 0", "Type");
         schema_per.my_child.Add(schema_ph);

         //add all of said person's emails
         TableBasic table_e = Store.GetTable("EMail");
         BasicNodeSchema schema_e = new BasicNodeSchema(table_e, "IsDeleted = 0", "Address");
         schema_per.my_child.Add(schema_e);

         //bring it to life using the schema
         BasicTreeData data_h = Store.Tree(schema_h, id_household);

         //convey Household info
         pout["IDHousehold"] = id_household;

         //bring out the person
         BasicNodeData data_per = data_h.FindNode(id_person);
         // When id_person isn't in the household tree, no person, phone or e-mail keys are
         // written.
         if(data_per != null)
         {
            pout["IDPerson"] = data_per.my_table.MyGuid;
            //username info
            DataNetUtil.TablePerson.Pull(pout, data_per.my_table, "Client");

            //the primary phone
            BasicNodeData data_phx = data_per.ChildPrimary("Phone");
            if(data_phx != null)
            {
               pout["IDPhone"] = data_phx.my_table.MyGuid;
               DataNetUtil.TablePhone.Pull(pout, data_phx.my_table, "Client");
            }

            //the primary email
            BasicNodeData data_ex = data_per.ChildPrimary("EMail");
            if(data_ex != null)
            {
               pout["IDEMail"] = data_ex.my_table.MyGuid;
               DataNetUtil.TableEMail.Pull(pout, data_ex.my_table, "Client");
            }
         }

         //the primary address
         BasicNodeData data_addy = data_h.ChildPrimary("Address");
         // The address belongs to the household rather than the person, so it is read even when no
         // person was found.
         if(data_addy != null)
         {
            pout["IDAddress"] = data_addy.my_table.MyGuid;
            DataNetUtil.TableAddress.Pull(pout, data_addy.my_table, "Client", highlight_mode);
         }

         return pout;
      }

      /// <summary>
      /// Convenience overload that opens a new WebStore for this one call.
      /// </summary>
      public void ClientWrite(string my_signature, Packet data_person)
      {
         WebStore Store = new WebStore();
         ClientWrite(my_signature, data_person, Store);
         return;
      }

      /// <summary>
      /// Saves a client form to the store in five steps: household, person, address, phone, then
      /// e-mail. Each step reads the record when its ID in data_person is set and writes only
      /// fields that differ; otherwise it creates a record with Extension TelnoVio, links it to its
      /// parent and inserts it. New GUIDs are written back into data_person, so a second call with
      /// the same packet updates instead of inserting.
      /// </summary>
      public void ClientWrite(string my_signature, Packet data_person, WebStore Store)
      {
         string AgentTable = data_person.GetString("AgentTable");
         string AgentGuid = data_person.GetString("AgentGuid");
         string AgentTag = data_person.GetString("AgentTag");

         string IDHousehold = data_person.GetString("IDHousehold");
         string IDPerson = data_person.GetString("IDPerson");
         string IDAddress = data_person.GetString("IDAddress");
         string IDPhone = data_person.GetString("IDPhone");
         string IDEMail = data_person.GetString("IDEMail");
         string NameFirst = data_person.GetString("ClientNameFirst");
         string NameMiddle = data_person.GetString("ClientNameMiddle");
         string NameLast = data_person.GetString("ClientNameLast");
         int Sex = data_person.GetInt32("ClientSex");
         // A zero-tick DateTime means no birth date; the later Ticks > 0 checks depend on it.
         DateTime DOB = new DateTime(0L);
         if(data_person.TestValue("ClientDOB"))
         {
            DOB = data_person.GetDateTime("ClientDOB");
         }
         int Age = data_person.GetInt32("ClientAge");

         // The household is named by the last name alone.
         string NameHouse = NameLast;
         string NamePersons = PersonName.NameFirst(NameFirst, NameMiddle);
         string NamePersonLast = string.Empty;

         // NamePersonLast is always empty here, so the " and " joiner is never added: NameTag
         // becomes NameLast, a comma and the PersonName.NameFirst result, or just NameLast when
         // that result is empty.
         string NameTag = NameHouse;
         if(NamePersons.Length > 0 || NamePersonLast.Length > 0)
         {
            string aand = string.Empty;
            if(NamePersons.Length > 0 && NamePersonLast.Length > 0)
            {
               aand = " and ";
            }
            NameTag = NameTag + ", " + NamePersons + aand + NamePersonLast;
         }

         TableBasic theHousehold = (TableBasic)Store["Household"].Clone(false);
         if(IDHousehold.Length > 0)
         {
            theHousehold.MyGuid = IDHousehold;
            //get it
            Store.Read(theHousehold);
            //has it changed?
            bool changed = false;
            // These comparisons ignore case, so a change only in letter case is not saved; the
            // same holds for every field compared below.
            if(string.Compare(theHousehold["Family"].GetString(), NameHouse, true) != 0)
            {
               theHousehold["Family"].MyData = NameHouse;
               changed = true;
            }
            if(string.Compare(theHousehold["Node"].GetString(), NameTag, true) != 0)
            {
               theHousehold["Node"].MyData = NameTag;
               changed = true;
            }
            //save if changed
            if(changed)
            {
               Store.Update(theHousehold);
            }
         }
         else
         {
            //settings
            string my_table = AgentTable;
            string my_guid = AgentGuid;
            string my_tag = AgentTag;
            //create
            theHousehold["Extension"].MyData = "TelnoVio";
            // A new household is parented to the agent's record named by AgentTable and AgentGuid
            // rather than to any existing record.
            theHousehold.New();
            //link up
            theHousehold.ParentTable = my_table;
            theHousehold.ParentGuid = my_guid;
            //settings
            theHousehold["Family"].MyData = NameHouse;
            theHousehold["Node"].MyData = NameTag;
            //save it
            string comm = "Add to \"" + my_tag + "\" {" + my_table + "=" + my_guid + "}";
            // The change comment reads Add to "tag" {table=guid}, built from the agent fields; the
            // same pattern is used for every insert below.
            Store.Insert(theHousehold, my_signature, comm);

            //pass back ourselves
            data_person["IDHousehold"] = theHousehold.MyGuid;

            //push stat back onto the household
            BasicLogBook lb = theHousehold.TheLogbook;
            // Takes the logbook entry at IndexCreate right after Insert; its date and signature go
            // into the household's Stats as a Stats element holding an Add element, saved with a
            // second Update.
            BasicLogEntry log = lb[lb.IndexCreate];
            XmlDocument doc = new XmlDocument();
            XmlElement node0 = doc.CreateElement("Stats");
            doc.AppendChild(node0);
            XmlElement node = doc.CreateElement("Add");
            node0.AppendChild(node);
            node.SetAttribute("Date", log.TheDate);
            node.SetAttribute("Signature", log.TheSignature);
            theHousehold["Stats"].MyData = doc.OuterXml;
            Store.Update(theHousehold);

            //push stat into owner's profile
            TableBasic theProfile = (TableBasic)Store["UserProfile"].Clone(false);
            theProfile.MyGuid = AgentGuid;
            Store.Read(theProfile);
            string old_UP = theProfile["Stats"].GetString();
            // The agent's profile stats are only touched when its Stats text is already non-empty;
            // an empty one is left as it is.
            if(old_UP.Length > 0)
            {
               doc = new XmlDocument();
               try
               {
                  // A parse error is swallowed, and the checks below add any missing Stats,
                  // LastAdd or Count element before writing.
                  doc.LoadXml(old_UP);
               }
               catch
               {
               }
               XmlElement node1 = doc["Stats"];
               if(node1 == null)
               {
                  node1 = doc.CreateElement("Stats");
                  doc.AppendChild(node1);
               }
               XmlElement node2 = node1["LastAdd"];
               if(node2 == null)
               {
                  node2 = doc.CreateElement("LastAdd");
                  node1.AppendChild(node2);
               }
               // LastAdd records the new household's type, joined from its table name and
               // extension by DataNetType.Join, plus its Node tag and the creation date and
               // signature.
               node2.SetAttribute("Type", DataNetType.Join(theHousehold.MyName, theHousehold["Extension"].GetString()));
               node2.SetAttribute("Node", theHousehold["Node"].GetString());
               node2.SetAttribute("Date", log.TheDate);
               node2.SetAttribute("Signature", log.TheSignature);
               XmlElement node3 = node1["Count"];
               if(node3 == null)
               {
                  node3 = doc.CreateElement("Count");
                  node1.AppendChild(node3);
               }
               //and count them
               ArrayList cq = new ArrayList();
               // Total counts households that match WhereAll and have the agent as parent, the new
               // household included since it was inserted above.
               CountItem hc_item = new CountItem(
                  theHousehold.MyName, "MyGuid",
                  theHousehold.WhereAll + " AND ParentGuid = '" + Quote(theHousehold.ParentGuid) + "'");
               cq.Add(hc_item);
               int hc_count = Store.Count(cq);
               node3.SetAttribute("Total", hc_count.ToString());
               //save anything changed
               string new_UP = doc.OuterXml;
               // Plain string comparison: the profile is written only when the XML text has
               // changed.
               if(new_UP != old_UP)
               {
                  theProfile["Stats"].MyData = new_UP;
                  Store.Update(theProfile);
               }
            }
         }

         //------------------------------------------------------------------------

         TableBasic thePerson = (TableBasic)Store["Person"].Clone(false);
         if(IDPerson.Length > 0)
         {
            thePerson.MyGuid = IDPerson;
            //get it
            Store.Read(thePerson);
            //has it changed?
            bool changed = false;
            if(string.Compare(thePerson["NameFirst"].GetString(), NameFirst, true) != 0)
            {
               thePerson["NameFirst"].MyData = NameFirst;
               changed = true;
            }
            if(string.Compare(thePerson["NameMiddle"].GetString(), NameMiddle, true) != 0)
            {
               thePerson["NameMiddle"].MyData = NameMiddle;
               changed = true;
            }
            if(string.Compare(thePerson["NameLast"].GetString(), NameLast, true) != 0)
            {
               thePerson["NameLast"].MyData = NameLast;
               changed = true;
            }
            // Node is rebuilt only after a name change; at this point changed reflects the name
            // tests alone, and the DOB, Age and Sex checks below set it only to trigger the write.
            if(changed)
            {
               thePerson["Node"].MyData = PersonName.NameFullReverse(NameFirst, NameMiddle, NameLast);
            }
            // DOB cases: no stored date plus a form date sets both fields; a stored date plus a
            // form date rewrites only when they differ; a stored date with no form date clears
            // HasDOB and nulls DateBirth.
            if(thePerson["HasDOB"].GetInt32() == 0)
            {
               if(DOB.Ticks > 0)
               {
                  thePerson["HasDOB"].MyData = 1;
                  thePerson["DateBirth"].MyData = DOB;
                  changed = true;
               }
            }
            else
            {
               if(DOB.Ticks > 0)
               {
                  if(thePerson["DateBirth"].GetDateTime() != DOB)
                  {
                     thePerson["DateBirth"].MyData = DOB;
                     changed = true;
                  }
               }
               else
               {
                  thePerson["HasDOB"].MyData = 0;
                  thePerson["DateBirth"].MyData = null;
                  changed = true;
               }
            }
            if(thePerson["Age"].GetInt32() != Age)
            {
               thePerson["Age"].MyData = Age;
               changed = true;
            }
            if(thePerson["Sex"].GetInt32() != Sex)
            {
               thePerson["Sex"].MyData = Sex;
               changed = true;
            }
            if(changed)
            {
               string comm = "Update";
               // Person, address, phone and e-mail updates go through Store.Write with the
               // signature and an Update comment.
               Store.Write(thePerson, my_signature, comm);
            }
         }
         else
         {
            //predefines
            string my_table = theHousehold.MyName;
            string my_guid = theHousehold.MyGuid;
            // The new person hangs under the household, and the household's Family name goes into
            // the tag of the change comment.
            string my_tag = "Household \"" + theHousehold["Family"].GetString() + "\"";
            //create
            thePerson["Extension"].MyData = "TelnoVio";
            thePerson.New();
            //link up
            thePerson.ParentTable = my_table;
            thePerson.ParentGuid = my_guid;
            //settings
            thePerson["NameFirst"].MyData = NameFirst;
            thePerson["NameMiddle"].MyData = NameMiddle;
            thePerson["NameLast"].MyData = NameLast;
            thePerson["Node"].MyData = PersonName.NameFullReverse(NameFirst, NameMiddle, NameLast);
            thePerson["Sex"].MyData = Sex;
            if(DOB.Ticks > 0)
            {
               thePerson["HasDOB"].MyData = 1;
               thePerson["DateBirth"].MyData = DOB;
            }
            else
            {
               thePerson["HasDOB"].MyData = 0;
            }
            thePerson["Age"].MyData = Age;
            // New persons get Relationship 0, the value the root queries in ReadTreeIll and
            // ReadTreeIllDate select on.
            thePerson["Relationship"].MyData = 0;
            //save it
            string comm = "Add to \"" + my_tag + "\" {" + my_table + "=" + my_guid + "}";
            Store.Insert(thePerson, my_signature, comm);

            //pass back ourselves
            data_person["IDPerson"] = thePerson.MyGuid;
         }

         //pass back what we did
         data_person["ClientTable"] = thePerson.MyName;
         // ClientTable, ClientGuid and ClientTag describe the person whether it was just inserted
         // or updated.
         data_person["ClientGuid"] = thePerson.MyGuid;
         data_person["ClientTag"] = thePerson["Node"].GetString();

         //------------------------------------------------------------------------

         string AddLine1 = data_person.GetString("ClientAddLine1");
         string AddLine2 = data_person.GetString("ClientAddLine2");
         // When both address lines are empty, the single ClientAddress field becomes line one, and
         // line two stays empty.
         if(AddLine1.Length == 0 && AddLine2.Length == 0)
         {
            AddLine1 = data_person.GetString("ClientAddress");
         }
         string City = data_person.GetString("ClientCity");
         string StateCode = data_person.GetString("ClientStateCode");
         string StateName = data_person.GetString("ClientStateName");
         string Country = data_person.GetString("ClientCountry");
         string Zip = data_person.GetString("ClientZip");

         TableBasic thePostal = (TableBasic)Store["Address"].Clone(false);
         if(IDAddress.Length > 0)
         {
            thePostal.MyGuid = IDAddress;
            //get it
            Store.Read(thePostal);
            //has it changed?
            bool changed = false;
            if(string.Compare(thePostal["Address"].GetString(), AddLine1, true) != 0)
            {
               thePostal["Address"].MyData = AddLine1;
               changed = true;
            }
            if(string.Compare(thePostal["Address2"].GetString(), AddLine2, true) != 0)
            {
               thePostal["Address2"].MyData = AddLine2;
               changed = true;
            }
            if(string.Compare(thePostal["City"].GetString(), City, true) != 0)
            {
               thePostal["City"].MyData = City;
               changed = true;
            }
            if(string.Compare(thePostal["StateCode"].GetString(), StateCode, true) != 0)
            {
               thePostal["StateCode"].MyData = StateCode;
               changed = true;
            }
            if(string.Compare(thePostal["StateName"].GetString(), StateName, true) != 0)
            {
               thePostal["StateName"].MyData = StateName;
               changed = true;
            }
            if(string.Compare(thePostal["Country"].GetString(), Country, true) != 0)
            {
               thePostal["Country"].MyData = Country;
               changed = true;
            }
            if(string.Compare(thePostal["Zip"].GetString(), Zip, true) != 0)
            {
               thePostal["Zip"].MyData = Zip;
               changed = true;
            }
            if(changed)
            {
               string comm = "Update";
               Store.Write(thePostal, my_signature, comm);
            }
         }
         else
         {
            //settings
            string my_table = theHousehold.MyName;
            string my_guid = theHousehold.MyGuid;
            string my_tag = "Household \"" + theHousehold["Family"].GetString() + "\"";
            //create
            thePostal["Extension"].MyData = "TelnoVio";
            thePostal.New();
            //link up
            thePostal.ParentTable = my_table;
            thePostal.ParentGuid = my_guid;
            //settings
            thePostal["IsPrimary"].MyData = false;
            thePostal["Type"].MyData = "Home";
            thePostal["Address"].MyData = AddLine1;
            thePostal["Address2"].MyData = AddLine2;
            thePostal["City"].MyData = City;
            thePostal["StateCode"].MyData = StateCode;
            thePostal["StateName"].MyData = StateName;
            thePostal["Country"].MyData = Country;
            thePostal["Zip"].MyData = Zip;
            //save it
            string comm = "Add to \"" + my_tag + "\" {" + my_table + "=" + my_guid + "}";
            Store.Insert(thePostal, my_signature, comm);

            //pass back ourselves
            data_person["IDAddress"] = thePostal.MyGuid;
         }

         //------------------------------------------------------------------------

         string Phone = data_person.GetString("ClientPhone");
         // The normalized copy is stored beside the raw number and compared separately, so a
         // change in either one rewrites the phone.
         string PhoneNormal = GenNormalize.Filter(Phone, GenNormalizeChar.All);

         TableBasic thePhone = (TableBasic)Store["Phone"].Clone(false);
         // Phone cases: a number with an ID updates the record, a number without one inserts it
         // under the person, no number with an ID deletes the record and clears IDPhone, and no
         // number without an ID does nothing.
         if(Phone.Length > 0)
         {
            if(IDPhone.Length > 0)
            {
               thePhone.MyGuid = IDPhone;
               //get it
               Store.Read(thePhone);
               //has it changed?
               bool changed = false;
               if(string.Compare(thePhone["MyNumber"].GetString(), Phone, true) != 0)
               {
                  thePhone["MyNumber"].MyData = Phone;
                  changed = true;
               }
               if(string.Compare(thePhone["MyNumberNormal"].GetString(), PhoneNormal, true) != 0)
               {
                  thePhone["MyNumberNormal"].MyData = PhoneNormal;
                  changed = true;
               }
               if(changed)
               {
                  string comm = "Update";
                  Store.Write(thePhone, my_signature, comm);
               }
            }
            else
            {
               //settings
               string my_table = thePerson.MyName;
               string my_guid = thePerson.MyGuid;
               string my_tag = thePerson["Node"].GetString();
               //create
               thePhone["Extension"].MyData = "TelnoVio";
               thePhone.New();
               //link up
               thePhone.ParentTable = my_table;
               thePhone.ParentGuid = my_guid;
               //settings
               thePhone["IsPrimary"].MyData = false;
               thePhone["Type"].MyData = "Home";
               thePhone["MyNumber"].MyData = Phone;
               thePhone["MyNumberNormal"].MyData = PhoneNormal;
               //save it
               string comm = "Add to \"" + my_tag + "\" {" + my_table + "=" + my_guid + "}";
               Store.Insert(thePhone, my_signature, comm);

               //pass back ourselves
               data_person["IDPhone"] = thePhone.MyGuid;
            }
         }
         else
         {
            if(IDPhone.Length > 0)
            {
               thePhone.MyGuid = IDPhone;
               //get it
               Store.Read(thePhone);
               //make new comment
               string comm = "Delete";
               //save it deleted
               Store.Delete(thePhone, my_signature, comm);

               //pass back ourselves
               data_person["IDPhone"] = string.Empty;
            }
         }

         //------------------------------------------------------------------------

         string EMail = data_person.GetString("ClientEMail");

         TableBasic theEMail = (TableBasic)Store["EMail"].Clone(false);
         // E-mail follows the same four cases as the phone, keyed on ClientEMail and IDEMail, with
         // only Address compared.
         if(EMail.Length > 0)
         {
            if(IDEMail.Length > 0)
            {
               theEMail.MyGuid = IDEMail;
               //get it
               Store.Read(theEMail);
               //has it changed?
               bool changed = false;
               if(string.Compare(theEMail["Address"].GetString(), EMail, true) != 0)
               {
                  theEMail["Address"].MyData = EMail;
                  changed = true;
               }
               if(changed)
               {
                  string comm = "Update";
                  Store.Write(theEMail, my_signature, comm);
               }
            }
            else
            {
               //settings
               string my_table = thePerson.MyName;
               string my_guid = thePerson.MyGuid;
               string my_tag = thePerson["Node"].GetString();
               //create
               theEMail["Extension"].MyData = "TelnoVio";
               theEMail.New();
               //link up
               theEMail.ParentTable = my_table;
               theEMail.ParentGuid = my_guid;
               //settings
               theEMail["IsPrimary"].MyData = false;
               theEMail["Address"].MyData = EMail;
               //save it
               string comm = "Add to \"" + my_tag + "\" {" + my_table + "=" + my_guid + "}";
               Store.Insert(theEMail, my_signature, comm);

               //pass back ourselves
               data_person["IDEMail"] = theEMail.MyGuid;
            }
         }
         else
         {
            if(IDEMail.Length > 0)
            {
               theEMail.MyGuid = IDEMail;
               //get it
               Store.Read(theEMail);
               //make new comment
               string comm = "Delete";
               //save it deleted
               Store.Delete(theEMail, my_signature, comm);

               //pass back ourselves
               data_person["IDEMail"] = string.Empty;
            }
         }
      }

      #endregion ClientXXX

      #region LoadStateList

      /// <summary>
      /// Builds TheStateList once: a new StateList takes overrides from StateList.Init, then its
      /// Default comes from DefaultState. A load or parse failure is ignored, so the list keeps
      /// whatever the constructor and Default give it.
      /// </summary>
      private void LoadStateList()
      {
         if(TheStateList == null)
         {
            TheStateList = new StateList();
            try
            {
               ResLoad rload = new ResLoad();
               string init_ext = "StateList.Init";
               InitFile init_file = new InitFile();
               init_file.FileText(rload.LoadString(FName + "|" + init_ext));
               TheStateList.Override(init_file);
            }
            catch
            {
               //just ignoring
            }
            // Placed outside the try so it runs even when StateList.Init fails; DefaultState loads
            // its own resource on this call.
            TheStateList.Default = DefaultState;
         }
         return;
      }

      #endregion LoadStateList

      #region Quote

      /// <summary>
      /// Doubles single quotes for use inside the quoted literals of the query strings, and turns
      /// null into an empty string. Example: it's becomes it''s.
      /// </summary>
      private static string Quote(string value)
      {
         return value == null ? string.Empty : value.Replace("'", "''");
      }

      #endregion Quote

   }
}
