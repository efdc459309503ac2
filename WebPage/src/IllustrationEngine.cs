/*
 * Builds product profiles, data records and output files from a resource folder. The constructor
 * works out paths and reads settings. The state list, database, tables and product profiles are
 * loaded on first use and cached in fields, so later calls reuse them. Products are found through
 * Index.XML, which SetupProduct rebuilds from profile files, and LoadProduct imports a product's
 * whole profile file into TheProducts. Filter methods drop records from a caller's profile,
 * overlay methods merge saved and dated pending changes, and the Invoke methods hand a profile to
 * loaded calc, print or graph code that writes PDF or JPEG files to the output folder under fresh
 * names.
 */
using System;
using System.Xml;
using System.Collections;
using System.Drawing.Imaging;
using Library;

namespace WebPage {

/// <summary>
/// Report Generator
/// </summary>
public class IllustrationEngine {

    // Private Class

    private class IndexItem {
        /// <summary>
        /// One Index.XML entry: a product index and the path, relative to RPath, of the file
        /// holding its profile. A path containing '|' names an entry inside a resource file.
        /// </summary>
        public string Product;
        public string File;

        public IndexItem() {
            Product = String.Empty;
            File = String.Empty;

            return;
        }

        public IndexItem(string Product, string File) {
            this.Product = Product;
            this.File = File;

            return;
        }

        public void MarkupOut(XmlElement e_item) {
            e_item.SetAttribute("Product", Product);
            e_item.SetAttribute("File", File);

            return;
        }

        /// <summary>
        /// Attributes that are missing leave the current values, which are empty strings for an
        /// item built with the default constructor.
        /// </summary>
        public void MarkupIn(XmlElement e_item) {
            if (e_item.HasAttribute("Product")) {
                Product = e_item.GetAttribute("Product");
            }
            if (e_item.HasAttribute("File")) {
                File = e_item.GetAttribute("File");
            }

            return;
        }
    }  // IndexItem

    /// <summary>
    /// The whole Index.XML: an IndexList root element with one IndexItem child per entry, kept in
    /// file order.
    /// </summary>
    private class IndexList {
        public ArrayList List;

        public IndexList() {
            List = new ArrayList();

            return;
        }

        public IndexList(string t) {
            List = new ArrayList();

            MarkupIn(t);

            return;
        }

        public int Count {
            get {
                return List.Count;
            }
        }

        public IndexItem this[int i] {
            get {
                return (IndexItem) List[i];
            }
        }

        /// <summary>
        /// Case-insensitive linear search that returns the position of the first match or -1. When
        /// an index appears twice, the earlier entry wins.
        /// </summary>
        public int Find(string product) {
            int the_result = -1;

            int n = Count;
            for (int i = 0; i < n; i++) {
                IndexItem i_item = this[i];
                if (String.Compare(product, i_item.Product, true) == 0) {
                    the_result = i;
                    break;
                }
            }

            return the_result;
        }

        /// <summary>
        /// Builds a fresh document on each call; SetupProduct writes its OuterXml to Index.XML.
        /// </summary>
        public XmlDocument MarkupOut() {
            XmlDocument Doc = new XmlDocument();

            XmlElement list_node = Doc.CreateElement("IndexList");
            foreach (IndexItem i_item in List) {
                XmlElement item_node = Doc.CreateElement("IndexItem");
                i_item.MarkupOut(item_node);
                list_node.AppendChild(item_node);
            }
            Doc.AppendChild(list_node);

            return Doc;
        }

        /// <summary>
        /// An empty string is skipped and a parse error is swallowed, so a damaged index reads as
        /// having no entries and LoadProduct then reports the product as not found.
        /// </summary>
        public void MarkupIn(string t) {
            if (t.Length > 0) {
                try {
                    XmlDocument Doc = new XmlDocument();
                    Doc.LoadXml(t);
                    MarkupIn(Doc);
                }
                catch {
                }
            }

            return;
        }

        public void MarkupIn(XmlDocument d) {
            XmlElement list_n = d.DocumentElement;

            // Names are compared without case, so lower-case element names are accepted. Any other
            // root name adds nothing, and non-element children such as comments are skipped.
            if ((list_n != null) && (String.Compare(list_n.Name, "IndexList", true) == 0)) {
                foreach (XmlNode n in list_n.ChildNodes) {
                    if ((n.NodeType == XmlNodeType.Element) && (String.Compare(n.Name, "IndexItem", true) == 0)) {
                        XmlElement item_n = (XmlElement) n;
                        IndexItem i_item = new IndexItem();
                        i_item.MarkupIn(item_n);
                        List.Add(i_item);
                    }
                }
            }

            return;
        }
    }  // IndexList

    /// <summary>
    /// Sort key for GetProductAll: a product's Root value and then its Index, both compared without
    /// case. TheRecord rebuilds a record name from the index.
    /// </summary>
    private class ProdItem {
        public string TheRoot;
        public string TheIndex;

        public ProdItem() {
            TheRoot = String.Empty;
            TheIndex = String.Empty;

            return;
        }

        public ProdItem(string the_root, string the_index) {
            TheRoot = the_root;
            TheIndex = the_index;

            return;
        }

        public string TheRecord {
            get {
                // Example: index ABC gives "Product(ABC)", the same form that GetProduct builds.
                return "Product(" + TheIndex + ")";
            }
        }

        /// <summary>
        /// Orders by TheRoot first and falls back to TheIndex only on a tie.
        /// </summary>
        public int Compare(ProdItem that) {
            int the_result = 0;
            if (the_result == 0) {
                the_result = String.Compare(TheRoot, that.TheRoot, true);
                if (the_result == 0) {
                    the_result = String.Compare(TheIndex, that.TheIndex, true);
                }
            }

            return the_result;
        }
    }  // ProdItem

    // Private Data

