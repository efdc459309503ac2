/*
 * Loads a rich text template into a byte buffer, edits it with marker-driven token substitution,
 * conditional blocks and references to tagged fragments, and then either writes the bytes out or
 * interprets the RTF control words to draw pages on a Canvas. Every public operation reads and
 * replaces the shared Data buffer, so each step sees the result of the one before, and FileRead
 * must run first; it also records the paper size that ToCanvas starts from. Tokens added with
 * SubToken drive both DoLogic, which keeps or drops $#if/$#else/$#endif blocks by token presence,
 * and DoSub, which swaps token text for values. DoRef splices in content found by GetTag in this
 * or another template. ToCanvas walks the bytes once, keeping a stack of MyGroup states per brace
 * level and flushing text through ContentOut at each break.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Library;

/*
 - Library.Template - class
 */

namespace Library {

	// attempt at a simple rich text format parser and composer

	public partial class Template {

		// private vars
		private int Bump;
		/// <summary>
		/// Substitution table keyed by token text; a key counts as present whenever it maps to a
		/// non-null value, even an empty string, which is what HasToken and the $#if test check.
		/// </summary>
		private Hashtable Token;
		/// <summary>
		/// Filled by TableEntry and emptied by TableClear and Reset.
		/// </summary>
		private ArrayList Table;
		/// <summary>
		/// The working RTF buffer. FileRead loads it, and DoSub, DoLogic, DoRef, KillTrash and
		/// KillInfo each build a new array and assign it back, so an array reference taken earlier
		/// no longer reflects the template after one of those calls.
		/// </summary>
		private byte [] Data;

		// static settings
		public string LogicIf;
		public string LogicElse;
		public string LogicEnd;
		public string TableStart;
		public string TableStop;
		public string EntryStart;
		public string EntryStop;
		public char ItemNumber;
		public string TagStart;
		public string TagStop;
		public string RefStart;
		public string RefStop;

		// page default
		private int PageXSize;
		private int PageYSize;

		// public methods
		public Template() {
			// Bump is the growth step in bytes, used for DoSub's initial slack and by BufferBump;
			// Reset leaves it unchanged.
			Bump = 16384;
			Token = new Hashtable();
			Table = new ArrayList();
			// Reset supplies the markers, an empty Data and the default page size, so a new
			// Template can be used before any file is read.
			Reset();
		}

		public void Reset() {
			// Tokens, table entries and the loaded bytes are discarded together, so calling Reset
			// between edits of one file loses the work done so far.
			Token.Clear();
			Table.Clear();
			Data = new byte[0];
			// Markers are matched byte for byte and case-sensitively by TestForString, with each
			// char cast to its low byte; callers may change these public fields after Reset.
			LogicIf = "$#if";
			LogicElse = "$#else";
			LogicEnd = "$#endif";
			TableStart = "$#table";
			TableStop = "$#endtable";
			EntryStart = "$#entry";
			EntryStop = "$#endentry";
			ItemNumber = '~';
			TagStart = "$#tag";
			TagStop = "$#endtag";
			RefStart = "$#ref";
			RefStop = "$#endref";
			// Page size in twips: 12240 x 15840 is 8.5 x 11 inches at 1440 twips per inch.
			// FileRead overwrites these from \paperw and \paperh, and ToCanvas starts from them.
			PageXSize = 12240;
			PageYSize = 15840;
		}

		/// <summary>
		/// Replaces Data, strips CR and LF, collects document info and paper size from the header
		/// keywords, and then removes the \info group so later steps and ToCanvas never see it.
		/// </summary>
		public TemplateInfo FileRead(string fname) {
			TemplateInfo t_info = new TemplateInfo();
			string item;
			FileStream fs;
			// A '|' anywhere in the name selects ResLoad.LoadByte instead of the file system;
			// DoRef builds names of that form for resource references.
			ResLoad res;
			// read data - plain file, or resource when a '|' is present
			if (fname.IndexOf('|') == -1) {
				if (File.Exists(fname)) {
					fs = new FileStream(fname,FileMode.Open,FileAccess.Read);
					// The whole file is read by one Read call into a buffer sized from the stream
					// length.
					Data = new byte[fs.Length];
					fs.Read(Data,0,Data.Length);
					fs.Close();
				} else {
					// A missing plain file throws; DoRef catches this and treats the reference as
					// unresolved.
					throw new Exception("Library.Template - File \"" + fname + "\" not found");
				}
			} else {
				res = new ResLoad();
				Data = res.LoadByte(fname);
			}
			// clear cr and lf from stream
			KillTrash();
			// initialize
			ArrayList t_list = new ArrayList();
			// Keywords tried after every backslash, in this order. TestForTag requires a delimiter
			// after the word, so \title matches but \titlepg does not.
			t_list.Add("title");
			t_list.Add("author");
			t_list.Add("company");
			t_list.Add("doccomm");
			t_list.Add("creatim");
			t_list.Add("revtim");
			t_list.Add("version");
			t_list.Add("nofpages");
			t_list.Add("nofwords");
			t_list.Add("nofchars");
			t_list.Add("paperw");
			t_list.Add("paperh");
			// read rich text header
			for (int i = 0; i < Data.Length; ) {
				// check for '\'
				if (Data[i++] == 0x5c) {
					// check for tags
					for (int j = t_list.Count, k = 0; k < j; k++) {
						// check for tag[k]
						item = (string) t_list[k];
						// Only the first keyword that matches is handled, and i then points just
						// past it, e.g. at the space in "\title My Doc".
						if (TestForTag(Data,i,item)) {
							i += item.Length;
							// read text secions
							switch (item) {
							case "title":
								// GetText reads up to the next unescaped brace, so "\title My
								// Doc}" gives "My Doc" after trimming.
								t_info.Title = GetText(Data,ref i);
								break;
							case "author":
								t_info.Author = GetText(Data,ref i);
								break;
							case "company":
								t_info.Company = GetText(Data,ref i);
								break;
							case "doccomm":
								try {
									// A comment that TextIn cannot parse is stored as an "Error"
									// entry holding the exception message, and the read continues.
									t_info.Comments.TextIn(GetText(Data,ref i));
								} catch (Exception xobj) {
									t_info.Comments["Error"] = xobj.Message;
								}
								break;
							// Creation and revision times match a keyword but nothing is read;
							// scanning resumes just after the keyword.
							case "creatim":
								break;
							case "revtim":
								break;
							case "version":
								// GetNumber stops at a space, backslash or brace, so
								// "\version3\edmins0" yields 3.
								t_info.Revision = GetNumber(Data,ref i);
								break;
							case "nofpages":
								t_info.NumPages = GetNumber(Data,ref i);
								break;
							case "nofwords":
								t_info.NumWords = GetNumber(Data,ref i);
								break;
							case "nofchars":
								t_info.NumChars = GetNumber(Data,ref i);
								break;
							case "paperw":
								t_info.PageXSize = GetNumber(Data,ref i);
								// The paper size is also kept on the instance, so ToCanvas uses
								// the file's size even when the returned TemplateInfo is ignored.
								PageXSize = t_info.PageXSize;
								break;
							case "paperh":
								t_info.PageYSize = GetNumber(Data,ref i);
								PageYSize = t_info.PageYSize;
								break;
							}
							// Leaves the keyword loop after the first match; the outer loop
							// continues from the advanced i.
							break;
						}
					}
				}
			}
			// clear info groups
			KillInfo();

			// The keyword scan covers the whole buffer, not just the header, so a later occurrence
			// of a keyword overwrites an earlier value.
			return t_info;
		}

		public void FileWrite(string fname) {
			// write data
			FileStream fs = new FileStream(fname,FileMode.Create,FileAccess.Write);
			// FileMode.Create truncates an existing file, so the output is exactly the current
			// Data bytes.
			fs.Write(Data,0,Data.Length);
			fs.Close();
		}

		public void SubClear() {
			// clear sub tokens
			Token.Clear();
		}

		public void SubToken(string tkey) {
			// add sub token to token table
			SubToken(tkey,"");
		}

		/// <summary>
		/// Storing an existing key replaces its value; an empty value still counts as present for
		/// HasToken and for $#if.
		/// </summary>
		public void SubToken(string tkey,string tdata) {
			// add sub token to token table
			Token[tkey] = tdata;
		}

		public bool HasToken(string tkey) {
			// simple test
			bool rb = false;
			// Hashtable returns null for a missing key, so this is true for any stored value,
			// including an empty string.
			if (Token[tkey] != null) {
				rb = true;
			}
			return rb;
		}

		/// <summary>
		/// Returns null when the key is absent.
		/// </summary>
		public string GetToken(string tkey) {
			// get token value
			return (string) Token[tkey];
		}

		public void DropToken(string tkey) {
			// remove token from table
			Token.Remove(tkey);
		}

		/// <summary>
		/// Scans Data once and, at each position, substitutes the longest token key that matches
		/// there; bytes with no match are copied one at a time. Replacement text is not rescanned.
		/// Example: with keys "$n" and "$name", the bytes "$name!" become the value of "$name"
		/// followed by "!". Run before DoLogic, it also rewrites token names written after $#if,
		/// since they are matched as plain bytes.
		/// </summary>
		public void DoSub() {
			// look for tokens to replace
			IDictionaryEnumerator etok = Token.GetEnumerator();
			string ttok;
			string tval;
			// Starts with Bump bytes of slack; BufferBump grows the buffer further whenever a
			// value is longer than the room left.
			byte [] temp = new byte[Data.Length + Bump];
			int tlen = 0;
			int dpos = 0;
			// check data from 'dpos' to end of data
			while (dpos < Data.Length) {
				// find tag with most chars
				ttok = "";
				tval = "";
				// The enumerator is rewound for every position, so the cost is keys times bytes.
				// An empty key never wins, because its length is never greater than the empty
				// best.
				etok.Reset();
				while (etok.MoveNext()) {
					// check for best match
					string stest = (string) etok.Key;
					// Only longer keys are tested, so the longest matching key is kept whatever
					// order the Hashtable enumerates in.
					if (stest.Length > ttok.Length) {
						if (TestForString(Data,dpos,stest)) {
							ttok = stest;
							tval = (string) etok.Value;
						}
					}
				}
				// output either mod or data
				if (ttok.Length == 0) {
					temp = BufferBump(temp,tlen,1);
					temp[tlen++] = Data[dpos++];
				} else {
					temp = BufferBump(temp,tlen,tval.Length);
					// StringOut writes each char as its low byte, so values are expected to be
					// single-byte text.
					StringOut(temp,ref tlen,tval);
					dpos += ttok.Length;
				}
			}
			// link final buffer
			Data = BufferNew(temp,tlen);
		}

		/// <summary>
		/// Keeps or drops $#if name ... $#else ... $#endif blocks by whether the name is in the
		/// token table, with nesting allowed; tokens must be added before this runs. In a dropped
		/// region text is removed, but control words and braces that do not balance within the
		/// region are kept.
		/// </summary>
		public void DoLogic() {
			// check for if/elseif/else/endif - $#if + $#else + $#endif
			byte [] temp = new byte[Data.Length];
			int tlen = 0;
			int dpos = 0;
			// read content
			ContentIn(Data,ref dpos,temp,ref tlen);
			// link final buffer
			Data = BufferNew(temp,tlen);
		}

