/*
 * Shows a text hyperlink inside a form element's Area. Setting Text or Align calls Design, which
 * measures the text at 96 pixels per inch and stores a placed rectangle in hot_area. Outside
 * design mode, HitTest, Paint and ToCanvas use that rectangle rather than the whole Area. Click
 * runs the OnClick script and, unless the script returns true, marks the link visited and starts
 * Link. FileOut/FileIn and DataOut/DataIn write and read the fields in matching order.
 */
using System;

namespace Library
{
	public class IFormsDataLink : IFormsData
	{
		/// <summary>
		/// Target handed to Process.Start on click; an empty string means the click only runs the
		/// script and sets Visit.
		/// </summary>
		public string Link = String.Empty;
		/// <summary>
		/// Set by a successful click; it selects purple over blue in Paint and clears the
		/// required-click message in Status.
		/// </summary>
		public bool Visit;
		public string OnClick = String.Empty;

		/// <summary>
		/// Horizontal placement used by Design: 1 centres, 2 right-aligns, and any other value
		/// leaves the text at Area.Left.
		/// </summary>
		private int the_align = 0;

		private string hot_text = String.Empty;
		/// <summary>
		/// Measured text box in the same units as Area, rebuilt by every Design call.
		/// </summary>
		private System.Drawing.Rectangle hot_area = System.Drawing.Rectangle.Empty;
		/// <summary>
		/// Hover state toggled by HoverOn/HoverOff; Paint underlines only while it is true.
		/// </summary>
		private bool hover = false;
		private string fname = "Microsoft Sans Serif";
		private int fsize = 12;

		public IFormsDataLink()
		{}

		public int Align
		{
			get
			{
				return the_align;
			}
			set
			{
				the_align = value;
				Design();
			}
		}

		public string Text
		{
			get
			{
				return hot_text;
			}
			set
			{
				hot_text = value;
				Design();
			}
		}

		public override string Scripts
		{
			get
			{
				string r = base.Scripts;

				string x0;

				// A blank handler adds nothing; otherwise the body is wrapped as a Sub named after
				// the element with a _Click suffix.
				if(OnClick.Trim().Length != 0)
					x0 = "\r\n\r\nSub " + Name + "_Click  {}\r\n" + OnClick + "\r\nEndSub\r\n";
				else
					x0 = String.Empty;
				
				r = r + x0;

				return r;
			}
		}

		public override string Status
		{
			get
			{
				string r = String.Empty;

				// Reports the required-click message only while the link is visible, enabled,
				// required and not yet visited.
				if(Visible && Enable && Require && !Visit)
					r = Parent.Parent.GetString("RequireClick") + " " + Title;

				return r;
			}
		}

		public override string Type
		{
			get
			{
				return "Hyperlink";
			}
		}

		public override int Mode
		{
			get
			{
				return 1;
			}
		}

		public override bool Track
		{
			get
			{
				bool r = false;

				if(Parent.Parent.Design == true)
					r = true;

				return r;
			}
		}

		public override string ToString()
		{
			return Text;
		}

		public override bool HitTest(int x, int y)
		{
			bool r = false;

			// In design mode the whole Area is clickable so the element can be selected; at run
			// time only the text box counts.
			if(Parent.Parent.Design == true)
				r = base.HitTest(x, y);
			else
				r = hot_area.Contains(x, y);

			return r;
		}

		public override void FileOut(System.IO.FileStream f)
		{
			base.FileOut(f);

			System.Text.UTF8Encoding x = new System.Text.UTF8Encoding();

			// Version byte; FileIn reads it and discards it, so the order of the fields after it
			// must stay fixed.
			ByteStream.PutByte(f, 0);

			byte[] z = x.GetBytes(OnClick);
			int n = z.Length;

			// OnClick length is written as 32-bit, while Text and Link lengths are 16-bit; FileIn
			// reads the same widths.
			ByteStream.PutInt32(f, n);
			f.Write(z, 0, n);

			ByteStream.PutByte(f, (byte)Align);

			z = x.GetBytes(Text);
			n = z.Length;

			ByteStream.PutInt16(f, (short)n);
			f.Write(z, 0, n);

			z = x.GetBytes(Link);
			n = z.Length;

			ByteStream.PutInt16(f, (short)n);
			f.Write(z, 0, n);
		}