    private string RPath;
    /// <summary>
    /// Database.Init and the table XML files live here. PPath holds Index.XML, Profile.Init and the
    /// $INDEX.Profile overlay files.
    /// </summary>
    private string DPath;
    private string PPath;
    private string OPath;
    private string CPath;
    /// <summary>
    /// Error log file under RPath that AppendErrorLog reads and rewrites.
    /// </summary>
    private string EName;
    /// <summary>
    /// Profile entries whose names start with this text, ignoring case, hold dated pending changes
    /// that OverlayRootTest applies.
    /// </summary>
    private string pending_prefix;
    private string default_state;
    /// <summary>
    /// Passed to the output folder's FileCache on each OutputFileName call; the constructor keeps
    /// it between 1 and 30.
    /// </summary>
    private int output_keep;
    private string unlock_pass;
    /// <summary>
    /// Lazy caches that stay null until LoadStateList, LoadDatabase or LoadProduct fills them;
    /// later calls reuse them.
    /// </summary>
    private StateList TheStateList;
    private Database TheDatabase;
    /// <summary>
    /// Tables loaded by LoadTable, matched by name without case, so each name is read from disk
    /// once per engine.
    /// </summary>
    private ArrayList TheTableList;
    private ProdProfile TheProducts;

    // Public Method

    public IllustrationEngine() {
        // RPath comes from AssemblyInfo and every other path is built from it, each ending in a
        // directory separator so that file names can be appended with +.
        AssemblyInfo a_info = new AssemblyInfo();
        RPath = a_info.RPath;
        DPath = System.IO.Path.Combine(RPath, "Database") + System.IO.Path.DirectorySeparatorChar;
        PPath = System.IO.Path.Combine(RPath, "Product") + System.IO.Path.DirectorySeparatorChar;
        // GetFullPath resolves RPath plus ".." to the parent folder, so Output and Canvas sit
        // beside the resource folder rather than inside it.
        OPath = System.IO.Path.Combine(System.IO.Path.GetFullPath(a_info.RPath + ".."), "Output") + System.IO.Path.DirectorySeparatorChar;
        CPath = System.IO.Path.Combine(System.IO.Path.GetFullPath(a_info.RPath + ".."), "Canvas") + System.IO.Path.DirectorySeparatorChar;
        EName = RPath + MyErrorLog.DefaultFile;

        pending_prefix = "Pending";

        // Any failure here, including a missing WebPageIllustration.Init, is rethrown as one
        // exception whose message wraps the cause, so no engine is built without its settings.
        try {
            string f = RPath + "WebPageIllustration.Init";
            if (System.IO.File.Exists(f) == true) {
                InitFile i_file = new InitFile();
                i_file.FileLoad(f);

                default_state = i_file.GetString(i_file.TokenAssert("DefaultState"));

                output_keep = 1;
                if (i_file.Exists("OutputKeep") == true) {
                    // Clamped to 1..30: 0 becomes 1 and 45 becomes 30. Without an OutputKeep entry
                    // the value stays 1.
                    output_keep = Math.Max(1, Math.Min(30, i_file.GetInt32("OutputKeep")));
                }

                unlock_pass = String.Empty;
                if (i_file.Exists("UnlockPass") == true) {
                    unlock_pass = i_file.GetString("UnlockPass");
                }
            }
            else {
                throw new Exception("File not found \"" + f + "\"");
            }
        }
        catch (Exception e) {
            throw new Exception("WebPage.Illustration - Cannot load system parameters {" + e.Message + "}");
        }

        // Nothing else is loaded here; each cache fills on its first use.
        TheStateList = null;
        TheDatabase = null;
        TheTableList = new ArrayList();
        TheProducts = null;

        return;
    }

    public string PathToResource {
        get {
            return RPath;
        }
    }

    public string PathToOutput {
        get {
            return OPath;
        }
    }

    public string DefaultState {
        get {
            return default_state;
        }
    }

    public string UnlockPass {
        get {
            return unlock_pass;
        }
    }

    // Public Method

    public static string TextEncode(string text) {
        // UTF8 -> Base64
        System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
        // Round trip with TextDecode: the text's UTF-8 bytes become Base64, so "A" becomes "QQ=="
        // and TextDecode turns it back into "A".
        byte[] in_b = enc.GetBytes(text);
        string t = Convert.ToBase64String(in_b);

        return t;
    }

    public static string TextDecode(string text) {
        // Base64 -> UTF8
        byte[] in_b = Convert.FromBase64String(text);
        // FromBase64String throws FormatException for text that is not Base64. Bytes that are not
        // valid UTF-8 decode to replacement characters instead of throwing.
        System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
        string t = enc.GetString(in_b);

        return t;
    }

    /// <summary>
    /// Opens the database and validates it, then loads every table XML in DPath and calls Schema on
    /// each table in the list.
    /// </summary>
    public void SetupDatabase(Table the_table) {
        LoadDatabase();

        // Validate
        TheDatabase.Validate(true);

        // Load All Tables
        LoadTableAll(the_table);
        // The list may already hold tables from earlier GetTable calls, and those get Schema too,
        // not only the ones found now.
        int n = TheTableList.Count;
        for (int i = 0; i < n; i++) {
            Table i_table = (Table) TheTableList[i];
            TheDatabase.Schema(i_table, true);
        }

        return;
    }

    /// <summary>
    /// Rebuilds Index.XML from nothing. Products in the resource folder are listed first and those
    /// in PPath after them. Because Find takes the first match, an index found in both folders
    /// resolves to the RPath entry.
    /// </summary>
    public void SetupProduct() {
        string f = PPath + "Index.XML";
        IndexList i_list = new IndexList();
        ProductIndex(i_list, RPath);
        ProductIndex(i_list, PPath);
        TextFile.Write(f, i_list.MarkupOut().OuterXml);

        return;
    }

    /// <summary>
    /// Fills the cache on first use and returns a new StateList built from it.
    /// </summary>
    public StateList GetStateList() {
        LoadStateList();

        // Copy
        StateList new_list = new StateList(TheStateList);

        return new_list;
    }

