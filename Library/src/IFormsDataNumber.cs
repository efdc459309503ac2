/*
 * A numeric form field that holds a decimal value kept inside a Min..Max range, formats it in one
 * of four styles, and draws it on screen or on a canvas. Setting the style, precision, bounds,
 * validity or value calls Design, which formats the value and passes it through Process to get
 * filtered edit text, display text and a font size that fits the field area. Editing uses a
 * TextBox built by InputOn; InputChange reruns Process on each text change, and InputOff parses
 * and range-checks the text, lets the OnChange script veto the change, and then runs OnExit.
 * Accepted changes also push spelled-out text to linked text fields through ResolveText, and
 * FileOut/FileIn and DataOut/DataIn save and load the state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;

namespace Library
{
	public class IFormsDataNumber
	:
		IFormsData
	{
		/// <summary>
		/// Script sources for the field's events. Scripts wraps each non-blank one in a Sub block,
		/// and DoScript runs them; a true result from OnEntry or OnChange cancels the entry or
		/// change.
		/// </summary>
		public string OnEntry;
		public string OnExit;
		public string OnChange;

		/// <summary>
		/// A FixedLen above zero sends drawing through the FixLen helpers. A Justify of 1
		/// right-aligns the text; other values leave it left-aligned.
		/// </summary>
		public int FixedLen;
		public int Justify;

		/// <summary>
		/// Stays between 0 and 3, because the Style setter rejects anything else; it selects the
		/// mask and the NumberFormatInfo digits.
		/// </summary>
		private int my_style;
		private int my_precision;
		private decimal my_min;
		private decimal my_max;
		/// <summary>
		/// False means the field is empty. The Valid setter zeroes my_value when it is cleared.
		/// </summary>
		private bool my_valid;
		private decimal my_value;

		/// <summary>
		/// Cached output of Process: my_draw is the display text, my_edit the editor text, my_caret
		/// the caret index and font_size the chosen size.
		/// </summary>
		private string my_draw;
		private string my_edit;
		private int my_caret;
		private int font_size;

		public IFormsDataNumber()
		:
		base()
		{
			OnEntry     = String.Empty;
			OnExit      = String.Empty;
			OnChange    = String.Empty;

			FixedLen = 0;
			Justify = 0;

			my_style     = 0;
			my_precision = 0;
			my_min       = 0.0M;
			my_max       = 0.0M;
			my_valid     = false;
			my_value     = 0.0M;

			my_draw  = String.Empty;
			my_edit  = String.Empty;
			my_caret = 0;
			font_size = 0;
		}

		/// <summary>
		/// Appends a Sub block for each handler that has non-whitespace text, named from Name plus
		/// _Entry, _Exit or _Change. For example, Name "Amt" with OnExit "x=1" adds "Sub Amt_Exit
		/// {}", then "x=1", then "EndSub".
		/// </summary>
		public override string Scripts
		{
			get
			{
				string s = base.Scripts;

				string e;
				if(OnEntry.Trim().Length > 0)
				  e = "\r\n"
				    + "\r\n"
				    + "Sub " + Name + "_Entry  {}\r\n"
				    + OnEntry + "\r\n"
				    + "EndSub\r\n";
				else
				  e = String.Empty;

				string x;
				if(OnExit.Trim().Length > 0)
				  x = "\r\n"
				    + "\r\n"
				    + "Sub " + Name + "_Exit   {}\r\n"
				    + OnExit + "\r\n"
				    + "EndSub\r\n";
				else
				  x = String.Empty;

				string c;
				if(OnChange.Trim().Length > 0)
				  c = "\r\n"
				    + "\r\n"
				    + "Sub " + Name + "_Change {}\r\n"
				    + OnChange + "\r\n"
				    + "EndSub\r\n";
				else
				  c = String.Empty;

				return s + e + x + c;
			}
		}

		/// <summary>
		/// Reports a "require" message only for a visible, enabled, required field that is still
		/// empty.
		/// </summary>
		public override string Status
		{
			get {
				string m = String.Empty;
				if(Visible && Enable
				&& Require && !Valid)
					m = Parent.Parent.GetString("RequireEnter")
					  + " " + Title;
				return m;
				}
		}

		public int Style
		{
			get
			{
				return my_style;
			}
			set
			{
				// A value outside 0..3 throws before my_style or Design is touched.
				switch(value)
				{
					case 0:
					case 1:
					case 2:
					case 3:
						my_style = value;
						break;
					default:
						throw new
						Exception("Invalid \"Style\" for "
						+ Type + "\"" + Name + "\"");
				}
				Design();
			}
		}

		public int Precision
		{
			get
			{
				return my_precision;
			}
			set
			{
				// Not range-checked. A value of zero or less makes Process stop at the first
				// decimal separator.
				my_precision = value;
				Design();
			}
		}

		public decimal Min
		{
			get
			{
				return my_min;
			}
			set
			{
				// Raises Max when needed so that min <= max. With min 0 and max 10, setting Min to
				// 20 gives max 20. The Max setter lowers Min the same way.
				my_min = value;
				if(my_max < value)
					my_max = value;
				Design();
			}
		}

		public decimal Max
		{
			get
			{
				return my_max;
			}
			set
			{
				if(my_min > value)
					my_min = value;
				my_max = value;
				Design();
			}
		}

		public bool Valid
		{
			get
			{
				return my_valid;
			}
			set
			{
				my_valid = value;
				if(!my_valid)
					my_value = 0.0M;
				Design();
			}
		}

		public decimal Value
		{
			get
			{
				// my_value is not clamped again when the bounds move, so the getter clamps on
				// read. A stored 50 with Max later set to 40 reads as 40 while my_value stays 50.
				decimal v = my_value;
				if(v < my_min)
					v = my_min;
				if(v > my_max)
					v = my_max;
				return v;
			}
			set
			{
				// Clamps before storing and always marks the field valid.
				decimal v = value;
				if(v < my_min)
					v = my_min;
				if(v > my_max)
					v = my_max;
				my_value = v;
				my_valid = true;
				Design();
			}
		}

		/// <summary>
		/// Percent style scales by 0.01 because the "P" format multiplies by 100. A stored 25
		/// becomes 0.25 and prints as 25 percent.
		/// </summary>
		private decimal my_normal
		{
			get
			{
				decimal f = 1.00M;
				if(my_style == 2)
					f = 0.01M;
				return f;
			}
		}

		private string my_mask
		{
			get
			{
				// Standard .NET numeric format specifiers. Style 3 uses "N" as well, but my_form
				// strips its grouping.
				string m = String.Empty;
				switch(my_style)
				{
					case 0: m = "N"; break;
					case 1: m = "C"; break;
					case 2: m = "P"; break;
					case 3: m = "N"; break;
				}
				return m;
			}
		}

		private NumberFormatInfo my_form
		{
			get
			{
				// Cloned, so per-field digit settings don't change the parent's shared
				// NumberFormatInfo. In style 3 an empty NumberGroupSizes prints no group
				// separators.
				NumberFormatInfo f =
				(NumberFormatInfo)Parent.Parent.InfoNumber.Clone();
				switch(my_style)
				{
					case 0:
						f.NumberDecimalDigits = my_precision;
						break;
					case 1:
						f.CurrencyDecimalDigits = my_precision;
						break;
					case 2:
						f.PercentDecimalDigits = my_precision;
						break;
					case 3:
						f.NumberDecimalDigits = my_precision;
						f.NumberGroupSizes = new int[0];
						break;
				}
				return f;
			}
		}

		public override string Type {
			get { return "Number"; }
		}

		public override int Mode {
			get { return 2; }
		}

		public override string ToString()
		{
			return my_draw;
		}

		/// <summary>
		/// Record layout: the base record, a version byte of 1, three length-prefixed UTF-8
		/// scripts, Int16 FixedLen, byte Justify, byte Style, byte Precision, Min, Max, then a flag
		/// byte (255 for valid, 0 for empty), followed by Value only when valid. FileIn must read
		/// in this same order.
		/// </summary>
		public override void FileOut(FileStream f)
		{
			base.FileOut(f);
			ByteStream.PutByte(f,1);

			UTF8Encoding u8 = new UTF8Encoding();
			byte[] bytes;
			int len;

			bytes = u8.GetBytes(OnEntry);
			len = bytes.Length;
			ByteStream.PutInt32(f,len);
			f.Write(bytes,0,len);

			bytes = u8.GetBytes(OnExit);
			len = bytes.Length;
			ByteStream.PutInt32(f,len);
			f.Write(bytes,0,len);

			bytes = u8.GetBytes(OnChange);
			len = bytes.Length;
			ByteStream.PutInt32(f,len);
			f.Write(bytes,0,len);

			ByteStream.PutInt16(f,(short)FixedLen);
			ByteStream.PutByte (f,(byte)Justify);

			ByteStream.PutByte   (f,(byte)Style);
			ByteStream.PutByte   (f,(byte)Precision);
			ByteStream.PutDecimal(f,Min);
			ByteStream.PutDecimal(f,Max);
			if(Valid)
			{
				ByteStream.PutByte(f,255);
				ByteStream.PutDecimal(f,Value);
			}
			else
			{
				ByteStream.PutByte(f,0);
			}
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			UTF8Encoding u8 = new UTF8Encoding();
			byte[] bytes;
			int len;

			// The version byte: 0 marks a record written without FixedLen and Justify, so those
			// fields keep their current values.
			int sv = ByteStream.GetByte(f);

			len = ByteStream.GetInt32(f);
			bytes = new byte[len];
			f.Read(bytes,0,len);
			OnEntry = u8.GetString(bytes,0,len);

			len = ByteStream.GetInt32(f);
			bytes = new byte[len];
			f.Read(bytes,0,len);
			OnExit = u8.GetString(bytes,0,len);

			len = ByteStream.GetInt32(f);
			bytes = new byte[len];
			f.Read(bytes,0,len);
			OnChange = u8.GetString(bytes,0,len);

			if(sv > 0)
			{
				FixedLen = ByteStream.GetInt16(f);
				Justify  = ByteStream.GetByte (f);
			}

			// Assigned through the property setters, so each value runs Design and the bounds
			// setters keep min <= max. Min is set before Max, so stored bounds of 5 and 10 read
			// back as 5 and 10.
			Style     = ByteStream.GetByte(f);
			Precision = ByteStream.GetByte(f);
			Min       = ByteStream.GetDecimal(f);
			Max       = ByteStream.GetDecimal(f);
			if(ByteStream.GetByte(f) == 0)
				Valid = false;
			else
			{
				Valid = true;
				Value = ByteStream.GetDecimal(f);
			}
		}

		/// <summary>
		/// Value is written only for a valid field; DataIn reads it back only when Valid ends up
		/// true.
		/// </summary>
		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			e.SetAttribute("Min",   MyConvert.ToString(Min));
			e.SetAttribute("Max",   MyConvert.ToString(Max));
			e.SetAttribute("Valid", MyConvert.ToString(Valid));
			if(Valid)
				e.SetAttribute("Value",
				MyConvert.ToString(Value));
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			// A missing attribute leaves the current value in place. If "Valid" is absent, the
			// current Valid decides whether "Value" is read.
			if(e.HasAttribute("Min"))
				Min   = MyConvert.ToDecimal(e.GetAttribute("Min"));
			if(e.HasAttribute("Max"))
				Max   = MyConvert.ToDecimal(e.GetAttribute("Max"));
			if(e.HasAttribute("Valid"))
				Valid = MyConvert.ToBoolean(e.GetAttribute("Valid"));
			if(Valid && e.HasAttribute("Value"))
				Value = MyConvert.ToDecimal(e.GetAttribute("Value"));
		}

		public override object PropGet(string n)
		{
			object r = null;
			// Names are trimmed and compared in upper case; any unknown name goes to the base
			// class.
			switch(n.Trim().ToUpper())
			{
				case "MIN":
					r = Min;
					break;
				case "MAX":
					r = Max;
					break;
				case "VALID":
					r = Valid;
					break;
				case "VALUE":
					r = Value;
					break;

				default:
					r = base.PropGet(n);
					break;
			}
			return r;
		}

		/// <summary>
		/// Accepts short, int, long, float, double or decimal for the numeric properties, and bool
		/// for VALID. Null counts as 0 or false, and any other type throws "type mismatch". Returns
		/// false when OnChange vetoes the change.
		/// </summary>
		public override bool PropSet(string n,object data)
		{
			bool r = false;
			string q = "Property \"" + n.Trim() + "\"";

			switch(n.Trim().ToUpper())
			{
				case "MIN":
					if(data == null) data = 0;
					if(data is short   || data is int || data is long
					|| data is float   || data is double
					|| data is decimal)
					{
						r = true;
						// Both bounds are saved because the Min setter can move Max. When the
						// field holds a value, reassigning Value through PropSet clamps it and
						// fires OnChange. If that is vetoed, the bounds are restored. Example: min
						// 0, max 100, value 5, set MIN 10; the value becomes 10 and OnChange runs.
						decimal temp_min = Min;
						decimal temp_max = Max;
						Min = MyConvert.ToDecimal(data);
						if(Min != temp_min && Valid)
						{
							r = PropSet("Value",Value);
							if(!r)
							{
								Min = temp_min;
								if(Max != temp_max)
									Max = temp_max;
							}
						}
					}
					else
						throw new Exception(q + " type mismatch");
					break;

				case "MAX":
					if(data == null) data = 0;
					if(data is short   || data is int || data is long
					|| data is float   || data is double
					|| data is decimal)
					{
						r = true;
						// Mirrors MIN. Min is restored only if the Max setter moved it.
						decimal temp_min = Min;
						decimal temp_max = Max;
						Max = MyConvert.ToDecimal(data);
						if(Max != temp_max && Valid)
						{
							r = PropSet("Value",Value);
							if(!r)
							{
								if(Min != temp_min)
									Min = temp_min;
								Max = temp_max;
							}
						}
					}
					else
						throw new Exception(q + " type mismatch");
					break;

				case "VALID":
					if(data == null) data = false;
					if(data is Boolean)
					{
						r = true;
						// The snapshot reads raw my_value rather than the clamped getter. A change
						// counts when validity flips or a valid value differs, and only then does
						// OnChange run and the form become dirty.
						bool temp_valid = Valid;
						decimal temp_value = 0.0M;
						if(Valid)
							temp_value = my_value;
						Valid = (bool)data;
						bool change_needed = false;
						if(Valid != temp_valid)
							change_needed = true;
						else
						if(Valid && Value != temp_value)
							change_needed = true;
						if(change_needed)
						{
							object result = Parent.Parent.DoScript(
								OnChange,
								"Change for data " + Name);
							bool skip_it = false;
							if(result is bool)
								if((bool)result)
									skip_it = true;
							if(skip_it)
							{
								// Veto path: restores the earlier validity and value and returns
								// false.
								Valid = temp_valid;
								if(Valid)
									Value = temp_value;
								r = false;
							}
							else
							{
								ResolveText();
								Parent.Parent.Dirty = true;
							}
						}
					}
					else
						throw new Exception(q + " type mismatch");
					break;

				case "VALUE":
					if(data == null) data = 0;
					if(data is short   || data is int || data is long
					|| data is float   || data is double
					|| data is decimal)
					{
						r = true;
						bool temp_valid = Valid;
						decimal temp_value = 0.0M;
						if(Valid)
							temp_value = my_value;
						// The setter clamps. With Max 100, setting 150 stores 100, and that
						// clamped value is compared with the snapshot.
						Value = MyConvert.ToDecimal(data);
						bool change_needed = false;
						if(Valid != temp_valid)
							change_needed = true;
						else
						if(Valid && Value != temp_value)
							change_needed = true;
						if(change_needed)
						{
							object result = Parent.Parent.DoScript(
								OnChange,
								"Change for data " + Name);
							bool skip_it = false;
							if(result is bool)
								if((bool)result)
									skip_it = true;
							if(skip_it)
							{
								Valid = temp_valid;
								if(Valid)
									Value = temp_value;
								r = false;
							}
							else
							{
								ResolveText();
								Parent.Parent.Dirty = true;
							}
						}
					}
					else
						throw new Exception(q + " type mismatch");
					break;

				default:
					r = base.PropSet(n,data);
					break;
			}

			return r;
		}

		public override void Import(object data)
		{
			base.Import(data);
			// The cast throws for any source that isn't an IFormsDataNumber. Style, precision and
			// bounds are copied before Valid and Value, so the value is clamped against the copied
			// range.
			IFormsDataNumber obj = (IFormsDataNumber)data;
			OnEntry  = String.Copy(obj.OnEntry);
			OnExit   = String.Copy(obj.OnExit);
			OnChange = String.Copy(obj.OnChange);
			FixedLen = obj.FixedLen;
			Justify  = obj.Justify;
			Style     = obj.Style;
			Precision = obj.Precision;
			Min       = obj.Min;
			Max       = obj.Max;
			Valid     = obj.Valid;
			if(Valid)
				Value = obj.Value;
		}

		public override void ToCanvas(Canvas c)
		{
			if(my_draw.Length > 0)
			{
				c.FontSize = font_size;
				if(FixedLen > 0)
					FixLenCanvas(FixedLen,c,my_draw,Justify);
				else
				{
					// Right justification moves x so the measured text ends at the right edge of
					// the area.
					int x = my_area.Left;
					int y = my_area.Top;
					if(Justify == 1)
						x += my_area.Width - c.Measure(my_draw).Width;
					c.CursorX = x;
					c.CursorY = y;
					c.PutText(my_draw);
				}
			}
		}

		public override void Show(int rx,int ry,Graphics gview,bool mark)
		{
			// Only in design mode for a marked field, and only fixed-length fields draw anything.
			if(Parent.Parent.Design)
			{
				if(mark)
				{
					if(FixedLen > 0)
						FixLenShow(FixedLen,rx,ry,gview);
				}
			}
		}

		public override void Paint(int rx,int ry,Graphics gview)
		{
			if(my_draw.Length > 0)
			{
				Color dc = Parent.Parent.ColorOfData;
				SolidBrush sb = new SolidBrush(dc);
				// Area is in 1440ths of an inch and font_size in points, scaled by rx and ry per
				// inch. With ry 96, a 12-point font is 16 px, and Area.Left 1440 maps to 96 px.
				float mag = (float)(font_size * ry) / 72;
				Font dn = new Font(font_name,mag,GraphicsUnit.Pixel);

				if(FixedLen > 0)
					FixLenPaint(FixedLen,rx,ry,gview,dn,sb,my_draw,
						Justify);
				else
				{
					int dx = Area.Left * rx / 1440;
					int dy = Area.Top  * ry / 1440;
					if(Justify == 1)
					{
						int ax = Area.Width  * rx / 1440;
						Size label = gview.MeasureString(
							my_draw,dn,0,
							StringFormat.GenericTypographic).ToSize();
						gview.DrawString(my_draw,dn,sb,
							(float)(dx + ax - label.Width),
							(float)dy);
					}
					else
					{
						gview.DrawString(my_draw,dn,sb,
							(float)dx,(float)dy);
					}
				}

				dn.Dispose();
				sb.Dispose();
			}
		}

		public override bool InputOn(int rx,int ry,Control parent,
		int cx,int cy)
		{
			bool r = false;

			// OnEntry runs first; a true result cancels editing, so no editor is created and true
			// is returned.
			object result = Parent.Parent.DoScript(
				OnEntry,"Entry for data " + Name);

			Parent.Parent.Clean();
			if(result is bool)
				if((bool)result)
					r = true;

			if(!r)
			{
				InputTag tag       = new InputTag();
				// The undo snapshot lets InputOff detect a change and revert it if vetoed.
				tag.UndoValid      = Valid;
				if(Valid)
					tag.UndoValue      = Value;
				tag.rx             = rx;
				tag.ry             = ry;

				// The box is moved 2 px up and left and grown 4 px in each dimension, so the text
				// sits where the drawn value was.
				int pad = 2;
				cx -= pad;
				cy -= pad;

				int ix = Area.Width  * rx / 1440;
				int iy = Area.Height * ry / 1440;
				ix  += pad * 2;
				iy  += pad * 2;

				TextBox input = new TextBox();
				input.Name     = "input";
				input.Tag      = tag;
				input.Location = new Point(cx,cy);
				input.Size     = new Size(ix,iy);
				input.AutoSize = false;
				if(Justify == 1)
					input.TextAlign = HorizontalAlignment.Right;
				input.Multiline = false;
				input.TabStop   = false;
				input.WordWrap  = false;

				InputSetup(input,
					font_name,font_size,my_edit,my_caret);
				// Hooked after InputSetup, so setting the initial text does not trigger
				// InputChange.
				input.TextChanged += new EventHandler(InputChange);

				InputShow(parent,input);
			}

			return r;
		}

		/// <summary>
		/// Returns true to keep the editor open, either because the input was rejected or because
		/// the change was vetoed. Cancel skips parsing but still closes the editor and runs OnExit.
		/// </summary>
		public override bool InputOff(Control input,bool cancel)
		{
			bool r = false;
			TextBox c = (TextBox)input;
			InputTag tag = (InputTag)c.Tag;

			if(!cancel)
			{
				// Set new value from the edit text.
				string e = c.Text;
				bool del = false;

				// del becomes true if the text holds any digit. Text with no digits, such as "" or
				// "-", clears the field instead of parsing.
				int el = e.Length;
				int xi;
				for(xi=0;xi<el;xi++)
				{
					char ch = e[xi];
					switch(ch)
					{
						case '0': break;
						case '1': break;
						case '2': break;
						case '3': break;
						case '4': break;
						case '5': break;
						case '6': break;
						case '7': break;
						case '8': break;
						case '9': break;
						default: continue;
					}
					del = true;
				}

				decimal f = 0.0M;
				if(del)
				{
					NumberFormatInfo form = my_form;
					bool bad = false;
					try
					{
						f = decimal.Parse(e,
							NumberStyles.Any,form);
					}
					catch { bad = true; }
					// Unparsable or out-of-range text shows the Min..Max range, formatted like the
					// display text (scaled by my_normal for percent), and keeps the editor open.
					if(bad || f < Min || f > Max)
					{
						decimal dummy = 0.0M;
						dummy = Min * my_normal;
						string smi = dummy.ToString(my_mask,form);
						dummy = Max * my_normal;
						string sma = dummy.ToString(my_mask,form);
						string emsg = Parent.Parent.GetString(
							"ErrHeading");
						string e1 = Parent.Parent.GetString(
							"ErrNumberFrom");
						string e2 = Parent.Parent.GetString(
							"ErrNumberTo");
						MyMessageBox.Show(
							Form.ActiveForm,
							e1 + " " + smi + " " + e2 + " " + sma,
							emsg,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							1.0f,
							Parent.Parent.GetElement());
						r = true;
					}
				}

				if(!r)
				{
					if(del)
						Value = f;
					else
						Valid = false;

					// Compared with the snapshot taken in InputOn. If OnChange vetoes, the old
					// state is restored and the editor stays open.
					bool change_needed = false;
					if(Valid != tag.UndoValid)
						change_needed = true;
					else
					if(Valid && Value != tag.UndoValue)
						change_needed = true;
					if(change_needed)
					{
						object result = Parent.Parent.DoScript(
							OnChange,
							"Change for data " + Name);
						bool skip_it = false;
						if(result is bool)
							if((bool)result)
								skip_it = true;
						if(skip_it)
						{
							r = true;
							Valid = tag.UndoValid;
							if(Valid)
								Value = tag.UndoValue;
						}
						else
						{
							ResolveText();
							Parent.Parent.Dirty = true;
						}
						Parent.Parent.Clean();
					}
				}
			}

			// Closing path: hide the box and dispose the font InputSetup created (LastFSize is
			// nonzero only after it has made one), then run OnExit.
			if(!r) // if not dismissed
			{
				InputHide(c);
				if(tag.LastFSize != 0)
					c.Font.Dispose();
				Parent.Parent.DoScript(
					OnExit,"Exit for data " + Name);
				Parent.Parent.Clean();
			}

			return r;
		}

		protected override void Design()
		{
			if(my_valid)
			{
				decimal nf = my_normal;
				string ns = my_mask;
				NumberFormatInfo form = my_form;
				// Passing -1 as the caret makes Process put the caret at the end of the text.
				string e_in = (Value * nf).ToString(ns,form);
				int c_in = -1;

				Process(e_in,c_in,Area.Width,Area.Height,font_name,
					ref font_size,ref my_draw,ref my_edit,ref my_caret);
			}
			else
			{
				my_draw = String.Empty;
				my_edit = String.Empty;
				my_caret = 0;
				// An empty field draws nothing and resets the size to the maximum.
				font_size = font_size_max;
			}
		}

		/// <summary>
		/// Filters e_in into e_out. It keeps a negative sign only as the first character and one
		/// decimal separator only when precision &gt; 0; a second separator, or any separator at
		/// precision &lt;= 0, ends the scan. It drops digits past the precision and skips all other
		/// characters. Example: precision 2 with '.' as separator turns "1x234.567" into "1234.56".
		/// It then sizes the font and returns true if the text cannot fit even at the minimum size.
		/// </summary>
		private bool Process(string e_in,int c_in,int xmax,int ymax,
		string fname,ref int fsize,ref string draw,ref string e_out,
		ref int c_out)
		{
			NumberFormatInfo form = my_form;
			char neg = '-';
			if(form.NegativeSign.Length > 0)
				neg = form.NegativeSign[0];
			char dec = '.';
			switch(my_style)
			{
				case 0:
					if(form.NumberDecimalSeparator.Length > 0)
						dec = form.NumberDecimalSeparator[0];
					break;
				case 1:
					if(form.CurrencyDecimalSeparator.Length > 0)
						dec = form.CurrencyDecimalSeparator[0];
					break;
				case 2:
					if(form.PercentDecimalSeparator.Length > 0)
						dec = form.PercentDecimalSeparator[0];
					break;
				case 3:
					if(form.NumberDecimalSeparator.Length > 0)
						dec = form.NumberDecimalSeparator[0];
					break;
			}
			bool dirty = false;

			e_out = String.Empty;
			c_out = -1;

			int e_in_len = e_in.Length;
			int i;
			for(i=0;i<e_in_len;i++)
			{
				bool append = false;
				char ch = e_in[i];

				// Check edit character and whether valid.
				if(ch == neg)
				{
					// A sign is kept only when nothing has been appended yet, so later signs are
					// dropped.
					if(e_out.Length == 0)
						append = true;
				}
				else
				if(ch == dec)
				{
					int j = e_out.IndexOf(dec);
					if(j != -1 || my_precision <= 0)
						break;
					append = true;
				}
				else
				{
					switch(ch)
					{
						case '0': break;
						case '1': break;
						case '2': break;
						case '3': break;
						case '4': break;
						case '5': break;
						case '6': break;
						case '7': break;
						case '8': break;
						case '9': break;
						default:
							continue;
					}
					int j = e_out.IndexOf(dec);
					if(j == -1)
					{
						append = true;
					}
					else
					{
						if((e_out.Length - j - 1) >= my_precision)
							continue;
						append = true;
					}
					if(append)
						dirty = true;
				}

				// Possibly remember editor caret position.
				if(append)
				{
					// The caret lands before the first kept character at or after the input caret.
					// For "12a3" with c_in 3, '3' is kept when e_out is "12", so c_out is 2.
					if(c_out == -1)
						if(c_in != -1)
							if(c_in <= i)  // Must not == i
								c_out = e_out.Length;
					e_out += ch;
				}
			}

			// Ensure end of text is caret default or last position.
			if(c_out == -1)
				c_out = e_out.Length;

			if(dirty)
			{
				decimal f = 0.0M;
				try
				{
					f = decimal.Parse(e_out,
						NumberStyles.Any,form);
				}
				catch { }
				// If parsing fails, f stays 0 and zero is drawn.
				draw = (f * my_normal).ToString(my_mask,form);
			}
			else
				draw = String.Empty;

			// Determine font_size. Very inefficient with MeasureString.
			bool bad = false;
			Bitmap bmap = new Bitmap(1,1);
			Graphics gview = Graphics.FromImage(bmap);

			// Starts at font_size_max and measures both texts at 96 dpi with a 5% margin,
			// converting pixels to twips by 1440/96 (30 px becomes 450). It shrinks one point at a
			// time until both texts fit xmax and ymax or font_size_min is reached.
			fsize = font_size_max;
			do
			{
				bad = false;
				float mag = (float)(fsize * 96) / 72;
				mag *= 1.05f; // add a 5% to support odd fonts
				Font font = new Font(fname,mag,
					GraphicsUnit.Pixel);

				SizeF temp1 = gview.MeasureString(
					e_out,font,0,
					StringFormat.GenericTypographic);
				Size input_size = temp1.ToSize();
				Size draw_size = gview.MeasureString(
					draw,font,0,
					StringFormat.GenericTypographic).ToSize();
				int ax = Math.Max(input_size.Width,draw_size.Width)
					* 1440 / 96;
				int ay = Math.Max(input_size.Height,draw_size.Height)
					* 1440 / 96;

				if(ax > xmax || ay > ymax)
					bad = true;

				font.Dispose();

				if(bad)
				{
					if(fsize == font_size_min)
						break;
					fsize -= 1;
				}
			}
			while(bad);

			gview.Dispose();
			bmap.Dispose();

			return bad;
		}

		private void InputSetup(TextBox i,
		string fname,int fsize,string edit,int caret)
		{
			InputTag tag = (InputTag)i.Tag;
			// A new font is built only when the size changes, and the old one is disposed unless
			// it is the box's initial font (LastFSize 0).
			if(tag.LastFSize != fsize)
			{
				Font old = (tag.LastFSize != 0) ? i.Font : null;
				tag.LastFSize = fsize;
				float mag = (float)(fsize * tag.ry) / 72;
				i.Font = new Font(fname,mag,GraphicsUnit.Pixel);
				if(old != null)
					old.Dispose();
			}
			// LastEdit and LastCaret record the accepted state. InputChange compares against them
			// to ignore this very Text assignment and restores them on overflow.
			tag.LastEdit = edit;
			tag.LastCaret = caret;
			i.Text = edit;
			i.Select(caret,0);
		}

		/// <summary>
		/// For each text field in the same parent whose FromNum matches Name, ignoring case, writes
		/// the value spelled out by the NumberToText helper for LangKey. Style 3 uses Real, and an
		/// empty string is written when no helper exists. An empty number clears the linked field's
		/// VALID.
		/// </summary>
		protected void ResolveText()
		{
			int n = Parent.List.Count;
			int i;
			for(i=0;i<n;i++)
			{
				IFormsData t = (IFormsData)Parent.List[i];
				if(t is IFormsDataText)
				{
					IFormsDataText x = (IFormsDataText)t;
					if(x.FromNum.Length > 0
					&& String.Compare(Name,x.FromNum,true) == 0)
					{
						if(Valid)
						{
							string temp_text = String.Empty;
							NumberToText helper =
								NumberToText.FromLangKey(Parent.Parent.LangKey);
							if(helper != null)
							{
								switch(Style)
								{
									case 0:
									default:
										temp_text = helper.Real(Value,Precision);		
										break;
									case 1:
										temp_text = helper.Dollar(Value,Precision);		
										break;
									case 2:
										temp_text = helper.Percent(Value,Precision);		
										break;
								}
							}
							x.PropSet("TEXT",temp_text);
						}
						else
						{
							x.PropSet("VALID",false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Per-editor state kept in TextBox.Tag: the undo snapshot for InputOff, the last font
		/// size, text and caret for InputSetup and InputChange, and the rx/ry scale.
		/// </summary>
		protected class InputTag
		{
			public bool UndoValid;
			public decimal UndoValue;
			public int LastFSize;
			public string LastEdit;
			public int LastCaret;
			public int rx;
			public int ry;

			public InputTag() {
				UndoValid = false;
				UndoValue = 0.0M;
				LastFSize = 0;
				LastEdit = String.Empty;
				LastCaret = 0;
				rx = 0;
				ry = 0;
				}
		}

		private void InputChange(object sender,EventArgs e)
		{
			TextBox i = (TextBox)sender;
			InputTag tag = (InputTag)i.Tag;

			// Skips text equal to LastEdit, which covers the assignment made inside InputSetup and
			// prevents endless re-entry.
			if(tag.LastEdit != i.Text)
			{
				string e_in = i.Text;
				int c_in = i.SelectionStart;
				string fname = font_name;
				int fsize = font_size_max;
				string draw = String.Empty;
				string e_out = String.Empty;
				int c_out = 0;

				// When the text can't fit even at the minimum font, the previous accepted text,
				// caret and size are put back. Otherwise the filtered text, caret and size are
				// installed.
				if(Process(e_in,c_in,Area.Width,Area.Height,fname,
				ref fsize,ref draw,ref e_out,ref c_out))
				{
					InputSetup(i,fname,tag.LastFSize,
						tag.LastEdit,tag.LastCaret);
				}
				else
				{
					InputSetup(i,fname,fsize,e_out,c_out);
				}
			}
		}
	}
}