		/// <summary>
		/// Empties only the entry list; tokens and data are untouched.
		/// </summary>
		public void TableClear() {
			// clear entry list
			Table.Clear();
		}

		/// <summary>
		/// Each '|' separated piece becomes its own entry, so "a|b||c" appends four strings, one of
		/// them empty.
		/// </summary>
		public void TableEntry(string entry) {
			// build entry list
			string [] list = entry.Split('|');
			for (int i = 0; i < list.Length; i++) {
				Table.Add(list[i]);
			}
		}

		/// <summary>
		/// Returns a copy of the bytes between "$#tag name" and its matching "$#endtag", comparing
		/// names case-insensitively, or null when no such tag exists. Nested tag pairs are counted
		/// so the right stop marker ends the body, and their marker text stays in the copy.
		/// </summary>
		public byte [] GetTag(string tag) {
			// get tagged data
			byte [] Image = null;
			int dpos = 0;
			while (dpos < Data.Length) {
				if (TestForString(Data,dpos,TagStart)) {
					dpos += TagStart.Length;
					// read name
					string name = StringIn(Data,ref dpos);
					if (name.Length > 0 && String.Compare(name,tag,true) == 0) {
						// read until tag match
						int spos = dpos;
						int xsiz = 0;
						int tlev = 0;
						int ttag = 0;
						// With no matching stop marker the body runs to the end of Data.
						while (spos + xsiz < Data.Length) {
							if (TestForString(Data,spos + xsiz,TagStart)) {
								xsiz += TagStart.Length;
								ttag++;
							} else if (TestForString(Data,spos + xsiz,TagStop)) {
								// ttag counts nested tags still open; only a stop marker at depth
								// zero ends the body.
								if (ttag == 0) break;
								ttag--;
								xsiz += TagStop.Length;
							} else {
								byte bx = Data[spos + xsiz];
								// tlev is the brace balance of the body, ignoring marker text: '{'
								// (123) adds one and '}' (125) subtracts one.
								if (bx == 123) tlev++;
								if (bx == 125) tlev--;
								xsiz++;
							}
						}
						// extract tagged data - may need to pad with "{}" - assume an even number of matching $#tag,$#endtag combinations
						// leading {}'s
						int zlev = tlev;
						// Example: a body "text}}" leaves tlev at -2, so two '{' are prepended and
						// the copy becomes "{{text}}"; a body "{\b text" gives tlev 1 and one '}'
						// is appended.
						if (zlev < 0) zlev *= -1;
						Image = new byte[xsiz + zlev];
						int yadd = 0;
						int i, j;
						if (tlev < 0) {
							for (i = 0; i < zlev; i++) {
								Image[yadd++] = 123;
							}
						}
						// body
						for (j = 0; j < xsiz; j++) {
							Image[yadd++] = Data[spos + j];
						}
						// trailing {}'s
						if (tlev > 0) {
							for (i = 0; i < zlev; i++) {
								Image[yadd++] = 125;
							}
						}
						break;
					}
					// A name that does not match leaves dpos just past the name, so scanning
					// resumes there without the increment below.
					continue;
				}
				dpos++;
			}
			// exit with data, or null
			return Image;
		}

		/// <summary>
		/// Replaces each resolved "$#ref spec ... $#endref" with the referenced tag content
		/// followed by the control words and unbalanced braces found in the reference body; text in
		/// the body is dropped. A spec without '|' is a tag in this template, "File|Tag" loads
		/// rpath + File, and more parts treat all but the last two as a resource path. Unresolved
		/// references stay in Data.
		/// </summary>
		public void DoRef(ArrayList temp_list,string rpath) {
			// check render - $#ref
			int dpos = 0;
			// scan for $#ref
			while (dpos < Data.Length) {
				if (TestForString(Data,dpos,RefStart)) {
					// link ref
					int lpos = dpos;
					lpos += RefStart.Length;
					// The spec ends at the first space, backslash or brace, so file and tag names
					// cannot contain spaces.
					string tfile = StringIn(Data,ref lpos);
					// build reference pair - RTF - also translate escape codes to text
					ArrayList penstack = new ArrayList();
					string name = "";
					string code = "";
					string icon = "";
					string mods = "";
					int ticks = 0;
					while (lpos < Data.Length) {
						// Nested references are counted by ticks and their specs skipped, so the
						// outer reference ends at its own stop marker, with lpos just past it.
						if (TestForString(Data,lpos,RefStart)) {
							lpos += RefStart.Length;
							StringIn(Data,ref lpos);
							ticks++;
							continue;
						} else if (TestForString(Data,lpos,RefStop)) {
							lpos += RefStop.Length;
							if (ticks == 0) break;
							ticks--;
							continue;
						}
						// test
						byte bref = Data[lpos];
						bool rstop = false;
						// Same control word reader as ToCanvas: name holds "\\" plus letters, code
						// an optional '-' and digits, icon one trailing space. The first byte that
						// does not fit ends the word and sets rstop, and that byte is then handled
						// as a brace or a new backslash.
						switch (name.Length) {
						case 0:
							rstop = true;
							break;
						case 1:
							if (IsAlpha(bref)) {
								name += (char) bref;
							} else {
								// A backslash followed by a non-letter, such as \{ or \', is
								// dropped together with that byte.
								name = "";
							}
							break;
						default:
							// watchout messesd up tags - e.g. - {\rtf{stuff}blah...}
							if (icon.Length > 0) {
								rstop = true;
							} else if (IsAlpha(bref)) {
								if (code.Length > 0) {
									rstop = true;
								} else {
									name += (char) bref;
								}
							} else if (IsNumeric(bref)) {
								code += (char) bref;
							} else if (bref == 0x2d) {
								if (code.Length > 0) {
									rstop = true;
								} else {
									code += (char) bref;
								}
							} else if (bref == 0x20) {
								icon += (char) bref;
							} else {
								rstop = true;
							}
							if (rstop) {
								// Each finished control word except \page is appended to mods,
								// which is inserted after the tag content. A word still pending
								// when the stop marker is reached is not appended.
								if (String.Compare(name,"\\page",false) != 0) {
									mods = mods + name + code + icon;
								}
								name = "";
								code = "";
								icon = "";
							}
							break;
						}
						if (rstop) {
							if (bref == 0x5c) {
								name += (char) bref;
							} else if (bref == 0x7b) {
								// penstack records where each '{' was written; the matching '}'
								// cuts mods back to that point, so a group opened and closed in
								// the body vanishes. Example: "{\b x}\i0 y" leaves only "\i0 ". A
								// '}' with nothing open is kept.
								penstack.Add(mods.Length);
								mods += (char) bref;
							} else if (bref == 0x7d) {
								mods += (char) bref;
								if (penstack.Count > 0) {
									int lx = penstack.Count - 1;
									int ix = (int) penstack[lx];
									mods = mods.Substring(0,ix);
									penstack.RemoveAt(lx);
								}
							}
						}
						// next
						lpos++;
					}
					// load template info
					byte [] Image = null;
					if (tfile.Length > 0) {
						// test for file / reference in resource
						char [] vsep = {'|'};
						string [] vsplit = tfile.Split(vsep);
						// The spec is split on '|': one part is a tag here, two are File|Tag, and
						// three or more are Resource|File|Tag where the resource may itself
						// contain '|'.
						switch (vsplit.Length) {
						case 1:
							// search me for tag
							string tname = vsplit[0];
							// GetTag searches the current Data, which already includes content
							// spliced in by earlier references in this pass.
							Image = GetTag(tname);
							break;
						case 2:
							// greatest portability - File|Tag
							string fname = vsplit[0];
							string gname = vsplit[1];
							Template tfill = new Template();
							TemplateInfo tinfo = new TemplateInfo();
							try {
								// Any failure to load the file or to find the tag is swallowed and
								// leaves Image null, so the reference is skipped instead of
								// aborting the pass.
								tinfo = tfill.FileRead(rpath + fname);
								Image = tfill.GetTag(gname);
							} catch {}
							// TemplateImages.Load is called only when the tag was found, with the
							// loaded document's info and the caller's temp_list and rpath.
							if (Image != null) {
								// link images
								TemplateImages.Load(this,tinfo,temp_list,rpath);
							}
							break;
						default:
							// least portability - Resource|File|Tag
							string rname = "";
							// Example: "res|file.rtf|Logo" has three parts, so rname is "res",
							// fname "file.rtf" and gname "Logo"; "a|b|f|t" gives rname "a|b".
							for (int i = 0; i < vsplit.Length - 2; i++) {
								rname += vsplit[i];
								if (i < vsplit.Length - 3) rname += "|";
							}
							fname = vsplit[vsplit.Length - 2];
							gname = vsplit[vsplit.Length - 1];
							tfill = new Template();
							tinfo = new TemplateInfo();
							try {
								// The rebuilt name contains '|', so FileRead loads it through
								// ResLoad rather than from disk.
								tinfo = tfill.FileRead(rpath + rname + "|" + fname);
								Image = tfill.GetTag(gname);
							} catch {}
							if (Image != null) {
								// link images
								TemplateImages.Load(this,tinfo,temp_list,rpath,rname);
							}
							break;
						}
					}
					if (Image != null) {
						// New length is the bytes before the ref marker, plus the image, plus
						// mods, plus everything after the stop marker; the reference text itself
						// is dropped.
						int dlen = dpos;
						dlen += Image.Length;
						dlen += mods.Length;
						dlen += (Data.Length - lpos);
						byte [] temp = new byte[dlen];
						int tlen = 0;
						// copy in ref
						int refz = dpos;
						int i, j;
						for (i = 0; i < refz; i++) {
							temp[tlen++] = Data[i];
						}
						// inline tagged media
						refz = Image.Length;
						for (i = 0; i < refz; i++) {
							temp[tlen++] = Image[i];
						}
						// include mods
						refz = mods.Length;
						for (i = 0; i < refz; i++) {
							// Each mods char came from a single data byte, so casting it back to a
							// byte loses nothing.
							temp[tlen++] = (byte) mods[i];
						}
						// ignore ref stop data
						refz = Data.Length - lpos;
						for (i = 0; i < refz; i++) {
							temp[tlen++] = Data[lpos + i];
						}
						// dpos is not advanced, so scanning continues at the inserted content and
						// resolves any references it contains.
						Data = temp;
					} else {
						// unresolved ref - skip past it
						dpos = lpos;
					}
				} else {
					dpos++;
				}
			}
		}

		public void ToCanvas(Canvas canvas) {
			// call ToCanvas with no progress function
			ToCanvas(canvas,null);
		}