    /// <summary>
    /// Case-insensitive lookup by state code; an unknown code gives an empty string.
    /// </summary>
    public string GetStateName(string s_code) {
        string the_name = String.Empty;

        // Load
        LoadStateList();

        int n = TheStateList.States.Count;
        for (int i = 0; i < n; i++) {
            StateItem i_item = (StateItem) TheStateList.States[i];
            if (String.Compare(s_code, i_item.StateCode, true) == 0) {
                the_name = i_item.StateName;
                break;
            }
        }

        return the_name;
    }

    /// <summary>
    /// The name is trimmed before lookup, so " Rates " finds Rates.XML. The cached table passes
    /// through Clone(false) before it is returned.
    /// </summary>
    public Table GetTable(Table the_table, string table_name) {
        Table the_result = LoadTable(the_table, table_name.Trim()).Clone(false);

        return the_result;
    }

    public void RecordInsert(Table the_table, object context) {
        // The overloads without limit_list pass a new empty list.
        RecordInsert(the_table, context, new ArrayList());

        return;
    }

    public void RecordInsert(Table the_table, object context, ArrayList limit_list) {
        // Load
        LoadDatabase();

        TheDatabase.Insert(the_table, context, limit_list);

        return;
    }

    public Crash RecordDelete(Table the_table, object context, Int64 crc_replace) {
        return RecordDelete(the_table, context, crc_replace, new ArrayList());
    }

    /// <summary>
    /// Each record method opens the database on first use, then hands its arguments unchanged to
    /// the Database method of the same kind and returns that method's result.
    /// </summary>
    public Crash RecordDelete(Table the_table, object context, Int64 crc_replace, ArrayList limit_list) {
        // Load
        LoadDatabase();

        Crash the_result = TheDatabase.Delete(the_table, context, crc_replace, limit_list);

        return the_result;
    }

    public Crash RecordUndelete(Table the_table, object context, Int64 crc_replace) {
        return RecordUndelete(the_table, context, crc_replace, new ArrayList());
    }

    public Crash RecordUndelete(Table the_table, object context, Int64 crc_replace, ArrayList limit_list) {
        // Load
        LoadDatabase();

        Crash the_result = TheDatabase.Undelete(the_table, context, crc_replace, limit_list);

        return the_result;
    }

    public void RecordRead(Table the_table) {
        // Load
        LoadDatabase();

        TheDatabase.Read(the_table);

        return;
    }

    public Crash RecordWrite(Table the_table, object context, Int64 crc_replace) {
        return RecordWrite(the_table, context, crc_replace, new ArrayList());
    }

    public Crash RecordWrite(Table the_table, object context, Int64 crc_replace, ArrayList limit_list) {
        // Load
        LoadDatabase();

        Crash the_result = TheDatabase.Write(the_table, context, crc_replace, limit_list);

        return the_result;
    }

    public void RecordLog(Table the_table, object context) {
        // Load
        LoadDatabase();

        TheDatabase.Log(the_table, context);

        return;
    }

    public ArrayList DataQuery(Table the_table, string where, string order) {
        // Load
        LoadDatabase();

        ArrayList the_result = TheDatabase.Query(the_table, where, order);

        return the_result;
    }

    public ArrayList DataList(string table_name, string key_field, string[] field_name, string where, string order) {
        // Load
        LoadDatabase();

        ArrayList the_result = TheDatabase.List(table_name, key_field, field_name, where, order);

        return the_result;
    }

    /// <summary>
    /// Splits a comma list, so "A,B" loads A and B. Items are used as given, without trimming.
    /// </summary>
    public ProdProfile GetProduct(string index) {
        return GetProduct(index.Split(new char[] {','}));
    }

    /// <summary>
    /// Every index is loaded before anything is imported, so a product that cannot be found throws
    /// before p is filled. Records are then imported in the order given.
    /// </summary>
    public ProdProfile GetProduct(string[] index) {
        foreach (string i in index) {
            LoadProduct(i);
        }

        ProdProfile p = new ProdProfile();
        foreach (string i in index) {
            string r = "Product(" + i + ")";
            p.ImportRecord(r, TheProducts);
        }

        return p;
    }

    /// <summary>
    /// Loads every product named in Index.XML into the cache, then imports all cached records
    /// sorted by Root and then Index. Without Index.XML it returns whatever earlier calls left in
    /// the cache, and an empty profile if nothing was loaded.
    /// </summary>
    public ProdProfile GetProductAll() {
        ProdProfile p = new ProdProfile();

        // Load Product Indices
        string i = PPath + "Index.XML";
        if (System.IO.File.Exists(i) == true) {
            IndexList index = new IndexList(TextFile.Read(i));
            foreach (IndexItem i_item in index.List) {
                LoadProduct(i_item.Product);
            }
        }

        // Sort
        if (TheProducts == null) {
            TheProducts = new ProdProfile();
        }
        ArrayList sort = new ArrayList();
        // Only each record's Root and Index values feed the sort; TheRecord later rebuilds the
        // record name from Index.
        string[] key = TheProducts.ListRecord(String.Empty);
        foreach (string k in key) {
            string the_root = TheProducts.GetString(k + ".Root");
            string the_index = TheProducts.GetString(k + ".Index");
            sort.Add(new ProdItem(the_root, the_index));
        }

        // Bubble sort: each pass carries the largest remaining item up to position j by swapping
        // neighbours whose Compare result is +1.
        for (int j = sort.Count - 1; j > 0; j--) {
            for (int k = 0; k < j; k++) {
                ProdItem k_this = (ProdItem) sort[k];
                ProdItem k_that = (ProdItem) sort[k + 1];
                if (k_this.Compare(k_that) == +1) {
                    sort[k] = k_that;
                    sort[k + 1] = k_this;
                }
            }
        }

        foreach (ProdItem k in sort) {
            p.ImportRecord(k.TheRecord, TheProducts);
        }

        return p;
    }

    /// <summary>
    /// Both loaders take a file name relative to RPath and return a new profile without touching
    /// the product cache.
    /// </summary>
    public ProdProfile LoadProdMarkup(string f) {
        ProdProfile p = new ProdProfile();
        p.LoadMarkup(RPath + f, "Profile");

        return p;
    }