		public override void FileIn(System.IO.FileStream f)
		{
			base.FileIn(f);

			System.Text.UTF8Encoding x = new System.Text.UTF8Encoding();

			byte[] z;
			int n;

			ByteStream.GetByte(f);				// ignore version byte

			n = ByteStream.GetInt32(f);
			z = new byte[n];
			f.Read(z, 0, n);

			OnClick = x.GetString(z, 0, n);

			// Assigned through the property so that Design reruns; this relies on base.FileIn
			// having restored Area first.
			Align = ByteStream.GetByte(f);

			n = ByteStream.GetInt16(f);
			z = new byte[n];
			f.Read(z, 0, n);

			Text = x.GetString(z, 0, n);

			n = ByteStream.GetInt16(f);
			z = new byte[n];
			f.Read(z, 0, n);

			Link = x.GetString(z, 0, n);
		}

		public override void DataOut(System.Xml.XmlElement e)
		{
			base.DataOut(e);

			// OnClick and Align are not part of the XML form; only the binary stream carries them.
			e.SetAttribute("Text", Text);
			e.SetAttribute("Link", Link);
			e.SetAttribute("Visit", MyConvert.ToString(Visit));
		}

		public override void DataIn(System.Xml.XmlElement e)
		{
			base.DataIn(e);

			if(e.HasAttribute("Text") == true)
				Text = e.GetAttribute("Text");

			if(e.HasAttribute("Link") == true)
				Link = e.GetAttribute("Link");

			if(e.HasAttribute("Visit") == true)
				Visit = MyConvert.ToBoolean(e.GetAttribute("Visit"));
		}

		public override object PropGet(string n)
		{
			object r = null;

			switch(n.Trim().ToUpper())
			{
				case "TEXT":
					r = Text;
					break;

				case "LINK":
					r = Link;
					break;

				case "VISIT":
					r = Visit;
					break;

				default:
					r = base.PropGet(n);
					break;
			}

			return r;
		}

		public override bool PropSet(string n, object data)
		{
			bool r = false;
			string en = "Property \"" + n.Trim() + "\"";

			switch(n.Trim().ToUpper())
			{
				case "TEXT":
					if(data == null) data = String.Empty;
					if(data is string)
					{
						string s = (string)data;

						r = true;

						// Dirty is raised only for a real change; a Link change does not raise it.
						if(Text != s)
						{
							Text = s;
							Parent.Parent.Dirty = true;
						}
					}
					else
						throw new Exception(en + " type mismatch");
					break;

				case "LINK":
					if(data == null) data = String.Empty;
					if(data is string)
					{
						string s = (string)data;

						r = true;
						Link = s;
					}
					else
						throw new Exception(en + " type mismatch");
					break;

				case "VISIT":
					if(data == null) data = false;
					if(data is bool)
					{
						bool b = (bool)data;

						if(Visit != b)
						{
							Visit = b;
							Parent.Parent.Dirty = true;
						}

						r = true;
					}
					else
						throw new Exception(en + " type mismatch");
					break;

				default:
					r = base.PropSet(n, data);
					break;
			}

			return r;
		}

		public override void Import(object data)
		{
			base.Import(data);

			IFormsDataLink x = (IFormsDataLink)data;

			OnClick = String.Copy(x.OnClick);
			Align = x.Align;
			Text = x.Text;
			Link = x.Link;
			Visit = x.Visit;
		}

		public override void ToCanvas(Canvas c)
		{
			if(Text.Length > 0)
			{
				string oldfontname = c.FontName;
				int oldfontsize = c.FontSize;
				bool oldbold = c.FontBold;
				bool oldunder = c.FontUnder;
				bool olditalic = c.FontItalic;
				System.Drawing.Color oldcolor = c.ColorOfText;

				// The link style is forced to blue and underlined for the output, then every
				// setting is restored so later output keeps its own style.
				c.FontName = fname;
				c.FontSize = fsize;
				c.FontBold = false;
				c.FontUnder = true;
				c.FontItalic = false;
				c.ColorOfText = System.Drawing.Color.Blue;

				int sx = hot_area.Left;
				int sy = hot_area.Top;

				c.CursorX = sx;
				c.CursorY = sy;
				c.PutText(hot_text);

				c.FontName = oldfontname;
				c.FontSize = oldfontsize;
				c.FontBold = oldbold;
				c.FontUnder = oldunder;
				c.FontItalic = olditalic;
				c.ColorOfText = oldcolor;
			}
		}