		/// <summary>
		/// Interprets Data as RTF in one pass and draws it on the canvas. Control words update the
		/// current MyGroup, the section values or canvas settings; emitted characters collect in
		/// ptext with one style each in pform, and \par, \sect, \column and \page flush them
		/// through ContentOut. Braces push and pop copies of the group so formatting is scoped, and
		/// closing a drawing group draws its shape. progress receives 0, each change of whole
		/// percent, and finally 100.
		/// </summary>
		public void ToCanvas(Canvas canvas,TemplateProgress progress) {
			// output rich text via canvas
			MySect sect_prop = new MySect();
			// page info
			sect_prop.pagex = PageXSize;
			sect_prop.pagey = PageYSize;
			// page updates
			int tsect = 0;
			// Working section values start from the defaults; \sectd copies sect_prop back into
			// them, which is why document-level \margl and its siblings write into sect_prop as
			// well.
			int pagex = sect_prop.pagex;
			int pagey = sect_prop.pagey;
			int mleft = sect_prop.mleft;
			int mright = sect_prop.mright;
			int mtop = sect_prop.mtop;
			int mbottom = sect_prop.mbottom;
			int ctotal = sect_prop.ctotal;
			int cspace = sect_prop.cspace;
			// crset is the column chosen by \colno; \colw and \colsr apply only while it is above
			// zero, and \sectd sets it back to zero.
			int crset = 0;
			// c_one is the default font index from \deff, applied by \plain.
			int c_one = 0;
			// indents
			int i_first = 0;
			int i_left = 0;
			int i_right = 0;
			int linespace = 0;
			// element
			ArrayList f_table = new ArrayList();
			// c_table holds colors in color table order for \cf lookups; f_table holds font
			// entries for FontName.
			ArrayList c_table = new ArrayList();
			// g_stack holds the enclosing groups: '{' pushes the current one and continues with a
			// copy, '}' restores the top.
			ArrayList g_stack = new ArrayList();
			MyGroup group = new MyGroup();
			// ptext and pform grow together, pform[i] being the style of ptext[i]; ContentOut
			// splits runs by comparing these styles.
			string ptext = "";
			ArrayList pform = new ArrayList();
			// list tracking
			Hashtable form = new Hashtable();
			// form maps lowercased shape property names to values; tform and gform collect the \sn
			// and \sv text until a group closes, and form is cleared after each shape is drawn.
			string tform = "";
			string gform = "";
			string fform = "";
			string pform_name = "";
			// The control word being read: pform_name is "\\" plus letters, pform_code a sign and
			// digits, pform_icon the single space that ends the word.
			string pform_code = "";
			string pform_icon = "";
			// Current \red, \green and \blue values, combined into a color at each ';' in the
			// color table.
			int ptype_mode = 0;
			int ptype_data = 0;
			int ptype_mods = 0;
			// drawing alignment tracking
			int pscope = 0;
			// pscope is the page the alignment caches belong to; xscope and yscope hold x and y
			// coordinates already used on that page.
			ArrayList xscope = new ArrayList();
			ArrayList yscope = new ArrayList();
			// misc work vars
			bool pform_skip = false;
			// default to current sect_prop
			canvas.SetPageSize(new Size(pagex,pagey));
			// The canvas starts with the template page size and the default margins, indents and
			// columns before any byte is read.
			canvas.MarginLeft = mleft;
			canvas.MarginRight = mright;
			canvas.MarginTop = mtop;
			canvas.MarginBottom = mbottom;
			canvas.IndentFirst = i_first;
			canvas.IndentLeft = i_left;
			canvas.IndentRight = i_right;
			canvas.ColumnTotal = ctotal;
			canvas.ColumnSpace = cspace;
			// track percent between updates
			int tenth = 0;
			// push first progress report to 0%
			if (progress != null) {
				progress(0);
			}
			// now test each byte for render tags
			int dpos = 0;
			while (dpos < Data.Length) {
				// update interface
				int head = dpos * 100 / Data.Length;
				// head is the integer percent of bytes consumed, e.g. 512 of 2048 gives 25;
				// progress is called only when it changes.
				if (tenth != head) {
					tenth = head;
					// call progress function
					if (progress != null) {
						progress(head);
					}
				}
				// escape code?
				int cval = Data[dpos++];
				// pform_out means cval is a character to emit; pform_test means cval was not
				// absorbed into a control word and is handled below as a backslash, brace or plain
				// byte.
				bool pform_out = false;
				bool pform_test = false;
				// The reader state picks the branch: an empty name means no word in progress,
				// length 1 means just after a backslash, and longer means inside a control word.
				switch (pform_name.Length) {
				case 0:
					pform_test = true;
					break;
				case 1:
					// A non-letter after the backslash is a control symbol: \\, \{ and \} emit
					// that character, \* marks an ignorable destination, \' takes two hex digits,
					// \~ emits '_', and any other symbol is dropped.
					if (IsAlpha(cval)) {
						pform_name += (char) cval;
					} else {
						switch (cval) {
						case 0x5c:
						case 0x7b:
						case 0x7d:
							pform_out = true;
							break;
						// Target 8 has no output case, so the text in the rest of this group and
						// in its nested groups is discarded.
						case 0x2a:
							// group/image mode
							group.target = 8;
							break;
						case 0x27:
							string stest = "0123456789abcdef";
							cval = 0x00;
							if (dpos + 2 <= Data.Length) {
								// Example: \'e9 gives 14 * 16 + 9 = 233, emitted as one character;
								// an escape cut off at the end of data ends the loop.
								cval = (cval * 16) + stest.IndexOf(Char.ToLower((char) Data[dpos++]));
								cval = (cval * 16) + stest.IndexOf(Char.ToLower((char) Data[dpos++]));
								pform_out = true;
							} else {
								dpos = Data.Length;
							}
							break;
						case 0x7e:
							// nbsp
							cval = 0x5f;
							pform_out = true;
							break;
						}
						pform_name = "";
					}
					break;
				default:
					// watchout messed up tags - e.g. - {\rtf{stuff}blah...}
					if (pform_icon.Length > 0) {
						// Once the ending space has been taken, any next byte ends the word; a
						// letter after digits or a second '-' also ends it.
						pform_test = true;
					} else if (IsAlpha(cval)) {
						if (pform_code.Length > 0) {
							pform_test = true;
						} else {
							pform_name += (char) cval;
						}
					} else if (IsNumeric(cval)) {
						pform_code += (char) cval;
					} else if (cval == 0x2d) {
						if (pform_code.Length > 0) {
							pform_test = true;
						} else {
							pform_code += (char) cval;
						}
					} else if (cval == 0x20) {
						pform_icon += (char) cval;
					} else {
						pform_test = true;
					}
					if (pform_test) {
						// RTF - test commands
						int pform_lhit = 0;
						// these control codes probably aren't the best or accurate
						if (String.Compare(pform_name,"\\par",false) == 0) {
							// content no sect break
							ContentOut(canvas,f_table,group,ref ptext,pform,MyBreak.Paragraph);
						} else if (String.Compare(pform_name,"\\pard",false) == 0) {
							// \pard returns alignment, spacing, keep flags, tab stops and indents
							// to defaults; character style is left alone.
							group.align = 0;
							group.spacing = 1.0m;
							group.s_above = 0;
							group.s_below = 0;
							group.k_lines = false;
							group.k_next = false;
							group.ttype = 0;
							group.tabs.Clear();
							// reset indent
							i_first = 0;
							i_left = 0;
							i_right = 0;
							canvas.IndentFirst = i_first;
							canvas.IndentLeft = i_left;
							canvas.IndentRight = i_right;
						} else if (String.Compare(pform_name,"\\column",false) == 0) {
							// content no sect break
							ContentOut(canvas,f_table,group,ref ptext,pform,MyBreak.Column);
						} else if (String.Compare(pform_name,"\\page",false) == 0) {
							// content no sect break
							ContentOut(canvas,f_table,group,ref ptext,pform,MyBreak.Page);
						} else if (String.Compare(pform_name,"\\sect",false) == 0) {
							// content page break
							ContentOut(canvas,f_table,group,ref ptext,pform,MyBreak.Paragraph);
							// Bit 0x01 asks for a new page before the next emitted character;
							// \sbknone clears it.
							tsect = tsect | 0x01;
						} else if (String.Compare(pform_name,"\\sbknone",false) == 0) {
							// Only the break bit is cleared; a pending page size change in bit
							// 0x02 still starts a new page.
							tsect = tsect & ~0x01;
						} else if (String.Compare(pform_name,"\\sectd",false) == 0) {
							// apply sect props
							if (pagex != sect_prop.pagex || pagey != sect_prop.pagey) {
								// Bit 0x02 marks a page size change, which also starts a new page
								// with the new size before the next character.
								tsect = tsect | 0x02;
							}
							// \sectd restores the section from sect_prop, which holds the defaults
							// plus any \margl, \margr, \margt or \margb seen so far.
							pagex = sect_prop.pagex;
							pagey = sect_prop.pagey;
							mleft = sect_prop.mleft;
							mright = sect_prop.mright;
							mtop = sect_prop.mtop;
							mbottom = sect_prop.mbottom;
							ctotal = sect_prop.ctotal;
							cspace = sect_prop.cspace;
							crset = 0;
							canvas.MarginLeft = mleft;
							canvas.MarginRight = mright;
							canvas.MarginTop = mtop;
							canvas.MarginBottom = mbottom;
							canvas.ColumnTotal = ctotal;
							canvas.ColumnSpace = cspace;
						} else if (String.Compare(pform_name,"\\pgwsxn",false) == 0) {
							// page x size
							tsect = tsect | 0x02;
							// Section-level page sizes change only the working values; they take
							// effect when the pending new page is started.
							pagex = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\pghsxn",false) == 0) {
							// page y size
							tsect = tsect | 0x02;
							pagey = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\marglsxn",false) == 0) {
							// Section margins change the canvas now but not sect_prop, so the next
							// \sectd undoes them.
							mleft = MyConvert.ToInt32(pform_code);
							canvas.MarginLeft = mleft;
						} else if (String.Compare(pform_name,"\\margrsxn",false) == 0) {
							mright = MyConvert.ToInt32(pform_code);
							canvas.MarginRight = mright;
						} else if (String.Compare(pform_name,"\\margtsxn",false) == 0) {
							mtop = MyConvert.ToInt32(pform_code);
							canvas.MarginTop = mtop;
						} else if (String.Compare(pform_name,"\\margbsxn",false) == 0) {
							mbottom = MyConvert.ToInt32(pform_code);
							canvas.MarginBottom = mbottom;
						} else if (String.Compare(pform_name,"\\cols",false) == 0) {
							// column total
							ctotal = MyConvert.ToInt32(pform_code);
							canvas.ColumnTotal = ctotal;
						} else if (String.Compare(pform_name,"\\colsx",false) == 0) {
							// column space total
							cspace = MyConvert.ToInt32(pform_code);
							canvas.ColumnSpace = cspace;
						} else if (String.Compare(pform_name,"\\colno",false) == 0) {
							// column select for set
							crset = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\colw",false) == 0) {
							// column width
							if (crset > 0) {
								int cwide = MyConvert.ToInt32(pform_code);
								canvas.SetColWidth((int) crset,(int) cwide);
							}
						} else if (String.Compare(pform_name,"\\colsr",false) == 0) {
							// column space
							if (crset > 0) {
								int cgap = MyConvert.ToInt32(pform_code);
								canvas.SetColSpace((int) crset,(int) cgap);
							}
						} else if (String.Compare(pform_name,"\\header",false) == 0) {
							// full page header
							group.target = 1;
						} else if (String.Compare(pform_name,"\\footer",false) == 0) {
							// full page footer
							group.target = 2;
						} else if (String.Compare(pform_name,"\\fonttbl",false) == 0) {
							// font table
							group.target = 3;
						} else if (String.Compare(pform_name,"\\colortbl",false) == 0) {
							// color table
							group.target = 4;
						} else if (String.Compare(pform_name,"\\stylesheet",false) == 0) {
							// style name
							group.target = 5;
						} else if (String.Compare(pform_name,"\\pict",false) == 0) {
							// image data
							group.target = 6;
						} else if (String.Compare(pform_name,"\\info",false) == 0) {
							// doc prop
							group.target = 7;
						} else if (String.Compare(pform_name,"\\deff",false) == 0) {
							// default font
							c_one = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\f",false) == 0) {
							// font number
							group.style.index = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\fs",false) == 0) {
							// font size
							group.style.size = MyConvert.ToInt32(pform_code) >> 1;
						} else if (String.Compare(pform_name,"\\plain",false) == 0) {
							// cancel all
							group.style.index = c_one;
							// \plain resets character style to the \deff font at 12 points, black,
							// with every effect off.
							group.style.size = 12;
							group.style.bold = false;
							group.style.under = false;
							group.style.italic = false;
							group.style.hide = false;
							group.style.super = false;
							group.style.sub = false;
							group.style.c_text.R = 0;
							group.style.c_text.G = 0;
							group.style.c_text.B = 0;
						} else if (String.Compare(pform_name,"\\b",false) == 0) {
							// bold
							if (String.Compare(pform_code,"0") == 0) {
								group.style.bold = false;
							} else {
								group.style.bold = true;
							}
						} else if (String.Compare(pform_name,"\\ul",false) == 0) {
							// underline
							if (String.Compare(pform_code,"0") == 0) {
								group.style.under = false;
							} else {
								group.style.under = true;
							}
						} else if (String.Compare(pform_name,"\\i",false) == 0) {
							// italic
							if (String.Compare(pform_code,"0") == 0) {
								group.style.italic = false;
							} else {
								group.style.italic = true;
							}
						} else if (String.Compare(pform_name,"\\super",false) == 0) {
							// super scripted
							group.style.super = true;
						} else if (String.Compare(pform_name,"\\sub",false) == 0) {
							// sub scripted
							group.style.sub = true;
						} else if (String.Compare(pform_name,"\\v",false) == 0) {
							// hidden text
							if (String.Compare(pform_code,"0") == 0) {
								group.style.hide = false;
							} else {
								group.style.hide = true;
							}
						} else if (String.Compare(pform_name,"\\ql",false) == 0) {
							// align left
							group.align = 0;
						} else if (String.Compare(pform_name,"\\qc",false) == 0) {
							// align center
							group.align = 1;
						} else if (String.Compare(pform_name,"\\qr",false) == 0) {
							// align right
							group.align = 2;
						} else if (String.Compare(pform_name,"\\qj",false) == 0) {
							// align justify
							group.align = 3;
						} else if (String.Compare(pform_name,"\\sl",false) == 0) {
							// spacing divider
							linespace = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\slmult",false) == 0) {
							// spacing multiplier
							int pmode = MyConvert.ToInt32(pform_code);
							// Only multiplier mode 1 is handled; any other mode leaves spacing
							// unchanged.
							switch (pmode) {
							default:
								// not specified
								break;
							case 1:
								// multiline
								if (linespace == 276) {
									// default - 276 divider is 1.0
									group.spacing = 1.0m;
								} else {
									// Example: \sl360\slmult1 gives 360 / 240 = 1.5; the value 276
									// is treated as 1.0 instead of 276 / 240 = 1.15.
									group.spacing = ((decimal) linespace) / 240.0m;
								}
								break;
							}
						} else if (String.Compare(pform_name,"\\sb",false) == 0) {
							// space above
							group.s_above = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\sa",false) == 0) {
							// space below
							group.s_below = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\keep",false) == 0) {
							// keep lines together
							group.k_lines = true;
						} else if (String.Compare(pform_name,"\\keepn",false) == 0) {
							// keep next
							group.k_next = true;
						} else if (String.Compare(pform_name,"\\tx",false) == 0) {
							// single tab stop
							group.tabs.Add((((MyConvert.ToInt32(pform_code)) << 16) | group.ttype));
							// Each stop is stored as position << 16 | alignment, e.g. \tqr\tx4320
							// stores 4320 * 65536 + 2; ttype then returns to left for the next
							// stop.
							group.ttype = 0;
						} else if (String.Compare(pform_name,"\\tqc",false) == 0) {
							// tab center - next tab set only
							group.ttype = 1;
						} else if (String.Compare(pform_name,"\\tqr",false) == 0) {
							// tab right - next tab set only
							group.ttype = 2;
						} else if (String.Compare(pform_name,"\\sn",false) == 0) {
							// datum holder - name
							group.target = 10;
						} else if (String.Compare(pform_name,"\\sv",false) == 0) {
							// datum holder - value
							group.target = 11;
						} else if (String.Compare(pform_name,"\\dpline",false) == 0) {
							// drawing line
							group.draw.dtype = 1;
						} else if (String.Compare(pform_name,"\\dprect",false) == 0) {
							// drawing rect
							group.draw.dtype = 2;
						} else if (String.Compare(pform_name,"\\dpellipse",false) == 0) {
							// drawing ellipse
							group.draw.dtype = 3;
						} else if (String.Compare(pform_name,"\\dppolygon",false) == 0) {
							// drawing polygon
							group.draw.dtype = 4;
						} else if (String.Compare(pform_name,"\\dppolycount",false) == 0) {
							// points count
							int pcount = MyConvert.ToInt32(pform_code);
							// each point needs its own control words in the remaining data
							if (pcount < 0) pcount = 0;
							if (pcount > Data.Length - dpos) pcount = Data.Length - dpos;
							// Points are filled in order through p_index by later \dpptx and
							// \dppty words.
							group.draw.points = new Point[pcount];
						} else if (String.Compare(pform_name,"\\dpptx",false) == 0) {
							// point x
							switch (group.draw.dtype) {
							case 1:
								switch (group.draw.p_index) {
								// For a line the first x/y pair fills point_a and the second fills
								// point_b; later pairs are ignored.
								case 0: group.draw.point_a.X = MyConvert.ToInt32(pform_code); break;
								case 1: group.draw.point_b.X = MyConvert.ToInt32(pform_code); break;
								}
								break;
							case 4:
								// Points beyond the declared count are ignored.
								if (group.draw.p_index < group.draw.count) {
									group.draw.points[group.draw.p_index].X = MyConvert.ToInt32(pform_code);
								}
								break;
							}
						} else if (String.Compare(pform_name,"\\dppty",false) == 0) {
							// point y
							switch (group.draw.dtype) {
							case 1:
								switch (group.draw.p_index) {
								case 0: group.draw.point_a.Y = MyConvert.ToInt32(pform_code); break;
								case 1: group.draw.point_b.Y = MyConvert.ToInt32(pform_code); break;
								}
								break;
							case 4:
								if (group.draw.p_index < group.draw.count) {
									group.draw.points[group.draw.p_index].Y = MyConvert.ToInt32(pform_code);
								}
								break;
							}
							// The index advances only on y, so each point must give x before y.
							group.draw.p_index++;
						} else if (String.Compare(pform_name,"\\dpx",false) == 0) {
							// drawing x position
							group.draw.x_pos = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpy",false) == 0) {
							// drawing y position
							group.draw.y_pos = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpxsize",false) == 0) {
							// drawing x size
							group.draw.x_size = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpysize",false) == 0) {
							// drawing y size
							group.draw.y_size = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dplinew",false) == 0) {
							// drawing line width
							group.draw.wide = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpastarthol",false) == 0) {
							// drawing line point a is arrow head
							group.draw.point_b.ptype = 1;
							// The start-arrow words set the flag on point_b and the end-arrow
							// words on point_a; ftype is 0 for \dpastarthol and 1 for
							// \dpastartsol.
							group.draw.point_b.ftype = 0;
						} else if (String.Compare(pform_name,"\\dpastartsol",false) == 0) {
							// drawing line point a is arrow head
							group.draw.point_b.ptype = 1;
							group.draw.point_b.ftype = 1;
						} else if (String.Compare(pform_name,"\\dpaendhol",false) == 0) {
							// drawing line point b is arrow head
							group.draw.point_a.ptype = 1;
							group.draw.point_a.ftype = 0;
						} else if (String.Compare(pform_name,"\\dpaendsol",false) == 0) {
							// drawing line point b is arrow head
							group.draw.point_a.ptype = 1;
							group.draw.point_a.ftype = 1;
						} else if (String.Compare(pform_name,"\\dpfillpat",false) == 0) {
							// drawing fill type
							if (MyConvert.ToInt32(pform_code) == 0) {
								// Any nonzero pattern counts as filled; the pattern number itself
								// is not used further.
								group.draw.ftype = 0;
							} else {
								group.draw.ftype = 1;
							}
						} else if (String.Compare(pform_name,"\\dpfillbgcr",false) == 0) {
							// drawing color red
							group.draw.c_fill.R = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpfillbgcg",false) == 0) {
							// drawing color green
							group.draw.c_fill.G = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dpfillbgcb",false) == 0) {
							// drawing color blue
							group.draw.c_fill.B = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dplinecor",false) == 0) {
							// drawing color red
							group.draw.c_line.R = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dplinecog",false) == 0) {
							// drawing color green
							group.draw.c_line.G = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\dplinecob",false) == 0) {
							// drawing color blue
							group.draw.c_line.B = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\tab",false) == 0) {
							// symbols
							pform_lhit = 0x0009;
						} else if (String.Compare(pform_name,"\\u",false) == 0) {
							// full unicode
							pform_lhit = MyConvert.ToInt32(pform_code);
							pform_skip = true;	// next char is a '?' skip it - workaround for bad rtf
						} else if (String.Compare(pform_name,"\\bullet",false) == 0) {
							// symbol bullet
							pform_lhit = 0x2022;
						} else if (String.Compare(pform_name,"\\endash",false) == 0) {
							// symbol endash
							pform_lhit = 0x002d;
						} else if (String.Compare(pform_name,"\\emdash",false) == 0) {
							// symbol emdash
							pform_lhit = 0x002d;
						} else if (String.Compare(pform_name,"\\lquote",false) == 0) {
							// symbol lquote
							pform_lhit = 0x0027;
						} else if (String.Compare(pform_name,"\\rquote",false) == 0) {
							// symbol rquote
							pform_lhit = 0x0027;
						} else if (String.Compare(pform_name,"\\ldblquote",false) == 0) {
							// symbol ldblquote
							pform_lhit = 0x0022;
						} else if (String.Compare(pform_name,"\\rdblquote",false) == 0) {
							// symbol rdblquote
							pform_lhit = 0x0022;
						} else if (String.Compare(pform_name,"\\margl",false) == 0) {
							// mods - margin left
							sect_prop.mleft = MyConvert.ToInt32(pform_code);
							mleft = sect_prop.mleft;
							canvas.MarginLeft = mleft;
						} else if (String.Compare(pform_name,"\\margr",false) == 0) {
							// mods - margin right
							sect_prop.mright = MyConvert.ToInt32(pform_code);
							mright = sect_prop.mright;
							canvas.MarginRight = mright;
						} else if (String.Compare(pform_name,"\\margt",false) == 0) {
							// mods - margin top
							sect_prop.mtop = MyConvert.ToInt32(pform_code);
							mtop = sect_prop.mtop;
							canvas.MarginTop = mtop;
						} else if (String.Compare(pform_name,"\\margb",false) == 0) {
							// mods - margin bottom
							sect_prop.mbottom = MyConvert.ToInt32(pform_code);
							mbottom = sect_prop.mbottom;
							canvas.MarginBottom = mbottom;
						} else if (String.Compare(pform_name,"\\fi",false) == 0) {
							// indent first
							i_first = MyConvert.ToInt32(pform_code);
							canvas.IndentFirst = i_first;
						} else if (String.Compare(pform_name,"\\li",false) == 0) {
							// indent left
							i_left = MyConvert.ToInt32(pform_code);
							canvas.IndentLeft = i_left;
						} else if (String.Compare(pform_name,"\\ri",false) == 0) {
							// indent right
							i_right = MyConvert.ToInt32(pform_code);
							canvas.IndentRight = i_right;
						} else if (String.Compare(pform_name,"\\red",false) == 0) {
							ptype_mode = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\green",false) == 0) {
							ptype_data = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\blue",false) == 0) {
							ptype_mods = MyConvert.ToInt32(pform_code);
						} else if (String.Compare(pform_name,"\\cf",false) == 0) {
							int cindex = MyConvert.ToInt32(pform_code);
							// A \cf index outside the color table is ignored and the current text
							// color stays.
							if (cindex >= 0 && cindex < c_table.Count) {
								Color ccolor = (Color) c_table[cindex];
								group.style.c_text.R = ccolor.R;
								group.style.c_text.G = ccolor.G;
								group.style.c_text.B = ccolor.B;
							}
						}
					// valid character being output
					if (pform_lhit != 0x0000) {
						// controls which accumulate form - pre-test
						if (!group.style.hide) {
							switch (group.target) {
							case 0:
								// collected form data - ptext new style change
								ptext += (char) pform_lhit;
								pform.Add(new MyStyle(group.style));
								break;
							}
						}
					}
					// reset
					pform_name = "";
					pform_code = "";
					pform_icon = "";
					}
					break;
				}
				// standard controls
				if (pform_test) {
					// A byte not absorbed by a control word: backslash starts a new word, braces
					// open and close groups, and anything else is emitted.
					if (cval == 0x5c) {
						pform_name += (char) cval;
					} else if (cval == 0x7b) {
						g_stack.Add(group);
						// new stack
						MyGroup cgroup = new MyGroup();
						// MyGroup.Copy duplicates style, paragraph settings, tabs and target but
						// not draw, so every new group starts with an empty drawing state.
						cgroup.Copy(group);
						group = cgroup;
					} else if (cval == 0x7d) {
						int gpops = g_stack.Count;
						// A '}' with an empty stack is ignored.
						if (gpops > 0) {
							gpops--;
							// assign colorref
							if (tform.Length > 0 && gform.Length > 0) {
								// A property pair is stored once both \sn and \sv text exist; e.g.
								// {\sn rotation}{\sv 5898240} stores "rotation" = "5898240".
								form[tform.ToLower()] = gform;
								tform = "";
								gform = "";
							}
							// drawing transfer
							if (group.draw.dtype != 0) {
								// Reached when a closing group had a drawing type set; the shape
								// is drawn from the coordinates and colors gathered in that group.
								bool l_fill = true;
								bool i_fill = false;
								if (group.draw.ftype == 1) i_fill = true;
								canvas.ColorOfLine = Color.FromArgb(group.draw.c_line.R,group.draw.c_line.G,group.draw.c_line.B);
								if (i_fill) canvas.ColorOfFill = Color.FromArgb(group.draw.c_fill.R,group.draw.c_fill.G,group.draw.c_fill.B);
								int xwidth = group.draw.wide;
								Rectangle xarea = canvas.ColumnArea;
								int xleft = xarea.X;
								// Shapes are placed relative to the column's left edge and the
								// current cursor line.
								int xtop = canvas.CursorY;
								// angle
								int xangle = 0;
								if (form.Contains("rotation")) {
									// The property divided by 65536 gives degrees for
									// Matrix.RotateAt, e.g. 5898240 / 65536 = 90.
									xangle = MyConvert.ToInt32(form["rotation"]) / 65536;
								}
								bool xv_flip = false;
								bool xh_flip = false;
								if (form.Contains("fflipv")) {
									xv_flip = MyConvert.ToBoolean(form["fflipv"]);
								}
								if (form.Contains("ffliph")) {
									xh_flip = MyConvert.ToBoolean(form["fflipv"]);
								}
								switch (group.draw.dtype) {
								case 1:
									// line
									int xa = xleft + group.draw.x_pos + group.draw.point_a.X;
									int xb = xtop + group.draw.y_pos + group.draw.point_a.Y;
									int xc = xleft + group.draw.x_pos + group.draw.point_b.X;
									int xd = xtop + group.draw.y_pos + group.draw.point_b.Y;
									// auto-align
									if (pscope != canvas.PageNumber) {
										// Alignment caches are per page: when the canvas page
										// changes they are emptied.
										pscope = canvas.PageNumber;
										xscope.Clear();
										yscope.Clear();
									}
									// Each endpoint snaps to a coordinate already used on this
									// page within 20 units, so lines that nearly touch share exact
									// coordinates.
									AutoAlign(xscope,20,ref xa);
									AutoAlign(yscope,20,ref xb);
									AutoAlign(xscope,20,ref xc);
									AutoAlign(yscope,20,ref xd);
									// arrow heads
									int xtype = 0;
									if (group.draw.point_a.ptype == 1) xtype = xtype | 0x01;
									if (group.draw.point_b.ptype == 1) xtype = xtype | 0x02;
									// Arrow heads are filled with the line color.
									if (xtype != 0) {
										canvas.ColorOfFill = canvas.ColorOfLine;
									}
									if ((xtype & 0x01) == 0x01) {
										// ArrowHead also pulls this line end back inside the head,
										// so the line drawn below ends under the head.
										Point [] cpoly = ArrowHead(ref xa,ref xb,xc,xd,xwidth);
										canvas.PutPolygon(cpoly,0,true,true);
									}
									if ((xtype & 0x02) == 0x02) {
										Point [] cpoly = ArrowHead(ref xc,ref xd,xa,xb,xwidth);
										canvas.PutPolygon(cpoly,0,true,true);
									}
									canvas.PutLine(xa,xb,xc,xd,xwidth);
									break;
								case 2:
									// rect
									int xlx = xleft + group.draw.x_pos;
									int xly = xtop + group.draw.y_pos;
									int xpx = xlx + group.draw.x_size;
									int xpy = xly + group.draw.y_size;
									// auto-align
									if (pscope != canvas.PageNumber) {
										pscope = canvas.PageNumber;
										xscope.Clear();
										yscope.Clear();
									}
									AutoAlign(xscope,20,ref xlx);
									AutoAlign(yscope,20,ref xly);
									AutoAlign(xscope,20,ref xpx);
									AutoAlign(yscope,20,ref xpy);
									// corners
									Point [] xpoly = new Point[4];
									xpoly[0].X = xlx;
									xpoly[0].Y = xly;
									xpoly[1].X = xpx;
									xpoly[1].Y = xly;
									xpoly[2].X = xpx;
									xpoly[2].Y = xpy;
									xpoly[3].X = xlx;
									xpoly[3].Y = xpy;
									// l_fill is always true here; i_fill is true only when
									// \dpfillpat was nonzero.
									canvas.PutPolygon(xpoly,xwidth,l_fill,i_fill);
									break;
								case 3:
									// ellipse
									GraphicsPath pcirc = new GraphicsPath();
									pcirc.AddEllipse(
									xleft + group.draw.x_pos,
									xtop + group.draw.y_pos,
									group.draw.x_size,
									group.draw.y_size);
									// Flatten turns the ellipse curves into straight segments, so
									// PathPoints returns polygon vertices.
									pcirc.Flatten();
									Point [] pcirc_cnt = PathPoints(pcirc);
									canvas.PutPolygon(pcirc_cnt,xwidth,l_fill,i_fill);
									break;
								case 4:
									// polygon
									GraphicsPath ppoly = new GraphicsPath();
									ppoly.AddPolygon(group.draw.points);
									// non-shift rotation - box space
									if (xangle != 0) {
										// rotate in shifted space so it doesn't improperly distort
										RectangleF xrect = ppoly.GetBounds();
										// fasp is width over height of the bounds; scaling x by 1
										// / fasp makes the bounding box square before rotating
										// about its center, and scaling by fasp afterwards
										// restores the proportions.
										float fasp = xrect.Width / xrect.Height;
										// shift
										Matrix m1t = new Matrix();
										m1t.Scale(1.0f / fasp,1.0f);
										ppoly.Transform(m1t);
										// rotate
										xrect = ppoly.GetBounds();
										float cx = (xrect.Left + xrect.Right) / 2.0f;
										float cy = (xrect.Top + xrect.Bottom) / 2.0f;
										Matrix m2t = new Matrix();
										m2t.RotateAt(xangle,new PointF(cx,cy));
										ppoly.Transform(m2t);
										// unshift
										Matrix m3t = new Matrix();
										m3t.Scale(fasp,1.0f);
										ppoly.Transform(m3t);
									}
									// force path into polygon points
									Point [] ppoly_cnt = PathPoints(ppoly);
									int icount = ppoly_cnt.Length;
									// size accurate to poly bound space
									float sf_x = ((float) group.draw.x_size) / ((float) group.draw.xmax);
									float sf_y = ((float) group.draw.y_size) / ((float) group.draw.ymax);
									int pp = 0;
									for (pp = 0; pp < icount; pp++) {
										ppoly_cnt[pp].X = System.Convert.ToInt32(ppoly_cnt[pp].X * sf_x);
										ppoly_cnt[pp].Y = System.Convert.ToInt32(ppoly_cnt[pp].Y * sf_y);
									}
									// translate to location
									for (pp = 0; pp < icount; pp++) {
										ppoly_cnt[pp].X = xleft + group.draw.x_pos + ppoly_cnt[pp].X;
										ppoly_cnt[pp].Y = xtop + group.draw.y_pos + ppoly_cnt[pp].Y;
									}
									// post shape
									canvas.PutPolygon(ppoly_cnt,xwidth,l_fill,i_fill);
									break;
								}
								// Property pairs apply only to the shape they were collected for.
								form.Clear();
							}
							// Restores the enclosing group, discarding style, paragraph and target
							// changes made inside this one.
							group = (MyGroup) g_stack[gpops];
							g_stack.RemoveAt(gpops);
						}
					} else {
						pform_out = true;
					}
				}
				// processed
				if (pform_out) {
					// section properties
					if (tsect != 0) {
						// A pending section break or size change starts the new page just before
						// the first character after it.
						canvas.NewPage();
						canvas.SetPageSize(new Size(pagex,pagey));
						tsect = 0;
					}
					// misc
					if (pform_skip) {
						pform_skip = false;
					} else if (!group.style.hide && cval >= 0x20) {
						switch (group.target) {
						case 1:
							// header
							break;
						case 2:
							// footer
							break;
						case 0:
							// text
							ptext += (char) cval;
							pform.Add(new MyStyle(group.style));
							break;
						case 3:
							// font table
							if (cval == 0x3b) {
								// Example: {\f0 Arial;} sets style.index to 0, collects "Arial",
								// and the ';' adds font 0 named "Arial".
								MyFont nform = new MyFont();
								nform.index = group.style.index;
								nform.name = fform;
								f_table.Add(nform);
								fform = "";
							} else {
								fform += (char) cval;
							}
							break;
						case 4:
							// color table
							if (cval == 0x3b) {
								// The component values are not reset, so an entry that omits one
								// reuses the previous value; before any \red, a bare ';' adds 0,
								// 0, 0.
								c_table.Add(Color.FromArgb(ptype_mode,ptype_data,ptype_mods));
							}
							break;
						case 5:
							// style class, skip nesting
							break;
						case 6:
							// picture
							break;
						case 7:
							// doc info skip nesting
							break;
						case 8:
							// group form
							break;
						// \sn and \sv text accumulate here until the enclosing group closes.
						case 10:
							tform += (char) cval;
							break;
						case 11:
							gform += (char) cval;
							break;
						}
					}
				}
			}
			// last update
			if (progress != null) {
				progress(100);
			}
		}

