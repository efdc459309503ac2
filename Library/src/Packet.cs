/*
 * Keeps named scalar values and named arrays with integer indices, looked up without regard to
 * case, and converts them to and from a quoted text form, an XML-like markup form and Base64, and
 * reads them from JSON. Packet is the public face. Every read and write goes through its private
 * DataBank. The bank keeps values and arrays in lists that preserve insertion order, plus
 * hashtables that map each upper-cased name to its list position. Each array is a DataArray whose
 * first slot sits at a movable base index. Values may be nested Packets or byte arrays, so dotted
 * chain paths such as a.b[2].c walk down through nested packets.
 */
using System.Collections;
using System.Text;
using System.Globalization;

namespace Library
{
    /// <summary>
    /// Names are trimmed and matched without regard to case, and must pass IsNameValid when first
    /// created. Reading a missing name gives null instead of failing; BaseArray and SizeArray are
    /// the exceptions and throw.
    /// </summary>
    public class Packet
    {
        /// <summary>
        /// Holds all content. Reset, Import, the drop methods and the readers change it in place,
        /// and a nested packet is held as a reference to another Packet object.
        /// </summary>
        private DataBank bank;
        public object Tag;

        public Packet()
        {
            bank = new DataBank();
            Tag = null;
        }

        /// <summary>
        /// One named scalar slot. data holds whatever object was stored, null included; the text
        /// and markup writers can only render the kinds handled by Format, plus Packet and byte[].
        /// </summary>
        protected class DataValue
        {
            /// <summary>
            /// The trimmed name as first given, in its original case; lookups go through the bank's
            /// upper-cased hashtable keys instead.
            /// </summary>
            public string name;
            public object data;

            public DataValue(string n)
            {
                name = n;
                data = null;
            }
        }

        /// <summary>
        /// A list of slots addressed by an integer index that may be negative. data[0] holds index
        /// floor, so valid indices run from floor to floor + Count - 1, and unfilled slots hold
        /// null.
        /// </summary>
        protected class DataArray
        {
            public string name;
            /// <summary>
            /// Index of data[0]. Only Set lowers it and only Clear puts it back to zero; nothing
            /// ever raises it.
            /// </summary>
            public int floor;
            public ArrayList data;

            public DataArray(string n)
            {
                name = n;
                floor = 0;
                data = new ArrayList();
            }

            /// <summary>
            /// Resets the base as well as the items, so the next Set starts again from index zero.
            /// </summary>
            public void Clear()
            {
                floor = 0;
                data.Clear();
            }

            public int Count
            {
                get { return data.Count; }
            }

            /// <summary>
            /// Returns null for any index outside floor..floor + Count - 1, so a missing slot and a
            /// stored null look the same; Test tells them apart.
            /// </summary>
            public object Get(int i)
            {
                object d = null;
                if (i >= floor)
                {
                    if (i < (data.Count + floor)) d = data[i - floor];
                }
                return d;
            }

            /// <summary>
            /// Grows the list until index i exists, padding with nulls on either side, then stores
            /// d. Example: with floor 0 and two items, Set(-2, x) inserts two nulls at the front,
            /// floor becomes -2 and x lands in data[0]. Set(5, y) on that same starting state
            /// instead appends four nulls, so Count is 6 and y sits in data[5].
            /// </summary>
            public void Set(int i, object d)
            {
                while (i < floor)
                {
                    data.Insert(0, null);
                    floor -= 1;
                }
                while (i >= (data.Count + floor))
                {
                    data.Add(null);
                }
                data[i - floor] = d;
            }

            /// <summary>
            /// True only when i lies inside the current range, even if the slot there holds null.
            /// </summary>
            public bool Test(int i)
            {
                bool r = true;
                if (i < floor)
                {
                    r = false;
                }
                if (i >= (data.Count + floor))
                {
                    r = false;
                }
                return r;
            }
        }

        /// <summary>
        /// Each name lives in a list, which fixes the order of listings and output, and in a
        /// hashtable keyed by the upper-cased name whose value is that list position. Every method
        /// that adds or removes an entry must keep the two in step. Values and arrays use separate
        /// lists and tables, so one name can exist as both a value and an array.
        /// </summary>
        protected class DataBank
        {
            private ArrayList l_value;
            private ArrayList l_array;
            private Hashtable h_value;
            private Hashtable h_array;

            public DataBank()
            {
                l_value = new ArrayList();
                l_array = new ArrayList();
                h_value = new Hashtable();
                h_array = new Hashtable();
            }

            /// <summary>
            /// Counts names only: a value holding null, or an array with no slots, still makes the
            /// bank non-empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    if (l_value.Count == 0 && l_array.Count == 0) return true;
                    return false;
                }
            }

            /// <summary>
            /// Clears both lists and both tables together, so positions and keys stay consistent.
            /// </summary>
            public void Clear()
            {
                l_value.Clear();
                l_array.Clear();
                h_value.Clear();
                h_array.Clear();
            }

            /// <summary>
            /// Throws when the name is absent. Callers that must not fail check with TestValue
            /// first, as Packet.GetData does.
            /// </summary>
            public DataValue GetValue(string name)
            {
                DataValue v = null;
                string n = name.Trim();
                int i = FindValue(n);
                if (i == -1)
                {
                    throw new System.Exception("Library.Packet - Value \"" + n + "\" not found");
                }
                v = (DataValue)l_value[i];
                return v;
            }

            /// <summary>
            /// Same contract as GetValue, for the array list and table.
            /// </summary>
            public DataArray GetArray(string name)
            {
                DataArray a = null;
                string n = name.Trim();
                int i = FindArray(n);
                if (i == -1)
                {
                    throw new System.Exception("Library.Packet - Array \"" + n + "\" not found");
                }
                a = (DataArray)l_array[i];
                return a;
            }

            /// <summary>
            /// Finds or creates. An existing entry is returned unchanged, data included. A new
            /// entry is registered in the table under l_value.Count before being appended, so the
            /// stored index equals its position after Add. A new name must pass Packet.IsNameValid,
            /// so an empty or blank name throws here.
            /// </summary>
            public DataValue SetValue(string name)
            {
                DataValue v = null;
                string n = name.Trim();
                int i = FindValue(n);
                if (i == -1)
                {
                    if (Packet.IsNameValid(n))
                    {
                        h_value[n.ToUpper()] = l_value.Count;
                        v = new DataValue(n);
                        l_value.Add(v);
                    }
                    else
                    {
                        throw new System.Exception("Library.Packet - Invalid name \"" + n + "\"");
                    }
                }
                else
                {
                    v = (DataValue)l_value[i];
                }
                return v;
            }

            /// <summary>
            /// Same find-or-create rule as SetValue; a newly created array starts with base 0 and
            /// no slots.
            /// </summary>
            public DataArray SetArray(string name)
            {
                DataArray a = null;
                string n = name.Trim();
                int i = FindArray(n);
                if (i == -1)
                {
                    if (Packet.IsNameValid(n))
                    {
                        h_array[n.ToUpper()] = l_array.Count;
                        a = new DataArray(n);
                        l_array.Add(a);
                    }
                    else
                    {
                        throw new System.Exception("Library.Packet - Invalid name \"" + n + "\"");
                    }
                }
                else
                {
                    a = (DataArray)l_array[i];
                }
                return a;
            }

