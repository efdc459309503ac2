/*
 * Keeps a case-insensitive, in-memory tree of typed values addressed by dotted paths such as
 * "Root.Table(Index).Field". Each "Name(Index)" segment is a record, and the last segment is a
 * field. Entries sit in an ordered list with a hash from the upper-cased path to the list
 * position; Add keeps the two in step, and every removal rebuilds the hash. Data comes in from a
 * Jet database, from XML markup (file, resource or web service) or from a length-prefixed binary
 * profile. It goes out as markup or binary. Most lookups resolve a name relative to Root, which
 * MarkupOut and MarkupDraw change temporarily while they walk child records.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Windows;
//
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
//
namespace Library
{
/// <summary>
/// Name arguments are joined to Root with Delimeter unless either side is empty, so with Root
/// "A(1)" the name "X" resolves to "A(1).X", and with an empty Root it stays "X".
/// </summary>
public class ProdProfile
{
/// <summary>
/// One stored value; the three length fields cut Path into its parent record, its own record and
/// the full field path without reparsing it.
/// </summary>
public class ProdProfileEntry
 {
 /// <summary>
 /// Length of the parent record's path prefix, 0 for a top-level record; for "A(1).B(2).X" it is 4,
 /// giving "A(1)".
 /// </summary>
 public int RLen;
 /// <summary>
 /// Length of the owning record's path; for "A(1).B(2).X" it is 9, giving "A(1).B(2)". ListEntry
 /// and ProfileOut match on it.
 /// </summary>
 public int HLen;
 /// <summary>
 /// Full path length, 11 in that example; ImportRecord and DropRecord compare against it so
 /// Substring never runs past the path.
 /// </summary>
 public int PLen;
 public string Path;
 /// <summary>
 /// Type name such as "Int32" or "DateTime" that Set uses to choose the conversion; an empty or
 /// unknown name makes Set store a string.
 /// </summary>
 public string Type;
 public object Data;
 /// <summary>
 /// Jet column type text such as "TEXT(50)" or "LONG", filled only by GetAll.
 /// </summary>
 public string Schema;
 public ProdProfileEntry()
  {
  RLen = 0;
  HLen = 0;
  PLen = 0;
  Path = string.Empty;
  Type = string.Empty;
  Data = null;
  Schema = string.Empty;
  }
 /// <summary>
 /// Used by Import and ImportRecord so the two profiles hold separate entry objects; Type is
 /// assigned before Set so the data is converted to the copied type.
 /// </summary>
 public ProdProfileEntry(ProdProfileEntry e)
  {
  RLen = e.RLen;
  HLen = e.HLen;
  PLen = e.PLen;
  Path = e.Path;
  Type = e.Type;
  Set(e.Data);//do not remove Set - Data type must match Type property at all times!
  Schema = e.Schema;
  }
 /// <summary>
 /// Converts any incoming value to the type named by Type through MyConvert; DBNull and null both
 /// leave Data null.
 /// </summary>
 public void Set(object d)
  {
  if (d is DBNull) d = null;
  if (d == null) { Data = null; return; }
  switch (Type)
   {
   case "String"   :  Data = MyConvert.ToString(d);   break;
   case "Int64"    :  Data = MyConvert.ToInt64(d);    break;
   case "Int32"    :  Data = MyConvert.ToInt32(d);    break;
   case "Int16"    :  Data = MyConvert.ToInt16(d);    break;
   case "Decimal"  :  Data = MyConvert.ToDecimal(d);  break;
   case "Double"   :  Data = MyConvert.ToDouble(d);   break;
   case "Single"   :  Data = MyConvert.ToSingle(d);   break;
   case "Boolean"  :  Data = MyConvert.ToBoolean(d);  break;
   case "DateTime" :  Data = MyConvert.ToDateTime(d); break;
   default         :  Data = MyConvert.ToString(d);   break;
   }
  }
 }
/// <summary>
/// Header written by ProfileMake and checked by ProfileIn before the first path/data pair is read.
/// </summary>
protected class ProdProfileHead : FileHead
 {
 public ProdProfileHead()
  :
  base("Profile", 1, 0)
  {
  }
 }
/// <summary>
/// Parser state handed to MarkupItem: root is the tag that starts collection, open turns true once
/// that tag is seen, and path is the record path of the tag currently open.
/// </summary>
protected class MarkupState
 {
 public string root;
 public bool open;
 public string path;
 public MarkupState(string r)
  {
  root = r;
  open = false;
  path = string.Empty;
  }
 }
//--
public ArrayList l_bank;
/// <summary>
/// Maps the upper-cased path to its position in l_bank, which makes every lookup case-insensitive.
/// </summary>
private Hashtable h_bank;
public string Root;
//
public ProdProfile()
 {
 l_bank = new ArrayList();
 h_bank = new Hashtable();
 Root = string.Empty;
 }
//
public string Delimeter
 {
 // Separator between path segments; MarkupDraw uses "." and "(" as literals, so changing these
 // properties alone would not change its parsing.
 get { return ".";  }
 }
public string IndexOpen
 {
 get { return "(";  }
 }
public string IndexClose
 {
 get { return ")";  }
 }
//
private EventProfileLoadProdIndex b;
/// <summary>
/// TestProdIndex calls these handlers when no top-level record carries the requested index; the
/// accessors lock on the instance while changing the delegate.
/// </summary>
public event EventProfileLoadProdIndex LoadProdIndex
 {
 add { lock (this) { b += value; } }
 remove { lock (this) { b -= value; } }
 }
//
private void Add(ProdProfileEntry e)
 {
 // The new entry's position is the count before adding. A path already present is re-pointed to
 // the new entry while the old one stays in the list, so callers check Find first.
 h_bank[e.Path.ToUpper()] = l_bank.Count;
 l_bank.Add(e);
 }
private int Find(string path)
 {
 object o = h_bank[path.ToUpper()];
 // Hashtable yields null for a missing key; this maps it to -1 for callers.
 if (o == null) o = -1;
 return (int)o;
 }
private void Hash()
 {
 // Rebuilds every position after removals have shifted l_bank; if a path repeats, its last
 // occurrence wins.
 h_bank.Clear();
 int n = l_bank.Count;
 for (int i = 0; i<n; i++)
  {
  ProdProfileEntry e = (ProdProfileEntry)(l_bank[i]);
  h_bank[e.Path.ToUpper()] = i;
  }
 }
//
public void Reset()
 {
 l_bank.Clear();
 h_bank.Clear();
 Root = string.Empty;
 }
//
public void Import(ProdProfile p)
 {
 Import(p, true);
 }
public void Import(ProdProfile p, bool replace)
 {
 // Into an empty profile, every source entry is copied without lookups. Root is never taken from
 // p.
 if (l_bank.Count == 0)
  {
  int n = p.l_bank.Count;
  for (int i = 0; i<n; i++)
   {
   ProdProfileEntry e1 = (ProdProfileEntry)(p.l_bank[i]);
   Add(new ProdProfileEntry(e1));
   }
  return;
  }
 int n2 = p.l_bank.Count;
 for (int i2 = 0; i2<n2; i2++)
  {
  ProdProfileEntry e1 = (ProdProfileEntry)(p.l_bank[i2]);
  // Merge case: unknown paths are appended, and known ones receive the source type, data and
  // schema only when replace is set, keeping their own length fields.
  int x = Find(e1.Path);
  if (x == -1)
   {
   ProdProfileEntry e2 = new ProdProfileEntry(e1);
   Add(e2);
   }
  else if (replace)
   {
   ProdProfileEntry e2 = (ProdProfileEntry)(l_bank[x]);
   e2.Type = e1.Type;
   e2.Set(e1.Data);
   e2.Schema = e1.Schema;
   }
  }
 }
//
public void ImportRecord(string Path, ProdProfile p)
 {
 ImportRecord(Path, p, true);
 }
public void ImportRecord(string Path, ProdProfile p, bool replace)
 {
 // Builds the record path from p.Root, not this Root, then adds a trailing delimiter so "A(1)"
 // does not also match "A(10)". For example, p.Root "A(1)" with Path "B(2)" selects entries
 // starting "A(1).B(2).", nested records included.
 string temp = p.Root;
 if (temp.Length != 0 && Path.Length != 0) temp += Delimeter;
 temp += Path;
 int tlen = temp.Length;
 string path = temp;
 if (path.Length != 0) path += Delimeter;
 int plen = path.Length;
 bool found = true;
 int n = p.l_bank.Count;
 for (int i = 0; i<n; i++)
  {
  ProdProfileEntry e1 = (ProdProfileEntry)(p.l_bank[i]);
  //----
  //                 in path and matches fully the delimited path
  if ((plen < e1.PLen) && (String.Compare(e1.Path.Substring(0, plen), path, true) == 0))
   {
   found = false;
   int x = Find(e1.Path);
   if (x == -1)
    {
    ProdProfileEntry e2 = new ProdProfileEntry(e1);
    Add(e2);
    }
   else if (replace)
    {
    ProdProfileEntry e2 = (ProdProfileEntry)(l_bank[x]);
    e2.Type = e1.Type;
    e2.Set(e1.Data);
    e2.Schema = e1.Schema;
    }
   }
  //----
  }
 // Raised only when no source entry lies under the path, in which case nothing has been merged.
 if (found) throw new Exception("Library.ProdProfile - Path \"" + temp + "\" not found");
 }
//
public void LoadDatabase(string fname)
 {
 // Entries read from the database are merged into existing ones; entries whose paths are already
 // present are overwritten.
 if (File.Exists(fname)) DoDatabase(fname);
 else throw new Exception("Library.ProdProfile - File \"" + fname + "\" not found");
 }
public void LoadMarkup(string fname, string root)
 {
 // root is the tag name whose element contents are loaded; items before that tag are ignored.
 if (File.Exists(fname)) MarkupIn(TextFile.Read(fname), root);
 else throw new Exception("Library.ProdProfile - File \"" + fname + "\" not found");
 }
public void LoadResource(string rname)
 {
 // Only directory entries whose upper-cased names start with "_" and end in ".XML" are loaded,
 // each as markup under a "Profile" tag.
 if (File.Exists(rname))
  {
  ResFile rf = new ResFile();
  ResFileDir d = rf.GetDir(rname);
  if (d.Directory.Count > 0)
   {
   ResLoad load = new ResLoad();
   foreach (ResFileDirEntry e in d.Directory)
    {
    string ee = e.Name.ToUpper();
    if (ee.StartsWith("_") && ee.EndsWith(".XML"))
     {
     MarkupIn(load.LoadString(rname + "|" + ee), "Profile");
     }
    }
   }
  }
 else throw new Exception("Library.ProdProfile - File \"" + rname + "\" not found");
 }
//
public void LoadService(Window owner,
 ProxySetup proxy_setup, string the_url, int the_timeout,
 string the_gate, string the_key)
 {
 Form f = null;
 // The WPF owner itself is not passed on: when one is given, the currently active WinForms form
 // becomes the owner; otherwise there is none.
 if (owner != null) f = Form.ActiveForm;
 LoadService(f, proxy_setup, the_url, the_timeout, the_gate, the_key);
 }
public void LoadService(Form owner,
 ProxySetup proxy_setup, string the_url, int the_timeout,
 string the_gate, string the_key)
 {
 // Every failure, server errors included, is rethrown as a plain Exception that carries the
 // library prefix and the original message only.
 try {
 string name = "Product";
 string command = "GetProductAll";
 // Request envelope naming the gate, the Product service and its GetProductAll command, with an
 // empty parameter list.
 string pairs =
  "<Data>\r\n" +
  "	<Gate Data=\"" + the_gate + "\" />\r\n" +
  "	<Service Data=\"" + name + "\" />\r\n" +
  "	<Command Data=\"" + command + "\" />\r\n" +
  "	<Parameter>\r\n" +
  "	</Parameter>\r\n" +
  "</Data>\r\n";
 pairs = MyXMLText.Collapse(pairs);
 // The proof is Base64 of the MD5 hash of the collapsed request followed by the key, so it covers
 // exactly the text passed to Service.
 string proof = Convert.ToBase64String((new MD5CryptoServiceProvider()).ComputeHash((new UTF8Encoding()).GetBytes(pairs + the_key)));
 XmlDocument lib1 = new XmlDocument();
 // External entity resolution is switched off for the reply document.
 lib1.XmlResolver = null;
 //Get from Server
 //---------------
 ManagerObj mo = proxy_setup.GetManager();
 mo.Parent = owner;
 mo.Url = the_url;
 mo.Timeout = the_timeout;
 lib1.LoadXml(mo.Service(pairs, proof));
 // A reply containing Data/Error becomes an exception carrying its Data attribute; otherwise the
 // Data/Profile element is parsed as markup.
 if (lib1["Data"]["Error"] != null) throw new Exception(lib1["Data"]["Error"].GetAttribute("Data"));
 //we expect .profile
 MarkupIn(lib1["Data"]["Profile"].OuterXml, "Profile");
 //---------------
 }
 //catch to re-throw with our Exception
 //---------------
 catch (Exception ex)
  { throw new Exception("Library.ProdProfile - " + ex.Message); }
 //---------------
 }
//
public string MarkupOut(bool has_type)
 {
 // With an empty Root, each top-level record is drawn in turn by pointing Root at it, and Root is
 // restored afterwards; otherwise only the record at Root is drawn. No enclosing root tag is
 // added.
 string text = string.Empty;
 //---
 string temp = Root;
 if (temp.Length == 0)
  {
  string[] ones = ListRecord(string.Empty);
  int n = ones.GetLength(0);
  for (int i = 0; i<n; i++)
   {
   Root = ones[i];
   text += MarkupDraw(has_type, 1);
   }
  Root = temp;
  }
 else
  {
  text = MarkupDraw(has_type, 1);
  }
 //---
 return text;
 }
//
public void MarkupIn(string text, string root)
 {
 MyXML mx = new MyXML();
 mx.FileText(text);
 // MyXML calls MarkupItem for each parsed item with a fresh MarkupState, so entries merge into
 // this profile as they are read.
 mx.Parse(new EventMyXMLItem(MarkupItem), new MarkupState(root));
 }
//
public void ProfileIn(string fname)
 {
 // A missing file is ignored, unlike in the Load methods, and an empty file is skipped before any
 // header check.
 if (File.Exists(fname))
  {
  FileStream f = new FileStream(fname, FileMode.Open, FileAccess.Read);
  try
   {
   int n = (int)(f.Length);
   if (n > 0)
    {
    byte[] file = new byte[n];
    f.Read(file, 0, n);
    ProfileIn(file);
    }
   }
  finally
   {
   f.Close();
   }
  }
 }
public void ProfileIn(byte[] file)
 {
 int i = 0;
 ProdProfileHead ff = new ProdProfileHead();
 // Test checks the header and moves i past it.
 ff.Test(file, ref i);
 // Each pair is an Int16 length and the path, then an Int16 length and the data; a zero data
 // length yields an empty string.
 while (i < file.Length)
  {
  int plen = ByteStream.GetInt16(file, ref i);
  string path = ByteStream.GetString(file, ref i, plen);
  int dlen = ByteStream.GetInt16(file, ref i);
  string data = string.Empty;
  if (dlen > 0)
   {
   data = ByteStream.GetString(file, ref i, dlen);
   }
  // Only paths that already exist are updated, with the text converted to the entry's Type by Set.
  // Unknown paths are skipped, so the structure must be loaded beforehand.
  int x = Find(path);
  if (x != -1)
   {
   ProdProfileEntry e2 = (ProdProfileEntry)(l_bank[x]);
   e2.Set(data);
   }
  }
 }
//
public void ProfileOut(FileStream f, string Path)
 {
 // Writes only the fields directly in one record (HLen equal to the record path length) to a
 // stream from ProfileMake; child records need their own calls.
 string temp = Root;
 if (temp.Length != 0 && Path.Length != 0) temp += Delimeter;
 temp += Path;
 int tlen = temp.Length;
 bool found = true;
 int n = l_bank.Count;
 for (int i = 0; i<n; i++)
  {
  ProdProfileEntry e1 = (ProdProfileEntry)(l_bank[i]);
  //----
  //                 in path and matches fully the delimited path
  if ((tlen == e1.HLen) && (String.Compare(e1.Path.Substring(0, tlen), temp, true) == 0))
   {
   found = false;
   string path = e1.Path.ToUpper();
    // Fields named Root, Index or Profile are not written, so ProfileIn never overwrites them.
    if (!(path.EndsWith(".ROOT") ||
        path.EndsWith(".INDEX") ||
        path.EndsWith(".PROFILE"))
     )
    {
    string path0 = e1.Path;
    string data0 = string.Empty;
    // Null data is written as an empty string.
    if (e1.Data != null) data0 = MyConvert.ToString(e1.Data);
    ProfileWrite(f, path0, data0);
    }
   }
  //----
  }
 if (found) throw new Exception("Library.ProdProfile - Path \"" + temp + "\" not found");
 }
/// <summary>
/// Creates or truncates the file and writes the header; the caller then writes records with
/// ProfileOut or ProfileWrite and closes the stream.
/// </summary>
public FileStream ProfileMake(string fname)
 {
 FileStream f = new FileStream(fname, FileMode.Create, FileAccess.Write);
 ProdProfileHead ff = new ProdProfileHead();
 ff.Write(f);
 return f;
 }
public void ProfileWrite(FileStream f, string path, string data)
 {
 // Lengths are measured by ByteStream and stored as Int16, the layout ProfileIn reads back; an
 // empty path or empty data writes only its length.
 int plen = ByteStream.Measure(path);
 ByteStream.PutInt16(f, (short)plen);
 if (plen > 0) ByteStream.PutString(f, plen, path);
 int dlen = ByteStream.Measure(data);
 ByteStream.PutInt16(f, (short)dlen);
 if (dlen > 0) ByteStream.PutString(f, dlen, data);
 }
//
public bool TestProdIndex(string Index)
 {
 bool result = false;
 int n = l_bank.Count;
 for (int i = 0; i<n; i++)
  {
  ProdProfileEntry e = (ProdProfileEntry)(l_bank[i]);
  // Only top-level records (RLen 0) are searched, so "A(1).Index" is seen but "A(1).B(2).Index" is
  // not.
  if (e.RLen == 0)
   {
   string ee = e.Path.ToUpper();
   if (ee.EndsWith(".INDEX"))
    {
    if (String.Compare(MyConvert.ToString(e.Data), Index, true) == 0)
     {
     result = true;
     break;
     }
    }
   }
  }
 if (!result && b != null)
  {
  // With several handlers attached, the delegate call returns the last handler's result.
  if (b(Index)) result = true;
  }
 return result;
 }
//
public bool Exists(string Name)
 {
 bool notfound = false;
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1) notfound = true;
 // Unlike the getters, a missing name gives false instead of throwing.
 return !notfound;
 }
//
public string GetType(string Name)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1) throw new Exception("Library.ProdProfile - Name \"" + path + "\" not found");
 ProdProfileEntry e = (ProdProfileEntry)(l_bank[x]);
 return e.Type;
 }
public string GetSchema(string Name)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1) throw new Exception("Library.ProdProfile - Name \"" + path + "\" not found");
 ProdProfileEntry e = (ProdProfileEntry)(l_bank[x]);
 return e.Schema;
 }
public object GetData(string Name)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1) throw new Exception("Library.ProdProfile - Name \"" + path + "\" not found");
 ProdProfileEntry e = (ProdProfileEntry)(l_bank[x]);
 return e.Data;
 }
/// <summary>
/// Swallows the not-found exception, so the typed getters below convert null instead of throwing.
/// </summary>
private object GetDataSafe(string Name)
 {
 object r = null;
 try { r = GetData(Name); }
 catch { }
 return r;
 }
public string   GetString (string Name) { return MyConvert.ToString (GetDataSafe(Name)); }
public short    GetInt16  (string Name) { return MyConvert.ToInt16  (GetDataSafe(Name)); }
public int      GetInt32  (string Name) { return MyConvert.ToInt32  (GetDataSafe(Name)); }
public long     GetInt64  (string Name) { return MyConvert.ToInt64  (GetDataSafe(Name)); }
public float    GetSingle (string Name) { return MyConvert.ToSingle (GetDataSafe(Name)); }
public double   GetDouble (string Name) { return MyConvert.ToDouble (GetDataSafe(Name)); }
public decimal  GetDecimal(string Name) { return MyConvert.ToDecimal(GetDataSafe(Name)); }
public bool     GetBoolean(string Name) { return MyConvert.ToBoolean(GetDataSafe(Name)); }
public DateTime GetDateTime(string Name){ return MyConvert.ToDateTime(GetDataSafe(Name)); }
//
public void SetData(string Name, object Data)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 // Only existing names can be set; AddData creates them.
 if (x == -1) throw new Exception("Library.ProdProfile - Name \"" + path + "\" not found");
 ProdProfileEntry e = (ProdProfileEntry)(l_bank[x]);
 e.Set(Data);//keeps types correct at all times
 }
//
public void AddData(string Name, string Data)
 {
 // The type name comes from AutoType.Test on the text, the same classifier MarkupDraw uses to
 // decide when a String needs an explicit Type attribute.
 AddData(Name, Data, (string)(AutoType.Test(Data)));
 }
public void AddData(string Name, object Data, string Type)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1)
  {
  ProdProfileEntry e = new ProdProfileEntry();
  e.PLen = path.Length;
  // Derives the lengths from the delimiters: for "A(1).B(2).X", HLen is 9 and RLen is 4; a name
  // without any delimiter gets 0 for both.
  e.HLen = Math.Max(0, path.Substring(0, e.PLen).LastIndexOf(Delimeter));
  e.RLen = Math.Max(0, path.Substring(0, e.HLen).LastIndexOf(Delimeter));
  e.Path = path;
  e.Type = Type;
  e.Set(Data);//keeps types correct at all times
  Add(e);
  }
 else throw new Exception("Library.ProdProfile - Duplicate name \"" + path + "\"");
 }
//
public object this[string name]
 {
 // Get throws on unknown names; set converts the value to the stored type.
 get { return GetData(name); }
 set { SetData(name, value); }
 }
//
public string[] ListRecord(string Path)
 {
 // Returns the distinct child record segments, such as "B(2)", of the record at Root plus Path, in
 // first-seen order.
 string temp = Root;
 if (temp.Length != 0 && Path.Length != 0) temp += Delimeter;
 temp += Path;
 int tlen = temp.Length;
 int toff = tlen;
 // toff skips the record path and its delimiter; with an empty path it stays 0 and top-level
 // records are listed.
 if (toff != 0) toff += Delimeter.Length;
 bool found = true;
 if (tlen == 0) found = false;
 string text = "\t";
 //-------------------
 int nn = l_bank.Count;
 for (int i = 0; i<nn; i++)
  {
  ProdProfileEntry e = (ProdProfileEntry)(l_bank[i]);
  //----
  //                 in the tree and is one level deeper
  if ((tlen == e.RLen) && (String.Compare(e.Path.Substring(0, tlen), temp, true) == 0))
   {
   found = false;
   // Cuts from toff to the next delimiter: with temp "A(1)" and path "A(1).B(2).X", toff is 5 and
   // the segment is "B(2)".
   string fbag = e.Path.Substring(toff, e.Path.IndexOf(Delimeter, toff)-toff);
   // The tab-delimited text acts as a set, so a child with many fields is added once.
   if (text.IndexOf("\t" + fbag + "\t") == -1)
    {
    text = text + fbag + "\t";
    }
   }
  //----
  }
 //-------------------
 string[] list = new string[0];
 // Trim drops the outer tabs before splitting; no match gives an empty array.
 text = text.Trim();
 if (text.Length != 0)
  {
  list = text.Split('\t');
  }
 return list;
 }
//
public string[] ListEntry(string Path)
 {
 string temp = Root;
 if (temp.Length != 0 && Path.Length != 0) temp += Delimeter;
 temp += Path;
 // Returns field names directly in the record, one per entry: "X" for "A(1).X" but nothing for
 // "A(1).B(2).X".
 int tlen = temp.Length;
 int toff = tlen;
 if (toff != 0) toff += Delimeter.Length;
 bool found = true;
 // An empty path never throws, since there may be no top-level fields at all.
 if (tlen == 0) found = false;
 string text = "\t";
 //-------------------
 int nn = l_bank.Count;
 for (int i = 0; i<nn; i++)
  {
  ProdProfileEntry e = (ProdProfileEntry)(l_bank[i]);
  //----
  //                 in the tree and is one level deeper
  if ((tlen == e.HLen) && (String.Compare(e.Path.Substring(0, tlen), temp, true) == 0))
   {
   found = false;
   string fgen = e.Path.Substring(toff);
   text = text + fgen + "\t";
   }
  //----
  }
 //-------------------
 if (found) throw new Exception("Library.ProdProfile - Path \"" + temp + "\" not found");
 string[] list = new string[0];
 text = text.Trim();
 if (text.Length != 0)
  {
  list = text.Split('\t');
  }
 return list;
 }
//
public void DropRecord(string Path)
 {
 // Removes every entry nested under the record, using the same trailing-delimiter prefix match as
 // ImportRecord.
 string temp = Root;
 if (temp.Length != 0 && Path.Length != 0) temp += Delimeter;
 temp += Path;
 int tlen = temp.Length;
 string path = temp;
 if (path.Length != 0) path += Delimeter;
 int plen = path.Length;
 bool found = true;
 int n = l_bank.Count;
 // Walks backwards so RemoveAt does not shift entries still to be visited.
 for (int i = n; i>0; i--)
  {
  ProdProfileEntry e1 = (ProdProfileEntry)(l_bank[i-1]);
  //----
  //                 in path and matches fully the delimited path
  if ((plen < e1.PLen) && (String.Compare(e1.Path.Substring(0, plen), path, true) == 0))
   {
   found = false;
   l_bank.RemoveAt(i-1);
   }
  //----
  }
 if (found) throw new Exception("Library.ProdProfile - Path \"" + temp + "\" not found");
 // Positions have moved, so the hash is rebuilt; when nothing matched, the throw comes first and
 // both structures are untouched.
 Hash();
 }
//
public void DropEntry(string Name)
 {
 string path = Root;
 if (path.Length != 0 && Name.Length != 0) path += Delimeter;
 path += Name;
 int x = Find(path);
 if (x == -1) throw new Exception("Library.ProdProfile - Name \"" + path + "\" not found");
 l_bank.RemoveAt(x);
 Hash();
 }
//
private void DoDatabase(string f)
 {
 int i;
 OleDbConnectionStringBuilder csb = new OleDbConnectionStringBuilder();
 // The Jet 4.0 OLE DB provider opens the file; the built connection string is reused by GetAll for
 // its own connection.
 csb.Provider = "Microsoft.Jet.OLEDB.4.0";
 csb.DataSource = f;
 string Provider = csb.ConnectionString;
 OleDbConnection d = new OleDbConnection(Provider);
 d.Open();
 //
 try
  {
  DataTable dt = d.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
  ArrayList tables = new ArrayList();
  int tt = 0, tu = 0;
  // Column positions in the schema table are looked up by name.
  for (i = 0; i<dt.Columns.Count; i++)
   {
   switch (dt.Columns[i].ColumnName)
    {
    case "TABLE_TYPE" : tt = i; break;
    case "TABLE_NAME" : tu = i; break;
    }
   }
  for (i = 0; i<dt.Rows.Count; i++)
   {
   if (dt.Rows[i].ItemArray[tt].ToString() == "TABLE")
    {
    tables.Add(dt.Rows[i].ItemArray[tu].ToString());
    }
   }
  // Tables are loaded in name order, which sets the order in which entries are appended.
  tables.Sort();
  GetAll(Provider, tables);
  }
 finally
  {
  d.Close();
  }
 }
private void GetAll(string provider, ArrayList list)
 {
 int i;
 //Read and Store
 //--------------
 OleDbConnection d2 = new OleDbConnection(provider);
 d2.Open();
 try
  {
  int n = list.Count;
  for (int j = 0; j<n; j++)
   {
   //
   string select = "SELECT * FROM [" + (string)(list[j]) + "] ORDER BY ROOT, INDEX";
   OleDbCommand t2 = new OleDbCommand(select, d2);
   OleDbDataReader r2 = t2.ExecuteReader();
   try
    {
    ArrayList k = new ArrayList();
    ArrayList k2 = new ArrayList();
    bool okk4 = true;
    while (r2.Read())
     {
     //Measure fields
     //--------------
     if (okk4)
      {
      // Column types are read once per table from the first row's schema table, whose rows follow
      // column ordinals, so k[i] and k2[i] line up with GetValue(i).
      okk4 = false;
      //
      DataTable dt = r2.GetSchemaTable();
      int t = 0, u = 0;
      for (i = 0; i<dt.Columns.Count; i++)
       {
       switch (dt.Columns[i].ColumnName)
        {
        case "DataType"   : t = i; break;
        case "ColumnSize" : u = i; break;
        }
       }
      for (i = 0; i<dt.Rows.Count; i++)
       {
       string s1 = string.Empty;
       string s2 = string.Empty;
       // Maps the CLR type to a profile Type name and a Jet column type; any other type leaves
       // both empty, and Set then stores the value as a string.
       switch (dt.Rows[i].ItemArray[t].ToString())
        {
        case "System.String"   : s1 = "String"   ; s2 = "TEXT(" + dt.Rows[i].ItemArray[u].ToString() + ")"; break;
        case "System.Int16"    : s1 = "Int16"    ; s2 = "SHORT"   ; break;
        case "System.Int32"    : s1 = "Int32"    ; s2 = "LONG"    ; break;
        case "System.Int64"    : s1 = "Int64"    ; s2 = "LONG"    ; break;
        case "System.Single"   : s1 = "Single"   ; s2 = "SINGLE"  ; break;
        case "System.Double"   : s1 = "Double"   ; s2 = "DOUBLE"  ; break;
        case "System.Decimal"  : s1 = "Decimal"  ; s2 = "DECIMAL" ; break;
        case "System.Boolean"  : s1 = "Boolean"  ; s2 = "BIT"     ; break;
        case "System.DateTime" : s1 = "DateTime" ; s2 = "DATETIME"; break;
        }
       k.Add(s1);
       k2.Add(s2);
       }
      }
     //
     string root0 = string.Empty;
     // A missing Root column, or a Root whose text AutoType classifies as an "Int" type, gives a
     // top-level record.
     try { root0 = MyConvert.ToString(r2["Root"]); if (AutoType.Test(root0).StartsWith("Int")) root0 = string.Empty; }
     catch { }
     int rlen0 = root0.Length;
     string Index0 = string.Empty;
     // A missing Index column gives an empty index, so the segment becomes "Table()".
     try { Index0 = MyConvert.ToString(r2["Index"]); }
     catch { }
     string path0 = root0;
     if (path0.Length != 0) path0 += Delimeter;
     path0 += (string)(list[j]) + IndexOpen + Index0 + IndexClose;
     // RLen covers the root and HLen covers "root.Table(Index)", the same layout that AddData
     // derives.
     int hlen0 = path0.Length;
     //
     int lim = r2.FieldCount;
     for (i = 0; i<lim; i++)
      {
      string path = path0 + Delimeter + r2.GetName(i);
      object data = r2.GetValue(i);
      // Existing entries are updated in place, so reloading refreshes values without duplicating
      // entries.
      int x = Find(path);
      if (x == -1)
       {
       //make new
       ProdProfileEntry e = new ProdProfileEntry();
       e.RLen = rlen0;
       e.HLen = hlen0;
       e.PLen = path.Length;
       e.Path = path;
       e.Type = (string)(k[i]);
       //
       e.Set(data);//keeps types correct at all times
       //
       e.Schema = (string)(k2[i]);
       Add(e);
       }
      else
       {
       //fix old
       ProdProfileEntry e = (ProdProfileEntry)(l_bank[x]);
       e.Type = (string)(k[i]);
       //
       e.Set(data);//keeps types correct at all times
       //
       e.Schema = (string)(k2[i]);
       }
      }//for
     }//while
    }
   finally
    {
    r2.Close();
    }
   }//for
  }
 finally
  {
  d2.Close();
  }
 //Test for orphans
 //----------------
 int n1 = l_bank.Count;
 Hashtable tb = new Hashtable();
 // Collects every record path that has an entry; entries whose parent prefix is not among them are
 // then dropped.
 for (i = n1; i>0; i--)
  {
  ProdProfileEntry e = (ProdProfileEntry)(l_bank[i-1]);
  tb[e.Path.Substring(0, e.HLen)] = null;
  }
 // Walking backwards keeps RemoveAt from shifting unvisited items; top-level entries (RLen 0) are
 // never checked.
 for (i = n1; i>0; i--)
  {
  ProdProfileEntry ee = (ProdProfileEntry)(l_bank[i-1]);
  if (ee.RLen != 0)
   {
   if (!tb.Contains(ee.Path.Substring(0, ee.RLen)))
    {
    l_bank.RemoveAt(i-1); //orphan
    }
   }
  }
 // Removals shifted positions, so the hash is rebuilt last.
 Hash();
 }
private void MarkupItem(object user, object item)
 {
 // Items before the root start tag are ignored; after it, start tags descend, empty tags store
 // fields and stop tags climb back.
 MarkupState state = (MarkupState)user;
 if (state.open)
  {
  if (item is MyXMLTagStart) //<name>
   {
   MyXMLTagStart x = (MyXMLTagStart)item;
   string path = state.path;
   if (path.Length != 0) path += Delimeter;
   // Appends "name(Index)" from the Index attribute, or "name()" when there is none.
   path += x.name + IndexOpen + x.list.Get("Index", string.Empty, string.Empty).GetString() + IndexClose;
   state.path = path;
   return;
   }
  if (item is MyXMLTagEmpty) //<name/>
   {
   MyXMLTagEmpty x = (MyXMLTagEmpty)item;
   //
   int rlen0 = state.path.LastIndexOf(Delimeter);
   if (rlen0 == -1) rlen0 = 0;
   int hlen0 = state.path.Length;
   string path = state.path;
   if (path.Length != 0) path += Delimeter;
   path += x.name;
   int plen0 = path.Length;
   //
   string type = x.list.Get("Type", string.Empty, string.Empty).GetString();
   object data = null;
   MyXMLAtt att = x.list.Find("Data");
   if (att != null)
    {
    data = att.data;
    if (type.Length == 0) type = att.type;
    }
   // A repeated field updates type and data only, leaving its Schema as it was.
   int j = Find(path);
   if (j == -1)
    {
    ProdProfileEntry e = new ProdProfileEntry();
    e.RLen = rlen0;
    e.HLen = hlen0;
    e.PLen = plen0;
    e.Path = path;
    e.Type = type;
    e.Set(data);
    Add(e);
    }
   else
    {
    ProdProfileEntry e = (ProdProfileEntry)(l_bank[j]);
    e.Type = type;
    e.Set(data);
    }
   return;
   }
  if (item is MyXMLTagStop) //</name>
   {
   // A stop tag at an empty path is the root's end tag, which closes collection; a later root
   // start tag reopens it.
   if (state.path.Length == 0)
    {
    state.open = false;
    return;
    }
   // Otherwise one segment is removed, so "A(1).B(2)" becomes "A(1)" and "A(1)" becomes empty.
   int i = state.path.LastIndexOf(Delimeter);
   if (i == -1)
    {
    state.path = string.Empty;
    return;
    }
   state.path = state.path.Substring(0, i);
   return;
   }
  }
 else
  {
  if (item is MyXMLTagStart) //<name>
   {
   MyXMLTagStart x = (MyXMLTagStart)item;
   if (String.Compare(x.name, state.root, true) == 0) state.open = true;
   }
  }
 }
/// <summary>
/// Emits the record at Root as a tag named after its last segment, its fields as empty tags, then
/// each child record recursively one tab deeper, and restores Root at the end.
/// </summary>
private string MarkupDraw(bool has_type, int indent)
 {
 string text = string.Empty;
 //---
 string path = Root;
 int i1 = path.LastIndexOf(".");
 int i2 = path.LastIndexOf("(");
 // Root must end with "name(index)"; for "A(1).B(2)" the name is "B", and with no delimiter i1 is
 // -1, so the name starts at 0.
 string name = path.Substring(i1+1, i2-i1-1);
 // The record's own Index field becomes the Index attribute, so MarkupItem rebuilds the same path;
 // it is also listed below as a field.
 string index = GetString("Index");
 if (index.Length == 0) text+= (new string('\t', indent)) + "<" + name + ">\r\n";
 else                   text+= (new string('\t', indent)) + "<" + name + " Index=\"" + index + "\">\r\n";
 //---
 string[] list = ListEntry(string.Empty);
 int n = list.GetLength(0);
 for (int i = 0; i<n; i++)
  {
  string aatype = GetType(list[i]);
  if (aatype.Length == 0) aatype = "String";
  object aadata = GetData(list[i]);
  if (aadata == null)
   {
   // Null values keep a Type attribute unless they are untyped strings and has_type is off, so
   // reloading restores their type.
   if (has_type || (aatype != "String"))
    {
    text+= (new string('\t', indent+1)) + "<" + list[i] + " Type=\"" + aatype + "\"/>\r\n";
    }
   else
    {
    text+= (new string('\t', indent+1)) + "<" + list[i] + "/>\r\n";
    }
   }
  else
   {
   string aadata0 = MyConvert.ToString(aadata);
   aadata0 = MyXMLEscape.Out(aadata0);
   // Without has_type, a string whose text AutoType would classify as another type gets
   // Type="String" so it is not reinterpreted on reload; other types are written without Type.
   if (has_type || ((aatype == "String") && (AutoType.Test(aadata0) != "String")))
    {
    text+= (new string('\t', indent+1)) + "<" + list[i] + " Type=\"" + aatype + "\" Data=\"" + aadata0 + "\"/>\r\n";
    }
   else
    {
    text+= (new string('\t', indent+1)) + "<" + list[i] + " Data=\"" + aadata0 + "\"/>\r\n";
    }
   }
  }
 //---
 string[] groups = ListRecord(string.Empty);
 n = groups.GetLength(0);
 for (int i = 0; i<n; i++)
  {
  // Root points at each child in turn so the recursive call resolves names relative to it.
  Root = path + "." + groups[i];
  text+= MarkupDraw(has_type, indent+1);
  }
 Root = path;
 //---
 text+= (new string('\t', indent)) + "</" + name + ">\r\n";
 //---
 return text;
 }
}
}