		// private methods - text scan
		private void ContentOut(Canvas canvas,ArrayList f_table,MyGroup group,ref string ptext,ArrayList pform,MyBreak next) {
			// Prints the collected paragraph as runs of equal style, applying tab stops, then
			// issues the requested break and clears ptext and pform. With \keep set, a paragraph
			// that ends on a different page or column than it started is passed to TransStop with
			// false and printed again from a new column.
			MyStyle temp = new MyStyle();
			// default output
			if (!group.style.hide || ptext.Length != 0 || next != 0) {
				// default transfer
				canvas.Justify = group.align;
				// Nothing is printed when the style is hidden, the text is empty and the break is
				// a paragraph break, MyBreak.Paragraph being 0; column and page breaks always go
				// through.
				canvas.LineSpacing = group.spacing;
				// flag to overflow text
				bool xfirst = ((canvas.CursorHome & 0x02) != 0);
				do {
					// begin cache mode / system print
					canvas.TransStart();
					// current pos
					int tpage = canvas.PageNumber;
					int tcol = canvas.ColumnNumber;
					// reposition cursor for above space
					canvas.CursorY += group.s_above;
					// tab flag
					bool join = false;
					// snap is the pending tab alignment (-1 none, 0 left, 1 center, 2 right), pos
					// its target x, and pline whether the tab gap is underlined.
					int snap = -1;
					int pstart = 0;
					int pos = 0;
					bool pline = false;
					int i = 0;
					// The loop runs to ptext.Length inclusive so the last run is flushed at the
					// end.
					for (i = 0; i <= ptext.Length; i++) {
						// mods test
						bool mods_test = false;
						// A run ends at the end of text, at a tab character, or where the style
						// differs from the style at the run start.
						if (i == ptext.Length) {
							mods_test = true;
						} else if ((byte) ptext[i] == 0x09) {
							// tab char boundary
							mods_test = true;
						} else if (!((MyStyle) pform[i]).Test((MyStyle) pform[pstart])) {
							mods_test = true;
						}
						if (mods_test) {
							// single block print
							if (pstart == ptext.Length) {
								// An empty run at the end uses the group style, which also covers
								// an empty paragraph.
								temp.Copy(group.style);
							} else {
								temp.Copy((MyStyle) pform[pstart]);
							}
							canvas.FontName = FontName(f_table,temp.index);
							canvas.FontSize = temp.size;
							canvas.FontBold = temp.bold;
							canvas.FontUnder = temp.under;
							canvas.FontItalic = temp.italic;
							canvas.FontSuper = temp.super;
							canvas.FontSub = temp.sub;
							canvas.ColorOfText = Color.FromArgb(temp.c_text.R,temp.c_text.G,temp.c_text.B);
							string ctext = ptext.Substring(pstart,i - pstart);
							// tab
							int fpos = 0;
							if (snap != -1) {
								int lx = canvas.CursorX;
								int ly = canvas.CursorY;
								Size dim = canvas.Measure(ctext);
								int rx = pos;
								// Example: a center stop at 4320 with text 1000 wide starts the
								// text at 3820, a right stop at 3320; neither moves left of the
								// current cursor.
								switch (snap) {
								case 1:
									// tab center
									rx = Math.Max(lx,pos - (dim.Width / 2));
									break;
								case 2:
									// tab right
									rx = Math.Max(lx,pos - dim.Width);
									break;
								default:	// left=0
									break;
								}
								if (lx < rx) {
									if (pline) {
										// An underlined tab gap draws a rule of thickness 20 *
										// size * 3 / 72, placed 20 * size below the line top, e.g.
										// 10 and 240 at 12 points; if the following run is
										// underlined, the rule extends under its text.
										int ux = (20 * temp.size * 3) / 72;
										int uy = pos;
										if (temp.under) {
											temp.under = false;
											uy += dim.Width;
										}
										int uz = ly + (20 * temp.size);
										canvas.ColorOfLine = Color.FromArgb(temp.c_text.R,temp.c_text.G,temp.c_text.B);
										canvas.PutLine(lx,uz,uy,uz,ux);
									}
									canvas.CursorX = rx;
								}
								fpos = pos;
								snap = -1;
								pos = 0;
								pline = false;
							}
							canvas.PutText(ctext,join);
							join = false;
							// join is set when both the character before and the character after
							// the boundary are non-whitespace, i.e. a style change fell inside a
							// word; it is passed to the next PutText.
							if (i > 0 && i < ptext.Length) {
								if (!Char.IsWhiteSpace(ptext,i - 1)) {
									if (!Char.IsWhiteSpace(ptext,i)) {
										join = true;
									}
								}
							}
							// The text never starts before the tab position.
							if (canvas.CursorX < fpos) {
								canvas.CursorX = fpos;
							}
							// reset block transfer
							pstart = i;
							// run test
							if (pstart != ptext.Length) {
								if ((byte) ptext[pstart] == 0x09) {
									// tab char
									pline = ((MyStyle) pform[pstart]).under;
									// find the next tab stop past the cursor
									int cur = (int) canvas.CursorX;
									Rectangle tarea = canvas.ColumnArea;
									int tleft = tarea.Left;
									int tright = tarea.Right;
									bool hit = true;
									// check tab styles
									for (int j = group.tabs.Count, k = 0; k < j; k++) {
										int chk = (int) group.tabs[k];
										// Stops are offsets from the column's left edge; the first
										// stop in list order beyond the cursor is used, clipped to
										// the column's right edge.
										int per = tleft + ((chk >> 16) & 0xffff);
										if (per > cur) {
											pos = Math.Min(per,tright);
											snap = (chk & 0xffff);
											hit = false;
											break;
										}
									}
									// With no stop beyond the cursor, the position becomes the
									// column's right edge, or the cursor if it is already past it.
									if (hit) {
										// no tab found
										pos = Math.Max(cur,tright);
										snap = 0;
									}
									// move next position forward
									pstart++;
								}
							}
						}
					}
					// end transfer
					int xpage = canvas.PageNumber;
					int xcol = canvas.ColumnNumber;
					// stream test - kluge to handle keep next paragraphs
					bool ddone = false;
					// With keep-lines on, the paragraph is accepted only if it ended on the same
					// page and column where it started.
					if (xfirst) {
						ddone = true;
					} else if (group.k_lines) {
						// line test
						if (tpage == xpage && tcol == xcol) {
							ddone = true;
						}
					} else {
						// always done
						ddone = true;
					}
					canvas.TransStop(ddone);
					if (ddone) {
						switch (next) {
						case MyBreak.Paragraph:
							// RTF - standard paragraph
							canvas.NewParagraph();
							// reposition cursor for below space
							if ((canvas.CursorHome & 0x02) == 0) {
								// Space below is skipped when bit 0x02 of CursorHome is set after
								// the new paragraph.
								canvas.CursorY += group.s_below;
							}
							break;
						case MyBreak.Column:
							// RTF - column break
							canvas.NewColumn();
							break;
						case MyBreak.Page:
							//  RTF - new page
							canvas.NewPage();
							break;
						}
						// paragraph complete
						break;
					} else {
						// reset cursors for stream
						canvas.NewColumn();
						// A rejected paragraph is printed again from a new column; with xfirst
						// set, that second pass is always accepted.
						xfirst = true;
					}
				} while (xfirst);
			}
			// force output for text reset (?)
			temp.Copy(group.style);
			canvas.FontName = FontName(f_table,temp.index);
			canvas.FontSize = temp.size;
			canvas.FontBold = temp.bold;
			canvas.FontUnder = temp.under;
			canvas.FontItalic = temp.italic;
			canvas.ColorOfText = Color.FromArgb(temp.c_text.R,temp.c_text.G,temp.c_text.B);
			// new line
			ptext = "";
			// Clearing both keeps ptext and pform the same length for the next paragraph.
			pform.Clear();
		}