            /// <summary>
            /// Joins the names with tabs and splits them back. This yields the names in insertion
            /// order, and an empty array when there are none; names that passed IsNameValid cannot
            /// contain a tab.
            /// </summary>
            public string[] ListValue()
            {
                string[] l = new string[0];
                string x = string.Empty;
                for (int i = 0; i < l_value.Count; i++)
                {
                    DataValue v = (DataValue)l_value[i];
                    if (x.Length > 0) x += '\t';
                    x += v.name;
                }
                if (x.Length > 0) l = x.Split('\t');
                return l;
            }

            public string[] ListArray()
            {
                string[] l = new string[0];
                string x = string.Empty;
                for (int i = 0; i < l_array.Count; i++)
                {
                    DataArray a = (DataArray)l_array[i];
                    if (x.Length > 0) x += '\t';
                    x += a.name;
                }
                if (x.Length > 0) l = x.Split('\t');
                return l;
            }

            /// <summary>
            /// Throws for a missing name. Removing from the list shifts the position of every later
            /// entry, so the table is cleared and rebuilt from the list instead of deleting a
            /// single key.
            /// </summary>
            public void DropValue(string name)
            {
                string n = name.Trim();
                int i = FindValue(n);
                if (i == -1)
                {
                    throw new System.Exception("Library.Packet - Value \"" + n + "\" not found");
                }
                l_value.RemoveAt(i);
                h_value.Clear();
                for (int j = 0; j < l_value.Count; j++)
                {
                    DataValue v = (DataValue)l_value[j];
                    h_value[v.name.ToUpper()] = j;
                }
            }

            /// <summary>
            /// Same removal and rebuild as DropValue, for arrays.
            /// </summary>
            public void DropArray(string name)
            {
                string n = name.Trim();
                int i = FindArray(n);
                if (i == -1)
                {
                    throw new System.Exception("Library.Packet - Array \"" + n + "\" not found");
                }
                l_array.RemoveAt(i);
                h_array.Clear();
                for (int j = 0; j < l_array.Count; j++)
                {
                    DataArray a = (DataArray)l_array[j];
                    h_array[a.name.ToUpper()] = j;
                }
            }

            /// <summary>
            /// Trims like the other lookups, so a name with surrounding spaces finds the same
            /// entry.
            /// </summary>
            public bool TestValue(string name)
            {
                bool r = true;
                string n = name.Trim();
                if (FindValue(n) == -1) r = false;
                return r;
            }

            public bool TestArray(string name)
            {
                bool r = true;
                string n = name.Trim();
                if (FindArray(n) == -1) r = false;
                return r;
            }

            /// <summary>
            /// A missing key reads as null from the Hashtable indexer and is mapped to -1. Callers
            /// pass names that are already trimmed.
            /// </summary>
            private int FindValue(string n)
            {
                object r = h_value[n.ToUpper()];
                if (r == null) r = (int)-1;
                return (int)r;
            }

            private int FindArray(string n)
            {
                object r = h_array[n.ToUpper()];
                if (r == null) r = (int)-1;
                return (int)r;
            }

            /// <summary>
            /// Writes one CRLF-terminated line per entry, all values first and then all arrays,
            /// each as name=text. A null value gives name=, another value gives name="escaped
            /// text", and an array gives a braced comma list. An array whose base index is not zero
            /// throws. So does a value whose type Format does not know, such as a nested Packet or
            /// a byte array.
            /// </summary>
            public string TextOut()
            {
                string r = string.Empty;
                int i;
                DataValue v;
                DataArray a;
                for (i = 0; i < l_value.Count; i++)
                {
                    v = (DataValue)l_value[i];
                    r += v.name + "=" + TextValue(v.data) + "\r\n";
                }
                for (i = 0; i < l_array.Count; i++)
                {
                    a = (DataArray)l_array[i];
                    if (a.floor == 0)
                    {
                        r += a.name + "=" + TextArray(a) + "\r\n";
                    }
                    else
                    {
                        throw new System.Exception("Library.Packet - \"TextOut\" cannot support non-zero base array");
                    }
                }
                return r;
            }

