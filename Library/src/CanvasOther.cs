/*
 * Holds plain data classes for seal or signature placement on a page, a captured signature image
 * with its signed flag, and a dated text field, plus a helper that escapes spaces and commas in
 * text. The tag and date classes each compute a width-to-height ratio from their size, returning 0
 * when either dimension is 0.
 */
using System;
using System.Drawing;

namespace Library
{
	/// <summary>
	/// CanvasEscape のコード解釈
	/// </summary>
	public class CanvasEscape
    {
		/// <summary>
		/// Spaces become "&lt;20&gt;" and commas "&lt;2C&gt;", so the result holds neither
		/// character; In swaps the codes back.
		/// </summary>
		public static String Out( String t )
		{
			t = t.Replace( " ", "<20>" );
			t = t.Replace( ",", "<2C>" );
			return t;
		}

		public static String In( String t )
		{
			t = t.Replace( "<20>", " " );
			t = t.Replace( "<2C>", "," );
			return t;
		}

	}

	/// <summary>
	/// CanvasSigTag 印影情報
	/// </summary>
	public class CanvasSigTag
    {
		public int page;
		public Point pos;
		public Size  size;
		public String name;
		public bool system;
		public bool certify;
		public Color color;
		
		public CanvasSigTag()
		{
			page = 0;
			pos = Point.Empty;
			size = Size.Empty;
			name = String.Empty;
			system = false;
			certify = false;
			color = Color.Empty;
		}

		public float ratio
		{
			get
			{
				float r = 0.0f;
				if( size.Width != 0 && size.Height != 0 )
				{
					// The float cast keeps the fraction: a 150x100 size gives 1.5, where integer
					// division would give 1.
					r = (float)size.Width / size.Height;
				}
				return r;
			}
		}

		public float baseline
		{
			// Fixed at 0.65 for every tag, whatever its size.
			get { return 0.65f; }
		}
	}

	/// <summary>
	/// CanvasSigCap 署名または捺印情報
	/// </summary>
	public class CanvasSigCap
    {
		public bool signed;
		public Bitmap  bitmap;
	
		public CanvasSigCap()
		{
			signed = false;
			bitmap = null;
		}
		
		public CanvasSigCap( bool signed, Bitmap bitmap )
		{
			this.signed = signed;
			this.bitmap = bitmap;
		}
	}

	/// <summary>
	/// CanvasSigDate 日付情報
	/// </summary>
	public class CanvasSigDate
    {
		public int page;
		public Point pos;
		public Size  size;
		public String link;
		public String name;
		public String format;
		public DateTime date;

		public CanvasSigDate()
		{
			page = 0;
			pos = Point.Empty;
			size = Size.Empty;
			link = String.Empty;
			name = String.Empty;
			format = String.Empty;
			// Starts from the default DateTime value until a real date is assigned.
			date = new DateTime();
		}

		public float ratio
		{
			get
			{
				float r = 0.0f;
				if( size.Width != 0 && size.Height != 0 )
				{
					r = (float)size.Width / size.Height;
				}
				return r;
			}
		}
	}
}