    public ProdProfile LoadProdResource(string f) {
        ProdProfile p = new ProdProfile();
        p.LoadResource(RPath + f);

        return p;
    }

    public void FilterIndex(ProdProfile p, string filter) {
        FilterIndex(p, filter.Split(new char[] {','}));

        return;
    }

    /// <summary>
    /// Keeps only the records whose Index matches one of the filter values, ignoring case, and
    /// drops all others from p. Root is cleared during the scan so that record names are read from
    /// the top, then put back; every filter below follows the same pattern.
    /// </summary>
    public void FilterIndex(ProdProfile p, string[] filter) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string index = p.GetString(k + ".Index");
            bool flag = true;

            // The flag starts true and turns false on the first match, so true means drop. An
            // empty filter array drops every record.
            for (int n = filter.Length, i = 0; i < n; i++) {
                if (String.Compare(index, filter[i], true) == 0) {
                    flag = false;
                    break;
                }
            }

            if (flag == true) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    public void FilterCompany(ProdProfile p, string filter) {
        FilterCompany(p, filter.Split(new char[] {','}));

        return;
    }

    /// <summary>
    /// Same keep-list rule as FilterIndex, applied to each record's Company value.
    /// </summary>
    public void FilterCompany(ProdProfile p, string[] filter) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string company = p.GetString(k + ".Company");
            bool flag = true;

            for (int n = filter.Length, i = 0; i < n; i++) {
                if (String.Compare(company, filter[i], true) == 0) {
                    flag = false;
                    break;
                }
            }

            if (flag == true) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    public void FilterClass(ProdProfile p, string filter) {
        FilterClass(p, filter.Split(new char[] {','}));

        return;
    }

    /// <summary>
    /// Same keep-list rule, applied to each record's Class value.
    /// </summary>
    public void FilterClass(ProdProfile p, string[] filter) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string product_class = p.GetString(k + ".Class");
            bool flag = true;

            for (int n = filter.Length, i = 0; i < n; i++) {
                if (String.Compare(product_class, filter[i], true) == 0) {
                    flag = false;
                    break;
                }
            }

            if (flag == true) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    public void FilterType(ProdProfile p, string filter) {
        FilterType(p, filter.Split(new char[] {','}));

        return;
    }

    /// <summary>
    /// Same keep-list rule, applied to each record's Type value.
    /// </summary>
    public void FilterType(ProdProfile p, string[] filter) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string product_type = p.GetString(k + ".Type");
            bool flag = true;

            for (int n = filter.Length, i = 0; i < n; i++) {
                if (String.Compare(product_type, filter[i], true) == 0) {
                    flag = false;
                    break;
                }
            }

            if (flag == true) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Keeps a record only when DateOn is a DateTime at or before dop and DateOff is either not a
    /// DateTime or later than dop. Example with DateOn at day 10 and DateOff at day 20: dop at day
    /// 15 keeps the record, while day 20 or day 5 drops it. A record whose DateOn is not a DateTime
    /// is dropped too.
    /// </summary>
    public void FilterDOP(ProdProfile p, DateTime dop) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            object date_on = p.GetData(k + ".DateOn");
            object date_off = p.GetData(k + ".DateOff");

            bool flag = false;

            if ((date_on is DateTime) && (dop >= ((DateTime) date_on))) {
                if (date_off is DateTime) {
                    if (dop >= ((DateTime) date_off)) {
                        flag = true;
                    }
                }
            }
            else {
                flag = true;
            }

            if (flag == true) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Drops records whose IssueMin..IssueMax range, both ends included, excludes the age at dop.
    /// Mode 0 uses CalcAgeLast and mode 1 CalcAgeNearest. Any other mode leaves the age at 0, so
    /// such a record stays only when 0 lies in its range. Example: a range of 18..65 drops an age
    /// of 70 and keeps 65.
    /// </summary>
    public void FilterDOB(ProdProfile p, DateTime dop, DateTime dob) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            int age_min = p.GetInt32(k + ".Age().IssueMin");
            int age_max = p.GetInt32(k + ".Age().IssueMax");
            int age_mode = p.GetInt32(k + ".Age().Mode");

            int the_age = 0;
            switch (age_mode) {
            case 0:
                the_age = PersonAge.CalcAgeLast(dob, dop);
                break;
            case 1:
                the_age = PersonAge.CalcAgeNearest(dob, dop);
                break;
            }

