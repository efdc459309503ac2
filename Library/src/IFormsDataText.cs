/*
 * Represents a single text field on a form: it holds the field's text, its entry, exit and change
 * script bodies, a fixed length and a multiline flag. Setting Text or Multi calls Design, which
 * runs Process to fit the text into the field's Area. Process shrinks the font one point at a time
 * from font_size_max toward font_size_min and stores the chosen size, the normalised text, the
 * drawn lines, the edit string and the caret. Paint, ToCanvas and the TextBox editor all work from
 * those stored results. Editing starts in InputOn and ends in InputOff, where a change script can
 * veto the edit. FileOut/FileIn and DataOut/DataIn persist the field in binary and XML.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Collections;

using Library;

namespace Library
{
	/// <summary>
	/// IFormsData --> IFormsDataText
	/// </summary>
	public class IFormsDataText : IFormsData
	{
		/// <summary>
		/// Script bodies run through Parent.Parent.DoScript; a result of boolean true from the
		/// entry or change script cancels the entry or reverts the change.
		/// </summary>
		public string	OnEntry;
		public string	OnExit;
		public string	OnChange;
		/// <summary>
		/// 0 means no fixed length; a positive value limits the editor's MaxLength and switches
		/// drawing to the FixLen helpers.
		/// </summary>
		public int		FixedLen;
		public string	FromNum;

		private bool	my_multi;
		/// <summary>
		/// my_text, my_draw, my_edit, my_caret and font_size are outputs of Process: the normalised
		/// text, its laid-out lines, those lines joined by "\r\n", the caret index and the chosen
		/// point size.
		/// </summary>
		private string	my_text;
		private ArrayList	my_draw;
		private string	my_edit;
		private int		my_caret;
		private int		font_size;

		public IFormsDataText()
		{
			OnEntry = string.Empty;
			OnExit = string.Empty;
			OnChange = string.Empty;
			FixedLen = 0;
			FromNum = string.Empty;
			my_multi = false;
			my_text = string.Empty;
			my_draw = new ArrayList();
			my_edit = string.Empty;
			my_caret = 0;
			font_size = 0;
		}

		public override string Scripts
		{
			get
			{
				// A Sub block named Name_Entry, Name_Exit or Name_Change is appended only for
				// handlers that are not blank.
				string ret = base.Scripts;

				string on_entry;
				if (OnEntry.Trim().Length > 0) on_entry = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
				else on_entry = string.Empty;

				string on_exit;
				if (OnExit.Trim().Length > 0) on_exit = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
				else on_exit = string.Empty;

				string on_change;
				if (OnChange.Trim().Length > 0) on_change = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				else on_change = string.Empty;

				ret += on_entry + on_exit + on_change;
      
				return ret;
			}
		}

		public override string Status
		{
			get
			{
				string ret = string.Empty;
				// A message appears only for a visible, enabled, required field that is still
				// empty.
				if (Visible && Enable && Require && !Valid) ret = Parent.Parent.GetString("RequireEnter") + " " + Title;
				return ret;
			}
		}

		public bool Multi
		{
			get { return my_multi; }
			set
			{
				my_multi = value;
				// Multiline fields cannot have a fixed length, and the layout depends on wrapping,
				// so Design must run again.
				if (my_multi) FixedLen = 0;
				Design();
			}
		}

		public string Text
		{
			get { return my_text; }
			set
			{
				// Design writes the normalised text back into my_text, so reading Text can differ
				// from what was set; "a  b\t" reads back as "a b ".
				my_text = value;
				Design();
			}
		}

		public bool Valid
		{
			get
			{
				bool ret = false;
				// Validity only means the normalised text is not empty.
				if (my_text.Length > 0) ret = true;
				return ret;
			}
		}

		public override string Type { get { return "Text"; } }

		public override int Mode { get { return 2; } }

		public override string ToString()
		{
			return Text;
		}

		public override void FileOut(FileStream f)
		{
			base.FileOut(f);

			UTF8Encoding coding = new UTF8Encoding();
			int len;
			byte[] temp;

			// The version byte lets FileIn skip FixedLen on version 0 and FromNum on versions
			// below 2.
			ByteStream.PutByte(f, 2); // version

			temp = coding.GetBytes(OnEntry);
			len = temp.Length;
			ByteStream.PutInt32(f, len);
			f.Write(temp, 0, len);
      
			temp = coding.GetBytes(OnExit);
			len = temp.Length;
			ByteStream.PutInt32(f, len);
			f.Write(temp, 0, len);
      
			temp = coding.GetBytes(OnChange);
			len = temp.Length;
			ByteStream.PutInt32(f, len);
			f.Write(temp, 0, len);
      
			// FixedLen, Text and FromNum are written with Int16 lengths, while the scripts use
			// Int32 lengths.
			ByteStream.PutInt16(f, (short)FixedLen);
			// Multi is written as 255 or 0, and FileIn treats any nonzero byte as true.
			if (Multi) ByteStream.PutByte(f, 255);
			else ByteStream.PutByte(f, 0);
      
			temp = coding.GetBytes(Text);
			len = temp.Length;
			ByteStream.PutInt16(f, (short)len);
			f.Write(temp, 0, len);
      
			temp = coding.GetBytes(FromNum);
			len = temp.Length;
			ByteStream.PutInt16(f, (short)len);
			f.Write(temp, 0, len);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			UTF8Encoding coding = new UTF8Encoding();
			int ver, len;
			byte[] temp;

			ver = ByteStream.GetByte(f);

			len = ByteStream.GetInt32(f);
			temp = new byte[len];
			f.Read(temp, 0, len);
			OnEntry = coding.GetString(temp, 0, len);

			len = ByteStream.GetInt32(f);
			temp = new byte[len];
			f.Read(temp, 0, len);
			OnExit = coding.GetString(temp, 0, len);

			len = ByteStream.GetInt32(f);
			temp = new byte[len];
			f.Read(temp, 0, len);
			OnChange = coding.GetString(temp, 0, len);

			if (ver > 0) FixedLen = ByteStream.GetInt16(f);
      
			// Assigning Multi through the property resets FixedLen to 0 when true, so it must come
			// after FixedLen has been read.
			if (ByteStream.GetByte(f) == 0) Multi = false;
			else Multi = true;

			len = ByteStream.GetInt16(f);
			temp = new byte[len];
			f.Read(temp, 0, len);
			Text = coding.GetString(temp, 0, len);

			if (ver > 1)
			{
				len = ByteStream.GetInt16(f);
				temp = new byte[len];
				f.Read(temp, 0, len);
				FromNum = coding.GetString(temp, 0, len);
			}
		}

		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			e.SetAttribute("Text", Text);
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			// A missing attribute leaves the current Text unchanged.
			if (e.HasAttribute("Text")) Text = e.GetAttribute("Text");
		}

		public override object PropGet(string n)
		{
			object ret = null;

			// Names are matched after trimming and ignoring case, and unknown names fall through
			// to the base class.
			switch (n.Trim().ToUpper())
			{
				case "TEXT":
					ret = Text;
					break;
				case "VALID":
					ret = Valid;
					break;
				default:
					ret = base.PropGet(n);
					break;
			}

			return ret;
		}

		public override bool PropSet(string n, object data)
		{
			bool ret = false;
			string name = "Property \"" + n.Trim() + "\"";

			switch (n.Trim().ToUpper())
			{
				case "TEXT":
				{
					// Null counts as empty text. The change script runs only if the normalised
					// text actually changed: true reverts it and returns false, any other result
					// marks the form Dirty. A type other than string throws.
					if (data == null) data = string.Empty;
					if (data is string)
					{
						ret = true;
						string oldt = Text;
						Text = (string)data;
						if (Text != oldt)
						{
							object change = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
							if ((change is bool) && (((bool)change) == true))
							{
								Text = oldt;
								ret = false;
								break;
							}
							else Parent.Parent.Dirty = true;
						}
					}
					else throw new Exception(name + " type mismatch");
					break;
				}
				case "VALID":
				{
					if (data == null) data = false;
					if (data is bool)
					{
						bool rv = (bool)data;
						// Setting VALID to false clears the text and goes through the same
						// change-script veto; setting it to true throws.
						if (rv) throw new Exception(name + " can only be set to false");
						ret = true;

						string oldt = Text;
						Text = string.Empty;
						if (Text != oldt)
						{
							object change = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
							if ((change is bool) && (((bool)change) == true))
							{
								Text = oldt;
								ret = false;
								break;
							}
							else Parent.Parent.Dirty = true;
						}
					}
					else throw new Exception(name + " type mismatch");
					break;
				}
				default:
					ret = base.PropSet(n, data);
					break;
			}

			return ret;
		}

		public override void Import(object data)
		{
			base.Import(data);
			// The cast throws if data is not an IFormsDataText.
			IFormsDataText d = (IFormsDataText)data;
			OnEntry = string.Copy(d.OnEntry);
			OnExit = string.Copy(d.OnExit);
			OnChange = string.Copy(d.OnChange);
			FixedLen = d.FixedLen;
			Multi = d.Multi;
			Text = string.Copy(d.Text);
			FromNum = string.Copy(d.FromNum);
		}

		public override void ToCanvas(Canvas c)
		{
			// An empty edit string draws nothing, and a fixed-length field draws only its first
			// line.
			if (my_edit.Length > 0)
			{
				c.FontSize = font_size;
				if (FixedLen > 0) FixLenCanvas(FixedLen, c, (string)my_draw[0]);
				else
				{
					int ofsx = my_area.Left;
					int ofsy = my_area.Top;

					int linecnt = my_draw.Count;
					for (int i = 0; i < linecnt; i++)
					{
						c.CursorX = ofsx;
						c.CursorY = ofsy;
						c.PutText((string)my_draw[i]);
						// font_size * 20 converts points to the 1/1440-inch units of the area
						// (1440 / 72 = 20).
						ofsy += font_size * 20;
					}
				}
			}
		}

		public override void Show(int rx, int ry, Graphics gview, bool mark)
		{
			// Only in design mode and only for a marked field are the fixed-length cells drawn.
			if (Parent.Parent.Design)
			{
				if (mark)
				{
					if (FixedLen > 0) FixLenShow(FixedLen, rx, ry, gview);
				}
			}
		}

		public override void Paint(int rx, int ry, Graphics gview)
		{
			if (my_edit.Length > 0)
			{
				Color col = Parent.Parent.ColorOfData;
				SolidBrush sb = new SolidBrush(col);

				// rx and ry scale 1/1440-inch units to pixels; a 10-point font at ry 96 becomes
				// about 13.3 pixels, and lines are spaced 1.2 times that.
				float fsize = font_size * ry / 72F;
				Font f = new Font(font_name, fsize, GraphicsUnit.Pixel);
				if (FixedLen > 0) FixLenPaint(FixedLen, rx, ry, gview, f, sb, (string)my_draw[0]);
				else
				{
					int ofsx = Area.Left * rx / 1440;
					int ofsy = Area.Top * ry / 1440;

					int linecnt = my_draw.Count;
					for (int i = 0; i < linecnt; i++)
					{
						gview.DrawString((string)my_draw[i], f, sb, ofsx, ofsy);
						ofsy += (int)(fsize * 1.2F);
					}
				}
				f.Dispose();
				sb.Dispose();
			}
		}

		public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
		{
			bool ret = false;
			// The entry script runs first, and a true result skips the editor and returns true.
			object entry = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
			Parent.Parent.Clean();
			if ((entry is bool) && (((bool)entry) == true)) ret = true;
			else
			{
				InputTag t = new InputTag();
				t.UndoText = Text;
				t.rx = rx;
				t.ry = ry;

				// The editor gets a 2-pixel border, or 4 when multiline, so it moves up-left and
				// grows by twice that; a 2880-unit width at rx 96 gives a 196-pixel box.
				int sfx = 2;
				if (my_multi) sfx = 4;
				cx -= sfx;
				cy -= sfx;

				int sx = Area.Width * rx / 1440 + sfx * 2;
				int sy = Area.Height * ry / 1440 + sfx * 2;

				TextBox i = new TextBox();
				i.Name = "input";
				i.Tag = t;
				i.Location = new Point(cx, cy);
				i.Size = new Size(sx, sy);
				i.AutoSize = false;
				if (FixedLen > 0) i.MaxLength = FixedLen;
				if (my_multi)
				{
					i.Multiline = true;
					i.AcceptsReturn = true;
				}
				i.TabStop = false;
				i.WordWrap = false;
				InputSetup(i, font_name, font_size, my_edit, my_caret);
				// The handler is attached after InputSetup so that the initial Text assignment
				// does not trigger InputChange.
				i.TextChanged += InputChange;

				InputShow(parent, i);
			}
			return ret;
		}

		public override bool InputOff(Control input, bool cancel)
		{
			bool ret = false;

			TextBox i = (TextBox)input;
			InputTag t = (InputTag)i.Tag;

			// A cancel skips the commit; the field keeps its text from before editing, because
			// InputChange never touches my_text.
			if (!cancel)
			{
				Text = i.Text;

				if (Text != t.UndoText)
				{
					object change = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
					// A change-script veto restores the text and returns true, which skips hiding
					// the editor and the exit script so editing can continue.
					if ((change is bool) && (((bool)change) == true))
					{
						ret = true;
						Text = t.UndoText;
					}
					else Parent.Parent.Dirty = true;
					Parent.Parent.Clean();
				}
			}

			if (!ret)
			{
				InputHide(i);
				// A nonzero LastFSize means InputSetup created the editor's font, so it is
				// disposed here.
				if (t.LastFSize != 0) i.Font.Dispose();

				Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
				Parent.Parent.Clean();
			}

			return ret;
		}

		protected override void Design()
		{
			// The caret is placed after the last character.
			string e_in = my_text;
			int c_in = e_in.Length;
			Process(e_in, c_in, Area.Width, Area.Height, my_multi, font_name, ref font_size, ref my_text, my_draw, ref my_edit, ref my_caret);
		}

		/// <summary>
		/// Returns true when the text does not fit even at font_size_min. The layout in the ref
		/// outputs is then from the smallest size, possibly truncated. In multiline mode, a '\r'
		/// starts a new line. A '\n' that follows it turns into a space at the start of a line and
		/// is dropped. Other control characters and runs of spaces collapse to a single space,
		/// which never starts a line.
		/// </summary>
		private bool Process(string e_in, int c_in, int xmax, int ymax, bool multi, string fname, ref int fsize, ref string text, ArrayList draw, ref string e_out, ref int c_out)
		{
			bool ret = false;
			int pos_x = 0;
			int pos_y = 0;

			Bitmap bmp = new Bitmap(1, 1);
			Graphics gview = Graphics.FromImage(bmp);
			fsize = font_size_max;

			do
			{
				ret = false;
				text = string.Empty;
				draw.Clear();
				pos_x = -1;
				pos_y = -1;

				// calc
				float fs = fsize * 96 / 72F;
				fs *= 1.05F; // 5% in case -> underline too low ?
				// Line height in 1/1440-inch units: 10 points gives 13.33 px, times 1.05 gives
				// 14.0, times 1.2 truncates to 16, and times 15 gives 240.
				int height = (int)(fs * 1.2F) * 1440 / 96;
				Font f = new Font(fname, fs, GraphicsUnit.Pixel);

				int ocp_len = 0;
				string line = string.Empty;

				int e_in_len = e_in.Length;
				for (int i = 0; i < e_in_len; i++)
				{
					// c_in indexes the raw input, so the caret row and column are recorded before
					// the character at that index is processed.
					if (i == c_in)
					{
						pos_x = line.Length;
						pos_y = draw.Count;
					}

					char c = e_in[i];
					if ((c == '\r') && (multi != false))
					{
						// ocp_len sums the heights of finished lines; each check demands room for
						// one more line.
						ocp_len += height;
						if ((ocp_len + height) > ymax)
						{
							ret = true;
							break;
						}

						text += "\r\n";
						draw.Add(line);
						line = string.Empty;
					}
					else
					{
						// special characters -> space and one space only
						bool add = false;

						if (c <= ' ')
						{
							c = ' ';
							if ((line.Length > 0) && (line[line.Length - 1] != c)) add = true;
						}
						else add = true;

						if (add)
						{
							text += c;

							string ln = line + c;
							Size s = gview.MeasureString(ln, f, 0, StringFormat.GenericTypographic).ToSize();
							int linesize = s.Width * 1440 / 96;

							if ((ocp_len + height) > ymax)
							{
								ret = true;
								break;
							}

							if (linesize > xmax)
							{
								if (multi)
								{
									ocp_len += height;
									if ((ocp_len + height) > ymax)
									{
										ret = true;
										break;
									}
	
									string tr = string.Empty;

									int j;
									int j_len = ln.Length;
									// j ends just after the last space in ln; for "hello wor", j
									// is 6, giving "hello " and "wor". With no space, the whole
									// current line is kept and c starts the next one.
									for (j = j_len; j > 0; j--) if (ln[j - 1] == ' ') break;

									if (j == 0)
									{
										tr = line;
										line = new string(c, 1);
									}
									else
									{
										tr = ln.Substring(0, j);
										line = ln.Substring(j);

										// A caret lying beyond the split moves to the start of the
										// new line.
										if ((draw.Count == pos_y) && (pos_x >= j))
										{
											pos_x -= j;
											pos_y += 1;
										}
									}

									draw.Add(tr);
								}
								else
								{
									ret = true;
									break;
								}
							}
							else line = ln;
						}
					}
				}

				// A caret that was never reached, at the end of the text, goes to the end of the
				// last line.
				if ((pos_x == -1) && (pos_y == -1))
				{
					pos_x = line.Length;
					pos_y = draw.Count;
				}
				draw.Add(line);

				// dispose gdi+ stuff
				f.Dispose();

				if (ret)
				{
					// end if arrived min
					if (fsize == font_size_min) break;
					// The loop stops at font_size_min with ret still true.
					fsize -= 1;
				}
			} while (ret);

			// dispose gdi+ stuff
			gview.Dispose();
			bmp.Dispose();

			e_out = string.Empty;
			c_out = -1;

			for (int i = 0; i < draw.Count; i++)
			{
				if (i > 0) e_out += "\r\n";
				// The caret counts two characters per line break: lines "ab" and "cd" with the
				// caret at column 1 of row 1 give 4 + 1 = 5.
				if (i == pos_y) c_out = e_out.Length + pos_x;
				e_out += (string)draw[i];
			}
      
			return ret;
		}

		private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
		{
			InputTag t = (InputTag)i.Tag;
			// The font is rebuilt only when the size changes, and the old one is disposed after it
			// has been replaced.
			if (t.LastFSize != fsize)
			{
				Font old = (t.LastFSize != 0) ? i.Font : null;
				t.LastFSize = fsize;
				float fs = fsize * t.ry / 72F;
				i.Font = new Font(fname, fs, GraphicsUnit.Pixel);
				if (old != null) old.Dispose();
			}
			// LastEdit and LastCaret are the state to restore if a later keystroke overflows;
			// setting i.Text fires TextChanged, but InputChange ignores it because it equals
			// LastEdit.
			t.LastEdit = edit;
			t.LastCaret = caret;
			i.Text = edit;
			i.Select(caret, 0);
		}

		private void InputChange(object sender, EventArgs e)
		{
			TextBox i = (TextBox)sender;
			InputTag t = (InputTag)i.Tag;
			if (t.LastEdit != i.Text)
			{
				string new_text = i.Text;
				int new_caret = i.SelectionStart;

				string fname = font_name;
				int fsize = font_size_max;

				string text = string.Empty;
				ArrayList draw = new ArrayList();
				string edit = string.Empty;
				int caret = 0;

				// The typed text is reflowed at the current caret, starting again from the largest
				// font size.
				bool rv = Process(new_text, new_caret, Area.Width, Area.Height, my_multi, fname, ref fsize, ref text, draw, ref edit, ref caret);

				// Input that cannot fit even at the minimum size is rejected by restoring the
				// previous edit, caret and font; otherwise the reflowed text, possibly in a
				// smaller font, is applied.
				if (rv)
				{
					// back to clean, without update
					InputSetup(i, fname, t.LastFSize, t.LastEdit, t.LastCaret);
				}
				else
				{
					// change operation valid, update this string values
					InputSetup(i, fname, fsize, edit, caret);
				}
			}
		}

		/// <summary>
		/// Editor state kept in TextBox.Tag: UndoText is restored on a veto, a LastFSize of 0 means
		/// no font has been created yet, and rx and ry are the scaling used for the font size.
		/// </summary>
		protected class InputTag
		{
			public string UndoText;
			public int LastFSize;
			public string LastEdit;
			public int LastCaret;
			public int rx;
			public int ry;

			public InputTag()
			{
				UndoText = string.Empty;
				LastFSize = 0;
				LastEdit = string.Empty;
				LastCaret = 0;
				rx = 0;
				ry = 0;
			}
		}
	}
}
