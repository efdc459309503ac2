/*
 * Draws multi-line text inside the frame's area with alignment, an optional shadow, and fade, zoom
 * or letter-by-letter animations. The text and font settings live in protected fields, and each
 * property setter re-runs Design. Design passes the text through Parent.Parent.Substitute when
 * that is set, then through Text_Form, and stores the resulting lines in my_line, which Paint
 * reads. FileOut and FileIn write and read a length-prefixed UTF-8 text and font name followed by
 * the style bytes; Import copies from another text frame.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections;

namespace Library
{
	public class PreFrameText : PreFrame
	{
		//	Text
		public Color TheColor;

		public int Align;		//	0 - Left
								//	1 - Center
								//	2 - Right

		public bool Shadow;

		public int Animate;		//	0 - No Animate
								//	1 - Type on
								//	2 - Expand from the Center
								//	3 - Grow from the Center
								//	4 - Type on each letter

		public int Opacity;		//	0 ~ 255

		//	Font Stuff
		protected string my_text;
		/// <summary>
		/// Holds the laid-out lines built by Design. Paint draws nothing while the list is empty.
		/// </summary>
		protected ArrayList my_line;			//	Type LineItem

		protected string my_fname;
		protected int my_fsize;
		protected bool my_bold;
		protected bool my_under;
		protected bool my_italic;
		protected int my_indent;

		/// <summary>
		/// Fields are assigned directly here rather than through the properties, so Design does not
		/// run and my_line stays empty until a setter, FileIn, Import or DoEnter runs it.
		/// </summary>
		public PreFrameText()
		{
			TheColor = Color.Black;

			Align = 0;

			Shadow = false;

			Animate = 0;

			Opacity = 255;

			//	Font Stuff
			my_text = string.Empty;
			my_line = new ArrayList();

			my_fname = "Microsoft Sans Serif";
			my_fsize = 10;
			my_bold = false;
			my_under = false;
			my_italic = false;

			my_indent = 0;
		}

		//	Public Override Ones
		public override string Type
		{
			get
			{
				return "Text";
			}
		}

		public int Version
		{
			get
			{
				//	If changed, make sure you apply ConvertPresent's
				return 1;
			}
		}

		//	Text
		public string Text
		{
			get
			{
				return my_text;
			}
			// Every setter re-runs Design. Design reads Parent.Parent, so these setters need the
			// frame attached to its parents.
			set
			{
				my_text = value;
				Design();
			}
		}

		//	Font Name
		public string FontName
		{
			get
			{
				return my_fname;
			}
			set
			{
				my_fname = value;
				Design();
			}
		}

		//	Font Size
		public int FontSize
		{
			get
			{
				return my_fsize;
			}
			set
			{
				my_fsize = value;
				Design();
			}
		}

		//	Is Bold
		public bool IsBold
		{
			get
			{
				return my_bold;
			}
			set
			{
				my_bold = value;
				Design();
			}
		}

		//	Is Under
		public bool IsUnder
		{
			get
			{
				return my_under;
			}
			set
			{
				my_under = value;
				Design();
			}
		}

		//	Is Italic
		public bool IsItalic
		{
			get
			{
				return my_italic;
			}
			set
			{
				my_italic = value;
				Design();
			}
		}

		//	Indent
		public int Indent
		{
			get
			{
				return my_indent;
			}
			set
			{
				my_indent = value;
				Design();
			}
		}

		public override void FileOut(FileStream f)
		{
			base.FileOut(f);

			UTF8Encoding my_utf8 = new UTF8Encoding();

			//	Version
			ByteStream.PutByte(f, (byte)Version);

			//	Text = string.Empty;
			byte[] data = my_utf8.GetBytes(Text);
			int my_count = data.Length;
			// Strings are written as a 16-bit byte count followed by the UTF-8 bytes, and the same
			// layout is used for the font name.
			ByteStream.PutInt16(f, (Int16)my_count);
			f.Write(data, 0, my_count);

			//	TheColor
			ByteStream.PutInt32(f, TheColor.ToArgb());

			//	my_fname;
			data = my_utf8.GetBytes(FontName);
			my_count = data.Length;
			ByteStream.PutInt16(f, (Int16)my_count);
			f.Write(data, 0, my_count);

			//	my_fsize;
			ByteStream.PutByte(f, (byte)FontSize);

			//	my_bold;
			if (IsBold) {
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	my_under;
			if (IsUnder) {
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	my_italic;
			if (IsItalic) {
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	my_indent;
			ByteStream.PutByte(f, (byte)Indent);

			//	Align
			ByteStream.PutByte(f, (byte)Align);

			//	Shadow
			if (Shadow) {
				ByteStream.PutByte(f, (byte)255);
			} else {
				ByteStream.PutByte(f, (byte)0);
			}

			//	Animate
			ByteStream.PutByte(f, (byte)Animate);

			//	Opacity
			ByteStream.PutInt16(f, (short)Opacity);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			UTF8Encoding my_utf8 = new UTF8Encoding();

			//	Version
			int T = ByteStream.GetByte(f);
			if (T > Version) {
				throw new Exception("Library.PreFrameText.FileIn - Updated version required");
			}

			//	Text = string.Empty;
			byte[] data;
			// Reads back the count written by FileOut and then exactly that many bytes.
			int my_count = ByteStream.GetInt16(f);
			data = new byte[my_count];
			f.Read(data, 0, my_count);
			// Going through the setters here runs Design once per field, so Parent must already be
			// set before FileIn.
			Text = my_utf8.GetString(data, 0, my_count);

			//	TheColor
			TheColor = Color.FromArgb(ByteStream.GetInt32(f));

			//	my_fname;
			my_count = ByteStream.GetInt16(f);
			data = new byte[my_count];
			f.Read(data, 0, my_count);
			FontName = my_utf8.GetString(data, 0, my_count);

			//	my_fsize;
			FontSize = ByteStream.GetByte(f);

			//	my_bold;
			if (ByteStream.GetByte(f) == 0) {
				IsBold = false;

			} else {
				IsBold = true;

			}

			//	my_under;
			if (ByteStream.GetByte(f) == 0) {
				IsUnder = false;

			} else {
				IsUnder = true;

			}

			//	my_italic;
			if (ByteStream.GetByte(f) == 0) {
				IsItalic = false;

			} else {
				IsItalic = true;

			}

			//	my_indent;
			Indent = ByteStream.GetByte(f);

			//	Align
			Align = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Shadow
			if (ByteStream.GetByte(f) == 0) {
				Shadow = false;

			} else {
				Shadow = true;

			}

			//	Animate
			Animate = Math.Min(4, Math.Max(0, (int)ByteStream.GetByte(f)));

			//	Opacity
			if (T > 0) {
				// Version 0 data has no opacity, so Opacity keeps 255. Otherwise the value wraps
				// through % 256.
				Opacity = ByteStream.GetInt16(f) % 256;
			}
		}

		//	Public New Ones
		public override void Import(object data)
		{
			base.Import(data);

			// The cast throws InvalidCastException when data is not a PreFrameText.
			PreFrameText D = (PreFrameText)data;

			Text = string.Copy(D.Text);

			TheColor = D.TheColor;

			FontName = string.Copy(D.FontName);
			FontSize = D.FontSize;
			IsBold = D.IsBold;
			IsUnder = D.IsUnder;
			IsItalic = D.IsItalic;

			Indent = D.Indent;

			Align = D.Align;

			Shadow = D.Shadow;

			Animate = D.Animate;

			Opacity = D.Opacity;
		}

		//	PreShow
		public override void DoEnter()
		{
			// Rebuilds the lines on entry, so a substitution result that has changed since the
			// last layout is picked up.
			Design();
		}

		/// <summary>
		/// Returns false while any animation step is unfinished, including letter-by-letter typing,
		/// and true otherwise.
		/// </summary>
		public override bool Paint(Graphics g, Size p_size, int step)
		{
			bool F = true;

			int my_lnum = my_line.Count;

			if (my_lnum > 0) {
				int x = my_area.X * p_size.Width / 1000;
				int y = my_area.Y * p_size.Height / 1000;
				int w = my_area.Width * p_size.Width / 1000;
				int h = my_area.Height * p_size.Height / 1000;

				float fsize = Font_Size(p_size.Height, my_fsize); ;

				int Opa = Opacity;

				if (step > 0) {
					switch (Animate) {
						case 1:
							if (step < 8) {
								Opa = Opacity * step / 8;

								F = false;
							}
							break;

						// Cases 2 and 3 run over steps 1 to 7 and shrink the box and font by Z
						// while also fading. Z rises from 0.25 to 0.95 for case 2 and falls from
						// 5.0 to 1.05 for case 3. G sets how much of the vertical change goes
						// above the text.
						case 2:
						case 3:
							if (step < 8) {
								float[] G = new float[]{
									0.66F, 0.50F, 0.42F, 0.38F, 0.36F, 0.38F, 0.42F,
								};
								float[] Z;
								if (Animate == 2) {
									Z = new float[]{
										0.25F, 0.45F, 0.65F, 0.75F, 0.85F, 0.90F, 0.95F
									};
								} else {
									Z = new float[]{
										5.0F, 3.0F, 2.0F, 1.5F, 1.2F, 1.1F, 1.05F
									};
								}

								// For w = 400 at step 1 of case 2, dx = 300, so x moves 150 right,
								// w becomes 100, and the font is drawn at a quarter of its size.
								int dx = (int)(w * (1F - Z[step - 1]));
								int dy = (int)(h * (1F - Z[step - 1]));

								x += (int)(dx * 0.5F);
								y += (int)(dy * G[step - 1]);
								w -= dx;
								h -= dy;

								fsize *= Z[step - 1];

								Opa = Opacity * step / 8;

								F = false;
							}
							break;
					}
				}

				//	Values
				int my_lh = (int)(fsize * 1.2F);

				// The shadow offset is 3% of the font size, and the line height above is 1.2 times
				// the font size.
				int my_delta = (int)(fsize * 0.03F);

				Font f1 = Make_Font(my_fname, fsize,
					Font_Style(my_bold, my_under, my_italic));

				Color c1 = Color.FromArgb(Opa,
					(int)(TheColor.R),
					(int)(TheColor.G),
					(int)(TheColor.B));
				Color c2 = Color.FromArgb(Opa / 8, 0, 0, 0);

				SolidBrush sb = new SolidBrush(c1);
				SolidBrush sdw = new SolidBrush(c2);

				int my_char = 0;
				for (int i = 0; i < my_lnum; i++) {
					String my_line_text = ((PreFrame.LineItem)my_line[i]).the_text;

					int delta = 0;
					// Centre alignment shifts the line by half the leftover width and right
					// alignment by all of it. Left alignment keeps a shift of 0.
					switch (Align) {
						case 1:
							delta = (w - Measure(g, f1, my_line_text).Width) / 2;
							break;
						case 2:
							delta = (w - Measure(g, f1, my_line_text).Width);
							break;
					}

					// In case 4, step counts the characters shown across all lines, and my_char
					// holds the length of the lines already drawn.
					bool F1 = false;
					if (step > 0 &&
						Animate == 4) {
						// For lines "Hello" and "World" at step 7, the first line is drawn whole
						// and the second is cut to "Wo", after which the loop stops. Once step
						// reaches the total length, nothing is cut and F stays true.
						if (my_char + my_line_text.Length > step) {
							F1 = true;

							my_line_text = my_line_text.Substring(0, step - my_char);

							F = false;
						}

						my_char += my_line_text.Length;
					}

					// The shadow is drawn only for a non-negative step, as three passes each one
					// pixel further down and to the right.
					if (step >= 0 && Shadow) {
						Draw_Text(g, f1, sdw, my_line_text, x + delta + my_delta, y + my_delta);
						Draw_Text(g, f1, sdw, my_line_text, x + delta + my_delta + 1, y + my_delta + 1);
						Draw_Text(g, f1, sdw, my_line_text, x + delta + my_delta + 2, y + my_delta + 2);
					}
					Draw_Text(g, f1, sb, my_line_text, x + delta, y);

					if (F1) {
						break;
					}

					y += my_lh;
				}

				f1.Dispose();

				sb.Dispose();
				sdw.Dispose();
			}

			return F;
		}

		//	Design
		protected override void Design()
		{
			//	Adjust the string
			string T = my_text;
			// The substitution delegate is optional, and my_text itself is never changed by it.
			if (Parent.Parent.Substitute != null) {
				T = Parent.Parent.Substitute(T);
			}

			my_line = Text_Form(T, true, false, my_indent, my_fname, my_fsize, my_bold, my_under, my_italic);
		}
	}
}
