/*
 * A static text field: Design breaks its Text into lines by measuring with the chosen font, wraps
 * at the last space, forces a break at '\r' and stops once the next line would pass the area's
 * height. The lines are kept as DrawItems holding each line's text and width. Paint and ToCanvas
 * both walk that list and place each line left, centred or right according to Align. Setters that
 * change font or text rerun Design, while colour, opacity and alignment affect only drawing. Its
 * Mode is 0, and it has no scripts and no status message.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Library;

namespace Library
{
	public class IFormsDataString: IFormsData
	{
		private string my_fname;
		private int my_fsize;
		private bool my_bold;
		private bool my_under;
		private bool my_italic;
		private Color my_color;
		/// <summary>
		/// Alpha from 0 to 255, combined with TheColor through Color.FromArgb when drawing.
		/// </summary>
		private int my_opacity;
		/// <summary>
		/// 0 left, 1 centred, 2 right; any other value draws at the left.
		/// </summary>
		private int my_align;
		private string my_text;

		/// <summary>
		/// DrawItems for the wrapped lines, rebuilt by each Design.
		/// </summary>
		private ArrayList my_draw;

		public IFormsDataString()
		{
			my_fname = "Microsoft Sans Serif";
			my_fsize =  12;
			my_bold = false;
			my_under = false;
			my_italic = false;
			my_color = Color.Black;
			my_opacity = 255;
			my_align = 0;
			my_text = String.Empty;
			my_draw = new ArrayList();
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
				Design();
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
				Design();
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
				Design();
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
				Design();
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
				Design();
			}
		}

		/// <summary>
		/// Combines the three flags into one FontStyle and back; other style bits in a set value
		/// are ignored.
		/// </summary>
		public FontStyle FontStyle
		{
			get
			{
				FontStyle style = FontStyle.Regular;
				if (my_bold == true) style |= FontStyle.Bold;
				if (my_under == true) style |= FontStyle.Underline;
				if (my_italic == true) style |= FontStyle.Italic;
				return style;
			}
			set
			{
				FontStyle style = value;
				my_bold = false;
				my_under = false;
				my_italic = false;
				int x = (int)(style & FontStyle.Bold);
				if (x == (int)FontStyle.Bold) my_bold = true;
				x = (int)(style & FontStyle.Underline);
				if (x == (int)FontStyle.Underline) my_under = true;
				x = (int)(style & FontStyle.Italic);
				if (x == (int)FontStyle.Italic) my_italic = true;
				Design();
			}
		}

		/// <summary>
		/// The colour, opacity and alignment setters skip Design because line breaks do not depend
		/// on them.
		/// </summary>
		public Color TheColor
		{
			get
			{
				return my_color;
			}
			set
			{
				my_color = value;
			}
		}

		public int Opacity
		{
			get
			{
				return my_opacity;
			}
			set
			{
				my_opacity = value;
			}
		}

		public int Align
		{
			get
			{
				return my_align;
			}
			set
			{
				my_align = value;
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
				Design();
			}
		}

		public override string Scripts
		{
			get
			{
				string scripts = String.Empty;
				return scripts;
			}
		}

		public override string Status
		{
			get
			{
				string status = String.Empty;
				return status;
			}
		}

		public override string Type
		{
			get
			{
				return "String";
			}
		}

		public override int Mode
		{
			get
			{
				return 0;
			}
		}

		public override bool Track
		{
			get
			{
				bool yorn = false;
				// Shaded by the page's tracking marks only while the form is in design mode.
				if (Parent.Parent.Design == true) yorn = true;
				return yorn;
			}
		}

		public override string ToString()
		{
			return my_text;
		}

		public override void FileOut(FileStream f)
		{
			base.FileOut (f);

			UTF8Encoding code = new UTF8Encoding();
			// Record: a version byte, the font name with an Int16 byte count, the size as one
			// byte, three flags as 255 or 0, ARGB colour, opacity, align, then the text with an
			// Int16 byte count.
			ByteStream.PutByte(f, 0);

			byte[] name = code.GetBytes(my_fname);
			int count = name.Length;
			ByteStream.PutInt16(f, (short)count);
			f.Write(name, 0, count);

			ByteStream.PutByte(f, (byte)my_fsize);

			if (my_bold == true) ByteStream.PutByte(f, 255);
			else ByteStream.PutByte(f, 0);
			if (my_under == true) ByteStream.PutByte(f, 255);
			else ByteStream.PutByte(f, 0);
			if (my_italic == true) ByteStream.PutByte(f, 255);
			else ByteStream.PutByte(f, 0);

			ByteStream.PutInt32(f, my_color.ToArgb());
			ByteStream.PutInt16(f, (short)my_opacity);
			ByteStream.PutByte(f, (byte)my_align);

			byte[] text = code.GetBytes(my_text);
			count = text.Length;
			ByteStream.PutInt16(f, (short)count);
			f.Write(text, 0, count);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn (f);

			UTF8Encoding code = new UTF8Encoding();
			ByteStream.GetByte(f);
			int count = ByteStream.GetInt16(f);
			byte[] name = new byte[count];
			f.Read(name, 0, count);
			FontName = code.GetString(name, 0, count);

			// Each setter here reruns Design, so layout is redone several times while loading, the
			// last time when Text is set.
			FontSize = ByteStream.GetByte(f);

			if (ByteStream.GetByte(f) == 0) IsBold = false;
			else IsBold = true;
			if (ByteStream.GetByte(f) == 0) IsUnder = false;
			else IsUnder = true;
			if (ByteStream.GetByte(f) == 0) IsItalic = false;
			else IsItalic = true;

			TheColor = Color.FromArgb(ByteStream.GetInt32(f));
			// The remainder by 256 keeps the value inside Color.FromArgb's alpha range; stored
			// values from 0 to 255 come back unchanged.
			Opacity = (int)(ByteStream.GetInt16(f) % 256);
			Align = ByteStream.GetByte(f);

			count = ByteStream.GetInt16(f);
			byte[] text = new byte[count];
			f.Read(text, 0, count);
			Text = code.GetString(text, 0, count);
		}

		public override void DataOut(XmlElement e)
		{
			base.DataOut (e);
			e.SetAttribute("Text", my_text);
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn (e);
			if (e.HasAttribute("Text")) Text = e.GetAttribute("Text");
		}

		public override object PropGet(string n)
		{
			object data;

			switch(n.Trim().ToUpper())
			{
				case "TEXT":
					data = this.Text;
					break;
				default:
					data = base.PropGet(n);
					break;
			}
			return data;
		}

		public override bool PropSet(string n, object data)
		{
			bool found = false;
			string head = "Property \"" + n.Trim() + "\"";
			string s;

			switch(n.Trim().ToUpper())
			{
				case "TEXT":
					if(data == null) data = String.Empty;
					if(data is string)
					{
						s = (string)data;
						found = true;
						// Only an actual change re-lays the text and marks the form dirty; no
						// change script runs.
						if(my_text != s)
						{
							this.Text = s;
							Parent.Parent.Dirty = true;
						}
					}
					else throw new Exception(head + " type mismatch");
					break;
				default:
					found = base.PropSet(n, data);
					break;
			}
			return found;
		}

		public override void Import(object data)
		{
			base.Import (data);

			// The cast throws unless data is an IFormsDataString.
			IFormsDataString d = (IFormsDataString)data;

			FontName = String.Copy(d.FontName);
			FontSize = d.FontSize;
			IsBold = d.IsBold;
			IsUnder = d.IsUnder;
			IsItalic = d.IsItalic;
			TheColor = d.TheColor;
			Opacity = d.Opacity;
			Align = d.Align;
			Text = d.Text;
		}

		public override void ToCanvas(Canvas c)
		{
			if(my_text.Length > 0)
			{
				// The canvas's font and colour are saved and restored afterwards, so later fields
				// draw with the canvas's own settings.
				string oname = c.FontName;
				int osize = c.FontSize;
				bool obold = c.FontBold;
				bool ounder = c.FontUnder;
				bool oitalic = c.FontItalic;
				Color ocolor = c.ColorOfText;

				c.FontName = FontName;
				c.FontSize = FontSize;
				c.FontBold = IsBold;
				c.FontUnder = IsUnder;
				c.FontItalic = IsItalic;
				c.ColorOfText = Color.FromArgb(Opacity, TheColor);

				int X = Area.Left;
				int Y = Area.Top;
				int count = my_draw.Count;
				DrawItem di;

				for(int i=0; i<count; i++)
				{
					di = (DrawItem)my_draw[i];
					c.CursorX = X;
					c.CursorY = Y;

					switch(Align)
					{
						case 0: break;
						// Centring uses the canvas's measure of the line, e.g. width 2880 with a
						// 1000-wide line starts 940 in.
						case 1: c.CursorX = X + (Area.Width-c.Measure(di.text).Width)/2; break;
						case 2: c.CursorX = X + (Area.Width-c.Measure(di.text).Width); break;
					}

					c.PutText(di.text);
					// Lines step by FontSize × 20 in 1/1440 inch, 20 units to a point, so 12 gives
					// 240.
					Y += FontSize * 20;
				}

				c.FontName = oname;
				c.FontSize = osize;
				c.FontBold = obold;
				c.FontUnder = ounder;
				c.FontItalic = oitalic;
				c.ColorOfText = ocolor;
			}
		}

		public override void Paint(int rx, int ry, Graphics gview)
		{
			if(my_text.Length > 0)
			{
				Color c = Color.FromArgb(Opacity, TheColor);
				SolidBrush pen = new SolidBrush(c);
				float fsize = (float)FontSize * (float)ry / (float)72;
				Font font = new Font(FontName, fsize, FontStyle, GraphicsUnit.Pixel);

				int X = Area.Left * rx / 1440;
				int Y = Area.Top * ry / 1440;
				int count = my_draw.Count;
				DrawItem di;
				int xpos;

				for(int i=0; i<count; i++)
				{
					di = (DrawItem)my_draw[i];
					xpos = 0;

					switch(Align)
					{
						case 0: break;
						// di.size is the width in 1/1440 inch from Design, so the offset is
						// converted by rx/1440 like the position.
						case 1: xpos = (Area.Width-di.size)/2; break;
						case 2: xpos = Area.Width-di.size; break;
					}

					gview.DrawString(di.text, font, pen, (float)(X+xpos*rx/1440),(float)Y);
					// Each line moves down 1.2 times the pixel size, e.g. 12 at ry 96 gives 16 px
					// and a 19 px step.
					Y += (int)(fsize * (float)1.2);
				}

				font.Dispose();
				pen.Dispose();
			}
		}

		public override bool HoverOn()
		{
			return false;
		}

		protected override void Design()
		{
			Bitmap image = new Bitmap(1, 1);
			Graphics gp = Graphics.FromImage(image);
			my_draw.Clear();

			// Measuring is done on a 1×1 bitmap at 96 pixels per inch with 5% slack, e.g. 12 gives
			// 16.8 px; YMove is (int)(16.8 × 1.2) = 20 px, which is 300 in 1/1440 inch.
			float   fsize = (float)FontSize * (float)96 / (float)72;
			fsize *= (float)1.05;
			int YMove = (int)(fsize * (float)1.2) * 1440 / 96;
			Font font = new Font(FontName, fsize, FontStyle, GraphicsUnit.Pixel);

			int YPOS = 0;
			string buff = String.Empty;
			char ch;
			int count = my_text.Length;
			bool indicate;
			string chtest;
			Size tsize;
			int length;

			for(int i=0; i<count; i++)
			{
				ch = my_text[i];
				// A carriage return ends the current line; if the following line would pass the
				// area's height, wrapping stops there.
				if(ch == (char)'\r')
				{
					YPOS += YMove;
					if(YPOS+YMove > my_area.Height) break;
					my_draw.Add(new DrawItem(buff, gp, font));
					buff = String.Empty;
				}

				else
				{
					indicate = false;
					// Other whitespace and control characters, '\n' included, become one space,
					// dropped at a line's start and after another space.
					if(ch <= (char)' ')
					{
						ch = (char)' ';
						if(buff.Length > 0)
						{
							if(buff[buff.Length-1] != ch) indicate = true;
						}
					}

					else indicate = true;

					if(indicate == true)
					{
						chtest = buff + ch;
						tsize = gp.MeasureString(chtest, font, 0, StringFormat.GenericTypographic).ToSize();
						length = tsize.Width * 1440 / 96;
			
						if(YPOS+YMove > my_area.Height) break;

						// On overflow the line is cut after the last space in buff + ch and the
						// rest starts the next line, e.g. "Hello bi" + 'g' too wide emits "Hello "
						// and keeps "big".
						if(length > my_area.Width)
						{
							YPOS += YMove;
							if(YPOS+YMove > my_area.Height) break;
				
							string dest = String.Empty;
							int ptr = chtest.Length;

							for(; ptr > 0; ptr--)
							{
								if(chtest[ptr-1] == ' ') break;
							}

							// With no space to break at, the line goes out as it was and ch alone
							// starts the next one.
							if(ptr == 0)
							{
								dest = buff;
								buff = new string(ch, 1);
							}
				
							else
							{
								dest = chtest.Substring(0, ptr);
								buff = chtest.Substring(ptr);
							}

							my_draw.Add(new DrawItem(dest, gp, font));
						}

						else buff = chtest;
					}
				}
			}

			// The text collected since the last break is always added as the final line, even when
			// empty.
			my_draw.Add(new DrawItem(buff, gp, font));

			font.Dispose();
			gp.Dispose();
			image.Dispose();
		}

		/// <summary>
		/// One laid-out line and its width in 1/1440 inch, measured at 96 pixels per inch; empty
		/// lines have width 0.
		/// </summary>
		protected class DrawItem
		{
			public string text;
			public int size;

			public DrawItem()
			{
				this.text = String.Empty;
				size = 0;
			}

			public DrawItem(string text, Graphics g, Font f)
			{
				this.text = text;
				size = 0;
				if(this.text.Length > 0)
					size = g.MeasureString(
						 this.text, f, 0, StringFormat.GenericTypographic).ToSize().Width * 
						 1440 / 96;
			}
		}
	}
}