		// private methods - helpers
		private bool IsAlpha(int b) {
			return IsAlpha((byte) b);
		}

		private bool IsAlpha(byte b) {
			bool ra = false;
			// ASCII letters only; bytes above 0x7f are never letters here.
			if ((b >= 0x41 && b <= 0x5a) || (b >= 0x61 && b <= 0x7a)) {
				ra = true;
			}
			return ra;
		}

		private bool IsNumeric(int b) {
			return IsNumeric((byte) b);
		}

		private bool IsNumeric(byte b) {
			bool ra = false;
			if ((b >= 0x30 && b <= 0x39)) {
				ra = true;
			}
			return ra;
		}

		/// <summary>
		/// Searches from the end, so the last font table entry with this index wins; returns an
		/// empty string when none matches.
		/// </summary>
		private string FontName(ArrayList f_table,int index) {
			// find font data
			string name = "";
			int fpos = f_table.Count;
			while (fpos > 0) {
				fpos--;
				MyFont ftest = (MyFont) f_table[fpos];
				if (ftest.index == index) {
					name = ftest.name;
					break;
				}
			}
			return name;
		}

		/// <summary>
		/// Removes every CR (0x0d) and LF (0x0a) byte; all other bytes keep their order.
		/// </summary>
		private void KillTrash() {
			// remove lf and cr bytes
			byte [] temp = new byte[Data.Length];
			int tpos = 0;
			int dpos = 0;
			while (dpos < Data.Length) {
				// new data out
				byte bb = Data[dpos++];
				switch (bb) {
				case 0x0a:
				case 0x0d:
					break;
				default:
					temp[tpos++] = bb;
					break;
				}
			}
			// link final buffer
			Data = BufferNew(temp,tpos);
		}

