/*
 * Places scaled macro drawings, signature capture boxes and signature date fields onto the canvas,
 * manages pages and columns, and prints, previews or serializes the result. Each placement appends
 * to the shared fonts, contents, sigcaps or sigdates list and marks its page through Dirty.
 * TransStart snapshots the list counts and a copy of the state, so TransStop can roll back by
 * trimming each list to its saved length; page deletion is refused while any snapshot is open.
 * FileOut writes a tagged binary stream of page settings, fonts and then each list in order, which
 * DataOut and TextOut return as bytes or Base64, and TextIn decodes Base64 back into DataIn.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Library;

namespace Library
{
	public partial class Canvas
	{
		/// <summary>
		/// Fits the macro into the box px,py,sx,sy while keeping macro.Ratio, centring it on the
		/// spare axis, then turns each item into canvas content in that fitted rectangle. Item
		/// coordinates are fractions of the fitted width and height, so each one is placed as rx +
		/// fraction * rw (or ry + fraction * rh). Sub-macros recurse with their own box, so nesting
		/// scales all the way down.
		/// </summary>
		public void PutMacro(int px, int py, int sx, int sy, MacroList macro)
		{
			int				pnum = PageNumber;
			int				rx = 0;
			int				ry = 0;
			int				rw = 0;
			int				rh = 0;

			// Box aspect ratio. For example, sx=200, sy=100 gives 2.0; with macro.Ratio 1.0 the
			// box is too wide, so w = 100, rx = px + 50, rw = 100 and rh = 100.
			float			ra = (float) sx / (float) sy;

			if (ra > macro.Ratio)
			{
				int w = (int) (sy * macro.Ratio);

				rx = px + ((sx - w) / 2);
				ry = py;
				rw = w;
				rh = sy;
			}
			else
			{
				// Box is as wide as or narrower than the macro, so the full width is used and the
				// height is derived and centred vertically.
				int h = (int) (sx / macro.Ratio);

				rx = px;
				ry = py + ((sy - h) / 2);
				rw = sx;
				rh = h;
			}

			int		n = macro.Count;

			for (int i = 0; i < n; i++)
			{
				MacroItem	item = macro[i];
				if (item is MacroText)
				{
					MacroText text = (MacroText) item;
					// Empty text or a zero font size adds no content.
					if ((text.Text.Length > 0) && (text.FSize > 0))
					{
						RectangleF	trect = text.GetRect(macro);
						// Text rectangle scaled from fractions of the fitted area into canvas
						// units.
						Rectangle	rect = new Rectangle(rx + (int) (trect.X * rw), ry + (int) (trect.Y * rh), (int) (rw * trect.Width), (int) (rh * trect.Height));
						// Font size scales with the fitted height. For example, FSize * rh = 200
						// gives 200 / 20 = 10; the division is integer, so small products round
						// down to 0.
						int			fsize = (int) (text.FSize * rh) / 20;

						bool		fbold = ((text.FStyle & FontStyle.Bold)      != 0);
						bool		funder = ((text.FStyle & FontStyle.Underline) != 0);
						bool		fitalic = ((text.FStyle & FontStyle.Italic)    != 0);
						bool		fsuper = false;
						bool		fsub = false;

						// Macro text never uses superscript or subscript; only bold, underline and
						// italic are taken from FStyle.
						int			fnum = LoadFont(text.FName, fsize, fbold, funder, fitalic, fsuper, fsub);

						MyWord		word = new MyWord();
						word.page = pnum;
						word.pdraw = rect.Location;
						word.sdraw = rect.Size;
						word.c_text = text.TheColor;
						word.fnum = fnum;
						word.text = text.Text;

						Dirty(word.page, ColorTest(word.c_text));
						contents.Add(word);
					}
				}
				if (item is MacroLine)
				{
					MacroLine	line = (MacroLine) item;
					int			k = line.List.Count;
					// A line needs at least two points; each consecutive pair becomes one separate
					// MyLine segment.
					if (k > 1)
					{
						// Stroke width scales with the fitted height and is clamped to 1..360. For
						// example, Wide 0.005 with rh 100 truncates to 0 and is raised to 1.
						int		wide = (int) (line.Wide * rh);

						if (wide < 1) wide = 1;
						if (wide > 360) wide = 360;

						for (int j = 1; j < k; j++)
						{
							PointF	prev = (PointF) line.List[j - 1];
							PointF	curr = (PointF) line.List[j];

							MyLine	actual = new MyLine();
							actual.page = pnum;
							actual.a.X = rx + (int) (prev.X * rw);
							actual.a.Y = ry + (int) (prev.Y * rh);
							actual.b.X = rx + (int) (curr.X * rw);
							actual.b.Y = ry + (int) (curr.Y * rh);
							actual.wide = wide;
							actual.c_line = line.TheColor;

							Dirty(actual.page, ColorTest(actual.c_line));
							contents.Add(actual);
						}
					}
				}
				if (item is MacroPath)
				{
					MacroPath	path = (MacroPath) item;
					// The path is copied before Flatten, so the macro's own path keeps its curves
					// while the copy is reduced to straight segments.
					GraphicsPath main = new GraphicsPath(path.Path.PathPoints, path.Path.PathTypes);
					main.Flatten();

					PointF[]	points = main.PathPoints;
					main.Dispose();

					// A flattened path with fewer than two points adds nothing.
					if (points.Length > 1)
					{
						int		wide = (int) (path.Wide * rh);

						if (wide < 1) wide = 1;
						if (wide > 360) wide = 360;

						MyPoly	actual = new MyPoly();
						actual.page = pnum;

						actual.points = new Point[points.Length];
						for (int j = 0; j < points.Length; j++)
						{
							actual.points[j].X = rx + (int) (points[j].X * rw);
							actual.points[j].Y = ry + (int) (points[j].Y * rh);
						}

						actual.wide = wide;

						actual.d_line = path.Draw;
						actual.d_fill = path.Fill;
						actual.c_line = path.TheColor;
						// Outline and fill both take the single path colour; Dirty is called only
						// for the parts that are actually drawn.
						actual.c_fill = path.TheColor;

						if (actual.d_line) Dirty(actual.page, ColorTest(actual.c_line));
						if (actual.d_fill) Dirty(actual.page, ColorTest(actual.c_fill));
						
						contents.Add(actual);
					}
				}
				if (item is MacroImage)
				{
					MacroImage	image = (MacroImage) item;
					Bitmap		bitmap = image.TheImage;
					if (bitmap != null)
					{
						RectangleF	irect = image.GetRect();
						// Image rectangle scaled from fractions of the fitted area, the same way
						// as text.
						Rectangle	rect = new Rectangle(rx + (int) (rw * irect.X), ry + (int) (rh * irect.Y), (int) (rw * irect.Width), (int) (rh * irect.Height));

						MyImage		mi = new MyImage();
						mi.page = pnum;
						mi.pdraw = rect.Location;
						mi.sdraw = rect.Size;

						// The checksum comes from the bitmap's Tag when that holds a long;
						// otherwise Imaging.CRC32 computes it.
						long		crc = 0;
						if (bitmap.Tag is long)
						{
							crc = (long) bitmap.Tag;
						}
						else
						{
							crc = Imaging.CRC32(bitmap);
						}

						// A non-zero checksum is compared against earlier images. The loop does
						// not stop at the first match, so refer ends on the last matching index,
						// which always lies before this new item.
						if (crc != 0)
						{
							for (int k = 0; k < contents.Count; k++)
							{
								MyContent	cont = (MyContent) contents[k];
								if ((cont is MyImage) && (((MyImage) cont).crc == crc))
								{
									mi.refer = k;
								}
							}
						}

						// Only an image that refers to no earlier one keeps its own checksum,
						// cache and bitmap; a referring image carries just its position and size.
						if (mi.refer == -1)
						{
							mi.crc = crc;
							mi.cache = image.Cache;
							mi.bshow = bitmap;
						}

						Dirty(mi.page, 2);
						contents.Add(mi);
					}
				}
				if (item is MacroSub)
				{
					MacroSub	ms = (MacroSub) item;
					MacroList	ml = ms.TheMacro;
					if (ml != null)
					{
						RectangleF	irect = ms.GetRect();
						Rectangle	rect = new Rectangle(rx + (int) (rw * irect.X), ry + (int) (rh * irect.Y), (int) (rw * irect.Width), (int) (rh * irect.Height));

						// Sub-macros are placed recursively in their scaled rectangle, on the same
						// page as the parent.
						PutMacro(rect.X, rect.Y, rect.Width, rect.Height, ml);
					}
				}
			}
		}

		/// <summary>
		/// Point and Size convenience form of the call below.
		/// </summary>
		public void PutSigCap(Point pdraw, Size sdraw, string name, bool system, bool certify)
		{
			PutSigCap(pdraw.X, pdraw.Y, sdraw.Width, sdraw.Height, name, system, certify);
		}
		public void PutSigCap(int px, int py, int sx, int sy, string name, bool system, bool certify)
		{
			// Signature capture names must be unique; a second box with the same name throws.
			if (FindSigCap(name) != null) throw new Exception("Library.Canvas.PutSigCap - Duplicate name \"" + name + "\"");

			MySigCap	sigcap = new MySigCap();
			sigcap.page = state.page.number;
			// A zero coordinate means "use the cursor", so a box can never be placed explicitly at
			// X or Y zero.
			if (px == 0) sigcap.pdraw.X = state.cursor.pdraw.X; else sigcap.pdraw.X = px;
			if (py == 0) sigcap.pdraw.Y = state.cursor.pdraw.Y; else sigcap.pdraw.Y = py;
			sigcap.sdraw.Width = sx;
			sigcap.sdraw.Height = sy;
			sigcap.name = name;
			sigcap.system = system;
			sigcap.certify = certify;
			// Ink colour is the current text colour at the moment of placement.
			sigcap.c_ink = state.color.c_text;

			Dirty(sigcap.page, ColorTest(sigcap.c_ink));
			sigcaps.Add(sigcap);
		}
		/// <summary>
		/// Joins all capture names with tabs and splits them again, giving an array in placement
		/// order. With no captures the result is a zero-length array rather than one empty string.
		/// </summary>
		public string[] SigCapList()
		{
			string[]	result = new string[0];
			string		text = string.Empty;

			foreach (MySigCap sigcap in sigcaps)
			{
				if (text.Length > 0) text += '\t';
				text += sigcap.name;
			}

			if (text.Length > 0) result = text.Split('\t');

			return result;
		}
		/// <summary>
		/// Same join-and-split as SigCapList, but keeps only date fields whose link equals the
		/// given name, compared case-insensitively.
		/// </summary>
		public string[] SigDateList(string link)
		{
			string[]	result = new string[0];
			string		text = string.Empty;

			foreach (MySigDate sigdate in sigdates)
			{
				if (string.Compare(sigdate.link, link, true) == 0)
				{
					if (text.Length > 0) text += '\t';
					text += sigdate.name;
				}
			}

			if (text.Length > 0) result = text.Split('\t');

			return result;
		}
		public bool HasSigCap(string name)
		{
			if (FindSigCap(name) == null) return false;

			return true;
		}
		public CanvasSigCap GetSigCap(string name)
		{
			MySigCap	sigcap = FindSigCap(name);
			if (sigcap == null) throw new Exception("Library.Canvas.GetSigCap - Name \"" + name + "\" not found.");

			return sigcap.ObjectSigCap();
		}
		/// <summary>
		/// Stores the signed flag and bitmap on the named capture, then updates every date field
		/// linked to it, compared case-insensitively.
		/// </summary>
		public void SetSigCap(string name, CanvasSigCap data)
		{
			MySigCap	sigcap = FindSigCap(name);
			if (sigcap == null) throw new Exception("Library.Canvas.SetSigCap - Name \"" + name + "\" not found.");

			sigcap.signed = data.signed;
			sigcap.bshow = data.bitmap;

			DateTime	now = DateTime.Now;
			// DateTime with zero ticks stands for "not signed" on a linked date field.
			DateTime	zero = new DateTime(0);
			foreach (MySigDate sigdate in sigdates)
			{
				if (string.Compare(name, sigdate.link, true) == 0)
				{
					if (sigcap.signed) sigdate.dshow = now;
					else sigdate.dshow = zero;
					// A throwaway 1x1 bitmap supplies a Graphics object for TextSize, which
					// re-measures the field at the device's vertical resolution; both are disposed
					// right after.
					Bitmap bitmap = new Bitmap(1, 1);
					Graphics gmap = Graphics.FromImage(bitmap);
					sigdate.sdraw = TextSize(sigdate.text, (MyFont) fonts[sigdate.fnum], device.paper.ppi.Height, gmap);
					gmap.Dispose();
					bitmap.Dispose();
				}
			}
		}
		public CanvasSigTag GetSigTag(string name)
		{
			MySigCap	sigcap = FindSigCap(name);
			if (sigcap == null) throw new Exception("Library.Canvas.GetSigTag - Name \"" + name + "\" not found.");

			return sigcap.ObjectSigTag();
		}

		public void PutSigDate(string link, string name)
		{
			PutSigDate(link, name, "d");
		}
		/// <summary>
		/// Date fields sit at the current cursor position and use the current state font and text
		/// colour. Names must be unique, as with captures.
		/// </summary>
		public void PutSigDate(string link, string name, string format)
		{
			if (FindSigDate(name) != null) throw new Exception("Library.Canvas.PutSigDate - Duplicate name \"" + name + "\"");

			MySigDate	sigdate = new MySigDate();
			sigdate.page = state.page.number;
			sigdate.pdraw.X = state.cursor.pdraw.X;
			sigdate.pdraw.Y = state.cursor.pdraw.Y;
			sigdate.link = link;
			sigdate.name = name;
			sigdate.format = format;
			// Loads (or reuses) the font for the current state, so fnum is an index into fonts
			// that FileOut later writes as a single byte.
			sigdate.fnum = LoadFont(state.font.name, state.font.size, state.font.bold, state.font.under, state.font.italic, state.font.super, state.font.sub);
			sigdate.c_text = state.color.c_text;

			Dirty(sigdate.page, ColorTest(sigdate.c_text));
			sigdates.Add(sigdate);
		}
		public bool HasSigDate(string name)
		{
			if (FindSigDate(name) == null) return false;

			return true;
		}
		public CanvasSigDate GetSigDate(string name)
		{
			MySigDate	sigdate = FindSigDate(name);
			if (sigdate == null) throw new Exception("Library.Canvas.GetSigDate - Name \"" + name + "\" not found.");

			return sigdate.ObjectSigDate();
		}

		/// <summary>
		/// Appends a page of the current default page size.
		/// </summary>
		public void Append()
		{
			Append(state.page.psize);
		}
		public void Append(Size psize)
		{
			DoAppend(psize);
		}
		public void Insert(int pnum)
		{
			Insert(pnum, state.page.psize);
		}
		/// <summary>
		/// pnum must lie in 1..total; a page past the end cannot be inserted, so Append is used for
		/// that.
		/// </summary>
		public void Insert(int pnum, Size psize)
		{
			int		apnum = pnum;

			if ((apnum < 1) || (apnum > state.page.total)) throw new Exception("Library.Canvas.Insert - Invalid page");

			DoInsert(pnum, psize);
		}
		/// <summary>
		/// Removes a page. The sign of pnum selects when the chain is reset and the cursor sent to
		/// the home page; the page itself is chosen by the absolute value.
		/// </summary>
		public void Delete(int pnum)
		{
			// Rollback in TransStop trims lists back to saved counts and so assumes items are only
			// appended since TransStart; deleting a page inside a transaction is refused.
			if (stack.Count > 0) throw new Exception("Library.Canvas.Delete - Cannot delete inside a transaction");

			int		apnum = Math.Abs(pnum);

			if ((apnum < 1) || (apnum > state.page.total)) throw new Exception("Library.Canvas.Delete - Invalid page");

			// Positive pnum resets only when the current page is the one being deleted; negative
			// pnum resets only when the current page is a different one.
			if (pnum > 0)
			{
				if (state.page.number == apnum)
				{
					state.chain.Reset();
					HomePage();
				}
			}
			else if (state.page.number != apnum)
			{
				state.chain.Reset();
				HomePage();
			}

			DoDelete(pnum);
		}

		public Size GetPageSize()
		{
			return GetPageSize(PageNumber);
		}
		/// <summary>
		/// Only the lower bound is checked here; the page list handles numbers past the end.
		/// </summary>
		public Size GetPageSize(int pnum)
		{
			if (pnum < 1) throw new Exception("Library.Canvas.GetPageSize - Invalid page");

			return state.page.GetSize(pnum);
		}
		public void SetPageSize(Size psize)
		{
			SetPageSize(PageNumber, psize);
		}
		public void SetPageSize(int pnum, Size psize)
		{
			if (pnum < 1) throw new Exception("Library.Canvas.SetPageSize - Invalid page");

			state.page.SetSize(pnum, psize);
		}
		public int GetPageForm()
		{
			return GetPageForm(PageNumber);
		}
		public int GetPageForm(int pnum)
		{
			if (pnum < 1) throw new Exception("Library.Canvas.GetPageSize - Invalid page");

			return state.page.GetForm(pnum);
		}
		public CanvasRenderMode GetPageRender()
		{
			return GetPageRender(PageNumber);
		}
		public CanvasRenderMode GetPageRender(int pnum)
		{
			if (pnum < 1) throw new Exception("Library.Canvas.GetPageRender - Invalid page");

			return state.page.GetRender(pnum);
		}
		public void SetPageRender(CanvasRenderMode render)
		{
			SetPageRender(PageNumber, render);
		}
		public void SetPageRender(int pnum, CanvasRenderMode render)
		{
			if (pnum < 1) throw new Exception("Library.Canvas.SetPageRender - Invalid page");

			state.page.SetRender(pnum, render);
		}

		public Rectangle GetColArea()
		{
			return GetColArea(ColumnNumber);
		}
		/// <summary>
		/// Area of column cnum on the current page, as computed by the state.
		/// </summary>
		public Rectangle GetColArea(int cnum)
		{
			if (cnum < 1) throw new Exception("Library.Canvas.GetColArea - Invalid column");

			int		pnum = PageNumber;

			return state.GetArea(pnum, cnum);
		}
		public int GetColWidth()
		{
			return GetColWidth(ColumnNumber);
		}
		/// <summary>
		/// Columns past the end of the list report the default for the current page, without adding
		/// that default to the list.
		/// </summary>
		public int GetColWidth(int cnum)
		{
			if (cnum < 1) throw new Exception("Library.Canvas.GetColWidth - Invalid column");

			InfoColumn	ic = null;

			if (cnum > state.column.list.Count)
			{
				ic = state.DefInfoColumn(PageNumber);
			}
			else
			{
				ic = (InfoColumn) state.column.list[cnum - 1];
			}

			return ic.width;
		}
		public void SetColWidth(int width)
		{
			SetColWidth(ColumnNumber, width);
		}
		/// <summary>
		/// Setting a column past the end first grows the list with default entries, calling
		/// DefInfoColumn once per entry. For example, with 1 column and cnum 3, two entries are
		/// added and then list[2] gets the width.
		/// </summary>
		public void SetColWidth(int cnum, int width)
		{
			if (cnum < 1) throw new Exception("Library.Canvas.SetColWidth - Invalid column");

			if (cnum > state.column.list.Count)
			{
				InfoColumn	ic = state.DefInfoColumn(PageNumber);
				while (cnum > state.column.list.Count)
				{
					state.column.list.Add(ic);
					ic = state.DefInfoColumn(PageNumber);
				}
			}

			((InfoColumn) state.column.list[cnum - 1]).width = width;
		}
		public int GetColSpace()
		{
			return GetColSpace(ColumnNumber);
		}
		public int GetColSpace(int cnum)
		{
			if (cnum < 1) throw new Exception("Library.Canvas.GetColSpace - Invalid column");

			InfoColumn	ic = null;

			if (cnum > state.column.list.Count)
			{
				ic = state.DefInfoColumn(PageNumber);
			}
			else
			{
				ic = (InfoColumn) state.column.list[cnum - 1];
			}

			return ic.space;
		}
		public void SetColSpace(int space)
		{
			SetColSpace(ColumnNumber, space);
		}
		/// <summary>
		/// Same growth rule as SetColWidth, applied to column spacing.
		/// </summary>
		public void SetColSpace(int cnum, int space)
		{
			if (cnum < 1) throw new Exception("Library.Canvas.SetColSpace - Invalid column");

			if (cnum > state.column.list.Count)
			{
				InfoColumn	ic = state.DefInfoColumn(PageNumber);
				while (cnum > state.column.list.Count)
				{
					state.column.list.Add(ic);
					ic = state.DefInfoColumn(PageNumber);
				}
			}

			((InfoColumn) state.column.list[cnum - 1]).space = space;
		}
		/// <summary>
		/// Starts a new column when depth more units would pass the bottom margin. For example,
		/// area height 1000, MarginBottom 50 and CursorY 900: depth 60 gives 960 &gt; 950 and moves
		/// on, while depth 40 stays.
		/// </summary>
		public void Depth(int depth)
		{
			Rectangle	area = GetColArea();

			if (CursorY + depth > (area.Height - MarginBottom)) NewColumn();
		}

		/// <summary>
		/// Stores the page number, offset by PageMarkBase, under key in several padded forms, and
		/// its spoken form under three case variants. For example, page 7 gives "7", "__7", "____7"
		/// and "______7".
		/// </summary>
		public void PageMark(string key)
		{
			int			page = PageNumber - PageMarkBase;
			string		pipz = page.ToString();

			Hashtable	dict = new Hashtable();

			dict["0"]		= pipz;
			// Padding uses two underscores for each missing digit, so narrower numbers keep
			// roughly the width of wider ones.
			dict["00"]		= new string('_', Math.Max(0, 2 - pipz.Length) * 2) + pipz;
			dict["000"]		= new string('_', Math.Max(0, 3 - pipz.Length) * 2) + pipz;
			dict["0000"]	= new string('_', Math.Max(0, 4 - pipz.Length) * 2) + pipz;

			DictSet(key, pipz, dict);

			// The text form comes from NumberToText_en and is stored as given, lower-cased and
			// upper-cased under the suffixed keys.
			string cipz = ((NumberToText) new NumberToText_en()).Integer(page);

			DictSet(key + "_WordLower", cipz.ToLower());
			DictSet(key + "_WordCap", cipz);
			DictSet(key + "_WordUpper", cipz.ToUpper());
		}

		/// <summary>
		/// Renders one page to a new bitmap; the page must lie in 1..total.
		/// </summary>
		public Bitmap Draw(int pnum)
		{
			Bitmap	result = null;

			if ((pnum <= 0) || (pnum > state.page.total)) throw new Exception("Library.Canvas.Draw - Invalid page");

			result = MakeBitmap(pnum);

			return result;
		}

		public void Print(string name)
		{
			Form		owner = Form.ActiveForm;
			Print(name, owner, null);
		}
		public void Print(string name, System.Windows.Window owner)
		{
			Print(name, owner, null);
		}
		public void Print(string name, System.Windows.Window owner, XmlElement e)
		{
			// WPF window owners are converted to a Forms owner so that every overload ends in the
			// Forms version.
			Form	wform = UIThunk.WindowToForm(owner);
			Print(name, wform, e);
		}
		public void Print(string name, Form owner)
		{
			Print(name, owner, null);
		}
		/// <summary>
		/// Prints every page, from 1 to total, on the named device. When p_win is set, a progress
		/// form with a shadow form behind it is shown over the owner, or over the active form when
		/// no owner is given, for the duration of the print.
		/// </summary>
		public void Print(string name, Form owner, XmlElement e)
		{
			if (device.name.Length == 0) throw new Exception("Library.Canvas.Print - Device unknown");
			if (state.page.total == 0) throw new Exception("Library.Canvas.Print - Empty");

			FormCanvas	fc = null;
			FormShadow	fs = null;

			if (p_win)
			{
				Form	powner = owner;
				if (powner == null) powner = Form.ActiveForm;

				fc = new FormCanvas(name, device.name);
				// Optional XML element supplies localized text for the progress form's controls.
				if (e != null) LangManager.PullControl(e, fc);

				fs = new FormShadow();
				fs.Start(powner);

				fc.Start(powner);
	
				fs.ShadowTo(fc);
				fs.FadeIn(fc);
			}

			try
			{
				int		firstpage = 1;
				int		lastpage = state.page.total;

				// MyPrint pulls page information and drawing through the PageQuery and PagePrint
				// callbacks.
				MyPrint	printer = new MyPrint(name, firstpage, lastpage, device.name, new CallbackPageQuery(PageQuery), new CallbackPagePrint(PagePrint));
				printer.Print();
			}
			catch
			{
				throw;
			}
			finally
			{
				// Runs even when printing throws, so the progress and shadow forms are always
				// faded out, stopped and disposed before the exception propagates.
				if (p_win)
				{
					fs.FadeOut(fc);
					fs.Stop();
					fc.Stop();
					fs.Dispose();
					fc.Dispose();
				}
			}
		}
		/// <summary>
		/// Prints one page with no progress window; the page must lie in 1..total.
		/// </summary>
		public void PrintPage(string name, int pnum)
		{
			if (device.name.Length == 0) throw new Exception("Library.Canvas.Print - Device unknown");
			if ((pnum <= 0) || (pnum > state.page.total)) throw new Exception("Library.Canvas.Print - Invalid page");

			int		firstpage = pnum;
			int		lastpage = pnum;

			MyPrint	printer = new MyPrint(name, firstpage, lastpage, device.name, new CallbackPageQuery(PageQuery), new CallbackPagePrint(PagePrint));
			printer.Print();
		}

		/// <summary>
		/// Opens a transaction by pushing the current list lengths and a copy of the state.
		/// Transactions nest, and each TransStop pops the most recent one.
		/// </summary>
		public void TransStart()
		{
			MyTrans		trans = new MyTrans();
			trans.num_fonts = fonts.Count;
			trans.num_contents = contents.Count;
			trans.num_sigcaps = sigcaps.Count;
			trans.num_sigdates = sigdates.Count;
			trans.state.Copy(state);
			stack.Push(trans);
		}
		/// <summary>
		/// Commit simply drops the snapshot and keeps everything added. Rollback restores the state
		/// and frees and removes every font, content, capture and date added since the matching
		/// TransStart.
		/// </summary>
		public void TransStop(bool commit)
		{
			if (stack.Count == 0) throw new Exception("Library.Canvas - Stack empty");

			MyTrans		trans = (MyTrans) stack.Pop();

			if (commit == false)
			{
				state.Copy(trans.state);
				int		n1 = fonts.Count;
				if (n1 > trans.num_fonts)
				{
					// Removes from the end backwards, so indexes below the saved count never
					// shift. For example, 3 fonts saved and 5 now removes index 4 and then index
					// 3.
					for (int i = n1; i > trans.num_fonts; i--)
					{
						MyFont	f = (MyFont) fonts[i - 1];
						f.Free();
						fonts.RemoveAt(i - 1);
					}
				}
				n1 = contents.Count;
				if (n1 > trans.num_contents)
				{
					// Image references point only to earlier contents, so trimming the tail leaves
					// no surviving image referring to a removed one.
					for (int i = n1; i > trans.num_contents; i--)
					{
						MyContent	c = (MyContent) contents[i - 1];
						c.Free();
						contents.RemoveAt(i - 1);
					}
				}

				n1 = sigcaps.Count;
				if (n1 > trans.num_sigcaps)
				{
					for (int i = n1; i > trans.num_sigcaps; i--)
					{
						MySigCap	sig = (MySigCap) sigcaps[i - 1];
						sig.Free();
						sigcaps.RemoveAt(i - 1);
					}
				}

				n1 = sigdates.Count;
				if (n1 > trans.num_sigdates)
				{
					for (int i = n1; i > trans.num_sigdates; i--)
					{
						MySigDate	sig = (MySigDate) sigdates[i - 1];
						sig.Free();
						sigdates.RemoveAt(i - 1);
					}
				}
			}
		}

		/// <summary>
		/// Loads every page bitmap into the preview while its updates are suspended, then resumes
		/// once at the end.
		/// </summary>
		public void ToPreview(CtrlPreview preview)
		{
			preview.Suspend();

			for (int i = 1; i <= state.page.total; i++)
			{
				int			index = preview.Add(MakeBitmap(i));

				// While signatures are not locked, each non-system capture on the page becomes a
				// clickable hot spot carrying its tag, with its area computed against that page's
				// size.
				if (SigLock == false)
				{
					int			nsc = sigcaps.Count;
					for (int j = 0; j < nsc; j++)
					{
						MySigCap	sigcap = (MySigCap) sigcaps[j];

						if (sigcap.page == i)
						{
							if (sigcap.system == false)
							{
								Size		size = ((InfoPage) state.page.list[i - 1]).size;
								RectangleF	area = sigcap.Area(size);
								CanvasSigTag	tag = sigcap.ObjectSigTag();
								preview.HotSpotAdd(index, area, tag, true);
							}
						}
					}
				}
			}

			preview.Resume();
		}
		/// <summary>
		/// Base64 form of the binary canvas stream from DataOut.
		/// </summary>
		public string TextOut()
		{
			byte[]		data = DataOut();
			string		text = Convert.ToBase64String(data);

			return text;
		}
		/// <summary>
		/// Writes the canvas to a temporary file through FileOut, reads the bytes back and deletes
		/// the file.
		/// </summary>
		public byte[] DataOut()
		{
			string	fname = Path.GetTempFileName();
			FileOut(fname);
			byte[]	data = RawFile.Read(fname);
			File.Delete(fname);

			return data;
		}
		/// <summary>
		/// Record layout: header, then 255 with the default page size, 254 with a count and
		/// per-page sizes, 253 with a count and per-page render modes, then tagged records 1 for
		/// fonts, 2 for words, 3 for lines, 4 for polygons, 5 for images, 6 for captures and 7 for
		/// dates, ending with a 0 byte.
		/// </summary>
		public void FileOut(string fname)
		{
			UTF8Encoding	utf8 = new UTF8Encoding();

			FileStream		s = new FileStream(fname, FileMode.Create, FileAccess.Write);
			try
			{

			CanvasHead		cgHead = new CanvasHead();
			cgHead.Write(s);

			ByteStream.PutByte(s, 255);
			ByteStream.PutInt32(s, state.page.psize.Width);
			ByteStream.PutInt32(s, state.page.psize.Height);

			ByteStream.PutByte(s, 254);
			ByteStream.PutInt16(s, (short) state.page.total);
			for (int i = 0; i < state.page.total; i++)
			{
				Size	ps = state.page.GetSize(i + 1);
				ByteStream.PutInt32(s, ps.Width);
				ByteStream.PutInt32(s, ps.Height);
			}

			ByteStream.PutByte(s, 253);
			ByteStream.PutInt16(s, (short) state.page.total);
			for (int i = 0; i < state.page.total; i++)
			{
				byte	a = (byte) state.page.GetRender(i + 1);
				ByteStream.PutByte(s, a);
			}

			// Fonts are written before any content in list order, so the fnum byte in word and
			// date records matches the position of the font record.
			int		max_num;

			max_num = fonts.Count;
			for (int i = 0; i < max_num; i++)
			{
				MyFont	mf = (MyFont) fonts[i];

				ByteStream.PutByte(s, 1);

				byte[]	sfont = utf8.GetBytes(mf.name);
				int		nsfont = sfont.Length;
				ByteStream.PutInt16(s, (short) nsfont);
				s.Write(sfont, 0, nsfont);
	
				ByteStream.PutByte(s, (byte) mf.size);

				// Style bits: bold 1, underline 2, italic 4, superscript 16, subscript 32. For
				// example, bold italic is 5.
				byte	style = 0;
				if (mf.bold) style |= 1;
				if (mf.under) style |= 2;
				if (mf.italic) style |= 4;
				if (mf.super) style |= 16;
				if (mf.sub) style |= 32;
				ByteStream.PutByte(s, style);
			}

			max_num = contents.Count;
			for (int i = 0; i < max_num; i++)
			{
				MyContent	cont = (MyContent) contents[i];

				if (cont is MyWord)
				{
					MyWord	ts = (MyWord) cont;

					ByteStream.PutByte(s, 2);

					// Positions and page numbers are written as 16-bit values, so they must fit in
					// a short to round-trip; strings are UTF-8 bytes with a 16-bit length prefix.
					ByteStream.PutInt16(s, (short) ts.page);
					ByteStream.PutInt16(s, (short) ts.pdraw.X);
					ByteStream.PutInt16(s, (short) ts.pdraw.Y);
					ByteStream.PutByte(s, (byte) ts.fnum);
					ByteStream.PutInt32(s, ts.c_text.ToArgb());

					byte[]	stext = utf8.GetBytes(ts.text);
					int		nstext = stext.Length;
					ByteStream.PutInt16(s, (short) nstext);
					s.Write(stext, 0, nstext);
				}

				if (cont is MyLine)
				{
					MyLine	l = (MyLine) cont;

					ByteStream.PutByte(s, 3);

					ByteStream.PutInt16(s, (short) l.page);
					ByteStream.PutInt16(s, (short) l.a.X);
					ByteStream.PutInt16(s, (short) l.a.Y);
					ByteStream.PutInt16(s, (short) l.b.X);
					ByteStream.PutInt16(s, (short) l.b.Y);
					ByteStream.PutInt16(s, (short) l.wide);
					ByteStream.PutInt32(s, l.c_line.ToArgb());
				}

				if (cont is MyPoly)
				{
					MyPoly	poly = (MyPoly) cont;

					ByteStream.PutByte(s, 4);

					ByteStream.PutInt16(s, (short) poly.page);

					int		num = poly.points.Length;

					ByteStream.PutInt16(s, (short)num);
					for (int j = 0; j < num; j++)
					{
						ByteStream.PutInt16(s, (short) poly.points[j].X);
						ByteStream.PutInt16(s, (short) poly.points[j].Y);
					}

					ByteStream.PutInt16(s, (short) poly.wide);

					byte	mode = 0;
					if (poly.d_line) mode |= 1;
					if (poly.d_fill) mode |= 2;

					ByteStream.PutByte(s, mode);
					ByteStream.PutInt32(s, poly.c_line.ToArgb());
					ByteStream.PutInt32(s, poly.c_fill.ToArgb());
				}

				if (cont is MyImage)
				{
					MyImage	image = (MyImage) cont;
	
					ByteStream.PutByte(s, 5);
	
					ByteStream.PutInt16(s, (short) image.page);
					ByteStream.PutInt16(s, (short) image.pdraw.X);
					ByteStream.PutInt16(s, (short) image.pdraw.Y);
					ByteStream.PutInt16(s, (short) image.sdraw.Width);
					ByteStream.PutInt16(s, (short) image.sdraw.Height);
	
					// A referring image writes flag 0 and the index of the earlier content item;
					// an image with its own data writes flag 1, a 32-bit length and the encoded
					// bytes.
					int		source = image.refer;
					if (source != -1)
					{
						ByteStream.PutByte(s, 0);
						ByteStream.PutInt16(s, (short) source);
					}
					else
					{
						ByteStream.PutByte(s, 1);

						byte[]	idata = null;
						// Encoded bytes come from the cache when it is valid; otherwise the bitmap
						// is saved to a temporary file, read back, and stored in the cache for
						// later writes.
						if (image.CacheValid)
						{
							idata = CacheIn(image.CacheFile(i_type));
						}

						if (idata == null)
						{
							string	tname = Path.GetTempFileName();

							ImageSave(image.bshow, tname);

							FileStream	sm = new FileStream(tname, FileMode.Open, FileAccess.Read);

							int		isize = (int) sm.Length;
							idata = new byte[isize];
							sm.Read(idata, 0, isize);

							sm.Close();

							File.Delete(tname);

							if (image.CacheValid)
							{
								CacheOut(image.CacheFile(i_type), idata);
							}
						}

						ByteStream.PutInt32(s, idata.Length);
						s.Write(idata, 0, idata.Length);
					}
				}
			}

			max_num = sigcaps.Count;
			for (int i = 0; i < max_num; i++)
			{
				MySigCap	sigcap = (MySigCap) sigcaps[i];

				ByteStream.PutByte(s, 6);

				ByteStream.PutInt16(s, (short) sigcap.page);
				ByteStream.PutInt16(s, (short) sigcap.pdraw.X);
				ByteStream.PutInt16(s, (short) sigcap.pdraw.Y);
				ByteStream.PutInt16(s, (short) sigcap.sdraw.Width);
				ByteStream.PutInt16(s, (short) sigcap.sdraw.Height);

				byte[]	sname = utf8.GetBytes(sigcap.name);
				int		nsname = sname.Length;
				ByteStream.PutInt16(s, (short) nsname);
				s.Write(sname, 0, nsname);

				ByteStream.PutBoolean(s, sigcap.system);
				ByteStream.PutBoolean(s, sigcap.certify);
				ByteStream.PutInt32(s, sigcap.c_ink.ToArgb());

				ByteStream.PutBoolean(s, sigcap.signed);

				// A capture without a bitmap writes a zero length and no image bytes.
				byte[]	idata = new byte[0];
				if (sigcap.bshow != null)
				{
					string	tname = Path.GetTempFileName();

					ImageSave(sigcap.bshow, tname);

					FileStream	sm = new FileStream(tname, FileMode.Open, FileAccess.Read);
					int		isize = (int) sm.Length;
					idata = new byte[isize];
					sm.Read(idata, 0, isize);
					sm.Close();

					File.Delete(tname);
				}

				ByteStream.PutInt32(s, idata.Length);
				if (idata.Length > 0) s.Write(idata, 0, idata.Length);
			}

			max_num = sigdates.Count;
			for (int i = 0; i < max_num; i++)
			{
				MySigDate	sigdate = (MySigDate) sigdates[i];

				ByteStream.PutByte(s, 7);

				ByteStream.PutInt16(s, (short) sigdate.page);
				ByteStream.PutInt16(s, (short) sigdate.pdraw.X);
				ByteStream.PutInt16(s, (short) sigdate.pdraw.Y);

				byte[]	slink = utf8.GetBytes(sigdate.link);
				int		nslink = slink.Length;
				ByteStream.PutInt16(s, (short) nslink);
				s.Write(slink, 0, nslink);

				byte[]	sname = utf8.GetBytes(sigdate.name);
				int		nsname = sname.Length;
				ByteStream.PutInt16(s, (short) nsname);
				s.Write(sname, 0, nsname);

				byte[]	sfmt = utf8.GetBytes(sigdate.format);
				int		nsfmt = sfmt.Length;
				ByteStream.PutInt16(s, (short) nsfmt);
				s.Write(sfmt, 0, nsfmt);

				ByteStream.PutDateTime(s, sigdate.dshow);

				ByteStream.PutByte(s, (byte) sigdate.fnum);
				ByteStream.PutInt32(s, sigdate.c_text.ToArgb());
			}

			// A zero tag ends the stream after the last date record.
			ByteStream.PutByte(s, 0);
			}
			finally
			{
				s.Close();
			}
		}

		public void TextIn(string text)
		{
			TextIn(text, false);
		}
		/// <summary>
		/// Decodes the Base64 text and passes the bytes to DataIn; append is passed through
		/// unchanged, and the single-argument form passes false.
		/// </summary>
		public void TextIn(string text, bool append)
		{
			byte[]	data = Convert.FromBase64String(text);
			DataIn(data, append);
		}
	}
}
