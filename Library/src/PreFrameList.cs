/*
 * Two page elements built on PreFrame: a drop-down list whose choices are the lines formed from
 * its text, and a hyperlink that opens Link and may trigger a host action. Each writes its own
 * attributes after the base's, behind a version byte, and reads them back in the same order;
 * Import copies them from another element of the same type. On entering a frame each loads its
 * state from a host variable through Parent.Parent.GetObject, and on leaving it writes the state
 * back through SetObject. Design reforms the text lines, after host substitution, whenever the
 * text or a font setting changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Text;

namespace Library
{
	/// <summary>
	/// Input-only element: my_value is the chosen index into my_line, with -1 for none, and
	/// my_input holds the ComboBox only between InputOn and InputOff.
	/// </summary>
	public class PreFrameList : PreFrame
	{
		//runtime attributes
		public  string	Name;
		public	string	Variable;
		/// <summary>
		/// Decides what DoExit writes to Variable: with 0 the index itself (-1 for none), otherwise
		/// the chosen line's text (empty for none).
		/// </summary>
		public	int		Storage;
		public	Color	TheColor;
		protected string		my_text;
		protected ArrayList		my_line;
		protected string		my_fname;
		/// <summary>
		/// Passed through Font_Size with the parent's height; FileOut stores it in a single byte,
		/// so only 0–255 survive a save and load.
		/// </summary>
		protected int			my_fsize;
		protected bool			my_bold;
		protected bool			my_under;
		protected bool			my_italic;
		protected int			my_value;
		protected Control		my_input;

		// constructor
		public PreFrameList ()
		{
			Name		= String.Empty;
			Variable	= String.Empty;
			Storage		= 0;	//0=numeric, 1=alpha
			TheColor	= Color.Black;
			my_text		= String.Empty;
			my_line		= new ArrayList ();
			my_fname	= "Microsoft Sans Serif";
			my_fsize	= 10;
			my_bold		= false;
			my_under	= false;
			my_italic	= false;
			// -1 means no line chosen: Validate rejects it and Paint draws no text.
			my_value	= -1;
			my_input	= null;
		}

		// return external identity of this PreFrame
		public override string Type
		{
			get
			{
				return "List";
			}
		}
		/// <summary>
		/// Written as the first byte after the base fields; FileIn throws when the stored byte is
		/// higher than this.
		/// </summary>
		public int Version
		{
			get
			{
				return 0;
			}
		}

		// return mode
		// 0 = display only
		// 1 = button only
		// 2 = input only
		// 3 = input and button
		public override int Mode
		{
			get
			{
				return 2;
			}
		}

		public string Text
		{
			get
			{
				return my_text;
			}
			set
			{
				my_text = value;
				// Every text or font setter reruns Design, so FileIn and Import, which set several
				// of these in turn, rebuild my_line once for each.
				Design ();
			}
		}
		public string FontName
		{
			get
			{
				return my_fname;
			}
			set
			{
				my_fname = value;
				Design ();
			}
		}
		public int FontSize
		{
			get
			{
				return my_fsize;
			}
			set
			{
				my_fsize = value;
				Design ();
			}
		}
		public bool IsBold
		{
			get
			{
				return my_bold;
			}
			set
			{
				my_bold = value;
				Design ();
			}
		}
		public bool IsUnder
		{
			get
			{
				return my_under;
			}
			set
			{
				my_under = value;
				Design ();
			}
		}
		public bool IsItalic
		{
			get
			{
				return my_italic;
			}
			set
			{
				my_italic = value;
				Design ();
			}
		}

		// put main attributes to file
		public override void FileOut (FileStream f)
		{
			UTF8Encoding	enc = new UTF8Encoding ();
			byte[]			encoded;
			int				len;
			// The base's fields come first; FileIn reads the same fields in the same order, so the
			// two methods must change together.
			base.FileOut (f);
			ByteStream.PutByte (f, (byte)Version);
			// Strings are written as a 16-bit count of UTF-8 bytes, not characters, followed by
			// the bytes: "Größe" gives a count of 7.
			encoded = enc.GetBytes (Name);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			encoded = enc.GetBytes (Variable);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			ByteStream.PutByte (f, (byte)Storage);
			encoded = enc.GetBytes (Text);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			// The full ARGB value is kept, but Paint rebuilds the color from R, G and B only, so
			// alpha has no effect on drawing.
			ByteStream.PutInt32 (f, TheColor.ToArgb ());
			encoded = enc.GetBytes (FontName);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			ByteStream.PutByte (f, (byte)FontSize);
			// Flags are written as 0xFF or 0x00; FileIn treats any nonzero byte as true.
			if (IsBold)
				ByteStream.PutByte (f, (byte)0xFF);
			else
				ByteStream.PutByte (f, (byte)0x00);
			if (IsUnder)
				ByteStream.PutByte (f, (byte)0xFF);
			else
				ByteStream.PutByte (f, (byte)0x00);
			if (IsItalic)
				ByteStream.PutByte (f, (byte)0xFF);
			else
				ByteStream.PutByte (f, (byte)0x00);
		}

		// get main attributes from file
		public override void FileIn (FileStream f)
		{
			UTF8Encoding	enc = new UTF8Encoding ();
			byte[]			encoded;
			int				len;
			base.FileIn (f);
			int v = ByteStream.GetByte (f);
			// Files written with an older or equal version byte are read; a higher one stops the
			// load before any field is changed.
			if (v > Version)
				throw new Exception ("Library.PreFrameList.FileIn - Updated version required");
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Name = enc.GetString(encoded, 0, len);
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Variable = enc.GetString (encoded, 0, len);
			// Any byte above 1 reads as 1: a stored 7 becomes text storage.
			Storage = Math.Min (1, Math.Max (0, (int)ByteStream.GetByte (f)));
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			// Set through the property, so Design runs and my_line matches the loaded text.
			Text = enc.GetString (encoded, 0, len);
			TheColor = Color.FromArgb (ByteStream.GetInt32 (f));
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			FontName = enc.GetString (encoded, 0, len);
			FontSize = ByteStream.GetByte (f);
			if (ByteStream.GetByte (f) == 0x00)
				IsBold = false;
			else
				IsBold = true;
			if (ByteStream.GetByte (f) == 0x00)
				IsUnder = false;
			else
				IsUnder = true;
			if (ByteStream.GetByte (f) == 0x00)
				IsItalic = false;
			else
				IsItalic = true;
		}

		// copy attributes from another PreFrame (type as object)
		public override void Import (object data)
		{
			base.Import (data);
			// The cast throws when data is not a PreFrameList; the base's attributes are copied
			// first.
			PreFrameList input = (PreFrameList)data;
			Name		= String.Copy (input.Name);
			Variable	= String.Copy (input.Variable);
			Storage		= input.Storage;
			Text		= String.Copy (input.Text);
			TheColor	= input.TheColor;
			FontName	= String.Copy (input.FontName);
			FontSize	= input.FontSize;
			IsBold		= input.IsBold;
			IsUnder		= input.IsUnder;
			IsItalic	= input.IsItalic;
		}

		// on entering frame
		// mode 0,1,2&3
		public override void DoEnter ()
		{
			// Design runs first so the variable's value is matched against the current lines.
			Design ();
			//set input from variable
			if (Variable.Length > 0 && Parent.Parent.GetObject != null)
			{
				object result = Parent.Parent.GetObject (Variable);
				if (result != null)
				{
					int value = -1;
					// The numeric value is taken as an index and must fall in 0..Count-1: with 3
					// lines, 5 becomes -1.
					if (Storage == 0)
					{
						value = MyConvert.ToInt32 (result);
						if (value < 0)
							value = -1;
						if (value > my_line.Count - 1)
							value = -1;
					}
					else
					{
						// Text storage looks for the first line equal to the value, ignoring case;
						// no match leaves -1.
						string match = MyConvert.ToString (result);
						for (int i = 0, n = my_line.Count; i < n; i++)
							if (string.Compare (((LineItem)my_line[i]).the_text, match, true) == 0)
							{
								value = i;
								break;
							}
					}
					// Reached only when the variable gave a non-null result; otherwise the
					// previous selection stays.
					my_value = value;
				}
			}
		}

		// on exiting frame
		// mode 0,1,2&3
		public override void DoExit ()
		{
			if (Variable.Length > 0 && Parent.Parent.SetObject != null)
			{
				// With numeric storage -1 is written as it is, so an unset list reads back as
				// unset.
				if (Storage == 0)
					Parent.Parent.SetObject (Variable, my_value);
				else
				{
					// An empty string stands for no choice and reads back as -1 in DoEnter,
					// provided no line's text is empty.
					string write = string.Empty;
					if (my_value != -1)
						write = ((LineItem)my_line[my_value]).the_text;
					Parent.Parent.SetObject (Variable, write);
				}
			}
		}

		// input methods
		// mode 0,1,2&3
		// 0 = input on
		// 1 = focus is on default control inside controller
		// 2 = focus on default control outside controller
		public override bool InputOn (int mx, int my, Control parent, Point p_pos, Size p_size)
		{
			if (my_input != null)
				throw new Exception ("PreFrameList.InputOn () - input already on");
			//find area
			int x		= my_area.X		* p_size.Width	/ 1000;
			int y		= my_area.Y		* p_size.Height	/ 1000;
			int width	= my_area.Width	* p_size.Width	/ 1000;
			int height	= my_area.Height* p_size.Height	/ 1000;
			//find font
			float fsize	= Font_Size (p_size.Height, my_fsize);
			// A line is 1.2 times the font size; the box is at most one line tall, and the area's
			// height caps it further.
			int lheight = (int)(fsize * 1.2f);
			int scroll	= SystemInformation.VerticalScrollBarWidth;

			//adjust control and size
			Rectangle	Bounds	= new Rectangle (p_pos.X + x, p_pos.Y + y, width + scroll, Math.Min (height, lheight));
			int border = 2;
			Bounds.Inflate (border, border);
			ComboBox c = new ComboBox ();
			c.Name = "input";
			c.Location = new Point (Bounds.X, Bounds.Y);
			c.Size = new Size (Bounds.Width, Bounds.Height);
			// DropDownList forbids typing, so the selection is always one of the lines or none.
			c.DropDownStyle = ComboBoxStyle.DropDownList;
			c.TabStop = false;
			c.ForeColor = this.TheColor;

			c.Font = Make_Font (my_fname, fsize, Font_Style (my_bold, my_under, my_italic));
			for (int i = 0, n = my_line.Count; i < n; i++)
				c.Items.Add (((LineItem)my_line[i]).the_text);
			// -1 shows an empty box, matching the no-choice state.
			c.SelectedIndex = my_value;

			parent.Controls.Add (c);
			c.BringToFront ();
			c.Show ();
			c.Focus ();
			my_input = c;
			return false;
		}

		public override bool InputOff (bool cancel)
		{
			if (my_input != null)
			{
				// A cancelled input keeps the value held before InputOn.
				ComboBox input = (ComboBox)my_input;
				//inputoff
				if (!cancel)
					my_value = input.SelectedIndex;

				input.Parent.Focus ();
				input.Hide ();
				input.Parent.Controls.Remove (input);
				// The Font made in InputOn is taken before the box is disposed so it can be
				// disposed as well.
				Font font = input.Font;
				input.Dispose ();
				font.Dispose ();

				// Clearing this lets the next InputOn run instead of throwing.
				my_input	= null;
			}
			return false;
		}

		// validate data immediately before leaving
		// mode 0,1,2&3
		// return true if invalid
		public override bool Validate ()
		{
			bool result = false;
			// A list with nothing chosen is invalid even when it has no lines.
			if (my_value == -1)
			{
				string name = Name;
				string heading = Parent.Parent.GetString ("ErrHeading");
				string message = Parent.Parent.GetString ("ErrInputList");
				// The host's message template names the field through "$Name": a Name of "Colour"
				// fills it in.
				message = message.Replace ("$Name", name);
				MyMessageBox.Show (
					Form.ActiveForm,
					message,
					heading,
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning,
					1.0f,
					Parent.Parent.GetElement ());
				// true reports the input as invalid after the warning has been shown.
				result = true;
			}
			return result;
		}

		// paint
		// mode 0,1,2&3
		// return true to clear freeze and start to fire
		public override bool Paint (Graphics g, Size p_size, int step)
		{
			bool result = true;
			//find area
			int x		= my_area.X		* p_size.Width	/ 1000;
			int y		= my_area.Y		* p_size.Height	/ 1000;
			int width	= my_area.Width	* p_size.Width	/ 1000;
			int height	= my_area.Height* p_size.Height	/ 1000;
			//find font
			float fsize	= Font_Size (p_size.Height, my_fsize);
			int lheight = (int)(fsize * 1.2f);

			//adjust size for display
			Rectangle	Bounds	= new Rectangle (x, y, width, Math.Min (height, lheight));
			int border = 2;
			Bounds.Inflate (border, border);

			// fill field
			Draw_Input (g, Bounds);

			// draw item if initialised
			if (my_line.Count > 0 && my_value != -1)
			{
				// Both the font and the brush are made for this paint only and disposed before
				// returning.
				Font font = Make_Font (my_fname, fsize, Font_Style (my_bold, my_under, my_italic));
				// Alpha is dropped, so the text is drawn fully opaque.
				Color pencolor = Color.FromArgb (TheColor.R, TheColor.G, TheColor.B);
				SolidBrush pen = new SolidBrush (pencolor);
				Draw_Text (g, font, pen, ((LineItem)my_line[my_value]).the_text, x, y);
				pen.Dispose ();
				font.Dispose ();
			}
			return result;
		}

		// Design line item and assign to rectangle
		protected override void Design ()
		{
			// Substitution works on a copy, so my_text and what FileOut writes keep the
			// unsubstituted text.
			string passtext = my_text;
			if (Parent.Parent.Substitute != null)
				passtext = Parent.Parent.Substitute (passtext);
			// Only my_line is updated here; my_value keeps its index even if the new lines are
			// fewer.
			my_line = Text_Form (passtext, false, true, 0, my_fname, my_fsize, my_bold, my_under, my_italic);
		}
	}

	/// <summary>
	/// Button-only element: draws the first formed line, blue until visited and purple afterwards,
	/// and when that text is clicked it marks the link visited, opens Link and may send an action
	/// to the host.
	/// </summary>
	public class PreFrameLink : PreFrame
	{
		// runtime attributes
		public  string	Name;
		public	string	Variable;
		public	string	Link;
		/// <summary>
		/// Runtime state only: it is not written by FileOut, but is loaded from and saved to
		/// Variable as a boolean.
		/// </summary>
		public	bool	Visit;
		/// <summary>
		/// 1 sends "Next" and 2 sends "Stop" to the host after a click; any other value sends
		/// nothing.
		/// </summary>
		public	int		Action;
		protected string	my_text;
		protected ArrayList	my_line;
		protected string	my_fname;
		protected int		my_fsize;

		// file version history
		//                  1     action byte added

		//constructor
		public PreFrameLink ()
		{
			Name		= String.Empty;
			Variable	= String.Empty;
			Link		= String.Empty;
			Visit		= false;
			Action		= 0;
			my_text		= String.Empty;
			my_line		= new ArrayList ();
			my_fname	= "Microsoft Sans Serif";
			my_fsize	= 12;
		}

		// return external identity of this PreFrame
		public override string Type
		{
			get
			{
				return "Hyperlink";
			}
		}
		/// <summary>
		/// Version 1 added the Action byte after Link; version 0 files have no such byte.
		/// </summary>
		public int Version
		{
			get
			{
				return 1;
			}
		}
		// return mode
		// 0 = display only
		// 1 = button only
		// 2 = input only
		// 3 = input and button
		public override int Mode
		{
			get
			{
				return 1;
			}
		}

		public string Text
		{
			get
			{
				return my_text;
			}
			set
			{
				my_text = value;
				Design ();
			}
		}
		public string FontName
		{
			get
			{
				return my_fname;
			}
			set
			{
				my_fname = value;
				Design ();
			}
		}
		public int FontSize
		{
			get
			{
				return my_fsize;
			}
			set
			{
				my_fsize = value;
				Design ();
			}
		}

		// put main attributes to file
		public override void FileOut (FileStream f)
		{
			UTF8Encoding	enc = new UTF8Encoding ();
			byte[]			encoded;
			int				len;
			base.FileOut (f);
			ByteStream.PutByte (f, (byte)Version);
			encoded = enc.GetBytes (this.Name);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			encoded = enc.GetBytes (this.Variable);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			encoded = enc.GetBytes (this.Text);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			encoded = enc.GetBytes (this.Link);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			ByteStream.PutByte (f, (byte)this.Action);
			encoded = enc.GetBytes (this.FontName);
			len = encoded.Length;
			ByteStream.PutInt16 (f, (short)len);
			f.Write (encoded, 0, len);
			ByteStream.PutByte (f, (byte)this.FontSize);
		}

		// get main attributes from file
		public override void FileIn (FileStream f)
		{
			UTF8Encoding	enc = new UTF8Encoding ();
			byte[]			encoded;
			int				len;
			base.FileIn (f);
			// v is kept because the Action byte is read only when v is above 0; for a version 0
			// file Action keeps its current value, 0 on a new instance.
			int v = ByteStream.GetByte (f);
			if (v > Version)
				throw new Exception ("Library.PreFrameLink.FileIn - Updated version required");
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Name = enc.GetString(encoded, 0, len);
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Variable = enc.GetString (encoded, 0, len);
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Text = enc.GetString (encoded, 0, len);
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			Link = enc.GetString (encoded, 0, len);
			if (v > 0)
				Action = (int)ByteStream.GetByte (f);
			len = ByteStream.GetInt16 (f);
			encoded = new byte[len];
			f.Read (encoded, 0, len);
			FontName = enc.GetString (encoded, 0, len);
			FontSize = (int)ByteStream.GetByte (f);
		}

		// copy attributes from another PreFrame (type as object)
		public override void Import (object data)
		{
			base.Import (data);
			PreFrameLink input = (PreFrameLink)data;
			Name		= String.Copy (input.Name);
			Variable	= String.Copy (input.Variable);
			Text		= String.Copy (input.Text);
			Link		= String.Copy (input.Link);
			Action		= input.Action;
			FontName	= String.Copy (input.FontName);
			FontSize	= input.FontSize;
		}

		// on entering frame
		// mode 0,1,2&3
		public override void DoEnter ()
		{
			Design ();
			//set input from variable
			if (Variable.Length > 0 && Parent.Parent.GetObject != null)
			{
				// A null result leaves Visit unchanged.
				object result = Parent.Parent.GetObject (Variable);
				if (result != null)
					Visit = MyConvert.ToBoolean (result);
			}
		}

		// on exiting frame
		// mode 0,1,2&3
		public override void DoExit ()
		{
			if (Variable.Length > 0 && Parent.Parent.SetObject != null)
				Parent.Parent.SetObject (Variable, Visit);
		}

		// hotspot detector
		// mode 0,1,2&3
		public override bool HotSpot (int mx, int my, Size p_size)
		{
			bool result = false;
			if (my_line.Count > 0)
			{
				//find area
				int x = my_area.X * p_size.Width	/ 1000;
				int y = my_area.Y * p_size.Height	/ 1000;
				int w = my_area.Width * p_size.Width	/ 1000;
				int h = my_area.Height * p_size.Height/ 1000;
				//find font
				float			fsize = Font_Size (p_size.Height, my_fsize);
				int				lheight = (int)(fsize * 1.2f);
				int				line = (my - y) / lheight;
				if (line == 0)
				{
					//measure text
					Font font = Make_Font (my_fname, fsize, FontStyle.Regular);
					// The text is measured on a 1×1 bitmap's Graphics with the regular style that
					// Paint uses, so the hit width matches the drawn text.
					Bitmap bm = new Bitmap (1, 1);
					Graphics g = Graphics.FromImage (bm);
					int rx = mx - x;
					if (rx < Measure (g, font, ((LineItem)my_line[line]).the_text).Width)
						result = true;
					g.Dispose ();
					bm.Dispose ();
					font.Dispose ();
				}
			}
			return result;
		}

		// mouse button down
		// mode 0,1,2&3
		// return true to suspend further processing
		public override bool MouseDown (int mx, int my, Control parent, Point p_pos, Size p_size)
		{
			bool result = false;
			if (my_line.Count > 0)
			{
				//find area
				int x = my_area.X * p_size.Width		/ 1000;
				int y = my_area.Y * p_size.Height		/ 1000;
				int w = my_area.Width * p_size.Width	/ 1000;
				int h = my_area.Height * p_size.Height	/ 1000;
				//find font
				float		fsize	= Font_Size (p_size.Height, my_fsize);
				int			lheight	= (int)(fsize * 1.2f);
				int			line	= (my - y) / lheight;

				// The same test as HotSpot; a hit then acts rather than just reporting.
				if (line == 0)
				{
					//measure text
					Font font = Make_Font (my_fname, fsize, FontStyle.Regular);
					Bitmap bm = new Bitmap (1, 1);
					Graphics g = Graphics.FromImage (bm);
					int rx = mx - x;
					if (rx < Measure (g, font, ((LineItem)my_line[line]).the_text).Width)
					{
						// Set first, so the next Paint draws purple and DoExit saves true even
						// when Link is empty.
						Visit = true;
						if (Link.Length > 0)
							System.Diagnostics.Process.Start (Link);
						// The action runs after the link is started.
						switch (Action)
						{
							case 1 :
								Parent.Parent.DoAction ("Next");
								break;
							case 2 :
								Parent.Parent.DoAction ("Stop");
								break;
						}
						result = true;
					}
					g.Dispose ();
					bm.Dispose ();
					font.Dispose ();
				}
			}
			return result;
		}

		// paint
		// mode 0,1,2&3
		// return true to clear freeze and start to fire
		public override bool Paint (Graphics g, Size p_size, int step)
		{
			bool result = true;
			if (my_line.Count > 0)
			{
				//find area
				int x = my_area.X * p_size.Width	/ 1000;
				int y = my_area.Y * p_size.Height	/ 1000;
				int w = my_area.Width * p_size.Width	/ 1000;
				int h = my_area.Height * p_size.Height	/ 1000;
				//find font
				float		fsize	= Font_Size (p_size.Height, my_fsize);
				Font		font	= Make_Font (my_fname, fsize, FontStyle.Regular);
				Color		color;
				// Visited links are drawn purple and others blue; the text always uses the regular
				// style.
				if (Visit)
					color = Color.Purple;
				else
					color = Color.Blue;
				SolidBrush	pen		= new SolidBrush (color);
				Draw_Text (g, font, pen, ((LineItem)my_line[0]).the_text, x, y);
				pen.Dispose ();
				font.Dispose ();
			}
			return result;
		}

		// Design line item and assign to rectangle
		protected override void Design ()
		{
			string passtext = my_text;
			if (Parent.Parent.Substitute != null)
				passtext = Parent.Parent.Substitute (passtext);
			// The link formats its text without bold, underline or italic, whatever the source
			// text asks.
			my_line = Text_Form (passtext, false, false, 0, my_fname, my_fsize, false, false, false);
		}
	}
}
