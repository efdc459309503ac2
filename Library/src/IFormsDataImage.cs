using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Xml;
using Library;

namespace Library
{
	public class IFormsDataImage: IFormsData
	{
		/// <summary>
		/// Holds the image; null means there is none, which is what Valid reports, and the
		/// TheBitmap setter and Free dispose it.
		/// </summary>
		private Bitmap my_bitmap;

		public IFormsDataImage()
		{
			my_bitmap = null;
		}

		public Bitmap TheBitmap
		{
			get
			{
				return my_bitmap;
			}
			set
			{
				// The old bitmap is disposed before the new one is stored, so a caller must not
				// keep using a bitmap after replacing it here.
				if(my_bitmap != null) my_bitmap.Dispose();
				my_bitmap = value;
			}
		}

		public bool Valid
		{
			get
			{
				bool found = false;
				if(my_bitmap != null) found = true;
				return found;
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
				return "Image";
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
				if (Parent.Parent.Design == true) yorn = true;
				return yorn;
			}
		}

		public override string ToString()
		{
			return Valid.ToString();
		}

		public override void FileOut(FileStream f)
		{
			base.FileOut (f);

			UTF8Encoding code = new UTF8Encoding();
			// This leading zero byte is paired with the byte that FileIn reads and throws away, so
			// the two methods must keep this order.
			ByteStream.PutByte(f, 0);

			if(Valid == true)
			{
				// A 255 flag marks an image. It is followed by an Int32 byte count and then the
				// PNG bytes. A zero flag means nothing follows.
				ByteStream.PutByte(f, 255);

				// The bitmap reaches PNG bytes by saving it to a temporary file, reading the whole
				// file back and deleting it.
				string tfile = Path.GetTempFileName();
				Picture.SafeSave(TheBitmap, tfile, ImageFormat.Png);
				FileStream r = new FileStream(tfile, FileMode.Open, FileAccess.Read);
				int count = (int)r.Length;
				byte[] data = new byte[count];
				r.Read(data, 0, count);
				r.Close();
				File.Delete(tfile);

				ByteStream.PutInt32(f,count);
				f.Write(data, 0, count);
			}

			else ByteStream.PutByte(f, 0);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn (f);

			UTF8Encoding code = new UTF8Encoding();
			ByteStream.GetByte(f);

			if(ByteStream.GetByte(f) == 255)
			{
				int count = ByteStream.GetInt32(f);
				// The stored length is checked against the bytes left in the stream before the
				// buffer is allocated. A negative or oversized count stops the load.
				if(count < 0 || count > f.Length - f.Position)
					throw new InvalidDataException("Image data length " + count + " is out of range");
				byte[] data = new byte[count];
				f.Read(data, 0, count);

				string tfile = Path.GetTempFileName();
				FileStream w = new FileStream(tfile,
					 FileMode.Create, FileAccess.Write);
				w.Write(data, 0, count);
				w.Close();
				
				// Going through the setter disposes any bitmap loaded before.
				TheBitmap = Picture.SafeLoad(tfile);
				File.Delete(tfile);
			}
		}

		public override void DataOut(XmlElement e)
		{
			base.DataOut (e);
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn (e);
		}

		public override object PropGet(string n)
		{
			object data;

			switch(n.Trim().ToUpper())
			{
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
				default:
					found = base.PropSet(n, data);
					break;
			}
			return found;
		}

		public override void Import(object data)
		{
			base.Import (data);
			
			// Data must be an IFormsDataImage, or the cast throws. The bitmap is copied rather
			// than shared, so freeing one object leaves the other intact.
			IFormsDataImage d = (IFormsDataImage)data;
			if(d.Valid == true)
				TheBitmap = new Bitmap(d.TheBitmap);
		}

		public override void ToCanvas(Canvas c)
		{
			if(Valid == true)
			{
				Rectangle r = GetFrame();
				Bitmap copy = new Bitmap(my_bitmap);
				c.PutImage(r.X, r.Y, r.Width, r.Height, copy, true);
			}
		}

		public override void Paint(int rx, int ry, Graphics gview)
		{
			if(Valid == true)
			{
				Rectangle r = GetFrame();
				// Frame coordinates are scaled by rx/1440 and ry/1440. For example, Left 2880 with
				// rx 96 gives x = 192.
				int x = r.Left * rx / 1440;
				int y = r.Top * ry / 1440;
				int w = r.Width * rx / 1440;
				int h = r.Height * ry / 1440;

				gview.DrawImage(my_bitmap, x, y, w, h);
			}
		}

		public override bool HoverOn()
		{
			return false;
		}

		public override void Free()
		{
			// Setting the field to null after disposing makes Valid false, so later paints and
			// saves skip the image.
			if(my_bitmap != null)
			{
				my_bitmap.Dispose();
				my_bitmap = null;
			}
		}

		protected Rectangle GetFrame()
		{
			// Fits the bitmap inside Area with its aspect ratio kept and centres it. For example,
			// a 200x100 area and a 50x50 bitmap give ratios 2 and 1, so the frame is 100x100 at
			// Area.X+50. With no bitmap the result is Rectangle.Empty.
			Rectangle result = Rectangle.Empty;
			if(Valid == true)
			{
				int areaW = Area.Width;
				int areaH = Area.Height;
				int bitW  = TheBitmap.Width;
				int bitH  = TheBitmap.Height;

				float ratioArea = (float)areaW / (float)areaH;
				float ratioBit  = (float)bitW  / (float)bitH;
				int viewW=0, viewH=0;

				if(ratioArea > ratioBit)
				{
					viewW = (int)((float)areaH * ratioBit);
					viewH = areaH;
				}

				else
				{
					viewW = areaW;
					viewH = (int)((float)areaW / ratioBit);
				}

				int x = Area.X + (areaW-viewW) / 2;
				int y = Area.Y + (areaH-viewH) / 2;
				result = new Rectangle(x, y, viewW, viewH);
			}

			return result;
		}
	}
}
