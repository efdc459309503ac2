/*
 * Defines layout items that are measured, drawn through a ModuleDraw, and saved to or loaded from
 * XML. Each concrete item writes one element named by its static Name. FromElement picks the class
 * by comparing element names without regard to case, builds the item with the parameterless
 * constructor and then lets ElementIn fill it in, so defaults come from both. To draw, an item
 * places its cached Size inside the target area with GetPosition and then calls the matching
 * ModuleDraw Put method. Text items keep their measured size in step with text, height and style
 * through their property setters.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using Library;

namespace DataNetModule
{
	/// <summary>
	/// Base for all items; Size must be known before Draw so that alignment inside the target area
	/// can be worked out.
	/// </summary>
	public abstract class ThumbItem
	{
		protected ThumbItem() { }
		//
		public abstract Size Size { get; }
		public abstract void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign);
		//
		public abstract XmlElement ElementOut(XmlDocument d);
		public abstract void ElementIn(XmlElement e);
		//
		public static string DocumentOut(ThumbItem Item)
		{
			XmlDocument d = new XmlDocument();
			// The item's element becomes the document root, so the result is a document holding
			// that one element tree.
			XmlElement e = Item.ElementOut(d);
			d.AppendChild(e);
			return d.OuterXml;
		}
		public static ThumbItem DocumentIn(string xml)
		{
			ThumbItem Item = null;
			XmlDocument d = new XmlDocument();
			// With no resolver, external resources referenced by the XML are not fetched while
			// loading.
			d.XmlResolver = null;
			//
			try { d.LoadXml(xml); }
			catch { }
			//
			XmlElement e = d.DocumentElement;
			if (e != null) { Item = (ThumbItem.FromElement(e)); }
			//
			return Item;
		}
		public static ThumbItem FromElement(XmlElement e)
		{
			ThumbItem Item = null;
			//
			if (String.Compare(e.Name, ThumbHeading.Name, true) == 0) { Item = new ThumbHeading(); }
			if (String.Compare(e.Name, ThumbLabel.Name, true) == 0) { Item = new ThumbLabel(); }
			if (String.Compare(e.Name, ThumbText.Name, true) == 0) { Item = new ThumbText(); }
			if (String.Compare(e.Name, ThumbLink.Name, true) == 0) { Item = new ThumbLink(); }
			//
			if (String.Compare(e.Name, ThumbMat.Name, true) == 0) { Item = new ThumbMat(); }
			if (String.Compare(e.Name, ThumbLine.Name, true) == 0) { Item = new ThumbLine(); }
			if (String.Compare(e.Name, ThumbImage.Name, true) == 0) { Item = new ThumbImage(); }
			//
			if (String.Compare(e.Name, ThumbStack.Name, true) == 0) { Item = new ThumbStack(); }
			if (String.Compare(e.Name, ThumbGrid.Name, true) == 0) { Item = new ThumbGrid(); }
			if (String.Compare(e.Name, ThumbPage.Name, true) == 0) { Item = new ThumbPage(); }
			//
			if (Item != null) { Item.ElementIn(e); }
			//
			return Item;
		}
		//
		public static Size TextMeasure(String text, int f_size, FontStyle f_style)
		{
			Size the_size = Size.Empty;
			//
			if (f_size > 0)
			{
				if (text.Length > 0)
				{
					// Measuring always uses this one font family, not the fonts given to
					// ModuleDraw.
					String f_name = "Microsoft Sans Serif";
					//
					Bitmap temp_image = new Bitmap(1, 1);
					Graphics temp_graph = Graphics.FromImage(temp_image);
					Font temp_font = new Font(f_name, f_size, f_style, GraphicsUnit.Pixel);
					the_size = temp_graph.MeasureString(text, temp_font, 0, StringFormat.GenericTypographic).ToSize();
					temp_font.Dispose();
					temp_graph.Dispose();
					temp_image.Dispose();
				}
				//
				the_size.Height = (int)(f_size * 1.2);
			}
			return the_size;
		}
		public static string TextFix(String text, int f_size, FontStyle f_style, int width)
		{
			// Follows the same trimming rule as ModuleDraw.FixWidth but measures with TextMeasure:
			// the full text is kept if it fits, otherwise characters are dropped from the end with
			// "..." appended, ending at "..." alone if nothing fits.
			String text_after = text;
			//
			while (text.Length > 0)
			{
				Size the_size = TextMeasure(text_after, f_size, f_style);
				//
				if (the_size.Width <= width) { break; }
				else
				{
					text = text.Substring(0, text.Length - 1);
					text_after = text + "...";
				}
			}
			//
			return text_after;
		}
		//
		protected Point GetPosition(Size size, Rectangle area, ThumbXAlign x_align, ThumbYAlign y_align)
		{
			// Offsets the area's corner by the free space: area (10,20,100,50), size 30x10 and
			// Center/Center give (45,40); an item larger than the area gets a negative offset and
			// overhangs left or up.
			Point position = area.Location;
			//
			switch (x_align)
			{
				case ThumbXAlign.Center:
					position.X += ((area.Width - size.Width) / 2);
					break;
				case ThumbXAlign.Right:
					position.X += area.Width - size.Width;
					break;
			}
			//
			switch (y_align)
			{
				case ThumbYAlign.Center:
					position.Y += ((area.Height - size.Height) / 2);
					break;
				case ThumbYAlign.Bottom:
					position.Y += area.Height - size.Height;
					break;
			}
			//
			return position;
		}
		//
		protected static ThumbXAlign GetXAlign(XmlElement e)
		{
			ThumbXAlign xalign = ThumbXAlign.Left;
			if (e.HasAttribute("XAlign"))
			{
				// Only 0, 1 and 2 are cast to the enum; any other number, or a missing attribute,
				// leaves Left.
				int value = MyConvert.ToInt32(e.GetAttribute("XAlign"));
				switch (value)
				{
					case 0:
					case 1:
					case 2:
						xalign = (ThumbXAlign)value;
						break;
				}
			}
			//
			return xalign;
		}
		protected static ThumbYAlign GetYAlign(XmlElement e)
		{
			ThumbYAlign yalign = ThumbYAlign.Top;
			if (e.HasAttribute("YAlign"))
			{
				// The same rule applies to YAlign, with Top as the default.
				int value = MyConvert.ToInt32(e.GetAttribute("YAlign"));
				switch (value)
				{
					case 0:
					case 1:
					case 2:
						yalign = (ThumbYAlign)value;
						break;
				}
			}
			//
			return yalign;
		}
		//
		protected class ThumbCell
		{
			/// <summary>
			/// Pairs an item with the alignment used when it is placed.
			/// </summary>
			public ThumbCell()
			{ Item = null; XAlign = ThumbXAlign.Left; YAlign = ThumbYAlign.Top; }
			public ThumbCell(ThumbItem Item, ThumbXAlign XAlign, ThumbYAlign YAlign)
			{ this.Item = Item; this.XAlign = XAlign; this.YAlign = YAlign; }
			//
			public virtual XmlElement ElementOut(XmlDocument d)
			{
				// The cell writes no element of its own: the alignment attributes are added to the
				// item's element, beside its own attributes, where GetXAlign and GetYAlign can
				// read them back.
				XmlElement e = Item.ElementOut(d);
				e.SetAttribute("XAlign", MyConvert.ToString((int)XAlign));
				e.SetAttribute("YAlign", MyConvert.ToString((int)YAlign));
				return e;
			}
			//
			public ThumbItem Item;
			public ThumbXAlign XAlign;
			public ThumbYAlign YAlign;
		}
		protected class ThumbWord : ThumbCell
		{
			public ThumbWord()
			{ Location = Point.Empty; }
			public ThumbWord(ThumbItem Item, Point Location, ThumbXAlign XAlign, ThumbYAlign YAlign)
			{ this.Item = Item; this.Location = Location; this.XAlign = XAlign; this.YAlign = YAlign; }
			//
			public override XmlElement ElementOut(XmlDocument d)
			{
				XmlElement e = base.ElementOut(d);
				// Location is written alongside the alignment, on the same item element.
				e.SetAttribute("Location", MyDrawing.ToString(Location));
				return e;
			}
			//
			public Rectangle GetArea(Point p)
			{
				// Location is relative to p, and the alignment then treats that point as the
				// item's anchor: Location (50,10), size 40x20, Center/Bottom and p at the origin
				// give the rectangle (30,-10,40,20).
				p.X += Location.X;
				p.Y += Location.Y;
				//
				Size size = Item.Size;
				switch (XAlign)
				{
					case ThumbXAlign.Center:
						p.X -= (size.Width / 2);
						break;
					case ThumbXAlign.Right:
						p.X -= size.Width;
						break;
				}
				switch (YAlign)
				{
					case ThumbYAlign.Center:
						p.Y -= (size.Height / 2);
						break;
					case ThumbYAlign.Bottom:
						p.Y -= size.Height;
						break;
				}
				return new Rectangle(p, size);
			}
			//
			public Point Location;
		}
	}
	//
	public abstract class ThumbVector : ThumbItem
	{
		public ThumbVector() { PointA = Point.Empty; PointB = Point.Empty; LineSize = 0; }
		public override Size Size
		{ get { Size t = Size.Empty; t.Width = Math.Abs(PointA.X - PointB.X) + 1; t.Height = Math.Abs(PointA.Y - PointB.Y) + 1; return t; } }
		//
		public Point PointA;
		public Point PointB;
		public int LineSize;
	}
	//
	public abstract class ThumbString : ThumbItem
	{
		public ThumbString()
		{ the_text = string.Empty; the_height = 0; the_style = FontStyle.Regular; the_size = Size.Empty; }
		//
		public override Size Size { get { return the_size; } }
		//
		public string Text { get { return the_text; } set { the_text = value; the_size = ThumbItem.TextMeasure(the_text, the_height, the_style); } }
		public int Height { get { return the_height; } set { the_height = value; the_size = ThumbItem.TextMeasure(the_text, the_height, the_style); } }
		public FontStyle Style { get { return the_style; } set { the_style = value; the_size = ThumbItem.TextMeasure(the_text, the_height, the_style); } }
		//
		public void TextFix(int width) { Text = ThumbItem.TextFix(Text, Height, Style, width); }
		//
		protected string the_text;
		protected int the_height;
		protected FontStyle the_style;
		protected Size the_size;
	}
	public class ThumbHeading : ThumbString
	{
		public ThumbHeading()
		{ Text = string.Empty; Height = 18; Style = FontStyle.Bold; }
		public ThumbHeading(string Text)
		{ this.Text = Text; Height = 18; Style = FontStyle.Bold; }
		public ThumbHeading(string Text, int Height)
		{ this.Text = Text; this.Height = Height; Style = FontStyle.Bold; }
		//
		public static string Name
		{ get { return "Heading"; } }
		//
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Nothing is drawn when the text is empty or the height is not positive; alignment is
			// resolved here, so ModuleDraw gets Left/Top at the computed corner.
			if (Text.Length > 0 && Height > 0)
			{
				Point p = GetPosition(Size, Area, XAlign, YAlign);
				MyDraw.PutHead(Text, p, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style);
			}
		}
		//
		public override XmlElement ElementOut(XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			// Empty text and a non-positive height are left out of the element, and ElementIn then
			// falls back to empty text and 18.
			if (Text.Length > 0) { e.SetAttribute("Text", Text); }
			if (Height > 0) { e.SetAttribute("Height", MyConvert.ToString(Height)); }
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Resetting first means attributes missing from this element do not keep values from
			// an earlier load; Style is not stored, so it stays Bold from the constructor.
			Text = string.Empty;
			Height = 18;
			//
			if (e.HasAttribute("Text")) { Text = e.GetAttribute("Text"); }
			if (e.HasAttribute("Height")) { Height = MyConvert.ToInt32(e.GetAttribute("Height")); }
		}
	}
	//
	public class ThumbLabel : ThumbString
	{
		public ThumbLabel()
		{ Text = string.Empty; Height = 16; Style = FontStyle.Bold; }
		public ThumbLabel(string Text)
		{ this.Text = Text; Height = 16; Style = FontStyle.Bold; }
		public ThumbLabel(string Text, int Height)
		{ this.Text = Text; this.Height = Height; Style = FontStyle.Bold; }
		//
		public static string Name
		{ get { return "Label"; } }
		//
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				Point p = GetPosition(Size, Area, XAlign, YAlign);
				// Labels are drawn with ModuleDraw's text font and color rather than the heading
				// ones, but they keep the Bold style.
				MyDraw.PutText(Text, p, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style);
			}
		}
		//
		public override XmlElement ElementOut(XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			if (Text.Length > 0) { e.SetAttribute("Text", Text); }
			if (Height > 0) { e.SetAttribute("Height", MyConvert.ToString(Height)); }
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			Text = string.Empty;
			// A missing Height reads back as 18, while a new ThumbLabel starts at 16.
			Height = 18;
			//
			if (e.HasAttribute("Text")) { Text = e.GetAttribute("Text"); }
			if (e.HasAttribute("Height")) { Height = MyConvert.ToInt32(e.GetAttribute("Height")); }
		}
	}
	//
	public class ThumbText : ThumbString
	{
		/// <summary>
		/// Style is not set here, so it stays Regular from ThumbString.
		/// </summary>
		public ThumbText()
		{ Text = string.Empty; Height = 16; Disable = false; }
		public ThumbText(string Text)
		{ this.Text = Text; Height = 16; Disable = false; }
		public ThumbText(string Text, int Height)
		{ this.Text = Text; this.Height = Height; Disable = false; }
		//
		public static string Name
		{ get { return "Text"; } }
		//
		public bool Disable;
		//
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				Point p = GetPosition(Size, Area, XAlign, YAlign);
				MyDraw.PutText(Text, p, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style, Disable);
			}
		}
		//
		public override XmlElement ElementOut(XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			if (Text.Length > 0) { e.SetAttribute("Text", Text); }
			if (Height > 0) { e.SetAttribute("Height", MyConvert.ToString(Height)); }
			// Disable is written only when true, and its absence reads back as false.
			if (Disable) { e.SetAttribute("Disable", MyConvert.ToString(Disable)); }
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			Text = string.Empty;
			Height = 18;
			Disable = false;
			//
			if (e.HasAttribute("Text")) { Text = e.GetAttribute("Text"); }
			if (e.HasAttribute("Height")) { Height = MyConvert.ToInt32(e.GetAttribute("Height")); }
			if (e.HasAttribute("Disable")) { Disable = MyConvert.ToBoolean(e.GetAttribute("Disable")); }
		}
	}
	//
	public class ThumbLink : ThumbString
	{
		public ThumbLink()
		{ Command = string.Empty; Hint = string.Empty; Text = string.Empty; Height = 16; Style = FontStyle.Underline; }
		public ThumbLink(string Command, string Hint, string Text)
		{ this.Command = Command; this.Hint = Hint; this.Text = Text; Height = 16; Style = FontStyle.Underline; }
		public ThumbLink(string Command, string Hint, string Text, int Height)
		{ this.Command = Command; this.Hint = Hint; this.Text = Text; this.Height = Height; Style = FontStyle.Underline; }
		//
		public static string Name
		{ get { return "Link"; } }
		//
		public string Command;
		public String Hint;
		//
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				Point p = GetPosition(Size, Area, XAlign, YAlign);
				// One call both draws the link and registers its area, with Hint and Command, in
				// ModuleDraw's link list.
				MyDraw.PutLink(Text, p, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Hint, Command);
			}
		}
		//
		public override XmlElement ElementOut(XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			if (Command.Length > 0) { e.SetAttribute("Command", Command); }
			if (Hint.Length > 0) { e.SetAttribute("Hint", Hint); }
			if (Text.Length > 0) { e.SetAttribute("Text", Text); }
			if (Height > 0) { e.SetAttribute("Height", MyConvert.ToString(Height)); }
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			Command = string.Empty;
			Hint = string.Empty;
			Text = string.Empty;
			// As with labels, a missing Height gives 18 rather than the constructor's 16; Style
			// stays Underline from the constructor.
			Height = 18;
			//
			if (e.HasAttribute("Command")) { Command = e.GetAttribute("Command"); }
			if (e.HasAttribute("Hint")) { Hint = e.GetAttribute("Hint"); }
			if (e.HasAttribute("Text")) { Text = e.GetAttribute("Text"); }
			if (e.HasAttribute("Height")) { Height = MyConvert.ToInt32(e.GetAttribute("Height")); }
		}
	}
	//
	public class ThumbMat : ThumbItem
	{
		/// <summary>
		/// A fixed size, not measured, set by the constructor or by the Size attribute.
		/// </summary>
		private Size the_size;
		//
		public ThumbMat() { the_size = Size.Empty; Shape = ThumbShape.Rectangle; Gamma = 1.0f; }
		public ThumbMat(Size size, ThumbShape Shape)
		{ the_size = size; this.Shape = Shape; Gamma = 1.0f; }
		public ThumbMat(Size size, ThumbShape Shape, float Gamma)
		{ the_size = size; this.Shape = Shape; this.Gamma = Gamma; }
		//
		public static string Name
		{ get { return "Mat"; } }
		//
		public override Size Size
		{ get { return the_size; } }
		public ThumbShape Shape;
		public float Gamma;
		//
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
            Size size = Size;
            Point p = GetPosition(size, Area, XAlign, YAlign);
            DrawMatShape the_shape = DrawMatShape.Rectangle;
            // ThumbShape maps one to one onto DrawMatShape; any other value draws a rectangle.
            switch (Shape)
            {
                case ThumbShape.Rectangle:
                    the_shape = DrawMatShape.Rectangle;
                    break;
                case ThumbShape.Ellipse:
                    the_shape = DrawMatShape.Ellipse;
                    break;
                case ThumbShape.Rounded:
                    the_shape = DrawMatShape.Rounded;
                    break;
            }
            // Gamma goes to PutMat, which scales the mat color's RGB channels by it.
            MyDraw.PutMat(the_shape, new Rectangle(p, Size),Gamma);
        }
        //
		public override XmlElement ElementOut(XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			// Size, Shape and Gamma are always written, even at their defaults.
			e.SetAttribute("Size", MyDrawing.ToString(Size));
			e.SetAttribute("Shape", MyConvert.ToString((int)Shape));
			e.SetAttribute("Gamma", MyConvert.ToString(Gamma));
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			the_size = Size.Empty;
			Shape = ThumbShape.Rectangle;
			Gamma = 1.0f;
			//
			if (e.HasAttribute("Size")) { the_size = MyDrawing.ToSize(e.GetAttribute("Size")); }
			if (e.HasAttribute("Shape")) 
			{
				int value = MyConvert.ToInt32(e.GetAttribute("Shape"));
				// Only shape numbers 0 to 2 are accepted; any other value keeps Rectangle.
				switch (value)
				{
					case 0:
					case 1:
					case 2:
						Shape = (ThumbShape)value;
						break;
				}
			}
			//
			if (e.HasAttribute("Gamma")) { Gamma = MyConvert.ToSingle(e.GetAttribute("Gamma")); }
		}
	}
}