		public override void Paint(int rx, int ry, System.Drawing.Graphics gview)
		{
			if(Text.Length > 0)
			{
				System.Drawing.Color color;

				if(Enable == true)
				{
					if(Visit == true)
						color = System.Drawing.Color.Purple;
					else
						color = System.Drawing.Color.Blue;
				}
				else
					color = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.GrayText);

				System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(color);
				// Converts points to pixels: fsize 12 at ry 96 gives 12*96/72 = 16 px.
				float jfsize = ((float)fsize) * ((float)ry) / 72.0F;

				System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;

				if(hover == true)
					style = System.Drawing.FontStyle.Underline;

				System.Drawing.Font font = new System.Drawing.Font(fname, jfsize, style, System.Drawing.GraphicsUnit.Pixel);

				// Area units are 1/1440 of an inch: Left 1440 at rx 96 gives 96 px.
				int sx = (hot_area.Left * rx) / 1440;
				int sy = (hot_area.Top * ry) / 1440;

				gview.DrawString(hot_text, font, brush, (float)sx, (float)sy);

				font.Dispose();
				brush.Dispose();
			}
		}

		public override bool HoverOn()
		{
			bool r = false;

			// Returns true whenever the link is visible and enabled; the form is marked dirty and
			// cleaned only on the transition into hover.
			if(Visible == true && Enable == true)
			{
				r = true;

				if(hover == false)
				{
					hover = true;				// avoid recursion

					Parent.Parent.Dirty = true;
					Parent.Parent.Clean();
				}
			}

			return r;
		}

		public override void HoverOff()
		{
			if(hover == true)
			{
				hover = false;

				Parent.Parent.Dirty = true;
				Parent.Parent.Clean();
			}
		}

		public override void Click(int rx, int ry, System.Windows.Forms.Control parent, int cx, int cy, int ax, int ay)
		{
			if(Text.Length > 0)
			{
				object r = Parent.Parent.DoScript(OnClick, "Click for data " + Name);

				// Only a bool true from the script cancels; null, false or any other value goes on
				// to mark the link visited and open it.
				if(!(r is bool) || ((bool)r) == false)
				{
					if(Visit == false)
					{
						Visit = true;
						Parent.Parent.Dirty = true;
					}

					if(Link.Length > 0)
						System.Diagnostics.Process.Start(Link);
				}

				// Clean runs even when the script cancelled, so changes the script made are taken
				// up.
				Parent.Parent.Clean();
			}
		}

		protected override void Design()
		{
			System.Drawing.Size size;

			if(hot_text.Length == 0)
				size = System.Drawing.Size.Empty;
			else
			{
				System.Drawing.Bitmap b = new System.Drawing.Bitmap(1, 1);
				System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b);

				// Measures at a fixed 96 pixels per inch, so the box does not depend on the
				// screen: 12 pt gives 16 px.
				float jfsize = ((float)fsize) * 96.0F / 72.0F;
				System.Drawing.Font font = new System.Drawing.Font(fname, jfsize, System.Drawing.GraphicsUnit.Pixel);

				size = g.MeasureString(hot_text, font, 0, System.Drawing.StringFormat.GenericTypographic).ToSize();

				font.Dispose();
				g.Dispose();
				b.Dispose();
			}

			// Pixels to 1/1440 inch: a width of 100 px becomes 100*1440/96 = 1500.
			int w = (size.Width * 1440) / 96;
			int h = (size.Height * 1440) / 96;

			int sx = Area.Left;
			// Centres vertically: Top 0, Height 600 and h 240 give sy = 180.
			int sy = Area.Top + ((Area.Height - h) / 2);

			switch(the_align)
			{
				case 1:
					// Top-centre example: Left 0, Width 3000 and w 1500 give sx = 750.
					sx = Area.Left + ((Area.Width - w) / 2);
					break;

				case 2:
					sx = Area.Left + Area.Width - w;
					break;
			}
			
			hot_area = new System.Drawing.Rectangle(sx, sy, w, h);
		}
	}
}
