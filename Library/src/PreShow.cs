/*
 * Holds a presentation's settings and slides in memory and saves or loads them as a versioned
 * binary file. The file layout is a header check, a version byte, numbers and length-prefixed
 * UTF-8 strings in a fixed order, then the object pool, then slide records. Each slide record
 * starts with a marker byte 1, and a 0 byte ends the list. Header and footer images live in the
 * pool and are referred to by index; HeadOn, FootOn and DoUpdate keep those indexes in step with
 * the pool. The PreAnim classes draw transition frames between two equal-sized bitmaps. ShowItem
 * reads just the leading fields of a file so it can be listed without loading its slides.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Data;
using System.Collections;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;

using Library;

namespace Library
{
	// Function pointers
	public delegate string CallbackSubstitute(string s);
	public delegate object CallbackGetObject(string n);
	public delegate void CallbackSetObject(string n, object o);
	public delegate void CallbackDoAction(string a);

	/// <summary>
	/// Fields are public and copied directly by FileOut, FileIn and Import; the order FileOut
	/// writes them in is the file format, which FileIn, GetTitle and ShowItem.Load must read in the
	/// same order.
	/// </summary>
	public class PreShow
	{
		public bool Design;
		public string Path;
		public string Name;
		public string Title;
		public int AspectX;
		public int AspectY;
		/// <summary>
		/// Zero means no header image; above zero, HeadIndex names a pool item. FileIn clamps this
		/// to 0..3.
		/// </summary>
		public int HeadMode;
		public long HeadIndex;
		public int HeadSize;
		/// <summary>
		/// Written as Int16 and reduced modulo 256 on load.
		/// </summary>
		public int HeadOpacity;
		public int FootMode;
		public long FootIndex;
		public int FootSize;
		public int FootOpacity;
		/// <summary>
		/// Clamped to 0..6 on load.
		/// </summary>
		public int Button;
		public Packet Custom;
		public string LangKey;
		public string ExtEnter;
		public string ExtExit;
		public string GoNext;

		public PrePool Pool;
		public ArrayList List;
		/// <summary>
		/// Copies of the current culture's formats, so changes here leave the process culture
		/// untouched.
		/// </summary>
		public NumberFormatInfo InfoNumber;
		public DateTimeFormatInfo InfoDateTime;

		public CallbackSubstitute Substitute;
		public CallbackGetObject GetObject;
		public CallbackSetObject SetObject;
		public CallbackDoAction DoAction;
		public CallbackGetString GetString;
		public CallbackGetElement GetElement;
		public PreShow()
		{
			Design = false;
			Path = string.Empty;
			Name = string.Empty;
			Title = string.Empty;
			AspectX = 4;
			AspectY = 3;
			HeadMode = 0;
			HeadIndex = 0;
			HeadSize = 100;
			HeadOpacity = 255;
			FootMode = 0;
			FootIndex = 0;
			FootSize = 100;
			FootOpacity = 255;
			Button = 0;
			Custom = new Packet();
			LangKey = "en-us";
			ExtEnter = string.Empty;
			ExtExit = string.Empty;
			GoNext = string.Empty;
			
			Pool = new PrePool();
			List = new ArrayList();
			InfoNumber = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			InfoDateTime = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
		}
		/// <summary>
		/// Release does not suppress finalization, so the finalizer calls it again when the object
		/// is collected.
		/// </summary>
		~PreShow()
		{
			Release();
		}
		/// <summary>
		/// Format version written by FileOut; FileIn refuses higher numbers and uses lower ones to
		/// skip fields older files lack.
		/// </summary>
		public int Version {get {return 3;}}
		public void Release()
		{
			Pool.Release();
		}
		/// <summary>
		/// Each string is written as an Int16 byte count followed by its UTF-8 bytes, so a count
		/// above 32767 does not fit the prefix. Path and Name are set from fname only after the
		/// whole file is written.
		/// </summary>
		public void FileOut(string fname)
		{
			FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write);
			PreHead hd = new PreHead();
			hd.Write(fs);

			UTF8Encoding ue = new UTF8Encoding();
			ByteStream.PutByte(fs, (byte)Version);

			// The prefix counts bytes, not characters: "Café" encodes to 5 bytes, so 5 is written
			// before them.
			byte[] bb = ue.GetBytes(Title);
			int size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);

			ByteStream.PutInt16(fs, (short)AspectX);
			ByteStream.PutInt16(fs, (short)AspectY);

			// Header block: mode byte, pool index as Int64, then size and opacity as Int16; the
			// footer block repeats this layout.
			ByteStream.PutByte(fs, (byte)HeadMode);
			ByteStream.PutInt64(fs, HeadIndex);
			ByteStream.PutInt16(fs, (short)HeadSize);
			ByteStream.PutInt16(fs, (short)HeadOpacity);

			ByteStream.PutByte(fs, (byte)FootMode);
			ByteStream.PutInt64(fs, FootIndex);
			ByteStream.PutInt16(fs, (short)FootSize);
			ByteStream.PutInt16(fs, (short)FootOpacity);

			ByteStream.PutByte(fs, (byte)Button);

			// Custom is stored as its text form through TextOut; FileIn reads it back only for
			// version 3 and above.
			string ss = Custom.TextOut();
			bb = ue.GetBytes(ss);
			size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);
			
			bb = ue.GetBytes(LangKey);
			size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);

			bb = ue.GetBytes(ExtEnter);
			size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);

			bb = ue.GetBytes(ExtExit);
			size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);

			bb = ue.GetBytes(GoNext);
			size = bb.Length;
			ByteStream.PutInt16(fs, (short)size);
			fs.Write(bb, 0, size);

			// Write object pool
			Pool.FileOut(fs);

			// Write slides
			int n = List.Count;
			// No slide count is stored; each slide is preceded by marker 1 and the final 0 tells
			// FileIn's loop to stop.
			for (int i=0; i<n; i++)
			{
				PreSlide slide = (PreSlide)List[i];
				ByteStream.PutByte(fs, (byte)1);
				slide.FileOut(fs);
			}
			ByteStream.PutByte(fs, (byte)0);
			fs.Close();

			Path = GetPath(fname);
			Name = GetName(fname);
		}
		/// <summary>
		/// Reads in FileOut's order, skipping fields older versions lack: ExtExit needs version 1+,
		/// opacities 2+, Custom and LangKey 3+. Fields a file lacks keep their current values.
		/// Throws when the file is missing or its version is newer.
		/// </summary>
		public void FileIn(string fname)
		{
			if (File.Exists(fname))
			{
				FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
				try
				{
				PreHead hd = new PreHead();
				hd.Test(fs);
				
				// Path and Name change before the contents are read, so they are updated even if
				// reading fails later.
				Path = GetPath(fname);
				Name = GetName(fname);

				UTF8Encoding ue = new UTF8Encoding();

				byte[] bb;
				int size;

				// Header
				int version = ByteStream.GetByte(fs);
				// A file with version byte 4 is refused; one with byte 0 reads no opacities,
				// Custom, LangKey or ExtExit.
				if (version > Version)
					throw new Exception("Library.PreShow.FileIn - Updated version required");

				size = ByteStream.GetInt16(fs);
				bb = new byte[size];
				fs.Read(bb, 0, size);
				Title = ue.GetString(bb, 0, size);

				AspectX = ByteStream.GetInt16(fs);
				AspectY = ByteStream.GetInt16(fs);

				// Out-of-range modes are clamped, so a stored 7 becomes 3.
				HeadMode = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(fs)));
				HeadIndex = ByteStream.GetInt64(fs);
				HeadSize = ByteStream.GetInt16(fs);
				if (version > 1)
					HeadOpacity = ByteStream.GetInt16(fs) % 256;

				FootMode = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(fs)));
				FootIndex = ByteStream.GetInt64(fs);
				FootSize = ByteStream.GetInt16(fs);
				if (version > 1)
					FootOpacity = ByteStream.GetInt16(fs) % 256;

				Button = Math.Min(6, Math.Max(0, (int)ByteStream.GetByte(fs)));

				if (version > 2)
				{
					size = ByteStream.GetInt16(fs);
					bb = new byte[size];
					fs.Read(bb, 0, size);
					Custom.TextIn(ue.GetString(bb, 0, size));
					
					size = ByteStream.GetInt16(fs);
					bb = new byte[size];
					fs.Read(bb, 0, size);
					LangKey = ue.GetString(bb, 0, size);
				}

				size = ByteStream.GetInt16(fs);
				bb = new byte[size];
				fs.Read(bb, 0, size);
				ExtEnter = ue.GetString(bb, 0, size);

				if (version > 0)
				{
					size = ByteStream.GetInt16(fs);
					bb = new byte[size];
					fs.Read(bb, 0, size);
					ExtExit = ue.GetString(bb, 0, size);
				}

				size = ByteStream.GetInt16(fs);
				bb = new byte[size];
				fs.Read(bb, 0, size);
				GoNext = ue.GetString(bb, 0, size);

				// Read object pool
				Pool.FileIn(fs);

				// Read slides
				List.Clear();
				// Mirrors FileOut's markers: 1 reads another slide, 0 ends, anything else throws.
				// Parent is set before slide.FileIn, and the slide is appended only after it has
				// been read.
				bool done = false;
				while (!done)
				{
					byte bt = ByteStream.GetByte(fs);
					switch (bt)
					{
						case 0:
							done = true;
							break;
						case 1:
							PreSlide slide = new PreSlide();
							slide.Parent = this;
							slide.FileIn(fs);
							List.Add(slide);
							break;
						default:
							throw new Exception("Library.PreShow.FileIn - Unknown record type");
					}
				}

				}
				finally
				{
					fs.Close();
				}
			}
			else
				throw new Exception("Library.PreShow.FileIn - File \""+fname+"\" not found.");
		}
		/// <summary>
		/// Copies another show into this one. Custom is copied by round-tripping its markup wrapped
		/// in a Packet element. The pool is imported before the slides, and each slide is rebuilt
		/// as a new PreSlide whose Parent is this show rather than d.
		/// </summary>
		public void Import(PreShow d)
		{
			Design = d.Design;
			Path = string.Copy(d.Path);
			Name = string.Copy(d.Name);
			Title = string.Copy(d.Title);
			AspectX = d.AspectX;
			AspectY = d.AspectY;
			HeadMode = d.HeadMode;
			HeadIndex = d.HeadIndex;
			HeadSize = d.HeadSize;
			HeadOpacity = d.HeadOpacity;
			FootMode = d.FootMode;
			FootIndex = d.FootIndex;
			FootSize = d.FootSize;
			FootOpacity = d.FootOpacity;
			Button = d.Button;
			Custom.Reset();
			Custom.MarkupIn("<Packet>"+d.Custom.MarkupOut(false)+"</Packet>", "Packet");
			LangKey = string.Copy(d.LangKey);
			ExtEnter = string.Copy(d.ExtEnter);
			ExtExit = string.Copy(d.ExtExit);
			GoNext = string.Copy(d.GoNext);
			
			// Import pool
			Pool.Import(d.Pool);

			// Import slides
			List.Clear();
			int n = d.List.Count;
			for (int i=0; i<n; i++)
			{
				PreSlide s = new PreSlide();
				s.Parent = this;
				s.Import((PreSlide)d.List[i]);
				List.Add(s);
			}
		}
		/// <summary>
		/// Replaces pool index index_from with index_to in every slide and in the header and footer
		/// references. Header and footer change only when their mode is above zero; with HeadMode 1
		/// and HeadIndex 5, DoUpdate(5, 9) sets HeadIndex to 9.
		/// </summary>
		public void DoUpdate(long index_from, long index_to)
		{
			// From slides
			int n = List.Count;
			for (int i=0; i<n; i++)
			{
				PreSlide slide = (PreSlide)List[i];
				slide.DoUpdate(index_from, index_to);
			}

			// From other items
			if ((HeadMode > 0) && (HeadIndex == index_from))
				HeadIndex = index_to;
			if ((FootMode > 0) && (FootIndex == index_from))
				FootIndex = index_to;
		}
		/// <summary>
		/// HeadOff runs first, so any previous header image is removed from the pool before the new
		/// bitmap is added and its index stored.
		/// </summary>
		public void HeadOn(int mode, Bitmap b)
		{
			HeadOff();
			HeadMode = mode;
			HeadIndex = Pool.ItemIn(b);
		}
		/// <summary>
		/// Does nothing when no header is set; otherwise frees the pool item and resets mode and
		/// index to 0.
		/// </summary>
		public void HeadOff()
		{
			if (HeadMode > 0)
			{
				HeadMode = 0;
				Pool.ItemOut(HeadIndex);
				HeadIndex = 0;
			}
		}
		/// <summary>
		/// Same sequence as HeadOn, for the footer image.
		/// </summary>
		public void FootOn(int mode, Bitmap b)
		{
			FootOff();
			FootMode = mode;
			FootIndex = Pool.ItemIn(b);
		}
		public void FootOff()
		{
			if (FootMode > 0)
			{
				FootMode = 0;
				Pool.ItemOut(FootIndex);
				FootIndex = 0;
			}
		}
		/// <summary>
		/// Case-insensitive name match; returns the first matching slide, or null when none
		/// matches.
		/// </summary>
		public PreSlide GetSlide(string name)
		{
			PreSlide result = null;
			int n = List.Count;
			for (int i=0; i<n; i++)
			{
				PreSlide slide = (PreSlide)List[i];
				if (string.Compare(name, slide.Name, true) == 0)
				{
					result = slide;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns through bx and by the largest size with the show's aspect that fits inside v.
		/// With v = 1000x1000 and aspect 2:1, f_has 2 exceeds f_req 1, so bx = 1000 and by = 500.
		/// With v = 800x400 and aspect 4:3, f_has is below 2, so by = 400 and bx = (int)(400 *
		/// 1.333…) = 533.
		/// </summary>
		public void GetSize(Size v, ref int bx, ref int by)
		{
			float f_req = (float)v.Width / (float)v.Height;
			float f_has = (float)AspectX / (float)AspectY;
			// (Image2.bx / Image2.by) == (AspectX / AspectY)
			// (Image2.bx / View.bx == (Image2.by / View.by)
			if (f_has > f_req)
			{
				bx = v.Width;
				by = (int)(v.Width / f_has);
			}
			else
			{
				bx = (int)(v.Height * f_has);
				by = v.Height;
			}
		}
		// Class
		public static string GetTitle(string fname)
		{
			// Reads only the title after the header check, without loading the pool or slides;
			// throws when the file does not exist.
			string result = string.Empty;
			if (File.Exists(fname))
			{
				FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
				try
				{
				PreHead hd = new PreHead();
				hd.Test(fs);
				
				UTF8Encoding ue = new UTF8Encoding();

				byte[] bb;
				int size;

				// Header
				ByteStream.GetByte(fs);
				// The version byte is read and dropped because the title sits at the same offset
				// in every version.
				size = ByteStream.GetInt16(fs);
				bb = new byte[size];
				fs.Read(bb, 0, size);
				result = ue.GetString(bb, 0, size);

				}
				finally
				{
					fs.Close();
				}
			}
			else
				throw new Exception("Library.PreShow.GetTitle - File \""+fname+"\" not found.");

			return result;
		}

		// Internal
		private string GetPath(string fname)
		{
			// Keeps everything up to and including the last directory separator. With no
			// separator, LastIndexOf gives -1 and the result is empty.
			return fname.Substring(0, fname.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1);
		}
		/// <summary>
		/// Returns the part between the last separator and the last dot. The dot counts only after
		/// the separator, so on a '/' system "a.b/show" gives "show" and "dir/show.tar.gz" gives
		/// "show.tar".
		/// </summary>
		private string GetName(string fname)
		{
			int i = fname.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			int j = fname.LastIndexOf('.');
			if (j <= i)
				j = fname.Length;
			return fname.Substring(i+1, j-i-1);
		}
	}

	// File header
	public class PreHead : FileHead
	{
		/// <summary>
		/// FileOut writes this header first, and every reader calls Test on it before reading the
		/// version byte.
		/// </summary>
		public PreHead() : base("Present", 1, 0) {}
	}
	public enum SlideMode
	{
		MakePreview,
		MakeTemplate,
	};

	// Animation class
	public class PreAnim
	{
		public Bitmap Image1;
		public Bitmap Image2;
		public int bx;
		public int by;
		/// <summary>
		/// Throws unless both bitmaps have the same size; bx and by hold that size for the
		/// subclasses' frame buffers.
		/// </summary>
		public PreAnim(Bitmap image_1, Bitmap image_2)
		{
			Image1 = image_1;
			Image2 = image_2;
			if (Image1.Size != Image2.Size)
				throw new Exception("Library.PreAnim - Images 1 and 2 must be the same size");
			bx = Image1.Size.Width;
			by = Image1.Size.Height;
		}
		/// <summary>
		/// The base transition draws the target at once and reports completion on any step. The
		/// subclasses return true only when step equals their f.
		/// </summary>
		public virtual bool Paint(Graphics g, Point p_pos, int step)
		{
			g.DrawImage(Image2, p_pos.X, p_pos.Y);
			return true;
		}
	}
	public class PreAnimFade : PreAnim
	{
		/// <summary>
		/// Step count; step == f draws the final frame.
		/// </summary>
		public int f;
		public PreAnimFade(Bitmap image_1, Bitmap image_2) : base(image_1, image_2)
		{
			f = 10;
		}
		/// <summary>
		/// Each frame is built off-screen, then drawn at p_pos. Before the last step, Image2 is
		/// drawn over Image1 with alpha = step / f through Matrix33; with f = 10 and step 3, Image2
		/// shows at 30% opacity.
		/// </summary>
		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap bitmap = new Bitmap(bx, by);
			Graphics gz = Graphics.FromImage(bitmap);

			if (step == f)
			{
				result = true;
				gz.DrawImage(Image2, 0, 0);
			}
			else
			{
				gz.DrawImage(Image1, 0, 0);
				float alpha = (float)step / (float)f;

				ColorMatrix cm = new ColorMatrix();
				cm.Matrix00 = 1;
				cm.Matrix11 = 1;
				cm.Matrix22 = 1;
				cm.Matrix33 = alpha;
				cm.Matrix44 = 1;
				
				ImageAttributes ia = new ImageAttributes();
				ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				gz.DrawImage(Image2, new Rectangle(0, 0, bx, by), 0, 0, bx, by, GraphicsUnit.Pixel, ia);
				ia.Dispose();
			}

			gz.Dispose();
			g.DrawImage(bitmap, p_pos.X, p_pos.Y);
			bitmap.Dispose();
			
			return result;
		}
	}
	public class PreAnimWeave : PreAnim
	{
		public int f;
		/// <summary>
		/// b is the number of strips; d picks vertical (0) or horizontal (1) strips.
		/// </summary>
		public int b;
		public int d;
		public PreAnimWeave(Bitmap image_1, Bitmap image_2, int direction) : base(image_1, image_2)
		{
			f = 12;
			b = 6;
			d = direction;
		}
		/// <summary>
		/// Strips of Image2 grow over Image1, with neighbouring strips moving in opposite
		/// directions. Vertical example with bx = 600, by = 200, b = 6, f = 12 and step 3: strip i
		/// starts at x = 100·i and is 100 wide and 50 high. Even strips put Image2's bottom 50 rows
		/// at the top, and odd strips put its top 50 rows at the bottom.
		/// </summary>
		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap bitmap = new Bitmap(bx, by);
			Graphics gz = Graphics.FromImage(bitmap);

			if (step == f)
			{
				result = true;
				gz.DrawImage(Image2, 0, 0);
			}
			else
			{
				gz.DrawImage(Image1, 0, 0);
				
				Rectangle srec = Rectangle.Empty;
				int bsx = 0;
				int bsy = 0;
				for (int i=0; i<b; i++)
				{
					switch (d)
					{
						// Vertical
						case 0:
							// Computing edges as bx*i/b makes the strip widths add up exactly to
							// bx even when b does not divide bx.
							srec.X = bx * i / b;
							srec.Width = bx * (i+1) / b - srec.X;
							srec.Height = by * step / f;
							if ((i & 1) == 0)
								srec.Y = 0;
							else
								srec.Y = by - srec.Height;
							bsx = srec.X;
							if ((i & 1) == 0)
								bsy = by - srec.Height;
							else
								bsy = 0;
							break;

						// Horizontal
						case 1:
							srec.Width = bx * step / f;
							if ((i & 1) == 0)
								srec.X = 0;
							else
								srec.X = bx - srec.Width;
							srec.Y = by * i / b;
							srec.Height = by * (i+1) / b - srec.Y;
							if ((i & 1) == 0)
								bsx = bx - srec.Width;
							else
								bsx = 0;
							bsy = srec.Y;
							break;
					}
					gz.DrawImage(Image2, srec, bsx, bsy, srec.Width, srec.Height, GraphicsUnit.Pixel);
				}
			}

			gz.Dispose();
			g.DrawImage(bitmap, p_pos.X, p_pos.Y);
			bitmap.Dispose();
			
			return result;
		}
	}
	public class PreAnimSlide : PreAnim
	{
		public int f;
		public int d;
		public PreAnimSlide(Bitmap image_1, Bitmap image_2, int direction) : base(image_1, image_2)
		{
			f = 12;
			d = direction;
		}
		/// <summary>
		/// Image1 is pushed out while Image2 enters from the opposite edge by the same offset: d =
		/// 0 moves up, 1 down, 2 left, 3 right. For d = 0 with by = 240, f = 12 and step 3, h0 =
		/// 60, so Image1's rows 60..239 fill the top 180 rows and Image2's first 60 rows fill the
		/// bottom.
		/// </summary>
		public override bool Paint(Graphics g, Point p_pos, int step)
		{
			bool result = false;

			Bitmap bitmap = new Bitmap(bx, by);
			Graphics gz = Graphics.FromImage(bitmap);

			if (step == f)
			{
				result = true;
				gz.DrawImage(Image2, 0, 0);
			}
			else
			{
				switch (d)
				{
					case 0:
						int h0 = by * step / f;
						gz.DrawImage(Image1, new Rectangle(0, 0, bx, by - h0), 0, h0, bx, by - h0, GraphicsUnit.Pixel);
						gz.DrawImage(Image2, new Rectangle(0, by - h0, bx, h0), 0, 0, bx, h0, GraphicsUnit.Pixel);
						break;
					case 1:
						int h1 = by * step / f;
						gz.DrawImage(Image1, new Rectangle(0, h1, bx, by - h1), 0, 0, bx, by - h1, GraphicsUnit.Pixel);
						gz.DrawImage(Image2, new Rectangle(0, 0, bx, h1), 0, by - h1, bx, h1, GraphicsUnit.Pixel);
						break;
					case 2:
						int w0 = bx * step / f;
						gz.DrawImage(Image1, new Rectangle(0, 0, bx - w0, by), w0, 0, bx - w0, by, GraphicsUnit.Pixel);
						gz.DrawImage(Image2, new Rectangle(bx - w0, 0, w0, by), 0, 0, w0, by, GraphicsUnit.Pixel);
						break;
					case 3:
						int w1 = bx * step / f;
						gz.DrawImage(Image1, new Rectangle(w1, 0, bx - w1, by), 0, 0, bx - w1, by, GraphicsUnit.Pixel);
						gz.DrawImage(Image2, new Rectangle(0, 0, w1, by), bx - w1, 0, w1, by, GraphicsUnit.Pixel);
						break;
				}
			}

			gz.Dispose();
			g.DrawImage(bitmap, p_pos.X, p_pos.Y);
			bitmap.Dispose();
			
			return result;
		}
	}

	// Show item
	public class ShowItem
	{
		/// <summary>
		/// Path of the show file; the title, custom and lang_key fields are filled by Load from
		/// that file's leading fields.
		/// </summary>
		public string the_file;
		public string the_name;
		public string the_title;
		public Packet custom;
		public string lang_key;
		public ShowItem()
		{
			the_file = string.Empty;
			the_name = string.Empty;
			the_title = string.Empty;
			custom = new Packet();
			lang_key = string.Empty;
		}
		/// <summary>
		/// The name is the file name without extension; Load then fills the title, custom and
		/// lang_key if the file exists.
		/// </summary>
		public ShowItem(string the_file)
		{
			this.the_file = the_file;
			this.the_name = Path.GetFileNameWithoutExtension(the_file);
			the_title = string.Empty;
			custom = new Packet();
			lang_key = string.Empty;
			Load();
		}
		/// <summary>
		/// The name and extension are appended directly to the_path, so the_path needs a trailing
		/// separator, as GetPath returns.
		/// </summary>
		public ShowItem(string the_path, string the_name)
		{
			the_file = the_path + the_name + ".NETPresent";
			this.the_name = the_name;
			the_title = string.Empty;
			custom = new Packet();
			lang_key = string.Empty;
			Load();
		}
		/// <summary>
		/// Returns the title, which is empty when the file was missing.
		/// </summary>
		public override string ToString()
		{
			return the_title;
		}
		/// <summary>
		/// Reads the same leading fields as PreShow.FileIn but keeps only the title, custom and
		/// lang_key. The other values are read and dropped just to advance the stream, so this
		/// sequence must match FileOut's layout for every version. A missing file leaves the
		/// defaults in place without throwing.
		/// </summary>
		void Load()
		{
			if (File.Exists(the_file))
			{
				FileStream fs = new FileStream(the_file, FileMode.Open, FileAccess.Read);
				try
				{
				PreHead hd = new PreHead();
				hd.Test(fs);
				
				UTF8Encoding ue = new UTF8Encoding();

				byte[] bb;
				int size;

				// Header
				int version = ByteStream.GetByte(fs);
				size = ByteStream.GetInt16(fs);
				bb = new byte[size];
				fs.Read(bb, 0, size);
				the_title = ue.GetString(bb, 0, size);
				ByteStream.GetInt16(fs);
				ByteStream.GetInt16(fs);

				ByteStream.GetByte(fs);
				ByteStream.GetInt64(fs);
				ByteStream.GetInt16(fs);
				if (version > 1)
					ByteStream.GetInt16(fs);

				ByteStream.GetByte(fs);
				ByteStream.GetInt64(fs);
				ByteStream.GetInt16(fs);
				if (version > 1)
					ByteStream.GetInt16(fs);

				ByteStream.GetByte(fs);

				if (version > 2)
				{
					size = ByteStream.GetInt16(fs);
					bb = new byte[size];
					fs.Read(bb, 0, size);
					custom.TextIn(ue.GetString(bb, 0, size));
					size = ByteStream.GetInt16(fs);
					bb = new byte[size];
					fs.Read(bb, 0, size);
					lang_key = ue.GetString(bb, 0, size);
				}

				}
				finally
				{
					fs.Close();
				}
			}
		}
	}
}