		/// <summary>
		/// Removes each \info keyword and everything after it up to the '}' that closes its group,
		/// keeping that '}' and the '{' before the keyword, so "{\info{\title X}}" becomes "{}".
		/// </summary>
		private void KillInfo() {
			// remove
			byte [] temp = new byte[Data.Length];
			int tpos = 0;
			int dpos = 0;
			string chk = "\\info";
			while (dpos < Data.Length) {
				// skip if match
				if (TestForTag(Data,dpos,chk)) {
					// skip to next level group
					dpos += chk.Length;
					// close
					int scan = 0;
					// Nested braces are counted so inner groups such as {\title ...} do not end
					// the skip early; dpos stops on the closing '}', which the next pass copies.
					for (; dpos < Data.Length; dpos++) {
						if (Data[dpos] == 0x7b) {
							scan++;
						} else if (Data[dpos] == 0x7d) {
							if (scan > 0) {
								scan--;
							} else {
								// done
								break;
							}
						}
					}
				} else {
					temp[tpos++] = Data[dpos++];
				}
			}
			// link final buffer
			Data = BufferNew(temp,tpos);
		}

		/// <summary>
		/// Inserts text at ipos by shifting bytes ipos..tlen-1 right by text.Length, moving from
		/// the end so nothing is overwritten, then writes text and grows tlen; temp must already
		/// hold tlen + text.Length bytes.
		/// </summary>
		private void StringInsert(byte [] temp,ref int tlen,int ipos,string text) {
			// make a hole
			int xlen = tlen - ipos;
			if (ipos < tlen) {
				// make space
				for (int i = 0; i < xlen; i++) {
					int iz = tlen - i - 1;
					temp[iz + text.Length] = temp[iz];
				}
			}
			// copy in
			for (int i = 0; i < text.Length; i++) {
				temp[ipos] = (byte) text[i];
				ipos++;
			}
			tlen = tlen + text.Length;
		}

