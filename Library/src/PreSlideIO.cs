/*
 * Stores pictures shared by slides without duplicating them. Each picture is kept once and keyed
 * by the CRC32 of its 32-bit ARGB pixels. ItemIn either finds an existing entry with the same key
 * or adds a copy, and in both cases raises its reference count; ItemCopy adds a reference to a
 * known key. ItemOut lowers the count and removes and disposes the entry when it reaches zero.
 * Saving writes each picture encoded in its ImageType format together with its key, count and
 * type, and loading rebuilds the same list.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.Collections;
//---------------------------------------------------------------------------
using Library;
//---------------------------------------------------------------------------
namespace Library
{
	public class PoolItem
	{
		public Bitmap TheImage;
		/// <summary>
		/// Lookup key used by PrePool, equal to the value GetCRC32 returned for the picture.
		/// </summary>
		public long CRC;
		/// <summary>
		/// Number of users referencing this picture; it starts at 0 and ItemIn raises it to 1 on
		/// insert.
		/// </summary>
		public int Count;
		public String ImageType;
		//-------------------------------------------------------------------
		public PoolItem()
		{
			TheImage=null;
			CRC=0;
			Count=0;
			ImageType="BMP";
		}
		~PoolItem()
		{
			Release();
		}
		//-------------------------------------------------------------------
		public int Version
		{
			get { return 1; }
		}
		//-------------------------------------------------------------------
		public void
		Release()
		{
			if(TheImage != null)
			{
				TheImage.Dispose();
			}
		}
		//-------------------------------------------------------------------
		public void
		FileOut(FileStream f)
		{
			UTF8Encoding coding=new UTF8Encoding();
			ByteStream.PutByte(f,(Byte) Version);
			if(TheImage != null)
			{
				int cnt;
				byte[] b;
				// The bitmap is encoded through a temporary file, and the file's bytes are
				// embedded with an Int32 length prefix. An ImageType other than these five leaves
				// the file empty, so length 0 is written and the picture loads back as null.
				String fn=Path.GetTempFileName();
				{
					switch(ImageType)
					{
					case "BMP":
						TheImage.Save(fn,System.Drawing.Imaging.ImageFormat.Bmp);
						break;
					case "TIFF":
						TheImage.Save(fn,System.Drawing.Imaging.ImageFormat.Tiff);
						break;
					case "PNG":
						TheImage.Save(fn,System.Drawing.Imaging.ImageFormat.Png);
						break;
					case "GIF":
						TheImage.Save(fn,System.Drawing.Imaging.ImageFormat.Gif);
						break;
					case "JPEG":
						TheImage.Save(fn,System.Drawing.Imaging.ImageFormat.Jpeg);
						break;
					}
				}
				FileStream ff=new FileStream(fn,FileMode.Open,FileAccess.Read);
				cnt=(int) ff.Length;
				b=new byte[cnt];
				ff.Read(b,0,cnt);
				ff.Close();
				File.Delete(fn);
				ByteStream.PutInt32(f,cnt);
				f.Write(b,0,cnt);
			}
			else
			{
				ByteStream.PutInt32(f,0);
			}
			ByteStream.PutInt64(f,CRC);
			ByteStream.PutInt16(f,(Int16) Count);
			{
				byte[] b=coding.GetBytes(ImageType);
				int cnt=b.Length;
				ByteStream.PutInt16(f,(Int16) cnt);
				f.Write(b,0,cnt);
			}
		}
		//-------------------------------------------------------------------
		public void
		FileIn(FileStream f)
		{
			UTF8Encoding coding=new UTF8Encoding();
			int s,cnt;
			byte[] b;
			s=ByteStream.GetByte(f);
			if(s > Version)
			{
				throw new Exception("Library.PoolItem.FileIn - Updated version required");
			}
			Release();
			cnt=ByteStream.GetInt32(f);
			// Rejects a negative length or one larger than the bytes left in the stream before
			// allocating the buffer.
			if(cnt < 0 || cnt > f.Length - f.Position)
			{
				throw new Exception("Library.PoolItem.FileIn - Invalid image size");
			}
			if(cnt == 0)
			{
				TheImage=null;
			}
			else
			{
				b=new byte[cnt];
				f.Read(b,0,cnt);
				String fn=Path.GetTempFileName();
				{
					FileStream ff=new FileStream(fn,FileMode.Create,FileAccess.Write);
					ff.Write(b,0,cnt);
					ff.Close();
				}
				// The image bytes are written to a temporary file and decoded from there with
				// Picture.SafeLoad, then the file is deleted.
				TheImage=Picture.SafeLoad(fn);
				File.Delete(fn);
			}
			CRC=ByteStream.GetInt64(f);
			Count=(int) ByteStream.GetInt16(f);
			// ImageType was added in version 1; older data keeps the current value, which is "BMP"
			// on a new item.
			if(s > 0)
			{
				cnt=ByteStream.GetInt16(f);
				b=new byte[cnt];
				f.Read(b,0,cnt);
				ImageType=coding.GetString(b,0,cnt);
			}
		}
		//-------------------------------------------------------------------
		public void
		Import(PoolItem i)
		{
			Release();
			TheImage=new Bitmap(i.TheImage);
			CRC=i.CRC;
			Count=i.Count;
			ImageType=String.Copy(i.ImageType);
		}
		//-------------------------------------------------------------------
		public void
		StepUp()
		{
			Count++;
		}
		//-------------------------------------------------------------------
		public bool
		StepDown()
		{
			// Returns true when the count reaches exactly 0, and the image has then already been
			// disposed.
			bool r=false;
			Count--;
			if(Count == 0)
			{
				Release();
				r=true;
			}
			return r;
		}
		//-------------------------------------------------------------------
		public static long
		GetCRC32(Bitmap b)
		{
			// Pixels are read in 32-bit ARGB regardless of the stored format, so the key depends
			// on picture content only. A 10x10 bitmap hashes 400 bytes.
			System.Drawing.Imaging.BitmapData d=b.LockBits(new Rectangle(Point.Empty,b.Size),
			                                               System.Drawing.Imaging.ImageLockMode.ReadOnly,
			                                               System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			int size=b.Size.Width * b.Size.Height * 4;
			byte[] img=(byte[]) Pointer.GetByte(d.Scan0,size);
			b.UnlockBits(d);
			CRC32 c=new CRC32();
			c.Start();
			c.DoData(img,size);
			c.Stop();
			return c.CRC;
		}
	}
	//-----------------------------------------------------------------------
	public class PrePool
	{
		public ArrayList List;
 		public PrePool()
		{
			List=new ArrayList();
		}
		~PrePool()
		{
			Release();
		}
		//-------------------------------------------------------------------
		public int Version
		{
			get { return 0; }
		}
		//-------------------------------------------------------------------
		public void
		Release()
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PoolItem item=(PoolItem) List[pos];
				item.Release();
			}
		}
		//-------------------------------------------------------------------
		public void
		FileOut(FileStream f)
		{
			ByteStream.PutByte(f,(Byte) Version);
			int cnt=List.Count;
			ByteStream.PutInt16(f,(Int16) cnt);
			for(int pos=0;pos < cnt;pos++)
			{
				PoolItem item=(PoolItem) List[pos];
				item.FileOut(f);
			}
		}
		//-------------------------------------------------------------------
		public void
		FileIn(FileStream f)
		{
			int s=ByteStream.GetByte(f);
			if(s > Version)
			{
				throw new Exception("Library.PrePool.FileIn - Updated version required");
			}
			// Disposes the current images and empties the list before reading the Int16 item count
			// and the items that follow.
			Release();
			List.Clear();
			int num=ByteStream.GetInt16(f);
			for(int pos=0;pos < num;pos++)
			{
				PoolItem item=new PoolItem();
				item.FileIn(f);
				List.Add(item);
			}
		}
		//-------------------------------------------------------------------
		public void
		Import(PrePool p)
		{
			Release();
			List.Clear();
			for(int num=p.List.Count,pos=0;pos < num;pos++)
			{
				PoolItem item=new PoolItem();
				item.Import((PoolItem) p.List[pos]);
				List.Add(item);
			}
		}
		//-------------------------------------------------------------------
		public Bitmap
		ItemGet(long index)
		{
			int pos=ItemFind(index);
			if(pos == -1)
			{
				throw new Exception("Library.PrePool.ItemGet - Index not found.");
			}
			PoolItem item=(PoolItem) List[pos];
			return item.TheImage;
		}
		//-------------------------------------------------------------------
		public long
		ItemIn(Bitmap b)
		{
			// Identical pixels give an identical CRC, so inserting the same picture twice shares
			// one entry whose Count becomes 2.
			long crc=PoolItem.GetCRC32(b);
			int pos=ItemFind(crc);
			if(pos == -1)
			{
				PoolItem item=new PoolItem();
				item.TheImage=new Bitmap(b);
				item.CRC=crc;
				pos=List.Add(item);
			}
			{
				PoolItem item=(PoolItem) List[pos];
				item.StepUp();
			}
			return crc;
		}
		//-------------------------------------------------------------------
		public void
		ItemCopy(long index)
		{
			int pos=ItemFind(index);
			if(pos == -1)
			{
				throw new Exception("Library.PrePool.ItemCopy - Index not found.");
			}
			PoolItem item=(PoolItem) List[pos];
			item.StepUp();
		}
		//-------------------------------------------------------------------
		public void
		ItemOut(long index)
		{
			int pos=ItemFind(index);
			if(pos == -1)
			{
				throw new Exception("Library.PrePool.ItemOut - Index not found.");
			}
			PoolItem item=(PoolItem) List[pos];
			if(item.StepDown())
			{
				List.RemoveAt(pos);
			}
		}
		//-------------------------------------------------------------------
		private int
		ItemFind(long index)
		{
			// Linear search for the first item whose CRC equals index; returns -1 when none
			// matches.
			int rpos=-1;
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PoolItem item=(PoolItem) List[pos];
				if(item.CRC == index)
				{
					rpos=pos;
					break;
				}
			}
			return rpos;
		}
	}
}
