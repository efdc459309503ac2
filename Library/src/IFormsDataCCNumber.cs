/*
 * Holds a form field that takes a credit card number, reformats it, draws it and edits it in
 * place. Setting Number runs Design, which calls Process to filter the text, derive the card type
 * code, type name, display and expanded forms, and pick the largest font between the base minimum
 * and maximum that fits Area. Editing runs through InputOn, InputChange and InputOff, which share
 * an InputTag on the TextBox so that rejected edits can be rolled back. After any accepted change,
 * the OnChange script may veto it, and ResolveLink pushes the detected type code to a sibling
 * IFormsDataCCType field named by LinkToType.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class IFormsDataCCNumber : IFormsData
	{
		public string OnEntry;
		public string OnExit;
		public string OnChange;
		public int FixedLen;
		public string LinkToType;

		private string type_code;
		private string type_name;
		private string my_draw;
		private string my_text;
		private int font_size;

		public IFormsDataCCNumber() : base()
		{
			OnEntry    = string.Empty;
			OnExit     = string.Empty;
			OnChange   = string.Empty;
			FixedLen   = 0;
			LinkToType = string.Empty;

			type_code  = string.Empty;
			type_name  = string.Empty;
			my_draw    = string.Empty;
			my_text    = string.Empty;
			font_size  = 0;
		}

		/// <summary>
		/// Appends one Sub block per handler whose text is not blank, named after this field with
		/// the suffixes _Entry, _Exit and _Change.
		/// </summary>
		public override string Scripts
		// Scripts
		{
			get
			{
				return
					base.Scripts +
					((OnEntry.Trim().Length != 0) ?
						("\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n") :
						(string.Empty)) +
					((OnExit.Trim().Length != 0) ?
						("\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n") :
						(string.Empty)) +
					((OnChange.Trim().Length != 0) ?
						("\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n") :
						(string.Empty)) +
					string.Empty;
			}
		}

		public override string Status
		// Validation status
		{
			get
			{
				string status = string.Empty;

				// A field that is hidden, disabled or optional never reports a message, even when
				// it holds no recognised card number.
				if(Visible && Enable && Require && !Valid)
				{
					status = "Enter the " + Title;
				}

				return status;
			}
		}

		/// <summary>
		/// Reading returns the expanded form that Process produced, not the raw text that was
		/// assigned, so a value read back may differ from the one just set.
		/// </summary>
		public string Number
		// Number
		{
			get
			{
				return my_text;
			}

			set
			{
				my_text = value;

				// Recomputes the type code, type name, display text and font size from the new
				// text.
				Design();
			}
		}

		/// <summary>
		/// True only when the last Design recognised a card type; an empty or unrecognised number
		/// is not valid.
		/// </summary>
		public bool Valid
		{
			get
			{
				bool valid = false;

				if(TypeCode.Length > 0)
				{
					valid = true;
				}

				return valid;
			}
		}

		public string TypeCode
		{
			get
			{
				return type_code;
			}
		}

		public string TypeName
		{
			get
			{
				return type_name;
			}
		}

		public override string Type 
		// Type name
		{
			get
			{
				return "CCNumber";
			}
		}

		public override int Mode
		// Write mode
		{
			get
			{
				return 2;
			}
		}

		/// <summary>
		/// Returns the display form computed by Process, which is also what Paint and ToCanvas
		/// draw.
		/// </summary>
		public override string ToString()
		{
			return my_draw;
		}

		/// <summary>
		/// The field order and width prefixes here must match FileIn exactly. Handler texts use
		/// 32-bit length prefixes, while LinkToType and Number use 16-bit ones.
		/// </summary>
		public override void FileOut(FileStream f)
		// Write to a file
		{
			UTF8Encoding UTF8Encoding = new UTF8Encoding();
			byte[] b;
			int l;

			base.FileOut(f);

			// On entry
			ByteStream.PutByte(f, 0);
			b = UTF8Encoding.GetBytes(OnEntry);
			l = b.Length;
			ByteStream.PutInt32(f, l);
			f.Write(b, 0, l);

			// On exit
			b = UTF8Encoding.GetBytes(OnExit);
			l = b.Length;
			ByteStream.PutInt32(f, l);
			f.Write(b, 0, l);

			// On change
			b = UTF8Encoding.GetBytes(OnChange);
			l = b.Length;
			ByteStream.PutInt32(f, l);
			f.Write(b, 0, l);

			// Fixed length
			ByteStream.PutInt16(f, (short)FixedLen);

			// Link to type
			b = UTF8Encoding.GetBytes(LinkToType);
			l = b.Length;
			ByteStream.PutInt16(f, (short)l);
			f.Write(b, 0, l);

			// Number
			b = UTF8Encoding.GetBytes(Number);
			l = b.Length;
			ByteStream.PutInt16(f, (short)l);
			f.Write(b, 0, l);
		}

		/// <summary>
		/// Assigning Number at the end goes through its setter, so the type code, display text and
		/// font size are rebuilt from the loaded text.
		/// </summary>
		public override void FileIn(FileStream f)
		// Read from a file
		{
			UTF8Encoding UTF8Encoding = new UTF8Encoding();
			byte[] b;
			int l;

			base.FileIn(f);

			// On entry
			ByteStream.GetByte(f);
			l = ByteStream.GetInt32(f);
			b = NewFieldBuffer(f, l);
			f.Read(b, 0, l);
			OnEntry = UTF8Encoding.GetString(b, 0, l);

			// On exit
			l = ByteStream.GetInt32(f);
			b = NewFieldBuffer(f, l);
			f.Read(b, 0, l);
			OnExit = UTF8Encoding.GetString(b, 0, l);

			// On change
			l = ByteStream.GetInt32(f);
			b = NewFieldBuffer(f, l);
			f.Read(b, 0, l);
			OnChange = UTF8Encoding.GetString(b, 0, l);

			// Fixed length
			FixedLen = ByteStream.GetInt16(f);

			// Link to type
			l = ByteStream.GetInt16(f);
			b = NewFieldBuffer(f, l);
			f.Read(b, 0, l);
			LinkToType = UTF8Encoding.GetString(b, 0, l);

			// Number
			l = ByteStream.GetInt16(f);
			b = NewFieldBuffer(f, l);
			f.Read(b, 0, l);
			Number = UTF8Encoding.GetString(b, 0, l);
		}

		/// <summary>
		/// For example, with a 100-byte file at position 90, a length of 20 throws, while 10
		/// returns a 10-byte buffer.
		/// </summary>
		private static byte[] NewFieldBuffer(FileStream f, int l)
		// Buffer for a field of length l that must fit in the rest of the file
		{
			if(l < 0 || l > f.Length - f.Position)
			{
				throw new InvalidDataException("Invalid field length " + l + " in file");
			}

			return new byte[l];
		}

		public override void DataOut(XmlElement e)
		// Write to an XML element
		{
			base.DataOut(e);

			e.SetAttribute("Number", Number);
		}

		public override void DataIn(XmlElement e)
		// Read from an XML element
		{
			base.DataIn(e);

			// A missing attribute leaves the current number unchanged rather than clearing it.
			if(e.HasAttribute("Number"))
			{
				Number = e.GetAttribute("Number");
			}
		}

		/// <summary>
		/// Names are matched after trimming and without regard to case; unknown names fall through
		/// to the base class.
		/// </summary>
		public override object PropGet(string n)
		// Get a property
		{
			object o = null;

			switch(n.Trim().ToUpper())
			{
				case "NUMBER"   : o = Number; break;
				case "VALID"    : o = Valid; break;
				default         : o = base.PropGet(n); break;
			}

			return o;
		}

		public override bool PropSet(string n, object data)
		// Set a property
		{
			bool s = false;
			string e = "Property \"" + n.Trim() + "\"";
			string o;
			object p;

			switch(n.Trim().ToUpper())
			{
				case "NUMBER":
					// A null value is treated as an empty string, which clears the number.
					if(data == null)
					{
						data = string.Empty;
					}

					if(data is string)
					{
						s = true;

						o = Number;

						Number = (string)data;

						// The comparison uses the reformatted value, so text that differs only in
						// spacing may not count as a change or run OnChange.
						if(Number != o)
						{
							p = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
							// An OnChange script that returns true vetoes the change: the old
							// number is restored and false is returned.
							if((p is bool) && (bool)p)
							{
								Number = o;

								s = false;
							}
							else
							{
								ResolveLink();

								Parent.Parent.Dirty = true;
							}
						}
					}
					else
					{
						throw new Exception(e + " type mismatch");
					}
					break;

				case "VALID":
					if(data == null)
					{
						data = false;
					}

					// Only false is accepted here; it empties the number and then goes through the
					// same OnChange veto path as NUMBER.
					if(data is bool)
					{
						if((bool)data)
						{
							throw new Exception(e + " can only be set to false");
						}
						else
						{
							s = true;

							o = Number;

							Number = string.Empty;

							if(Number != o)
							{
								p = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
								if((p is bool) && (bool)p)
								{
									Number = o;

									s = false;
								}
								else
								{
									ResolveLink();

									Parent.Parent.Dirty = true;
								}
							}
						}
					}
					else
					{
						throw new Exception(e + " type mismatch");
					}
					break;

				default: s = base.PropSet(n, data); break;
			}

			return s;
		}

		public override void Import(object data)
		// Import another IFormsData into this
		{ 
			// The cast throws InvalidCastException when data is not an IFormsDataCCNumber, before
			// any field is copied.
			IFormsDataCCNumber o = (IFormsDataCCNumber)data;

			base.Import(data);

			OnEntry    = string.Copy(o.OnEntry);
			OnExit     = string.Copy(o.OnExit);
			OnChange   = string.Copy(o.OnChange);
			FixedLen   = o.FixedLen;
			LinkToType = string.Copy(o.LinkToType);
			// Assigning through Number reruns Design, so the type and font size are recalculated
			// for this field's own Area.
			Number     = string.Copy(o.Number);
		}

		public override void ToCanvas(Canvas c)
		// Data to canvas
		{
			string txt = my_draw;

			if(txt.Length > 0)
			{
				// Uses the font size Process fitted to Area, not a fixed size.
				c.FontSize = font_size;

				if(FixedLen > 0)
				{
					FixLenCanvas(FixedLen, c, txt);
				}
				else
				{
					int cxc = Area.Left;
					int cyc = Area.Top;

					c.CursorX = cxc;
					c.CursorY = cyc;

					c.PutText(txt);
				}
			}
		}

		public override void Show(int rx, int ry, Graphics gview, bool mark)
		// Show on a form
		{
			// Draws the fixed-length cell guides only in design mode and only when this field is
			// marked.
			if(Parent.Parent.Design)
			{
				if(mark && FixedLen > 0)
				{
					FixLenShow(FixedLen, rx, ry, gview);
				}
			}
		}

		public override void Paint(int rx, int ry, Graphics gview)
		// Paint on a form
		{
			string txt = my_draw;

			if(txt.Length > 0)
			{
				Color data_color = Parent.Parent.ColorOfData;
				SolidBrush data_brush = new SolidBrush(data_color);

				// Converts the point size to pixels at the view's vertical resolution; for
				// example, 12 points at 96 dpi gives 16 pixels.
				float pfsize = (float)font_size * (float)ry / 72f;
				Font pfont = new Font(font_name, pfsize, GraphicsUnit.Pixel);

				if(FixedLen > 0)
				{
					FixLenPaint(FixedLen, rx, ry, gview, pfont, data_brush, txt);
				}
				else
				{
					int pxc;
					int pyc;

					// Area is in twips (1440 per inch); for example, Left 720 at 96 dpi is 48
					// pixels.
					pxc = base.Area.Left * rx / 1440;
					pyc = base.Area.Top  * ry / 1440;

					gview.DrawString(txt, pfont, data_brush, pxc, pyc);
				}

				pfont.Dispose();
				data_brush.Dispose();
			}
		}

		public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
		// Setup to input data
		{
			bool cancel = false;

			// An OnEntry script that returns true cancels editing and no TextBox is created.
			object o = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
			Parent.Parent.Clean();

			if((o is bool) && (bool)o)
			{
				cancel = true;
			}
			else
			{
				InputTag t;

				// The TextBox is grown by 2 pixels on each side so that its border does not cover
				// the field's area.
				int bw = 2;
				int ix;
				int iy;
				int iw;
				int ih;

				TextBox i;

				t = new InputTag();

				// Keeps the number as it was before editing, so InputOff can restore it if
				// OnChange vetoes.
				t.UndoNumber = Number;
				t.rx         = rx;
				t.ry         = ry;

				ix = cx - bw;
				iy = cy - bw;
				iw = Area.Width  * rx / 1440 + bw * 2;
				ih = Area.Height * ry / 1440 + bw * 2;

				i = new TextBox();

				i.Name       = "input";
				i.Tag        = t;

				i.Location   = new Point(ix, iy);
				i.Size       = new Size(iw, ih);

				i.AutoSize   = false;
				i.Multiline  = false;
				i.TabStop    = false;
				i.WordWrap   = false;

				// Starts the editor with the expanded text and the caret at its end.
				InputSetup(i, font_name, font_size, my_text, my_text.Length);

				i.TextChanged += new EventHandler(InputChange);

				InputShow(parent, i);
			}

			return cancel;
		}

		/// <summary>
		/// Returns true to keep the editor open, which happens after a rejected number or an
		/// OnChange veto; cancel skips validation and just closes.
		/// </summary>
		public override bool InputOff(Control input, bool cancel)
		// Cleanup from input
		{
			bool b = false;
			TextBox i = (TextBox)input;
			InputTag t = (InputTag)i.Tag;

			if(!cancel)
			{
				string ttl    = i.Text;
				string digits = "0123456789";
				bool has_digit = false;
				string use;
				int n;
				int m;
				IFormsData o;
				IFormsDataCCType v;
				string tnn;
				string hdr;
				string dsc;
				object s;

				// Text without any digit is not validated and clears the number below.
				foreach(char cn in ttl)
				{
					if(digits.IndexOf(cn) != -1)
					{
						has_digit = true;
						break;
					}
				}

				if(has_digit)
				{
					// An empty result means the digits do not form a recognised card number.
					use = CreditCardNumber.AutoType(ttl);

					if(use.Length > 0) // Valid
					{
						if(LinkToType.Length > 0)
						{
							n = Parent.List.Count;

							for(m = 0; m < n; m++)
							{
								o = (IFormsData)Parent.List[m];

								if(o is IFormsDataCCType)
								{
									v = (IFormsDataCCType)o;

									// Rejects a number whose type the linked type field (matched
									// by name, ignoring case) cannot accept. The warning names the
									// detected card type.
									if((string.Compare(v.Name, LinkToType, true) == 0) && !(v.CanType(use)))
									{
										tnn = CreditCardNumber.GetTypeName(use);
										hdr = Parent.Parent.GetString("ErrHeading");
										dsc = Parent.Parent.GetString("ErrCardType");
										dsc = dsc.Replace("$CardType", tnn);
										MyMessageBox.Show(Form.ActiveForm, dsc, hdr, MessageBoxButtons.OK, MessageBoxIcon.Warning, 1f, Parent.Parent.GetElement());
										b = true;
										break;
									}
								}
							}
						}
					}
					else // Not valid
					{
						hdr = Parent.Parent.GetString("ErrHeading");
						dsc = Parent.Parent.GetString("ErrCardNumber");
						MyMessageBox.Show(Form.ActiveForm, dsc, hdr, MessageBoxButtons.OK, MessageBoxIcon.Warning, 1f, Parent.Parent.GetElement());
						b = true;
					}
				}

				if(!b)
				{
					if(has_digit)
					{
						// Stores the TextBox text; the Number setter normalises it.
						Number = i.Text;
					}
					else
					{
						Number = string.Empty;
					}

					if(Number != t.UndoNumber)
					{
						s = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						// On a veto the old number is restored and the editor stays open, so
						// OnExit does not run.
						if((s is bool) && (bool)s)
						{
							b = true;
							Number = t.UndoNumber;
						}
						else
						{
							ResolveLink();

							Parent.Parent.Dirty = true;
						}

						Parent.Parent.Clean();
					}
				}
			}

			if(!b)
			{
				InputHide(i);

				// Disposes only a font that InputSetup created; a LastFSize of 0 means the TextBox
				// still has its original font.
				if(t.LastFSize != 0)
				{
					i.Font.Dispose();
				}

				Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
				Parent.Parent.Clean();
			}

			return b;
		}

		protected override void Design()
		{
			// A caret of -1 means no caret is tracked; the filtered text and caret outputs are
			// discarded, and only the font size and the four strings are kept.
			string edit = my_text;
			int caret = -1;
			string edit_u;
			int caret_u;

			Process(edit, caret, Area.Width, Area.Height, font_name, ref font_size, out edit_u, out caret_u, out type_code, out type_name, out my_draw, out my_text);
		}

		/// <summary>
		/// Returns true when even the minimum font size does not fit. The type, display and
		/// expanded strings are taken from the unfiltered input e_in, while e_out only feeds the
		/// size check and the editor.
		/// </summary>
		private bool Process(string e_in, int c_in, int xmax, int ymax, string fname, ref int fsize, out string e_out, out int c_out, out string t_code, out string t_name, out string draw, out string text)
		{
			e_out = string.Empty;
			c_out = -1;

			int l = e_in.Length;
			int k;
			bool ok;
			char ch;

			for(k = 0; k < l; k++)
			{
				ok = false;
				ch = e_in[k];

				// Control characters and whitespace become one space, and only when the output is
				// non-empty and does not already end in a space. For example, "  4  1" becomes "4
				// 1".
				if(ch <= ' ')
				{
					ch = ' ';

					if(e_out.Length > 0)
					{
						if(e_out[e_out.Length -1] != ch)
						{
							ok = true;
						}
					}
				}
				else switch(ch)
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						ok = true;
						break;
				}

				if(ok)
				{
					// The caret moves to the first kept character at or after c_in. For example,
					// with "4a 1" and c_in 2, the space at index 2 is kept and c_out becomes 1 in
					// "4 1".
					if(c_out == -1)
					{
						if(c_in != -1)
						{
							if(c_in <= k)
							{
								c_out = e_out.Length;
							}
						}
					}

					e_out += ch;
				}
			}

			// If no kept character follows the caret, or c_in was -1, the caret goes to the end.
			if(c_out == -1)
			{
				c_out = e_out.Length;
			}

			t_code = CreditCardNumber.AutoType(e_in);
			t_name = CreditCardNumber.GetTypeName(t_code);
			draw   = CreditCardNumber.Display(e_in, t_code);
			text   = CreditCardNumber.Expand(e_in, t_code);

			bool too_big = false;
			Bitmap bmap = new Bitmap(1,1);
			Graphics gview = Graphics.FromImage(bmap);

			int size;

			uint emin = (uint)font_size_min;
			uint emax = (uint)font_size_max;

			// Tries sizes from the maximum downward and stops at the first size that fits.
			size = (int)emax;

			do
			{
				too_big = false;

				// Converts points to pixels at 96 dpi and adds 5% as a safety margin.
				float fsize_pt = (float)size * 96f / 72f;
				fsize_pt *= 1.05f;
				Font font = new Font(fname, fsize_pt, GraphicsUnit.Pixel);

				System.Drawing.Size es = gview.MeasureString(e_out, font, 0, StringFormat.GenericTypographic).ToSize();
				System.Drawing.Size ts = gview.MeasureString(draw, font, 0, StringFormat.GenericTypographic).ToSize();
				System.Drawing.Size ds = gview.MeasureString(text, font, 0, StringFormat.GenericTypographic).ToSize();

				// The widest and tallest of the three strings must fit.
				int xpix = System.Math.Max(es.Width, System.Math.Max(ts.Width, ds.Width));
				int ypix = System.Math.Max(es.Height, System.Math.Max(ts.Height, ds.Height));

				// Converts pixels to twips so they can be compared with Area; for example, 200
				// pixels is 3000 twips.
				int x_twp = xpix * 1440 / 96;
				int y_twp = ypix * 1440 / 96;

				if(x_twp > xmax || y_twp > ymax)
				{
					too_big = true;
				}

				font.Dispose();

				if(too_big)
				{
					// At the minimum size the loop stops with too_big still true, and the minimum
					// size is reported.
					if(size == emin)
					{
						break;
					}

					size--;
				}
			}
			while(too_big);

			gview.Dispose();
			bmap.Dispose();

			fsize = size;

			return too_big;
		}

		private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
		{
			InputTag tag = (InputTag)i.Tag;

			// The font is rebuilt only when the size changes. The previous font is disposed only
			// if this method created it.
			if(tag.LastFSize != fsize)
			{
				Font old = (tag.LastFSize != 0) ? i.Font : null;
				tag.LastFSize = fsize;
				float fsize_pt = (float)fsize * (float)tag.ry / 72f;
				Font font = new Font(fname, fsize_pt, GraphicsUnit.Pixel);

				i.Font = font;

				if(old != null)
				{
					old.Dispose();
				}
			}

			// Records the text and caret that InputChange falls back to when a later edit cannot
			// fit.
			tag.LastEdit = edit;
			tag.LastCaret = caret;

			// Setting Text raises TextChanged again, but InputChange then finds it equal to
			// LastEdit and does nothing.
			i.Text = edit;
			i.Select(caret, 0);
		}

		/// <summary>
		/// Does nothing unless LinkToType is set and the number is valid, so clearing or
		/// invalidating the number leaves the linked field as it was.
		/// </summary>
		protected void ResolveLink()
		{
			IFormsData o;
			IFormsDataCCType v;

			if(LinkToType.Length > 0)
			{
				if(Valid)
				{
					int n = Parent.List.Count;
					int m;

					for(m = 0; m < n; m++)
					{
						o = (IFormsData)Parent.List[m];

						if(o is IFormsDataCCType)
						{
							v = (IFormsDataCCType)o;

							if(string.Compare(LinkToType, v.Name, true) == 0)
							{
								// Pushes the detected type code to each linked type field whose
								// code differs, ignoring case. If that field refuses the code, it
								// is cleared through VALID.
								if(string.Compare(TypeCode, v.TypeCode, true) != 0)
								{
									if(!v.PropSet("TYPECODE", TypeCode))
									{
										v.PropSet("VALID", false);
									}
								}
							}
						}
					}
				}
			}
		}

		private void InputChange(object sender, EventArgs e)
		{
			TextBox i = (TextBox)sender;
			InputTag t = (InputTag)i.Tag;

			// Skips changes made by InputSetup itself, which match LastEdit.
			if(t.LastEdit != i.Text)
			{
				string newt = i.Text;
				int newc = i.SelectionStart;
				string fnam = font_name;
				int fsiz = font_size_max;
				string edit;
				int caret;
				string tcod;
				string tnam;
				string draw;
				string text;

				// Text that would not fit even at the minimum font size is rejected, and the last
				// accepted text, caret and size are restored.
				if(Process(newt, newc, Area.Width, Area.Height, fnam, ref fsiz, out edit, out caret, out tcod, out tnam, out draw, out text))
				{
					InputSetup(i, fnam, t.LastFSize, t.LastEdit, t.LastCaret);
				}
				else
				{
					InputSetup(i, fnam, fsiz, edit, caret);
				}
			}
		}

		/// <summary>
		/// Per-editor state kept in the TextBox Tag: the undo value, the last accepted text, caret
		/// and font size, and the resolution used to size fonts.
		/// </summary>
		protected class InputTag
		{
			public string UndoNumber;
			public int LastFSize;
			public string LastEdit;
			public int LastCaret;
			public int rx;
			public int ry;

			public InputTag()
			{
				UndoNumber = string.Empty;
				LastFSize  = 0;
				LastEdit   = string.Empty;
				LastCaret  = 0;
				rx         = 0;
				ry         = 0;
			}
		}
	}
}