		/// <summary>
		/// Appends without bounds checks; DoSub grows the buffer with BufferBump before calling it.
		/// </summary>
		private void StringOut(byte [] temp,ref int tlen,string text) {
			// write string data
			for (int i = 0; i < text.Length; i++) {
				temp[tlen] = (byte) text[i];
				tlen = tlen + 1;
			}
		}

		/// <summary>
		/// Reads one marker argument: leading spaces are skipped, and reading stops before a
		/// control byte, a space after text, a backslash or a brace, leaving dpos on that byte.
		/// Example: "  name\par" returns "name" with dpos on the backslash.
		/// </summary>
		private string StringIn(byte [] data,ref int dpos) {
			// read string data
			string text = "";
			while (dpos < data.Length) {
				byte test = data[dpos];
				if (test < 0x20) break;
				if (test == 0x20) {
					// skip leading spaces, stop at trailing
					if (text.Length > 0) break;
				} else if (test == 0x5c || test == 0x7b || test == 0x7d) {
					break;
				} else {
					text += (char) test;
				}
				dpos++;
			}
			return text;
		}

		/// <summary>
		/// Reads an info value up to an unescaped brace or a backslash followed by anything other
		/// than \\, \{, \} or \'; dpos is left on the stopping byte and the result is trimmed.
		/// </summary>
		private string GetText(byte [] data,ref int dpos) {
			// read info data
			string text = "";
			bool done = false;
			while (!done && dpos < data.Length) {
				byte test = data[dpos];
				if (test == 0x5c) {
					if (dpos + 1 >= data.Length) {
						done = true;
						break;
					}
					test = data[dpos + 1];
					switch (test) {
					case 0x5c:
					case 0x7b:
					case 0x7d:
						text += (char) test;
						// With the increment at the loop end, this skips both bytes of the escape.
						dpos++;
						break;
					case 0x27:
						// Needs the quote and two hex digits after the backslash, e.g. \'41 gives
						// 4 * 16 + 1 = 65.
						if (dpos + 3 >= data.Length) {
							done = true;
							break;
						}
						string limit = "0123456789abcdef";
						int ticks = 0;
						ticks = (ticks * 16) + limit.IndexOf((char) data[dpos + 2]);
						ticks = (ticks * 16) + limit.IndexOf((char) data[dpos + 3]);
						text += (char) ticks;
						// Three increments plus the one at the loop end skip all four bytes of the
						// escape.
						dpos++;
						dpos++;
						dpos++;
						break;
					default:
						done = true;
						break;
					}
				} else {
					switch (test) {
					case 0x7b:
					case 0x7d:
						done = true;
						break;
					default:
						text += (char) test;
						break;
					}
				}
				if (!done) dpos++;
			}
			return text.Trim();
		}

		/// <summary>
		/// Reads up to a space, backslash or brace and converts with MyConvert.ToInt32; dpos stays
		/// on the stopping byte.
		/// </summary>
		private int GetNumber(byte [] data,ref int dpos) {
			// read info data
			string text = "";
			while (dpos < data.Length) {
				byte test = data[dpos];
				if (test == 0x20 || test == 0x5c || test == 0x7b || test == 0x7d) break;
				text += (char) test;
				dpos++;
			}
			int rval = MyConvert.ToInt32(text);
			return rval;
		}

		private bool TestForString(byte [] data,int dpos,string text) {
			// test for string at data position
			bool rb = true;
			// A match that would run past the end fails instead of reading outside the array.
			if (dpos + text.Length > data.Length) {
				rb = false;
			} else {
				for (int i = 0; i < text.Length; i++) {
					if (data[dpos] != (byte) text[i]) {
						rb = false;
						break;
					}
					dpos++;
				}
			}
			return rb;
		}

		/// <summary>
		/// Like TestForString, but the next byte must be a space, '-', digit, backslash or brace,
		/// or the match must end the data, so "\info" matches in "\info{" and "\info2" but not in
		/// "\infox".
		/// </summary>
		private bool TestForTag(byte [] data,int dpos,string text) {
			// test for string at data position - and tag end delimiter
			bool rb = TestForString(data,dpos,text);
			if (rb) {
				// test for ending boundary
				dpos += text.Length;
				if (dpos < data.Length) {
					byte cb = data[dpos];
					switch (cb) {
					case 0x20:
					case 0x2d:
					case 0x30:
					case 0x31:
					case 0x32:
					case 0x33:
					case 0x34:
					case 0x35:
					case 0x36:
					case 0x37:
					case 0x38:
					case 0x39:
					case 0x5c:
					case 0x7b:
					case 0x7d:
						break;
					default:
						// not a tag start - implicit
						rb = false;
						break;
					}
				}
			}
			return rb;
		}

		/// <summary>
		/// Copies the first dlen bytes into an exactly sized array.
		/// </summary>
		private byte [] BufferNew(byte [] data,int dlen) {
			// make new buffer
			byte [] temp = new byte[dlen];
			for (int i = 0; i < dlen; i++) {
				temp[i] = data[i];
			}
			return temp;
		}

		/// <summary>
		/// Grows by Bump bytes at a time until dlen + test fits, copying only the first dlen bytes,
		/// the ones already written. Example: length 100, dlen 90, test 20 with Bump 16384 gives
		/// length 16484.
		/// </summary>
		private byte [] BufferBump(byte [] data,int dlen,int test) {
			// grow to fit
			while (dlen + test > data.Length) {
				byte [] temp = new byte[data.Length + Bump];
				for (int i = 0; i < dlen; i++) {
					temp[i] = data[i];
				}
				data = temp;
			}
			return data;
		}

		/// <summary>
		/// Copies bytes into temp until a $#else or $#endif of the current level, handling nested
		/// $#if blocks recursively; after a $#else, the else branch is skipped through ContentOut.
		/// At the top level, a $#else or $#endif with no opening $#if ends the copy, and later
		/// bytes are not copied.
		/// </summary>
		private void ContentIn(byte [] data,ref int dpos,byte [] temp,ref int tlen) {
			// read if block
			while (dpos < data.Length) {
				// if?
				if (TestForString(data,dpos,LogicIf)) {
					dpos += LogicIf.Length;
					// count match lead only
					bool chk = false;
					string tok = StringIn(data,ref dpos);
					if (tok.Length > 0) {
						// Presence, not value, decides: a key stored with an empty string still
						// selects the block.
						if (Token[tok] != null) {
							chk = true;
						}
					}
					// Either branch consumes the block through its closing $#endif, so scanning
					// continues after it.
					if (chk) {
						// read new block
						ContentIn(data,ref dpos,temp,ref tlen);
					} else {
						// skip block
						ContentOut(data,ref dpos,temp,ref tlen);
					}
					continue;
				}
				// else?
				if (TestForString(data,dpos,LogicElse)) {
					dpos += LogicElse.Length;
					// This else belongs to a block being copied, so the else branch is skipped up
					// to its $#endif and this level ends.
					ContentOut(data,ref dpos,temp,ref tlen);
					break;
				}
				// end
				if (TestForString(data,dpos,LogicEnd)) {
					dpos += LogicEnd.Length;
					break;
				}
				// simple copy
				temp[tlen++] = data[dpos++];
			}
		}

		/// <summary>
		/// Skips a block until its $#else, after which the else branch is copied through ContentIn,
		/// or its $#endif, counting nested $#if markers with ptick. Text is dropped, but control
		/// words other than \page are kept, and braces are kept unless they balance within the
		/// skipped part, where penstack rewinds tlen to the matching '{'. Example: skipping "{\b
		/// x}\i0 y}" keeps "\i0 }".
		/// </summary>
		private void ContentOut(byte [] data,ref int dpos,byte [] temp,ref int tlen) {
			// skip if block
			ArrayList penstack = new ArrayList();
			string pform_name = "";
			string pform_code = "";
			string pform_icon = "";
			int ptick = 0;
			while (dpos < data.Length) {
				byte cval = data[dpos];
				bool pform_test = false;
				switch (pform_name.Length) {
				case 0:
					pform_test = true;
					break;
				case 1:
					if (IsAlpha(cval)) {
						pform_name += (char) cval;
					} else {
						pform_name = "";
					}
					break;
				default:
					// watchout messed up tags - e.g. - {\rtf{stuff}blah...}
					if (pform_icon.Length > 0) {
						pform_test = true;
					} else if (IsAlpha(cval)) {
						if (pform_code.Length > 0) {
							pform_test = true;
						} else {
							pform_name += (char) cval;
						}
					} else if (IsNumeric(cval)) {
						pform_code += (char) cval;
					} else if (cval == 0x2d) {
						if (pform_code.Length > 0) {
							pform_test = true;
						} else {
							pform_code += (char) cval;
						}
					} else if (cval == 0x20) {
						pform_icon += (char) cval;
					} else {
						pform_test = true;
					}
					if (pform_test) {
						if (String.Compare(pform_name,"\\page",false) != 0) {
							StringOut(temp,ref tlen,pform_name);
							StringOut(temp,ref tlen,pform_code);
							StringOut(temp,ref tlen,pform_icon);
						}
						pform_name = "";
						pform_code = "";
						pform_icon = "";
					}
					break;
				}
				// references
				if (pform_test) {
					if (cval == 0x5c) {
						pform_name += (char) cval;
						dpos++;
					} else if (TestForString(data,dpos,LogicIf)) {
						dpos += LogicIf.Length;
						ptick++;
					} else if (TestForString(data,dpos,LogicElse)) {
						dpos += LogicElse.Length;
						if (ptick == 0) {
							ContentIn(data,ref dpos,temp,ref tlen);
							break;
						}
					} else if (TestForString(data,dpos,LogicEnd)) {
						dpos += LogicEnd.Length;
						if (ptick == 0) {
							break;
						}
						ptick--;
					} else {
						if (cval == 0x7b) {
							penstack.Add(tlen);
							temp[tlen++] = cval;
							dpos++;
						} else if (cval == 0x7d) {
							int lx = penstack.Count;
							if (lx > 0) {
								lx--;
								tlen = (int) penstack[lx];
								penstack.RemoveAt(lx);
							} else {
								temp[tlen++] = cval;
							}
							dpos++;
						} else {
							// skip unused
							dpos++;
						}
					}
				} else {
					// watch out on annotations
					dpos++;
				}
			}
		}