            /// <summary>
            /// Reads the format TextOut writes, one TextParse word at a time, through a small state
            /// machine. NAME takes the entry name, EQUAL_SIGN expects =, ARRAY_START sees either a
            /// single value or {, and ARRAY_VALUE and ARRAY_VALUE + 1 alternate between expecting
            /// an element and expecting , or }. Nothing is cleared first: a value overwrites a
            /// value of the same name, and elements are added after those an array already holds.
            /// </summary>
            public void TextIn(string t) {
                TextParse p = new TextParse();
                p.FileText(t);

                string x = string.Empty;
                DataArray a;

                const int NAME = 0;
                const int EQUAL_SIGN = 1;
                const int ARRAY_START = 2;
                const int ARRAY_VALUE = 3;

                int step = NAME;
                while (!p.EndOfFile)
                {
                    // Taken before NextWord, so the messages below report the line number as it
                    // stood before this word was read.
                    int line_number = p.LineNumber;
                    TextParseWord w = p.NextWord();
                    switch (step)
                    {
                        // If EndOfLine is already set after reading the name, the line has no room
                        // for the rest of the entry and is rejected.
                        case NAME:
                            if (p.EndOfLine)
                            {
                                throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                            }
                            else
                            {
                                x = w.text;
                            }
                            step = EQUAL_SIGN;
                            break;
                        // An = that ends the line stores a null value, matching the name= form
                        // TextOut writes for null. Otherwise the next word decides between a
                        // scalar and an array.
                        case EQUAL_SIGN:
                            if (w.text.CompareTo("=") == 0)
                            {
                                if (p.EndOfLine)
                                {
                                    // Errors from SetValue, such as an invalid name, keep their
                                    // own message with the line number appended.
                                    try { SetValue(x).data = null; }
                                    catch (System.Exception e)
                                    {
                                        throw new System.Exception(e.Message + " in line " + line_number);
                                    }
                                    x = string.Empty;
                                    step = NAME;
                                }
                                else
                                {
                                    step = ARRAY_START;
                                }
                            }
                            else
                            {
                                throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                            }
                            break;
                        // A { opens an array and must be followed by more words on its line. Any
                        // other word must be the last on its line and becomes the value; its data
                        // comes from w.data, not from the raw text.
                        case ARRAY_START:
                            if (w.text.CompareTo("{") == 0)
                            {
                                if (p.EndOfLine)
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                                step = ARRAY_VALUE;
                            }
                            else
                            {
                                if (p.EndOfLine)
                                {
                                    try { SetValue(x).data = w.data; }
                                    catch (System.Exception e)
                                    {
                                        throw new System.Exception(e.Message + " in line " + line_number);
                                    }
                                    x = string.Empty;
                                    step = NAME;
                                }
                                else
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                            }
                            break;
                        // Reached right after { or a comma. A } here, or a second comma, means the
                        // slot was left empty, so a null is stored at index Count, which appends
                        // when the base is zero. Example: {"p",,"q"} stores p, then the second
                        // comma stores null, then q, giving three slots. {"p",} gives two,
                        // matching the trailing null slot TextArray writes.
                        case ARRAY_VALUE:
                            if (w.text.CompareTo("}") == 0)
                            {
                                if (p.EndOfLine)
                                {
                                    try
                                    {
                                        a = SetArray(x);
                                        a.Set(a.Count, null);
                                    }
                                    catch (System.Exception e)
                                    {
                                        throw new System.Exception(e.Message + " in line " + line_number);
                                    }
                                    x = string.Empty;
                                    step = NAME;
                                }
                                else
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                            }
                            else
                            {
                                if (p.EndOfLine)
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                                if (w.text.CompareTo(",") == 0)
                                {
                                    try
                                    {
                                        a = SetArray(x);
                                        a.Set(a.Count, null);
                                    }
                                    catch (System.Exception e)
                                    {
                                        throw new System.Exception(e.Message + " in line " + line_number);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        a = SetArray(x);
                                        a.Set(a.Count, w.data);
                                    }
                                    catch (System.Exception e)
                                    {
                                        throw new System.Exception(e.Message + " in line " + line_number);
                                    }
                                    // After an element only a comma or a closing brace may follow,
                                    // which ARRAY_VALUE + 1 enforces.
                                    step = ARRAY_VALUE + 1;
                                }
                            }
                            break;
                        // Reached after an element. A comma goes back to ARRAY_VALUE. A } that
                        // ends the line finishes the entry and stores nothing more. Anything else
                        // is a format error.
                        case ARRAY_VALUE + 1:
                            if (w.text.CompareTo("}") == 0)
                            {
                                if (p.EndOfLine)
                                {
                                    x = string.Empty;
                                    step = NAME;
                                }
                                else
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                            }
                            else
                            {
                                if (p.EndOfLine)
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                                if (w.text.CompareTo(",") == 0)
                                {
                                    step = ARRAY_VALUE;
                                }
                                else
                                {
                                    throw new System.Exception("Library.Packet - Invalid format in line " + line_number);
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Writes the markup body without a root element, one tab-indented element per entry.
            /// Values come first, each either an empty tag for null or the element MarkupData
            /// builds. Arrays follow, each as a wrapper element whose children are named _ plus the
            /// slot index. Base64Out and MarkupData wrap this body in a &lt;Packet&gt; root.
            /// </summary>
            public string MarkupOut(bool has_type)
            {
                string r = string.Empty;
                int i;
                DataValue v;
                DataArray a;
                for (i = 0; i < l_value.Count; i++)
                {
                    v = (DataValue)l_value[i];
                    if (v.data == null) {
                        r += "\t<" + v.name + "/>\r\n";
                    }
                    else {
                        r += MarkupData(has_type, "\t", v.name, v.data);
                    }
                }
                for (i = 0; i < l_array.Count; i++)
                {
                    a = (DataArray)l_array[i];
                    // A wrapper start tag with no Type attribute, which MarkupItem reads back as
                    // an array.
                    r += "\t<" + a.name + ">\r\n";
                    int j, n; string tag;
                    // Child tags carry the real index floor + j rather than j, so arrays with a
                    // non-zero base keep their indices. Null slots are skipped, because MarkupItem
                    // puts each child back by the index in its tag.
                    for (j = 0; j < a.Count; j++)
                    {
                        n = (a.floor + j);
                        object elem_data = a.Get(n);
                        if (elem_data != null)
                        {
                            tag = "_" + MyConvert.ToString(n);
                            r += MarkupData(has_type, "\t\t", tag, elem_data);
                        }
                    }
                    r += "\t</" + a.name + ">\r\n";
                }
                return r;
            }

            /// <summary>
            /// Parses text with a fresh MyXML parser and feeds each item to MarkupItem, with a
            /// state that expects the root r; the root name is compared without regard to case.
            /// Content is merged into the current bank, not cleared first.
            /// </summary>
            public void MarkupIn(string t, string r)
            {
                MyXML p = new MyXML();
                p.FileText(t);
                p.Parse(this.MarkupItem, new MarkupState(r));
            }

            /// <summary>
            /// Continues on a parser that is already running and expects a Packet root. MarkupItem
            /// uses it to read the body of a nested Type="Packet" element into a new Packet's bank.
            /// </summary>
            public void MarkupIn(MyXML p)
            {
                p.Parse(this.MarkupItem, new MarkupState("Packet"));
            }

            /// <summary>
            /// The reader's position in the document. open is set once the root start tag is seen.
            /// array is set while inside an array wrapper, whose name is held in name. packet and
            /// file are set while inside an element of that Type. index holds the array slot a File
            /// element's content belongs to. Stop tags clear these innermost first.
            /// </summary>
            protected class MarkupState
            {
                public string root;
                public bool open;
                public bool array;
                public bool packet;
                public bool file;
                public string name;
                public int index;

                public MarkupState(string r)
                {
                    root = r;
                    open = false;
                    array = false;
                    packet = false;
                    file = false;
                    name = string.Empty;
                    index = 0;
                }
            }

            /// <summary>
            /// Callback run for each parsed item. Until the root is open it accepts only the
            /// matching root start tag. Inside the root, a start tag with no Type is an array
            /// wrapper, a start tag typed Packet or File carries a nested packet or Base64 content,
            /// an empty tag is a scalar or array element, and a stop tag closes whatever is
            /// innermost.
            /// </summary>
            private void MarkupItem(object user, object item)
            {
                MarkupState s = (MarkupState)user;
                if (s.open)
                {
                    if (item is MyXMLTagStart)
                    {
                        MyXMLTagStart p = (MyXMLTagStart)item;
                        // No element may start at this level while a Packet or File element is
                        // open.
                        if (s.packet || s.file)
                        {
                            throw new System.Exception("Library.Packet - Markup error {Unexpected element}");
                        }
                        string nameA = p.name;
                        string typeA = p.list.Get("Type", string.Empty, "String").GetString();
                        // A start tag without a Type attribute is treated as an array wrapper,
                        // which is how MarkupOut writes arrays.
                        if (typeA.Length == 0) typeA = "Array";
                        switch (typeA)
                        {
                            case "Array":
                                // Arrays cannot nest, since a single name field tracks the open
                                // array.
                                if (s.array)
                                {
                                    throw new System.Exception("Library.Packet - Markup error {Unexpected element}");
                                }
                                else
                                {
                                    s.array = true;
                                    s.name = nameA;
                                    SetArray(s.name);
                                }
                                break;
                            case "Packet":
                                s.packet = true;
                                // The new Packet reads its own root and body through the parser in
                                // p.parent. Since packet is now set, the next stop tag seen here
                                // clears packet instead of closing the array or the root.
                                Packet v = new Packet();
                                v.bank.MarkupIn(p.parent);
                                if (s.array)
                                {
                                    // Inside an array the element name must be _ followed by an
                                    // integer index, for example _3 for slot 3. The index is
                                    // parsed with invariant number formatting, and any parse
                                    // failure is reported as an invalid index.
                                    if (nameA[0] != '_')
                                    {
                                        throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                                    }
                                    int i = 0;
                                    try { i = System.Convert.ToInt32(nameA.Substring(1), NumberFormatInfo.InvariantInfo); }
                                    catch (System.Exception)
                                    {
                                        throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                                    }
                                    s.index = i;
                                    SetArray(s.name).Set(s.index, v);
                                }
                                else
                                {
                                    s.name = nameA;
                                    SetValue(s.name).data = v;
                                }
                                break;
                            case "File":
                                s.file = true;
                                // A File element is first stored as null at its slot. The Base64
                                // content that follows replaces it, using the name or index kept
                                // in the state.
                                byte[] r = null;
                                if (s.array)
                                {
                                    if (nameA[0] != '_')
                                    {
                                        throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                                    }
                                    int i = 0;
                                    try { i = System.Convert.ToInt32(nameA.Substring(1), NumberFormatInfo.InvariantInfo); }
                                    catch (System.Exception)
                                    {
                                        throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                                    }
                                    s.index = i;
                                    SetArray(s.name).Set(s.index, r);
                                }
                                else
                                {
                                    s.name = nameA;
                                    SetValue(s.name).data = r;
                                }
                                break;
                            default:
                                throw new System.Exception("Library.Packet - Markup error {Element \"" + nameA + "\" has an unknown type \"" + typeA + "\"}");
                        }
                        return;
                    }
                    // A scalar, or an array element, written as an empty tag. Without a Data
                    // attribute the stored value is null, which is how MarkupOut writes a null
                    // value.
                    if (item is MyXMLTagEmpty) {
                        MyXMLTagEmpty p = (MyXMLTagEmpty)item;
                        if (s.packet || s.file)
                        {
                            throw new System.Exception("Library.Packet - Markup error {Unexpected element}");
                        }
                        string nameA = p.name;
                        string typeA = p.list.Get("Type", string.Empty, "String").GetString();
                        object data = null;
                        MyXMLAtt a = p.list.Find("Data");
                        if (a != null) {
                            // Without a Type attribute, the Data attribute's own type property
                            // decides which typed getter converts the text.
                            if (typeA.Length == 0) typeA = a.type;
                            switch (typeA) {
                                case "String":
                                    data = a.GetString();
                                    break;
                                case "Int16":
                                    data = a.GetInt16();
                                    break;
                                case "Int32":
                                    data = a.GetInt32();
                                    break;
                                case "Int64":
                                    data = a.GetInt64();
                                    break;
                                case "Single":
                                    data = a.GetSingle();
                                    break;
                                case "Double":
                                    data = a.GetDouble();
                                    break;
                                case "Decimal":
                                    data = a.GetDecimal();
                                    break;
                                case "Boolean":
                                    data = a.GetBoolean();
                                    break;
                                case "DateTime":
                                    data = a.GetDateTime();
                                    break;
                                default:
                                    throw new System.Exception("Library.Packet - Markup error {Element \"" + nameA + "\" has an unknown type \"" + typeA + "\"}");
                            }
                        }
                        if (s.array)
                        {
                            if (nameA[0] != '_')
                            {
                                throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                            }
                            int i = 0;
                            try { i = System.Convert.ToInt32(nameA.Substring(1), NumberFormatInfo.InvariantInfo); }
                            catch (System.Exception)
                            {
                                throw new System.Exception("Library.Packet - Markup error {Array index \"" + nameA + "\" is invalid}");
                            }
                            s.index = i;
                            // Element indices may come in any order, and gaps stay null, because
                            // Set pads as needed.
                            SetArray(s.name).Set(s.index, data);
                        }
                        else
                        {
                            s.name = nameA;
                            SetValue(s.name).data = data;
                        }
                        return;
                    }
                    // Text is accepted only between a File element's tags and is decoded from
                    // Base64. Any other content throws.
                    if (item is MyXMLContent)
                    {
                        MyXMLContent p = (MyXMLContent)item;
                        if (s.file)
                        {
                            // Uses the name or index recorded when the File start tag was read.
                            byte[] data = System.Convert.FromBase64String(p.text);
                            if (s.array)
                            {
                                SetArray(s.name).Set(s.index, data);
                            }
                            else
                            {
                                SetValue(s.name).data = data;
                            }
                        }
                        else
                        {
                            throw new System.Exception("Library.Packet - Markup error {Unexpected content}");
                        }
                        return;
                    }
                    // Closes the innermost open construct: file first, then packet, then array,
                    // and finally the root. After the root closes, only a new matching root start
                    // tag is accepted.
                    if (item is MyXMLTagStop)
                    {
                        if (s.file)
                        {
                            s.file = false;
                        }
                        else
                        {
                            if (s.packet)
                            {
                                s.packet = false;
                            }
                            else
                            {
                                if (s.array)
                                {
                                    s.array = false;
                                }
                                else
                                {
                                    s.open = false;
                                }
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // Outside the root only a start tag naming the root is accepted; other item
                    // kinds fall through and are ignored.
                    if (item is MyXMLTagStart)
                    {
                        MyXMLTagStart p = (MyXMLTagStart)item;
                        string root = p.name;
                        if (string.Compare(root, s.root, true) == 0)
                        {
                            s.open = true;
                            return;
                        }
                        throw new System.Exception("Library.Packet - Markup error {Invalid root \"" + root + "\" (expected \"" + s.root + "\")}");
                    }
                }
            }

            /// <summary>
            /// Returns the element for one non-null entry, with its own line end. A nested Packet
            /// becomes a Type="Packet" element wrapping a &lt;Packet&gt; root and that packet's
            /// MarkupOut. A byte array becomes a Type="File" element with Base64 text. Anything
            /// else becomes an empty element whose Data attribute holds Format's text after
            /// MyXMLEscape.Out.
            /// </summary>
            private string MarkupData(bool has_type, string tab, string name, object data)
            {
                string r = string.Empty;
                if (data is Packet)
                {
                    // has_type is passed down, so nested packets follow the same typing rule as
                    // this one.
                    r += tab + "<" + name + " Type=\"Packet\">\r\n" +  "<Packet>\r\n" + ((Packet)data).MarkupOut(has_type) + "</Packet>\r\n" + tab + "</" + name + ">\r\n";
                }
                else
                {
                    if (data is byte[])
                    {
                        r += tab + "<" + name + " Type=\"File\">" + System.Convert.ToBase64String((byte[])data) + "</" + name + ">\r\n";
                    }
                    else
                    {
                        string d_type = string.Empty;
                        string d_text = string.Empty;
                        Format(data, ref d_type, ref d_text);
                        d_text = MyXMLEscape.Out(d_text);
                        // Type is written when has_type asks for it, or when a String value's text
                        // is one that AutoType.Test reports as some other type. Otherwise the
                        // reader falls back on the Data attribute's own type, as MarkupItem does
                        // when Type is missing.
                        if (has_type || ((d_type.CompareTo("String") == 0) && (AutoType.Test(d_text).CompareTo("String") != 0)))
                        {
                            r += tab + "<" + name + " Type=\"" + d_type + "\" Data=\"" + d_text + "\"/>\r\n";
                        }
                        else
                        {
                            r += tab + "<" + name + " Data=\"" + d_text + "\"/>\r\n";
                        }
                    }
                }
                return r;
            }

            /// <summary>
            /// Null gives an empty string, so TextOut writes name= or an empty array slot. Any
            /// other value is Format's text, escaped and wrapped in quotes.
            /// </summary>
            private string TextValue(object data)
            {
                string r = string.Empty;
                if (data != null)
                {
                    string d_type = string.Empty;
                    string d_text = string.Empty;
                    Format(data, ref d_type, ref d_text);
                    r = "\"" + TextEscape(d_text) + "\"";
                }
                return r;
            }

            /// <summary>
            /// Writes the slots from floor upward as {v1,v2,...}, with a comma before every slot
            /// but the first, so a null slot shows as nothing between commas.
            /// </summary>
            private string TextArray(DataArray d)
            {
                string r = string.Empty;
                r += '{';
                for (int i = d.floor; i < (d.Count + d.floor); i++)
                {
                    if ((i - d.floor) > 0) r += ',';
                    r += TextValue(d.Get(i));
                }
                r += '}';
                return r;
            }

            /// <summary>
            /// Maps each supported runtime type to the type name used in markup and to
            /// MyConvert.ToString's text. The checks are exact type tests, so a byte or an unsigned
            /// integer, for instance, falls through and throws. Callers only pass non-null data.
            /// </summary>
            private void Format(object data, ref string type, ref string text)
            {
                if (data is string)
                {
                    type = "String";
                    text = MyConvert.ToString(data);
                }
                else
                {
                    if (data is short)
                    {
                        type = "Int16";
                        text = MyConvert.ToString(data);
                    }
                    else
                    {
                        if (data is int)
                        {
                            type = "Int32";
                            text = MyConvert.ToString(data);
                        }
                        else
                        {
                            if (data is long)
                            {
                                type = "Int64";
                                text = MyConvert.ToString(data);
                            }
                            else
                            {
                                if (data is float)
                                {
                                    type = "Single";
                                    text = MyConvert.ToString(data);
                                }
                                else
                                {
                                    if (data is double)
                                    {
                                        type = "Double";
                                        text = MyConvert.ToString(data);
                                    }
                                    else
                                    {
                                        if (data is decimal)
                                        {
                                            type = "Decimal";
                                            text = MyConvert.ToString(data);
                                        }
                                        else
                                        {
                                            if (data is bool)
                                            {
                                                type = "Boolean";
                                                text = MyConvert.ToString(data);
                                            }
                                            else
                                            {
                                                if (data is System.DateTime)
                                                {
                                                    type = "DateTime";
                                                    text = MyConvert.ToString(data);
                                                }
                                                else
                                                {
                                                    throw new System.Exception("Cannot format unknown type \"" + data.GetType().Name + "\"");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Backslash-escapes the characters that would break a quoted one-line value: quote,
            /// backslash, tab, CR and LF. For example, a"b becomes a\"b, and a line break becomes
            /// \n.
            /// </summary>
            private string TextEscape(string t)
            {
                string r = string.Empty;
                char c;
                for (int i = 0; i < t.Length; i++)
                {
                    c = t[i];
                    switch (c)
                    {
                        case '\"':
                            r += "\\\"";
                            break;
                        case '\\':
                            r += "\\\\";
                            break;
                        case '\t':
                            r += "\\t";
                            break;
                        case '\r':
                            r += "\\r";
                            break;
                        case '\n':
                            r += "\\n";
                            break;
                        default:
                            r += c;
                            break;
                    }
                }
                return r;
            }
        }

        public bool IsEmpty
        {
            get { return bank.IsEmpty; }
        }

        /// <summary>
        /// Removes every value and array; Tag is left as it is.
        /// </summary>
        public void Reset()
        {
            bank.Clear();
        }

        /// <summary>
        /// Same as Import(p, true): entries from p overwrite those here.
        /// </summary>
        public void Import(Packet p)
        {
            Import(p, true);
        }

        /// <summary>
        /// Copies p's values and array slots into this packet. With replace false, a value is
        /// copied only when no value of that name exists here, and an array slot only when its
        /// index is outside the current range here, so a slot holding null still counts as present.
        /// Stored objects are assigned by reference, so a nested Packet or byte array ends up
        /// shared with p. Example: here [a, b], in p [x, y, z] at base 0, replace false: the result
        /// is [a, b, z].
        /// </summary>
        public void Import(Packet p, bool replace)
        {
            string[] kv = p.ListValue();
            string[] ka = p.ListArray();
            foreach (string n in kv)
            {
                if (replace || !bank.TestValue(n))
                {
                    bank.SetValue(n).data = p[n];
                }
            }
            DataArray va;
            int ba, sa, i, k;
            foreach (string n in ka)
            {
                // The array is created even when p's array has no slots, so an empty array in p
                // appears here too.
                va = bank.SetArray(n);
                ba = p.BaseArray(n);
                sa = p.SizeArray(n);
                for (i = 0; i < sa; i++)
                {
                    // Copies by p's own indices, from its base up, so a non-zero base in p is kept
                    // here.
                    k = ba + i;
                    if (replace || !va.Test(k))
                    {
                        va.Set(k, p[n, k]);
                    }
                }
            }
        }

        /// <summary>
        /// r means a bad character was found. A valid name is non-empty, made of ASCII letters,
        /// underscores and digits, and does not start with a digit: a1 and _x pass, while 1a, a-b
        /// and the empty string fail.
        /// </summary>
        public static bool IsNameValid(string n)
        {
            bool r = false;
            int s = n.Length;
            if (s == 0)
            {
                r = true;
            }
            else
            {
                for (int i = 0; i < s; i++)
                {
                    char c = n[i];
                    if (!(((c >= 'A') && (c <= 'Z')) ||
                        ((c >= 'a') && (c <= 'z')) ||
                        ((c == '_')) ||
                        ((i > 0) && (c >= '0') && (c <= '9'))))
                    {
                        r = true;
                        break;
                    }
                }
            }
            return (!r);
        }

        /// <summary>
        /// Writes each element of a one-dimensional array to slots 0 to Length - 1 of the named
        /// array, creating the array if needed; existing slots outside that range are kept. An
        /// array of any other rank throws.
        /// </summary>
        public void ImportArray(string name, System.Array data)
        {
            if (data.Rank == 1)
            {
                int c = data.Length;
                for (int i = 0; i < c; i++)
                {
                    SetData(data.GetValue(i), name, i);
                }
            }
            else
            {
                throw new System.Exception("Library.Packet - Invalid array");
            }
        }

        /// <summary>
        /// Parses text either as a JSON array, stored under name as an array, or as an object,
        /// stored under name as a nested Packet. Blank text only makes sure a value called name
        /// exists, and leaves any existing data in place. Text that starts with neither bracket is
        /// read as the inside of an object.
        /// </summary>
        public void ImportJSON(string text, string name)
        {
            string t = text.Trim();
            if (t.Length == 0)
            {
                bank.SetValue(name);
                return;
            }
            int i = 0;
            if (t[i] == '[')
            {
                // i is left just past the bracket, which is where JSONToArray and JSONToPacket
                // expect to start.
                i++;
                ArrayList a = JSONToArray(t, ref i);
                // PushArrayList replaces any existing array of that name.
                PushArrayList(name, a);
                return;
            }
            if (t[i] == '{') i++;
            Packet p = JSONToPacket(t, ref i);
            SetData(p, name);
        }

        /// <summary>
        /// Returns null both for a missing name and for a stored null; TestValue tells them apart.
        /// </summary>
        public object GetData(string name)
        {
            object r = null;
            if (bank.TestValue(name)) r = bank.GetValue(name).data;
            return r;
        }

        /// <summary>
        /// Null when the array is missing or the index is outside its range.
        /// </summary>
        public object GetData(string name, int index)
        {
            object r = null;
            if (bank.TestArray(name)) r = bank.GetArray(name).Get(index);
            return r;
        }

        /// <summary>
        /// The typed getters pass the raw data to MyConvert, so they share its handling of null and
        /// of mismatched types.
        /// </summary>
        public string GetString(string name)
        {
            return MyConvert.ToString(GetData(name));
        }

        public string GetString(string name, int index)
        {
            return MyConvert.ToString(GetData(name, index));
        }

        public short GetInt16(string name)
        {
            return MyConvert.ToInt16(GetData(name));
        }

        public short GetInt16(string name, int index)
        {
            return MyConvert.ToInt16(GetData(name, index));
        }

        public int GetInt32(string name)
        {
            return MyConvert.ToInt32(GetData(name));
        }

        public int GetInt32(string name, int index)
        {
            return MyConvert.ToInt32(GetData(name, index));
        }

        public long GetInt64(string name)
        {
            return MyConvert.ToInt64(GetData(name));
        }

        public long GetInt64(string name, int index)
        {
            return MyConvert.ToInt64(GetData(name, index));
        }

        public float GetSingle(string name)
        {
            return MyConvert.ToSingle(GetData(name));
        }

        public float GetSingle(string name, int index)
        {
            return MyConvert.ToSingle(GetData(name, index));
        }

        public double GetDouble(string name)
        {
            return MyConvert.ToDouble(GetData(name));
        }

        public double GetDouble(string name, int index)
        {
            return MyConvert.ToDouble(GetData(name, index));
        }

        public decimal GetDecimal(string name)
        {
            return MyConvert.ToDecimal(GetData(name));
        }

        public decimal GetDecimal(string name, int index)
        {
            return MyConvert.ToDecimal(GetData(name, index));
        }

        public bool GetBoolean(string name)
        {
            return MyConvert.ToBoolean(GetData(name));
        }

        public bool GetBoolean(string name, int index)
        {
            return MyConvert.ToBoolean(GetData(name, index));
        }

        /// <summary>
        /// A stored DateTime is returned as it is. Anything else goes through MyConvert.ToDateTime
        /// and is used only if its Ticks are above zero; a zero result, such as DateTime.MinValue,
        /// is replaced by today's local date at midnight.
        /// </summary>
        public System.DateTime GetDateTime(string name)
        {
            System.DateTime r = System.DateTime.Today;
            object d = GetData(name);
            if (d is System.DateTime)
            {
                r = (System.DateTime)d;
            }
            else
            {
                System.DateTime dt = MyConvert.ToDateTime(d);
                if (dt.Ticks > 0) r = dt;
            }
            return r;
        }

        public System.DateTime GetDateTime(string name, int index)
        {
            System.DateTime r = System.DateTime.Today;
            object d = GetData(name, index);
            if (d is System.DateTime)
            {
                r = (System.DateTime)d;
            }
            else
            {
                System.DateTime dt = MyConvert.ToDateTime(d);
                if (dt.Ticks > 0) r = dt;
            }
            return r;
        }

        /// <summary>
        /// Returns the stored Packet itself, so changes to it show up here. When the name is
        /// missing or holds something else, a new empty Packet is returned that is not stored, so
        /// writes to it do not reach this packet.
        /// </summary>
        public Packet GetPacket(string name)
        {
            Packet p = new Packet();
            object d = GetData(name);
            if (d is Packet)
            {
                p = (Packet)d;
            }
            return p;
        }

        public Packet GetPacket(string name, int index)
        {
            Packet p = new Packet();
            object d = GetData(name, index);
            if (d is Packet)
            {
                p = (Packet)d;
            }
            return p;
        }

        /// <summary>
        /// Returns the stored byte array itself, or a new empty array when the entry is missing or
        /// holds something else.
        /// </summary>
        public byte[] GetFile(string name)
        {
            byte[] f = new byte[0];
            object d = GetData(name);
            if (d is byte[])
            {
                f = (byte[])d;
            }
            return f;
        }

        public byte[] GetFile(string name, int index)
        {
            byte[] f = new byte[0];
            object d = GetData(name, index);
            if (d is byte[])
            {
                f = (byte[])d;
            }
            return f;
        }

        /// <summary>
        /// Follows a dotted path through nested packets and returns the data at its end, or null.
        /// Each link is a name, an index such as lines[2], or a search such as lines[sku=A1;B2]. A
        /// search picks the first element, counting from 0, whose nested packet holds a sku string
        /// equal to one of the listed values, ignoring case. Every link but the last must lead to a
        /// Packet; otherwise the walk continues with an empty packet and the result is null.
        /// </summary>
        public object GetChainLink(string path)
        {
            object data = null;
            string s = path.Trim();
            if (s.Length > 0)
            {
                string[] link = ChainLinkParse(s);
                Packet p = this;
                for (int i = 0; i < link.Length; i++)
                {
                    string n = link[i].Trim();
                    object index = null;
                    int t = n.IndexOf('[');
                    if (t != -1)
                    {
                        // [empty] is a marker that is not an int and means the bracket could not
                        // be resolved. It stays when the array is missing, the ] is missing, the
                        // brackets are blank, the search matches nothing, or the text holds more
                        // than one =.
                        index = "[empty]";
                        string na = n.Substring(0, t);
                        if (p.TestArray(na))
                        {
                            int k = n.IndexOf(']', t + 1);
                            if (k != -1)
                            {
                                string seek = n.Substring(t + 1, (k - t) - 1).Trim();
                                if (seek.Length > 0)
                                {
                                    string[] tokens = seek.Split('=');
                                    if (tokens.Length == 1)
                                    {
                                        index = MyConvert.ToInt32(tokens[0].Trim());
                                    }
                                    if (tokens.Length == 2)
                                    {
                                        string ss = tokens[0].Trim();
                                        // The right side of = may list several candidate values
                                        // separated by semicolons.
                                        string[] source = tokens[1].Trim().Split(';');
                                        int r = p.SizeArray(na);
                                        for (int j = 0; j < r; j++)
                                        {
                                            // GetPacket returns an empty packet for a slot that is
                                            // not a Packet, so such slots never match.
                                            string test = p.GetPacket(na, j).GetString(ss);
                                            if (TestList(source, test))
                                            {
                                                index = (int)j;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // From here on n is only the array name, without the bracket part.
                        n = n.Substring(0, t);
                    }
                    // The last link yields data; earlier links only move p down one level.
                    if (i == (link.Length - 1))
                    {
                        if (index == null)
                        {
                            data = p.GetData(n);
                        }
                        else
                        {
                            if (index is int)
                            {
                                data = p.GetData(n, (int)index);
                            }
                            else
                            {
                                data = null;
                            }
                        }
                    }
                    else
                    {
                        if (index == null)
                        {
                            p = p.GetPacket(n);
                        }
                        else
                        {
                            if (index is int)
                            {
                                p = p.GetPacket(n, (int)index);
                            }
                            else
                            {
                                p = new Packet();
                            }
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Resolves the path the same way as GetChainLink but reports whether every link exists. A
        /// plain link needs a value of that name, which may hold null. An indexed link needs an int
        /// index inside the array's floor..floor + Count - 1. A blank path gives false.
        /// Intermediate links descend with GetPacket, so a link holding something other than a
        /// Packet makes the next link fail.
        /// </summary>
        public bool TestChainLink(string path)
        {
            bool r = true;
            string s = path.Trim();
            if (s.Length > 0)
            {
                string[] link = ChainLinkParse(s);
                Packet p = this;
                for (int i = 0; i < link.Length; i++)
                {
                    string n = link[i].Trim();
                    object index = null;
                    int t = n.IndexOf('[');
                    if (t != -1)
                    {
                        index = "[empty]";
                        string na = n.Substring(0, t);
                        if (p.TestArray(na))
                        {
                            int k = n.IndexOf(']', t + 1);
                            if (k != -1)
                            {
                                string seek = n.Substring(t + 1, (k - t) - 1).Trim();
                                if (seek.Length > 0)
                                {
                                    string[] tokens = seek.Split('=');
                                    if (tokens.Length == 1)
                                    {
                                        index = MyConvert.ToInt32(tokens[0].Trim());
                                    }
                                    if (tokens.Length == 2)
                                    {
                                        string ss = tokens[0].Trim();
                                        string[] source = tokens[1].Trim().Split(';');
                                        int nn = p.SizeArray(na);
                                        for (int j = 0; j < nn; j++)
                                        {
                                            string test = p.GetPacket(na, j).GetString(ss);
                                            if (TestList(source, test))
                                            {
                                                index = (int)j;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        n = n.Substring(0, t);
                    }
                    bool fg = false;
                    if (index == null)
                    {
                        if (p.TestValue(n))
                        {
                            fg = true;
                        }
                    }
                    else
                    {
                        if (index is int)
                        {
                            int j = (int)index;
                            if (p.TestArray(n))
                            {
                                DataArray array = p.bank.GetArray(n);
                                if (j >= array.floor && j <= (array.floor + array.data.Count - 1))
                                {
                                    fg = true;
                                }
                            }
                        }
                    }
                    // Stops at the first link that does not exist, without looking at the links
                    // after it.
                    if (!fg)
                    {
                        r = false;
                        break;
                    }
                    if (i != (link.Length - 1))
                    {
                        if (index == null)
                        {
                            p = p.GetPacket(n);
                        }
                        else
                        {
                            if (index is int)
                            {
                                p = p.GetPacket(n, (int)index);
                            }
                            else
                            {
                                p = new Packet();
                            }
                        }
                    }
                }
            }
            else
            {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Membership test, ignoring case, used by the [key=a;b] search.
        /// </summary>
        private bool TestList(string[] data, string test)
        {
            bool r = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (string.Compare(data[i], test, true) == 0)
                {
                    r = true;
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// Splits on dots only at bracket depth zero, so a.b[x=1.5].c gives a, b[x=1.5] and c; a
        /// trailing dot gives a final empty link.
        /// </summary>
        private string[] ChainLinkParse(string chain)
        {
            ArrayList sink = new ArrayList();
            int a = 0;
            string t = string.Empty;
            for (int i = 0; i < chain.Length; i++)
            {
                char c = chain[i];
                bool flag = false;
                if (c == '[') a++;
                if (c == ']') a--;
                if ((a == 0) && (c == '.'))
                {
                    sink.Add(t);
                    t = string.Empty;
                    flag = true;
                }
                if (!flag)
                {
                    t += c;
                }
            }
            sink.Add(t);
            return (string[])sink.ToArray(typeof(string));
        }

        /// <summary>
        /// Null when the array does not exist; otherwise a new list of slots 0..Count-1, nulls
        /// included. Only arrays based at zero are supported, and any other base throws.
        /// </summary>
        public ArrayList PullArrayList(string name)
        {
            ArrayList r = null;
            if (TestArray(name))
            {
                r = new ArrayList();
                if (BaseArray(name) == 0) {
                    int s = SizeArray(name);
                    for (int i = 0; i < s; i++)
                    {
                        r.Add(GetData(name, i));
                    }
                }
                else
                {
                    throw new System.Exception("Library.Packet - \"PullArrayList\" cannot support non-zero base array");
                }
            }
            return r;
        }

        /// <summary>
        /// Replaces the named array with the list's items at indices 0 upward. A null list leaves
        /// the array absent, and an empty list leaves an array with no slots.
        /// </summary>
        public void PushArrayList(string name, ArrayList r)
        {
            DropArray(name);
            if (r != null)
            {
                int c = r.Count;
                if (c == 0)
                {
                    bank.SetArray(name);
                }
                else
                {
                    for (int i = 0; i < c; i++)
                    {
                        SetData(r[i], name, i);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the value if needed; a new name that fails IsNameValid throws from the bank.
        /// </summary>
        public void SetData(object data, string name)
        {
            bank.SetValue(name).data = data;
        }

        /// <summary>
        /// Any index is accepted, negative ones included; the array grows with null padding as
        /// DataArray.Set does.
        /// </summary>
        public void SetData(object data, string name, int index)
        {
            bank.SetArray(name).Set(index, data);
        }

        /// <summary>
        /// Reading a missing name gives null; writing creates the entry.
        /// </summary>
        public object this[string name]
        {
            get { return GetData(name); }
            set { SetData(value, name); }
        }

        public object this[string name, int index]
        {
            get { return GetData(name, index); }
            set { SetData(value, name, index); }
        }

        /// <summary>
        /// Turns a string into one IsNameValid accepts, unless it is empty, by replacing each
        /// disallowed character with _, a leading digit included: 1st-name becomes _st_name. The
        /// length is kept, so different inputs can map to the same name.
        /// </summary>
        public string ValidateName(string n)
        {
            string r = string.Empty;
            int l = n.Length;
            for (int i = 0; i < l; i++)
            {
                char c = n[i];
                if (((c >= 'A') && (c <= 'Z')) ||
                    ((c >= 'a') && (c <= 'z')) ||
                    ((c == '_')))
                {
                    r += c;
                }
                else
                {
                    if (((i > 0) && (c >= '0') && (c <= '9')))
                    {
                        r += c;
                    }
                    else
                    {
                        r += "_";
                    }
                }
            }
            return r;
        }

        public string[] ListValue()
        {
            return bank.ListValue();
        }

        public string[] ListArray()
        {
            return bank.ListArray();
        }

        /// <summary>
        /// Does nothing for a missing name, unlike DataBank.DropValue, which throws.
        /// </summary>
        public void DropValue(string name)
        {
            if (bank.TestValue(name)) bank.DropValue(name);
        }

        public void DropArray(string name)
        {
            if (bank.TestArray(name)) bank.DropArray(name);
        }

        /// <summary>
        /// Removes every value and array here whose name occurs in p, whatever p holds under those
        /// names.
        /// </summary>
        public void DropPacket(Packet p)
        {
            string[] kv = p.ListValue();
            string[] ka = p.ListArray();
            foreach (string s in kv)
            {
                DropValue(s);
            }
            foreach (string s in ka)
            {
                DropArray(s);
            }
        }

        public bool TestValue(string name)
        {
            return bank.TestValue(name);
        }

        public bool TestArray(string name)
        {
            return bank.TestArray(name);
        }

        /// <summary>
        /// Throws when the array does not exist, because DataBank.GetArray throws.
        /// </summary>
        public int BaseArray(string name)
        {
            return bank.GetArray(name).floor;
        }

        public int SizeArray(string name)
        {
            return bank.GetArray(name).Count;
        }

        public string TextOut()
        {
            return bank.TextOut();
        }

        public void TextIn(string text)
        {
            bank.TextIn(text);
        }

        public string MarkupOut(bool has_type)
        {
            return bank.MarkupOut(has_type);
        }

        public void MarkupIn(string text, string root)
        {
            bank.MarkupIn(text, root);
        }

        /// <summary>
        /// Reads one JSON object, starting just after its { and leaving i just past the matching }
        /// or at the end of the text, so the caller continues from there; nested objects and arrays
        /// recurse through the same ref index. Characters between quotes are collected literally
        /// into the key (step 0) or the value token (step 1), while whitespace outside quotes is
        /// skipped. Each comma or } commits the pending pair, and } also ends the object.
        /// </summary>
        private Packet JSONToPacket(string t, ref int i)
        {
            Packet r = new Packet();
            string n = string.Empty;
            string tk = string.Empty;
            Packet vp = null;
            ArrayList va = null;
            int step = 0;
            bool q = false;
            while (i < t.Length)
            {
                char c = t[i++];
                // Quote marks only toggle q and are not kept, so a quoted token and a bare one
                // look the same to AutoType.Data.
                if (c == '"')
                {
                    q = !q;
                }
                else
                {
                    if (q)
                    {
                        // The character after a backslash is kept as it is, so \n yields the
                        // letter n and \" yields a quote that does not toggle q.
                        if (c == '\\')
                        {
                            if (i >= t.Length) break;
                            c = t[i++];
                        }
                        switch (step)
                        {
                            case 0:
                                n = n + c;
                                break;
                            case 1:
                                tk = tk + c;
                                break;
                        }
                    }
                    else
                    {
                        if (!char.IsWhiteSpace(c))
                        {
                            if (c == '}')
                            {
                                if (n.Length > 0)
                                {
                                    // Keys named $type, in any case, are dropped. Other keys go
                                    // through ValidateName, so any key can be stored.
                                    if (string.Compare(n, "$type", true) != 0)
                                    {
                                        string nn = ValidateName(n);
                                        // An array wins over an object, which wins over a scalar
                                        // token. The token null, in any case, stores null, as does
                                        // an empty token; any other token is converted by
                                        // AutoType.Data.
                                        if (va != null)
                                        {
                                            r.PushArrayList(nn, va);
                                        }
                                        else
                                        {
                                            if (vp != null)
                                            {
                                                r[nn] = vp;
                                            }
                                            else
                                            {
                                                if (tk.Length > 0)
                                                {
                                                    r[nn] = (string.Compare(tk, "null", true) == 0) ? null : AutoType.Data(tk);
                                                }
                                                else
                                                {
                                                    r[nn] = null;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                            else
                            {
                                if (c == ',')
                                {
                                    if (n.Length > 0)
                                    {
                                        if (string.Compare(n, "$type", true) != 0)
                                        {
                                            string nn = ValidateName(n);
                                            if (va != null)
                                            {
                                                r.PushArrayList(nn, va);
                                            }
                                            else
                                            {
                                                if (vp != null)
                                                {
                                                    r[nn] = vp;
                                                }
                                                else
                                                {
                                                    if (tk.Length > 0)
                                                    {
                                                        r[nn] = (string.Compare(tk, "null", true) == 0) ? null : AutoType.Data(tk);
                                                    }
                                                    else
                                                    {
                                                        r[nn] = null;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Clears the pending pair so the next key starts fresh.
                                    n = string.Empty;
                                    tk = string.Empty;
                                    vp = null;
                                    va = null;
                                    step = 0;
                                }
                                else
                                {
                                    if (c == ':')
                                    {
                                        // A colon moves collection from the key to the value; with
                                        // step past 1, further characters are not collected.
                                        step++;
                                    }
                                    else
                                    {
                                        switch (step)
                                        {
                                            case 0:
                                                n = n + c;
                                                break;
                                            case 1:
                                                if (c == '[')
                                                {
                                                    // The nested call consumes everything up to and
                                                    // including its closing bracket and advances i past
                                                    // it.
                                                    va = JSONToArray(t, ref i);
                                                }
                                                else
                                                {
                                                    if (c == '{')
                                                    {
                                                        vp = JSONToPacket(t, ref i);
                                                    }
                                                    else
                                                    {
                                                        tk = tk + c;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Reads one JSON array, starting just after its [ and leaving i past the ]. Elements may
        /// be scalars or objects; a nested array throws. A comma always commits a slot, null when
        /// empty, while ] adds a final null only when earlier slots exist: [] gives no items, [1,]
        /// gives two items with the second null, and [,] gives two nulls.
        /// </summary>
        private ArrayList JSONToArray(string t, ref int i)
        {
            ArrayList r = new ArrayList();
            string tk = string.Empty;
            Packet v = null;
            bool q = false;
            while (i < t.Length)
            {
                char c = t[i++];
                if (c == '"')
                {
                    q = !q;
                }
                else
                {
                    if (q)
                    {
                        if (c == '\\')
                        {
                            if (i >= t.Length) break;
                            c = t[i++];
                        }
                        tk = tk + c;
                    }
                    else
                    {
                        if (!char.IsWhiteSpace(c))
                        {
                            if (c == ']')
                            {
                                if (v != null)
                                {
                                    r.Add(v);
                                }
                                else
                                {
                                    if (tk.Length > 0)
                                    {
                                        r.Add((string.Compare(tk, "null", true) == 0) ? null : AutoType.Data(tk));
                                    }
                                    else
                                    {
                                        if (r.Count > 0) r.Add(null);
                                    }
                                }
                                break;
                            }
                            else
                            {
                                if (c == ',')
                                {
                                    if (v != null)
                                    {
                                        r.Add(v);
                                    }
                                    else
                                    {
                                        if (tk.Length > 0)
                                        {
                                            r.Add((string.Compare(tk, "null", true) == 0) ? null : AutoType.Data(tk));
                                        }
                                        else
                                        {
                                            r.Add(null);
                                        }
                                    }
                                    tk = string.Empty;
                                    v = null;
                                }
                                else
                                {
                                    if (c == '[')
                                    {
                                        throw new System.Exception("Packet.JSONToArray() - An array element cannot be another array");
                                    }
                                    else
                                    {
                                        if (c == '{')
                                        {
                                            // The nested object consumes through its closing } and
                                            // is committed at the next comma or ].
                                            v = JSONToPacket(t, ref i);
                                        }
                                        else
                                        {
                                            tk = tk + c;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Wraps the markup body, written without type attributes, in a &lt;Packet&gt; root, passes
        /// it through MyXMLText.Collapse, then encodes it as UTF-8 and Base64. Base64In reads the
        /// result back.
        /// </summary>
        public string Base64Out()
        {
            return System.Convert.ToBase64String(new UTF8Encoding().GetBytes(MyXMLText.Collapse("<Packet>\r\n" + bank.MarkupOut(false) + "</Packet>\r\n")));
        }

        /// <summary>
        /// Reverses Base64Out and merges the decoded markup into the current content, expecting a
        /// Packet root.
        /// </summary>
        public void Base64In(string text)
        {
            bank.MarkupIn(new UTF8Encoding().GetString(System.Convert.FromBase64String(text)), "Packet");
        }
    }
}
