/*
 * Base for slide frames: it holds a frame's area and stamp flag, writes and reads them as a fixed
 * record, and gives subclasses default handlers for editing, mouse and input events. Setting Area,
 * directly or through FileIn or Import, always calls Design so a subclass can lay itself out
 * again. The font helpers and Text_Form lay text out against a reference surface fitted inside 640
 * by 480 to the aspect ratio reached through Parent.Parent. Parent must therefore be set before
 * text or numbers are formatted.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Library
{
	public abstract class PreFrame
	{
		public PreSlide Parent;
		protected Rectangle my_area;
		public bool Stamp;

		public PreFrame()
		{
			Parent = null;
			my_area = Rectangle.Empty;
			Stamp = false;
		}

		public virtual string Type
		{
			get {return string.Empty;}
		}

		public int Version
		{
			get {return 0;}
		}

		public virtual int Mode
		{
			get {return 0;}
		}

		public Rectangle Area
		{
			get {return my_area;}
			set
			{
				my_area = value;
				Design();
			}
		}

		/// <summary>
		/// The record is ten bytes: a version byte, then left, top, width and height as 16-bit
		/// values, then 255 for a stamped frame or 0. The casts truncate coordinates outside the
		/// 16-bit range.
		/// </summary>
		public virtual void FileOut(FileStream f)
		{
			ByteStream.PutByte(f,(byte)Version);
			ByteStream.PutInt16(f,(short)Area.Left);
			ByteStream.PutInt16(f,(short)Area.Top);
			ByteStream.PutInt16(f,(short)Area.Width);
			ByteStream.PutInt16(f,(short)Area.Height);
			if (Stamp)
			{
				ByteStream.PutByte(f,255);
			}
			else
			{
				ByteStream.PutByte(f,0);
			}
		}

		/// <summary>
		/// Reads the record written by FileOut in the same order. A version above this class's
		/// Version throws before any other field is read, and any nonzero stamp byte counts as
		/// stamped.
		/// </summary>
		public virtual void FileIn(FileStream f)
		{
			int v = ByteStream.GetByte(f);
			if (v > Version)
			{
				throw new Exception("Library.PreFrame.FileIn - Updated version required");
			}

			int x = ByteStream.GetInt16(f);
			int y = ByteStream.GetInt16(f);
			int dx = ByteStream.GetInt16(f);
			int dy = ByteStream.GetInt16(f);
			Area = new Rectangle(x,y,dx,dy);

			if (ByteStream.GetByte(f) == 0)
			{
				Stamp = false;
			}
			else
			{
				Stamp = true;
			}
		}

		/// <summary>
		/// data must be a PreFrame or the cast throws; the area is copied into a new Rectangle and
		/// assigned through Area so that Design runs.
		/// </summary>
		public virtual void Import(object data)
		{
			PreFrame f = (PreFrame)data;
			Area = new Rectangle(f.Area.X,f.Area.Y,f.Area.Width,f.Area.Height);
			Stamp = f.Stamp;
		}

		public virtual void DoCut() {}
		public virtual void DoPaste() {}
		public virtual void DoUpdate(long index_from,long index_to) {}
		public virtual void DoEnter() {}
		public virtual void DoExit() {}

		public virtual bool HotSpot(int mx,int my,Size p_size)
		{
			return false;
		}

		public virtual bool MouseOn(int mx,int my,Control parent,Point p_pos,Size p_size)
		{
			return false;
		}

		public virtual bool MouseOff()
		{
			return false;
		}

		public virtual bool MouseDown(int mx,int my,Control parent,Point p_pos,Size p_size)
		{
			return false;
		}

		public virtual bool MouseDrag(int mx,int my,Control parent,Point p_pos,Size p_size)
		{
			return false;
		}

		public virtual bool MouseUp()
		{
			return false;
		}

		public virtual bool InputOn(int mx,int my,Control parent,Point p_pos,Size p_size)
		{
			return false;
		}

		public virtual bool InputOff(bool cancel)
		{
			return false;
		}

		public virtual bool Validate()
		{
			return false;
		}

		/// <summary>
		/// The default paints nothing and returns true, while the default mouse and input handlers
		/// return false.
		/// </summary>
		public virtual bool Paint(Graphics g,Size p_size,int step)
		{
			return true;
		}

		protected virtual void Design()
		{
		}

		/// <summary>
		/// Sunken input box: a white fill, an outer dark gray edge and an inner black edge along
		/// top and left, and a light gray inner edge along bottom and right.
		/// </summary>
		protected void Draw_Input(Graphics g,Rectangle r)
		{
			g.FillRectangle(Brushes.White,r);
			g.DrawLine(Pens.DarkGray,r.X,r.Y + r.Height,r.X,r.Y);
			g.DrawLine(Pens.DarkGray,r.X,r.Y,r.X + r.Width,r.Y);
			g.DrawLine(Pens.Black,r.X + 1,r.Y + r.Height - 1,r.X + 1,r.Y + 1);
			g.DrawLine(Pens.Black,r.X + 1,r.Y + 1,r.X + r.Width - 1,r.Y + 1);
			g.DrawLine(Pens.LightGray,r.X + r.Width - 1,r.Y + 1,r.X + r.Width - 1,r.Y + r.Height - 1);
			g.DrawLine(Pens.LightGray,r.X + r.Width - 1,r.Y + r.Height - 1,r.X + 1,r.Y + r.Height - 1);
		}

		protected void Draw_Text(Graphics g,Font f,Brush b,string t,int dx,int dy)
		{
			g.DrawString(t,f,b,dx,dy,StringFormat.GenericTypographic);
		}

		protected Size Measure(Graphics g,Font f,string t)
		{
			return g.MeasureString(t,f,0,StringFormat.GenericTypographic).ToSize();
		}

		/// <summary>
		/// Scales a point size to pixels on a surface d_size pixels tall, using 300 as the
		/// reference height; for example, d_size 480 with 30 points gives 48.
		/// </summary>
		protected float Font_Size(int d_size,int f_point)
		{
			return ((float)d_size / 300) * f_point;
		}

		protected FontStyle Font_Style(bool f_bold,bool f_under,bool f_italic)
		{
			FontStyle s = FontStyle.Regular;
			if (f_bold)
			{
				s |= FontStyle.Bold;
			}
			if (f_under)
			{
				s |= FontStyle.Underline;
			}
			if (f_italic)
			{
				s |= FontStyle.Italic;
			}
			return s;
		}

		/// <summary>
		/// Uses pixel units, so sizes from Font_Size apply directly.
		/// </summary>
		protected Font Make_Font(string f_name,float f_size,FontStyle f_style)
		{
			return new Font(f_name,f_size,f_style,GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Breaks text into LineItems that fit the frame's width. Spaces, tabs, newlines and the
		/// end of text only separate words; only '\r' ends a paragraph, emitting the current line
		/// or an empty item and restoring the indent, which applies to a paragraph's first line
		/// only. Returns an empty list when not even one line fits the frame height.
		/// </summary>
		protected ArrayList Text_Form(string text,bool word_wrap,bool scroll,int indent,
			string font_name,int font_point,bool font_bold,bool font_under,bool font_italic)
		{
			ArrayList T = new ArrayList();

			// compute usable work space (area)

			const int k_tall480 = 480;
			const int k_wide640 = 640;

			int work_wide;
			int work_tall;

			int work_sizex = 0;
			int work_sizey = 0;

			// first, compute max size within 640x480 based on current aspect ratio

			float r0 = (float)k_wide640 / (float)k_tall480;
			// For example, aspect 16:9 gives r1 of about 1.78, above 1.33, so the surface is 640
			// by 360; 5:4 gives 1.25, so it is 600 by 480.
			float r1 = (float)Parent.Parent.AspectX / Parent.Parent.AspectY;
			if (r1 > r0)
			{
				work_sizex = k_wide640;
				work_sizey = (int)(k_wide640 / r1);
			}
			else
			{
				work_sizex = (int)(k_tall480 * r1);
				work_sizey = k_tall480;
			}

			// compute usable work space (1 pixel == 1 / 1000)

			work_wide = (my_area.Width * work_sizex) / 1000;
			work_tall = (my_area.Height * work_sizey) / 1000;
			
			// allow for at least one line

			float f_size = Font_Size(work_sizey,font_point);
			// my_area is in thousandths of the reference surface, so a width of 500 on a 640
			// surface gives 320 usable pixels. A line takes 1.2 times the font's pixel size, so a
			// 48-pixel font gives 57.
			int ll = (int)(f_size * 1.2f);
			if (work_tall > ll)
			{
				// create measure pen (reference device size)

				Font f = Make_Font(font_name,f_size,Font_Style(font_bold,font_under,font_italic));
				// A 1x1 bitmap supplies a Graphics used only for measuring at reference size; both
				// are disposed after the loop.
				Bitmap b = new Bitmap(1,1);
				Graphics g = Graphics.FromImage(b);

				// build text lines for output

				string word = string.Empty;
				string line = string.Empty;
				bool break_used = false;
				bool limit = false;

				// INDENT

				string ind = new String(' ',indent);

				// PARAGRAPH LIMIT - make sure we don't flow off the bottom

				int y = 0;

				// Runs one step past the end, where c stays '\0', so the last word is flushed like
				// any other separator.
				for (int i = 0,ic = text.Length;(i <= ic);i++)
				{
					// get next character

					char c = '\0';
					if (i < ic)
					{
						c = text[i];
					}

					// separator or word wrap

					switch (c)
					{
						case '\0':
						case ' ':
						case '\t':
						case '\r':
						case '\n':
						if (word.Length > 0)
						{
							// pad between words - not on break line

							string pad = string.Empty;
							if (line.Length > 0)
							{
								// space must come before delimiter

								char lc = line[line.Length - 1];
								// Two spaces follow a line ending in '.' or ':', and one space
								// follows anything else.
								if ((lc == '.') ||(lc == ':'))
								{
									pad = new string(' ',2);
								}
								else
								{
									pad = new string(' ',1);
								}
							}

							// gather for wrapping

							string try_line = line + pad + word;
							bool wrapped = false;

							// compute line width for wrapping

							if (line.Length > 0)
							{
								// Only a nonempty line is measured, so a first word wider than the
								// frame is kept whole on its own line.
								Size s = Measure(g,f,ind + try_line);
								if (s.Width > work_wide)
								{
									// don't use text either way

									wrapped = true;

									// WORD WRAP
									if (word_wrap)
									{
										// set current line

										T.Add(new PreFrame.LineItem(ind + line,Measure(g,f,ind + line).Width * 1000 / work_sizex));
										// The emitted width is in thousandths of the reference
										// width, so 320 pixels of 640 gives 500; y then counts the
										// height used so far.
										y += ll;
										// Stops when another line would pass the frame bottom,
										// unless scrolling. This break only leaves the switch, so
										// limit carries it out of the loop.
										if (!scroll && ((y + ll) > work_tall))
										{
											// PARAGRAPH LIMIT
											limit = true;
											break;
										}

										// next line

										ind = string.Empty;
										// The word that did not fit starts the next line, which
										// gets no indent.
										line = word;
									}
									else
									{
										// NO WRAP

										break_used = true;
									}
								}
							}

							// update the work line

							if (!wrapped)
							{
								line = try_line;
							}
							word = string.Empty;
						}
						break;
					}

					if (limit)
					{
						break;
					}

					// set for break line

					if (c == '\r')
					{
						// set current line

						if (line.Length > 0)
						{
							T.Add(new PreFrame.LineItem(ind + line,Measure(g,f,ind + line).Width * 1000 / work_sizex));
						}
						else
						{
							// empty paragraph

							T.Add(new PreFrame.LineItem());
						}
						// Here break exits the for loop directly, ending layout with the paragraph
						// just emitted.
						y += ll;
						if (!scroll && ((y + ll) > work_tall))
						{
							// PARAGRAPH LIMIT
							break;
						}

						// next line

						ind = new string(' ',indent);
						break_used = false;
						line = string.Empty;
					}

					// terminate for last word to print

					if (c == '\0')
					{
						// Text ending with '\r' leaves line empty here, so no extra item is added.
						if (line.Length > 0)
						{
							T.Add(new PreFrame.LineItem(ind + line,Measure(g,f,ind + line).Width * 1000 / work_sizex));
						}
						break;
					}

					// usable literal

					switch (c)
					{
						case '\0':
						case ' ':
						case '\t':
						case '\r':
						case '\n':

						// use line
						break;

						default:

						// Without word wrap, once a line is full break_used drops every further
						// character until the next '\r'. The overflowing word is also lost,
						// because wrapped keeps it out of line.
						if (!break_used)
						{
							// add to word
							word = word + c;
						}
						break;
					}
				}

				g.Dispose();
				b.Dispose();
				f.Dispose();
			}

			return T;
		}

		/// <summary>
		/// s picks the format using the slide parent's number settings, and p is passed through to
		/// the formatter; any s outside 0 to 3 gives an empty string.
		/// </summary>
		protected string NumberText(decimal n,int s,int p)
		{
			string r = string.Empty;
			NumberFormatInfo f = Parent.Parent.InfoNumber;
			switch (s)
			{
				// none

				case 0:
				r = TextForm.SetNoFormat(n,p,f);
				break;

				// real

				case 1:
				r = TextForm.SetReal(n,p,f);
				break;

				// monetary

				case 2:
				r = TextForm.SetDollar(n,p,f);
				break;

				// percent

				case 3:
				r = TextForm.SetPercent(n,p,f);
				break;
			}
			return r;
		}

		/// <summary>
		/// One laid-out line: its text including any indent, and its width in thousandths of the
		/// reference surface width. The default is the empty line emitted for a blank paragraph.
		/// </summary>
		protected class LineItem
		{
			public string the_text;
			public int the_size;

			// constructors

			public LineItem()
			{
				the_text = string.Empty;
				the_size = 0;
			}

			public LineItem(string the_text,int the_size)
			{
				this.the_text = the_text;
				this.the_size = the_size;
			}

			public LineItem(PreFrame.LineItem item)
			{
				this.the_text = item.the_text;
				this.the_size = item.the_size;
			}
		}
	}
}