		/// <summary>
		/// Returns a triangle whose tip is (x_1, y_1) and whose sides lie 20 degrees either side of
		/// the line toward (x_2, y_2), at length rr = 4 * w but at least 135; x_1 and y_1 are then
		/// moved rr - 45 along the line. Example: w 10 on a line running right gives rr 135, sides
		/// at (x_1 + 126, y_1 ± 46) and the new line end at x_1 + 90.
		/// </summary>
		private Point [] ArrowHead(ref int x_1,ref int y_1,int x_2,int y_2,int w) {

			// project lines
			double fx = x_2 - x_1;
			double fy = y_2 - y_1;
			// angle of line to plus x-axis
			double fa;
			// Horizontal lines avoid the division; a zero-length line gets the leftward angle π.
			// Atan covers only -π/2..π/2, so π is added when the line runs left, and fx 0 gives
			// ±π/2 through an infinite ratio.
			if (fy == 0.0) {
				// flat line
				if (fx > 0) {
					fa = 0.0;	// right
				} else {
					fa = Math.PI;	// left
				}
			} else {
				// general answer
				fa = Math.Atan(fy / fx);
				// cartesian
				if (fx < 0.0) fa += Math.PI;
			}

			// build an arrow head (3 points, trim 1st point)
			// select angle between sides
			double fm = (Math.PI / 180) * 20.0;	// predetermined size of head
			double rr = w * 4;	// w is the line width
			if (rr < 135.0) rr = 135.0;
			// find an angle and project length outward
			int ax = x_1 + (int) (rr * Math.Cos(fa + fm));
			int ay = y_1 + (int) (rr * Math.Sin(fa + fm));
			// find an angle and project line width length outward
			int bx = x_1 + (int) ((rr - 45.0) * Math.Cos(fa));
			int by = y_1 + (int) ((rr - 45.0) * Math.Sin(fa));
			// find an angle and project length outward
			int cx = x_1 + (int) (rr * Math.Cos(fa - fm));
			int cy = y_1 + (int) (rr * Math.Sin(fa - fm));
			// build points
			Point [] rpoints = new Point[3];
			rpoints[0].X = x_1;
			rpoints[0].Y = y_1;
			rpoints[1].X = ax;
			rpoints[1].Y = ay;
			rpoints[2].X = cx;
			rpoints[2].Y = cy;
			// setup for body shortening
			x_1 = bx;
			y_1 = by;
			return rpoints;
		}

		/// <summary>
		/// Rounds each float path point with Convert.ToInt32, which rounds to the nearest integer
		/// and sends halves to even.
		/// </summary>
		private Point [] PathPoints(GraphicsPath path) {
			int icount = path.PointCount;
			Point [] rpoint = new Point[icount];
			for (int i = 0; i < icount; i++) {
				PointF npoint = path.PathPoints[i];
				rpoint[i].X = System.Convert.ToInt32(npoint.X);
				rpoint[i].Y = System.Convert.ToInt32(npoint.Y);
			}
			return rpoint;
		}

		/// <summary>
		/// Snaps data to the first cached value closer than reach, or else adds data to the cache;
		/// e.g. with reach 20 and cache {1000}, 1015 becomes 1000 and 1025 is added.
		/// </summary>
		private void AutoAlign(ArrayList cache,int reach,ref int data) {
			bool test = false;
			for (int i = 0; i < cache.Count; i++) {
				int ref_pos = (int) cache[i];
				if (Math.Abs(data - ref_pos) < reach) {
					// agree to close match
					data = ref_pos;
					test = true;
					break;
				}
			}
			if (!test) {
				// create new cache
				cache.Add(data);
			}
		}

		// classes
		protected class MyFont {
			/// <summary>
			/// index is the font number from \f; name is the text before ';' in the font table.
			/// </summary>
			public int index;
			public string name;
			public MyFont() {
				index = 0;
				name = "";
			}
		}

		/// <summary>
		/// RGB holder; Test compares all three components.
		/// </summary>
		protected class MyColor {
			public int R;		// 0-255
			public int G;		// 0-255
			public int B;		// 0-255
			public MyColor() {
				R = 0;
				G = 0;
				B = 0;
			}

			public void Copy(MyColor c) {
				R = c.R;
				G = c.G;
				B = c.B;
			}

			public bool Test(MyColor c) {
				bool rb = false;
				if (R == c.R && G == c.G && B == c.B) {
					rb = true;
				}
				return rb;
			}
		}

		protected class MyPoint {
			public int X;		// any physical valid value
			public int Y;		// any physical valid value
			public int ptype;	// 0 = simple vertice, 1 = arrow head
			public int ftype;	// 0 = open, 1 = closed (arrow only)
			public MyPoint() {
				X = 0;
				Y = 0;
				ptype = 0;
				ftype = 0;
			}

			public void Copy(MyPoint p) {
				X = p.X;
				Y = p.Y;
				ptype = p.ptype;
				ftype = p.ftype;
			}
		}

		/// <summary>
		/// Character formatting recorded per text character; Test is full equality, including
		/// color, and decides where ContentOut splits runs.
		/// </summary>
		protected class MyStyle {
			public int index;
			public int size;
			public bool bold;
			public bool under;
			public bool italic;
			public bool super;
			public bool sub;
			public bool hide;
			public MyColor c_text;	// text color
			public MyStyle() {
				index = 0;
				size = 0;
				bold = false;
				under = false;
				italic = false;
				super = false;
				sub = false;
				hide = false;
				c_text = new MyColor();
			}

			/// <summary>
			/// The new style gets its own MyColor before copying, so later color changes to either
			/// style stay separate.
			/// </summary>
			public MyStyle(MyStyle s) {
				c_text = new MyColor();
				Copy(s);
			}

			public void Copy(MyStyle s) {
				index = s.index;
				size = s.size;
				bold = s.bold;
				under = s.under;
				italic = s.italic;
				super = s.super;
				sub = s.sub;
				hide = s.hide;
				c_text.Copy(s.c_text);
			}

			public bool Test(MyStyle s) {
				bool rb = false;
				if (index == s.index) {
					if (size == s.size) {
						if (bold == s.bold) {
							if (under == s.under) {
								if (italic == s.italic) {
									if (super == s.super) {
										if (sub == s.sub) {
											if (hide == s.hide) {
												rb = c_text.Test(s.c_text);
											}
										}
									}
								}
							}
						}
					}
				}
				return rb;
			}
		}

		/// <summary>
		/// Drawing object state gathered from the \dp control words of one group.
		/// </summary>
		protected class MyDraw {
			public int dtype;	// 0 = none, 1 = line, 2 = rect, 3 = circle, 4 = polygon
			public int ftype;	// 0 = empty, 1 = filled
			public MyPoint point_a;
			public MyPoint point_b;
			// polygon use
			public Point [] points;
			public int p_index;
			// box positioning and size
			public int x_pos;
			public int y_pos;
			public int x_size;
			public int y_size;
			// drawing radius/line size
			public int wide;
			// color
			public MyColor c_line;	// line color
			public MyColor c_fill;	// filled color
			public MyDraw() {
				// settings
				dtype = 0;
				ftype = 0;
				point_a = new MyPoint();
				point_b = new MyPoint();
				points = new Point[0];
				p_index = 0;
				x_pos = 0;
				y_pos = 0;
				x_size = 0;
				y_size = 0;
				wide = 0;
				c_line = new MyColor();
				c_fill = new MyColor();
			}

			public int count {
				// return array length
				get {
					return points.Length;
				}
			}

			/// <summary>
			/// Starts from 0, so negative coordinates never raise the result, and an empty or
			/// all-negative list gives 0.
			/// </summary>
			public int xmax {
				// return maximum point x value in point array
				get {
					int rval = 0;
					for (int i = points.Length, j = 0; j < i; j++) {
						if (rval < points[j].X) {
							rval = points[j].X;
						}
					}
					return rval;
				}
			}

			public int ymax {
				// return maximum point y value in point array
				get {
					int rval = 0;
					for (int i = points.Length, j = 0; j < i; j++) {
						if (rval < points[j].Y) {
							rval = points[j].Y;
						}
					}
					return rval;
				}
			}

			/// <summary>
			/// Deep copy including a new points array; MyGroup.Copy does not call it.
			/// </summary>
			public void Copy(MyDraw d) {
				dtype = d.dtype;
				ftype = d.ftype;
				point_a.Copy(d.point_a);
				point_b.Copy(d.point_b);
				int dlen = d.points.Length;
				points = new Point[dlen];
				for (int i = 0; i < dlen; i++) {
					points[i].X = d.points[i].X;
					points[i].Y = d.points[i].Y;
				}
				p_index = d.p_index;
				x_pos = d.x_pos;
				y_pos = d.y_pos;
				x_size = d.x_size;
				y_size = d.y_size;
				wide = d.wide;
				c_line.Copy(d.c_line);
				c_fill.Copy(d.c_fill);
			}
		}

		/// <summary>
		/// Formatting state of one brace level; ToCanvas keeps the enclosing levels on a stack.
		/// </summary>
		protected class MyGroup {
			// RTF Group Data
			public MyStyle style;	// temporary style holder
			public int align;	// alignment = 0 - left,1 - center,2 - right,3 - justify
			public decimal spacing;	// spacing
			public int s_above;	// TWIPs - space above
			public int s_below;	// TWIPs - space below
			public bool k_lines;	// keep lines
			public bool k_next;	// keep next
			public int ttype;	// tab stop type for next tab stop
			public ArrayList tabs;	// RTF tab table
			/// <summary>
			/// ToCanvas also assigns 8 (after \*), 10 (\sn text) and 11 (\sv text).
			/// </summary>
			public int target;	// section target: 0 = output, 1 = header, 2 = footer, 3 = font table, 4 = color table, 5 = stylesheet, 6 = picture data, 7 = info
			public MyDraw draw;	// drawing points
			public MyGroup() {
				style = new MyStyle();
				align = 0;
				spacing = 1.0m;
				s_above = 0;
				s_below = 0;
				k_lines = false;
				k_next = false;
				ttype = 0;
				tabs = new ArrayList();
				target = 0;
				draw = new MyDraw();
			}

			/// <summary>
			/// Copies every field except draw and rebuilds tabs as a separate list, so tab stops
			/// added inside a group do not reach its parent.
			/// </summary>
			public void Copy(MyGroup g) {
				style.Copy(g.style);
				align = g.align;
				spacing = g.spacing;
				s_above = g.s_above;
				s_below = g.s_below;
				k_lines = g.k_lines;
				k_next = g.k_next;
				ttype = g.ttype;
				tabs.Clear();
				for (int i = g.tabs.Count, j = 0; j < i; j++) {
					tabs.Add(g.tabs[j]);
				}
				target = g.target;
			}
		}

		/// <summary>
		/// Section defaults that \sectd restores; the document-level margin words update them.
		/// </summary>
		protected class MySect {
			// page
			public int pagex;
			public int pagey;
			// margin
			public int mleft;
			public int mright;
			public int mtop;
			public int mbottom;
			// column
			public int ctotal;
			public int cspace;
			public MySect() {
				//portrait
				pagex = 12240;
				pagey = 15840;
				// Margins in twips: 1800 is 1.25 inches and 1440 is 1 inch; column spacing 720 is
				// half an inch.
				mleft = 1800;
				mright = 1800;
				mtop = 1440;
				mbottom = 1440;
				ctotal = 1;
				cspace = 720;
			}
		}

		// type of break
		protected enum MyBreak {
			/// <summary>
			/// Paragraph is the zero value, which the "next != 0" test in ContentOut depends on.
			/// </summary>
			Paragraph,
			Column,
			Page
		}
	}
}