            if ((the_age < age_min) || (the_age > age_max)) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Like the overload above, but for each record the Age() values come from StateSpecific(state)
    /// when that record has an Age().Root there, and from the record's own Age() otherwise.
    /// </summary>
    public void FilterDOB(ProdProfile p, DateTime dop, DateTime dob, string state) {
        string space = ".StateSpecific(" + state + ")";

        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            // The fallback is reset for each record, so one record lacking state-specific ages
            // does not affect the next.
            string full_space = space;
            if (p.Exists(k + full_space + ".Age().Root") == false) {
                full_space = String.Empty;
            }

            int age_min = p.GetInt32(k + full_space + ".Age().IssueMin");
            int age_max = p.GetInt32(k + full_space + ".Age().IssueMax");
            int age_mode = p.GetInt32(k + full_space + ".Age().Mode");

            int the_age = 0;
            switch (age_mode) {
            case 0:
                the_age = PersonAge.CalcAgeLast(dob, dop);
                break;
            case 1:
                the_age = PersonAge.CalcAgeNearest(dob, dop);
                break;
            }

            if ((the_age < age_min) || (the_age > age_max)) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Drops every record whose State() entry for the filter reads as 0 through GetInt32.
    /// </summary>
    public void FilterState(ProdProfile p, string filter) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            if (p.GetInt32(k + ".State()." + filter) == 0) {
                p.DropRecord(k);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Gives the widest issue-age span over all records: the lowest IssueMin and the highest
    /// IssueMax. The first record seeds both values, so with no records the caller's values are
    /// left unchanged. Example: ranges 18..60 and 0..75 give 0..75.
    /// </summary>
    public void GetAgeRange(ProdProfile p, ref int age_min, ref int age_max) {
        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        for (int n = rpg.Length, k = 0; k < n; k++) {
            int this_min = p.GetInt32(rpg[k] + ".Age().IssueMin");
            int this_max = p.GetInt32(rpg[k] + ".Age().IssueMax");
            if (k == 0) {
                age_min = this_min;
                age_max = this_max;
            }
            else {
                age_min = Math.Min(age_min, this_min);
                age_max = Math.Max(age_max, this_max);
            }
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Same as above, with each record's StateSpecific(state) Age() used where present, as in the
    /// state overload of FilterDOB.
    /// </summary>
    public void GetAgeRange(ProdProfile p, ref int age_min, ref int age_max, string state) {
        string space = ".StateSpecific(" + state + ")";

        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        for (int n = rpg.Length, k = 0; k < n; k++) {
            string full_space = space;
            if (p.Exists(rpg[k] + full_space + ".Age().Root") == false) {
                full_space = String.Empty;
            }

            int this_min = p.GetInt32(rpg[k] + full_space + ".Age().IssueMin");
            int this_max = p.GetInt32(rpg[k] + full_space + ".Age().IssueMax");
            if (k == 0) {
                age_min = this_min;
                age_max = this_max;
            }
            else {
                age_min = Math.Min(age_min, this_min);
                age_max = Math.Max(age_max, this_max);
            }
        }

        p.Root = save_root;

        return;
    }

    public void DoRemote(ProdProfile p) {
        // Runs the remote loads with empty packets.
        DoRemote(p, new Packet(), new Packet());

        return;
    }

    /// <summary>
    /// Collects the distinct, trimmed ObjRemote names of all records and invokes each name once
    /// with the whole profile. ArrayList.Contains compares with case, so names that differ only in
    /// case run separately.
    /// </summary>
    public void DoRemote(ProdProfile p, Packet DataPerson, Packet DataIn) {
        ArrayList remote_list = new ArrayList();

        string save_root = p.Root;
        p.Root = String.Empty;

        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string obj_remote = p.GetString(k + ".ObjRemote").Trim();
            if ((obj_remote.Length > 0) && (remote_list.Contains(obj_remote) == false)) {
                remote_list.Add(obj_remote);
            }
        }

        int m = remote_list.Count;
        for (int i = 0; i < m; i++) {
            ProdRemoteLoad.Invoke(RPath, (string) remote_list[i], p, DataPerson, DataIn);
        }

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Applies the saved overlays and any pending changes now due to p, with Root cleared during
    /// the work and restored afterwards.
    /// </summary>
    public void GetProfile(ProdProfile p) {
        string save_root = p.Root;
        p.Root = String.Empty;

        OverlayDataIn(p);

        p.Root = save_root;

        return;
    }

    /// <summary>
    /// Saves the overlay file of the record whose Index matches, with Root cleared during the work
    /// and restored afterwards.
    /// </summary>
    public void SetProfile(ProdProfile p, string index) {
        string save_root = p.Root;
        p.Root = String.Empty;

        OverlayDataOut(p, index);

        p.Root = save_root;

        return;
    }

    public void InvokeCalc(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, string action) {
        // Loads and runs the calc code named by the profile's ObjCalc value from RPath, passing
        // action and the packets through.
        ProdCalcLoad.Invoke(RPath, p.GetString("ObjCalc"), p, DataPerson, DataIn, DataOut, action);

        return;
    }

    /// <summary>
    /// FileClear on a FileCache over CPath runs before each print job, and the canvas uses that
    /// folder as its cache. The PDF goes to OPath and only its file name is returned, which
    /// EMailOutput accepts as an attachment name.
    /// </summary>
    public string InvokePrint(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption) {
        Canvas the_canvas = new Canvas();
        FileCache the_cache = new FileCache(CPath);
        the_cache.FileClear();
        the_canvas.CacheDirectory = the_cache.path;

        ProdPrintLoad.Invoke(RPath, p.GetString("ObjPrint"), p, DataPerson, DataIn, DataOut, DataOption, the_canvas);

        // The base name is a new GUID in N format, unique per call.
        string f_name = OutputFileName() + ".pdf";
        the_canvas.ExportToPDF(OPath + f_name);

        // Done
        return f_name;
    }

    /// <summary>
    /// Draws the graph at xsize by ysize, saves it as a JPEG in OPath and disposes the bitmap;
    /// description receives the graph's own text.
    /// </summary>
    public string InvokeGraph(ProdProfile p, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, int xsize, int ysize, ref string description) {
        Graph the_graph = new Graph();

        ProdGraphLoad.Invoke(RPath, p.GetString("ObjGraph"), p, DataPerson, DataIn, DataOut, DataOption, the_graph);

        System.Drawing.Bitmap the_bitmap = the_graph.Draw(xsize, ysize);

        string f_name = OutputFileName() + ".jpeg";
        the_bitmap.Save(OPath + f_name, ImageFormat.Jpeg);

        the_bitmap.Dispose();

        description = the_graph.Description;

        // Done
        return f_name;
    }

    /// <summary>
    /// Fills a template read from RPath with DataApp. It sets Logo first when the template comments
    /// name one, then each plain value as $Name, each array item as $NameNN and finally $FilePath.
    /// DoLogic runs before DoSub, and the result is drawn to a canvas and saved as a PDF.
    /// </summary>
    public string MakeApplication(string FileApp, Packet DataApp) {
        Canvas the_canvas = new Canvas();
        FileCache the_cache = new FileCache(CPath);
        the_cache.FileClear();
        the_canvas.CacheDirectory = the_cache.path;

        Template t = new Template();
        TemplateInfo info = t.FileRead(RPath + FileApp);

        string logo_file = info.Comments.GetString("Logo");
        if (logo_file.Length > 0) {
            string fq_path = RPath + logo_file;
            // Backslashes are doubled after escaping, so a path part a\b enters the template as
            // a\\b.
            t.SubToken("$Logo", CanvasEscape.Out(fq_path).Replace(@"\", @"\\"));
        }

        string[] name;

        name = DataApp.ListValue();
        foreach (string n in name) {
            string v = DataApp.GetString(n);
            t.SubToken("$" + n, v);
        }

        name = DataApp.ListArray();
        foreach (string n in name) {
            int n_array = DataApp.SizeArray(n);
            for (int i = 0; i < n_array; i++) {
                string v = DataApp.GetString(n, i);
                // The item number is padded to two digits: item 3 of Rows becomes $Rows03 and item
                // 12 becomes $Rows12, while item 100 gives three digits.
                t.SubToken("$" + n + i.ToString().PadLeft(2, '0'), v);
            }
        }

        t.SubToken("$FilePath", CanvasEscape.Out(RPath).Replace(@"\", @"\\"));

        t.DoLogic();
        t.DoSub();

        t.ToCanvas(the_canvas);

        string f_name = OutputFileName() + ".pdf";
        the_canvas.ExportToPDF(OPath + f_name);
        
        // Done
        return f_name;
    }

    public void EMailOutput(string address_from, string address_to, string the_subject, string the_body, string[] f_name) {
        EMailOutput(address_from, address_to, the_subject, the_body, f_name, String.Empty);

        return;
    }

    /// <summary>
    /// Sends one HTML mail with each named file from OPath attached. Any failure, from a malformed
    /// address to a send error, is rethrown wrapped. The finally block disposes the message, which
    /// also disposes its attachments, and then the client.
    /// </summary>
    public void EMailOutput(string address_from, string address_to, string the_subject, string the_body, string[] f_name, string smtp_server) {
        System.Net.Mail.SmtpClient smtp = null;
        System.Net.Mail.MailMessage mail = null;
        try {
            smtp = new System.Net.Mail.SmtpClient(smtp_server);
            mail = new System.Net.Mail.MailMessage();

            mail.From = new System.Net.Mail.MailAddress(address_from);
            mail.To.Add(new System.Net.Mail.MailAddress(address_to));
            mail.Subject = the_subject;
            mail.IsBodyHtml = true;
            mail.Body = the_body;

            foreach (string n in f_name) {
                mail.Attachments.Add(new System.Net.Mail.Attachment(OPath + n));
            }

            smtp.Send(mail);
        }
        catch (Exception e) {
            throw new Exception("WebPage.Illustration - Cannot send e-mail {" + e.Message + "}");
        }
        finally {
            if (mail != null) {
                mail.Dispose();
            }
            if (smtp != null) {
                smtp.Dispose();
            }
        }

        return;
    }

    /// <summary>
    /// Reads the log at EName, appends err and writes the whole log back.
    /// </summary>
    public void AppendErrorLog(Exception err) {
        MyErrorLog err_log = new MyErrorLog();
        err_log.FileRead(EName);
        err_log.Append(err);
        err_log.FileWrite(EName);

        return;
    }

    // Private Method

    private void LoadStateList() {
        // Loads once. Without StateList.Init the list stays as new StateList() built it, and
        // Default is set from the DefaultState setting in both cases.
        if (TheStateList == null) {
            TheStateList = new StateList();

            // From File
            try {
                string f = RPath + "StateList.Init";
                if (System.IO.File.Exists(f) == true) {
                    InitFile i_file = new InitFile();
                    i_file.FileLoad(f);
                    TheStateList.Override(i_file);
                }
            }
            catch (Exception e) {
                throw new Exception("WebPage.Illustration - Cannot load state list {" + e.Message + "}");
            }

            // Default
            TheStateList.Default = DefaultState;
        }

        // Done
        return;
    }

    /// <summary>
    /// Builds TheDatabase once from Database.Init. On any error the field stays null, so the next
    /// call tries again.
    /// </summary>
    private void LoadDatabase() {
        if (TheDatabase == null) {
            try {
                string f = DPath + "Database.Init";
                if (System.IO.File.Exists(f) == true) {
                    InitFile i_file = new InitFile();
                    i_file.FileLoad(f);
                    
                    // Storage is matched without case: Local or Server. Any other value fails the
                    // load.
                    string s_store = i_file.GetString(i_file.TokenAssert("Storage"));
                    DataModeStore the_store = DataModeStore.Local;
                    switch (s_store.ToUpper()) {
                    case "LOCAL":
                        the_store = DataModeStore.Local;
                        break;
                    case "SERVER":
                        the_store = DataModeStore.Server;
                        break;
                    default:
                        throw new Exception("Unknown storage type \"" + s_store + "\"");
                    }

                    // Allow Writing by Default
                    DataModeAccess the_access = DataModeAccess.Access_ReadWrite;

                    string the_server = String.Empty;
                    string the_database = String.Empty;
                    string the_account = String.Empty;
                    string the_password = String.Empty;
                    switch (the_store) {
                    case DataModeStore.Local:
                        the_server = i_file.GetString("Server");
                        the_database = i_file.GetString(i_file.TokenAssert("Database"));
                        // For Local storage without a Server, a Database value without ':' is a
                        // name relative to DPath, so Main becomes DPath + Main. A value containing
                        // ':' is used as given.
                        if (the_server.Length == 0) {
                            if (the_database.IndexOf(':') == -1) {
                                the_database = DPath + the_database;
                            }
                        }
                        the_password = i_file.GetString("Password");
                        break;
                    case DataModeStore.Server:
                        // Server, Database and User all go through TokenAssert here, while
                        // Password is read without it in both modes.
                        the_server = i_file.GetString(i_file.TokenAssert("Server"));
                        the_database = i_file.GetString(i_file.TokenAssert("Database"));
                        the_account = i_file.GetString(i_file.TokenAssert("User"));
                        the_password = i_file.GetString("Password");
                        break;
                    }

                    TheDatabase = new Database(the_store, the_access, the_server, the_database, the_account, the_password);
                }
                else {
                    throw new Exception("File not found \"" + f + "\"");
                }
            }
            catch (Exception e) {
                throw new Exception("WebPage.Illustration - Cannot load database parameters {" + e.Message + "}");
            }
        }

        // Done
        return;
    }

    /// <summary>
    /// Returns the cached table of that name, matched without case. Otherwise it reads DPath + name
    /// + .XML as UTF-8, parses it into a clone of the_table and caches the clone. A missing file or
    /// read error throws with the table name in the message.
    /// </summary>
    private Table LoadTable(Table the_table, string table_name) {
        // Already Loaded?
        Table the_result = null;
        int n = TheTableList.Count;
        for (int i = 0; i < n; i++) {
            Table i_table = (Table) TheTableList[i];
            if (String.Compare(table_name, i_table.MyName, true) == 0) {
                the_result = i_table;
                break;
            }
        }

        // Not Loaded, Load
        if (the_result == null) {
            try {
                string f = DPath + table_name + ".XML";
                if (System.IO.File.Exists(f) == true) {
                    // Load File
                    System.IO.FileStream fs = new System.IO.FileStream(f, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    int l = (int) fs.Length;
                    byte[] b = new byte[l];
                    fs.Read(b, 0, l);
                    fs.Close();

                    // Convert to String
                    System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
                    string t = enc.GetString(b, 0, l);

                    // Add New Table
                    the_result = the_table.Clone(false);
                    the_result.MarkupIn(TableModeMarkup.Parameter, t);
                    TheTableList.Add(the_result);
                }
                else {
                    throw new Exception("File \"" + f + "\" not found");
                }
            }
            catch (Exception e) {
                throw new Exception("WebPage.Illustration - Cannot load table \"" + table_name + "\" {" + e.Message + "}");
            }
        }

        // Done
        return the_result;
    }

    /// <summary>
    /// Every *.XML file in DPath counts as a table, named by its file name without extension.
    /// </summary>
    private void LoadTableAll(Table the_table) {
        string[] table_file = System.IO.Directory.GetFiles(DPath, "*.XML");
        foreach (string f in table_file) {
            LoadTable(the_table, System.IO.Path.GetFileNameWithoutExtension(f));
        }

        return;
    }

    /// <summary>
    /// Skips the load when a cached record already has this Index, ignoring case. Otherwise it
    /// finds the index in Index.XML, loads that file and imports every record in it into
    /// TheProducts, after checking only that Product(index) exists. Without Index.XML nothing is
    /// imported and no error is raised.
    /// </summary>
    private void LoadProduct(string index) {
        // Already Loaded?
        bool already = false;
        if (TheProducts == null) {
            TheProducts = new ProdProfile();
        }
        else {
            string[] rpg = TheProducts.ListRecord(String.Empty);
            foreach (string k in rpg) {
                string this_index = TheProducts.GetString(k + ".Index");
                if (String.Compare(this_index, index, true) == 0) {
                    already = true;
                    break;
                }
            }
        }

        if (already == false) {
            try {
                string f = PPath + "Index.XML";
                if (System.IO.File.Exists(f) == true) {
                    IndexList index_list = new IndexList(TextFile.Read(f));
                    int n = index_list.Find(index);
                    if (n == -1) {
                        throw new Exception("Product not found");
                    }

                    IndexItem i_item = index_list[n];
                    string file = RPath + i_item.File;

                    ProdProfile p = new ProdProfile();
                    // A '|' marks an entry inside a resource file, in the form ProductIndex
                    // writes, and is read through ResLoad; any other path is a plain XML profile.
                    if (file.IndexOf('|') == -1) {
                        // ORIGINAL
                        p.LoadMarkup(file, "Profile");
                    }
                    else {
                        // RES VERSION
                        ResLoad res = new ResLoad();
                        p.MarkupIn(res.LoadString(file), "Profile");
                    }

                    if (p.Exists("Product(" + index + ").Root") == false) {
                        throw new Exception("Product not found in file \"" + file + "\"");
                    }
                    TheProducts.Import(p);
                }
            }
            catch (Exception e) {
                throw new Exception("WebPage.Illustration - Cannot load product \"" + index + "\" {" + e.Message + "}");
            }
        }

        // Done
        return;
    }

    /// <summary>
    /// Adds entries for each _*.XML entry, matched without case, inside every Product*.NETRes file
    /// in my_path, then for each _*.XML file there. Stored paths drop the first RPath.Length
    /// characters, so my_path has to lie inside RPath. A profile that fails to load is skipped
    /// without notice.
    /// </summary>
    private void ProductIndex(IndexList i_list, string my_path) {
        // RES
        string[] res_files = System.IO.Directory.GetFiles(my_path, "Product*.NETRes");

        foreach (string f_name in res_files) {
            ResFile rf = new ResFile();
            ResFileDir rd = rf.GetDir(f_name);
            foreach (ResFileDirEntry e in rd.Directory) {
                string rn = e.Name.ToUpper();
                if ((rn.StartsWith("_") == true) && (rn.EndsWith(".XML") == true)) {
                    // Found
                    string my_file = f_name.Substring(RPath.Length) + "|" + rn;
                    try {
                        ProdProfile p = new ProdProfile();
                        ResLoad res = new ResLoad();
                        p.MarkupIn(res.LoadString(f_name + "|" + rn), "Profile");
                        ProductIndex(i_list, my_file, p);
                    }
                    catch {
                    }
                }
            }
        }

        // XML - Overrides
        string[] xml_files = System.IO.Directory.GetFiles(my_path, "_*.XML");
        foreach (string my_file in xml_files) {
            string f_name = my_file.Substring(RPath.Length);
            try {
                ProdProfile p = new ProdProfile();
                p.LoadMarkup(my_file, "Profile");
                ProductIndex(i_list, f_name, p);
            }
            catch {
            }
        }

        return;
    }

    /// <summary>
    /// Adds one entry per record in the profile, each with that record's Index and the shared file.
    /// An index met twice is listed twice, and Find picks the first.
    /// </summary>
    private void ProductIndex(IndexList i_list, string my_file, ProdProfile p) {
        string[] rpg = p.ListRecord(String.Empty);
        if (rpg.Length > 0) {
            foreach (string k in rpg) {
                string i = p.GetString(k + ".Index");
                IndexItem i_item = new IndexItem(i, my_file);
                i_list.List.Add(i_item);
            }
        }

        return;
    }

    /// <summary>
    /// For every record with an overlay file $INDEX.Profile in PPath, reads that file into p. Once
    /// per day per index, tracked in Profile.Init, it also applies pending changes now due, and
    /// rewrites the overlay file when any change applied. Profile.Init is saved only when a date
    /// was updated.
    /// </summary>
    private void OverlayDataIn(ProdProfile p) {
        // Open File
        string f = PPath + "Profile.Init";
        InitFile i_file = new InitFile();
        if (System.IO.File.Exists(f) == true) {
            i_file.FileLoad(f);
        }

        // Deleget Separately
        bool flag = false;
        DateTime today = DateTime.Today;
        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string index = p.GetString(k + ".Index");
            string g_name = PPath + "$" + index + ".Profile";

            // Test if Different Dates
            if (System.IO.File.Exists(g_name) == true) {
                p.ProfileIn(g_name);

                // Different
                if (i_file.GetDateTime(index) != today) {
                    // Overlay Test
                    if (OverlayRootTest(p, k, today) == true) {
                        // Profile is Updated, Save Changed
                        System.IO.FileStream g = p.ProfileMake(g_name);
                        OverlayRootOut(p, k, g);
                        g.Close();
                    }

                    // Done
                    i_file.TokenSet(index, today);
                    flag = true;
                }
            }
        }

        // Save Date File?
        if (flag == true) {
            i_file.FileSave(f);
        }

        // Done
        return;
    }

    /// <summary>
    /// Writes the overlay file of the first record whose Index matches, after applying pending
    /// changes now due, and stores today for it. Profile.Init is saved even when no record matched.
    /// </summary>
    private void OverlayDataOut(ProdProfile p, string index) {
        // Open File
        string f = PPath + "Profile.Init";
        InitFile i_file = new InitFile();
        if (System.IO.File.Exists(f) == true) {
            i_file.FileLoad(f);
        }

        DateTime today = DateTime.Today;
        string[] rpg = p.ListRecord(String.Empty);
        foreach (string k in rpg) {
            string this_index = p.GetString(k + ".Index");
            if (String.Compare(this_index, index, true) == 0) {
                string g_name = PPath + "$" + this_index + ".Profile";

                // Test if Under Pending
                OverlayRootTest(p, k, today);

                System.IO.FileStream g = p.ProfileMake(g_name);
                OverlayRootOut(p, k, g);
                g.Close();

                i_file.TokenSet(this_index, today);

                break;
            }
        }

        i_file.FileSave(f);

        return;
    }

    /// <summary>
    /// Writes root's own Profile part when it has one, then recurses into each child record, so the
    /// file holds the whole subtree depth first.
    /// </summary>
    private void OverlayRootOut(ProdProfile p, string root, System.IO.FileStream f) {
        if (p.Exists(root + ".Profile") == true) {
            p.ProfileOut(f, root);
        }

        string[] rpg = p.ListRecord(root);
        foreach (string k in rpg) {
            string this_root = root + "." + k;
            OverlayRootOut(p, this_root, f);
        }

        return;
    }

    /// <summary>
    /// Walks root and its child records depth first. In a record with a Profile, each entry whose
    /// name starts with the pending prefix holds XML with a Date attribute and Entry children
    /// carrying Name and Data. Once today reaches Date, the pending entry is cleared and each
    /// Entry's Data is stored under its Name, or null when Data is absent. Returns true if a change
    /// applied anywhere in the subtree.
    /// </summary>
    private bool OverlayRootTest(ProdProfile p, string root, DateTime today) {
        bool flag = false;

        if (p.Exists(root + ".Profile") == true) {
            string[] e_list = p.ListEntry(root);

            foreach (string e in e_list) {
                if (e.ToUpper().StartsWith(pending_prefix.ToUpper()) == true) {
                    string c_xml = p.GetString(root + "." + e);
                    if (c_xml.Length > 0) {
                        try {
                            XmlDocument dxml = new XmlDocument();
                            dxml.LoadXml(c_xml);

                            // The root element has to match pending_prefix exactly, case included.
                            // A parse error or an unreadable date skips that entry only.
                            XmlElement d_node = dxml[pending_prefix];
                            if ((d_node != null) && (d_node.HasAttribute("Date") == true)) {
                                try {
                                    if (today >= Convert.ToDateTime(d_node.GetAttribute("Date"))) {
                                        p.SetData(root + "." + e, null);
                                        flag = true;

                                        int n = d_node.ChildNodes.Count;
                                        for (int i = 0; i < n; i++) {
                                            if ((d_node.ChildNodes[i].NodeType == XmlNodeType.Element) && (String.Compare(d_node.ChildNodes[i].Name, "Entry", true) == 0)) {
                                                XmlElement d_entry = (XmlElement) d_node.ChildNodes[i];

                                                if (d_entry.HasAttribute("Name") == true) {
                                                    string the_name = d_entry.GetAttribute("Name");

                                                    object the_data = null;
                                                    if (d_entry.HasAttribute("Data") == true) {
                                                        the_data = d_entry.GetAttribute("Data");
                                                    }

                                                    p.SetData(root + "." + the_name, the_data);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch {
                                }
                            }
                        }
                        catch {
                        }
                    }
                }
            }
        }

        string[] rpg = p.ListRecord(root);
        foreach (string k in rpg) {
            string this_root = root + "." + k;
            // Uses | rather than ||, so every child is still visited after a change has been
            // found.
            flag = flag | OverlayRootTest(p, this_root, today);
        }

        // Done
        return flag;
    }

    /// <summary>
    /// Each call first trims the output folder through FileCache with output_keep, then returns a
    /// new GUID in N format, 32 hexadecimal digits without hyphens, as the base name.
    /// </summary>
    private string OutputFileName() {
        FileCache cache = new FileCache(OPath);
        cache.FileClear(output_keep);

        string f_name = Guid.NewGuid().ToString("N");

        // Done
        return f_name;
    }

}  // IllustrationEngine

} // WebPage
