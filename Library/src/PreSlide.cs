/*
 * Describes one slide: its background settings, an optional pooled background picture and an
 * ordered list of frames. The slide can be saved to and loaded from a versioned binary stream,
 * deep-copied from another slide, and rendered to a bitmap. Rendering paints four layers in order:
 * background fill or gradient, background picture, the parent show's header and footer pictures,
 * and then the frames. The background picture is not stored on the slide: ImageIndex is the CRC
 * key of a shared, reference-counted entry in Parent.Pool. ImageOn, ImageOff, DoCut and DoPaste
 * keep that count in step with how many slides use the picture.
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
	//-----------------------------------------------------------------------
	// Background Mode
	//   0: Basic
	//   1: Fade
	// Fade Mode
	//   0: Top Bottom
	//   1: Left Right
	//   2: Radial
	// Image Mode
	//   0: Hide
	//   1: Tile
	//   2: Center
	//   3: Original
	//-----------------------------------------------------------------------
	public class PreSlide
	{
		/// <summary>
		/// Owning show; DrawSlide, DoCut, DoPaste, ImageOn and ImageOff all dereference it, so it
		/// must be set before any of them are called.
		/// </summary>
		public PreShow Parent;
		public String Name;
		public int BackMode;
		public Color ColorBack;
		public int FadeMode;
		public Color ColorFrom;
		public Color ColorTo;
		public int ImageMode;
		/// <summary>
		/// Pool key of the background picture, which is the CRC32 that PrePool.ItemIn returns. It
		/// is meaningful only while ImageMode is above 0.
		/// </summary>
		public long ImageIndex;
		/// <summary>
		/// Background picture alpha, from 0 (invisible) to 255 (opaque). DrawSlide divides it by
		/// 255 to scale the alpha channel.
		/// </summary>
		public int ImageOpacity;
		public int Animate;
		public String ExtEnter;
		public String ExtExit;
		public String GoNext;
		/// <summary>
		/// Frames in paint order; every element is cast to PreFrame wherever it is used.
		/// </summary>
		public ArrayList List;
		// -----
		public PreSlide()
		{
			Parent=null;
			Name=String.Empty;
			BackMode=0;
			ColorBack=Color.White;
			FadeMode=0;
			ColorFrom=Color.White;
			ColorTo=Color.White;
			ImageMode=0;
			ImageIndex=0;
			ImageOpacity=255;
			Animate=0;
			ExtEnter=String.Empty;
			ExtExit=String.Empty;
			GoNext=String.Empty;
			List=new ArrayList();
		}
		// -----
		public int Version
		{
			// Format number written first by FileOut. FileIn refuses any stream whose number is
			// higher and skips the fields that older numbers lack.
			get { return 2; }
		}
		// -----
		public void
		FileOut(FileStream f)
		{
			UTF8Encoding coding=new UTF8Encoding();
			// Field order here is the file format and must stay identical to FileIn. Each string
			// is written as an Int16 byte count followed by its UTF-8 bytes.
			ByteStream.PutByte(f,(Byte) Version);
			{
				byte[] b=coding.GetBytes(Name);
				int cnt=b.Length;
				ByteStream.PutInt16(f,(Int16) cnt);
				f.Write(b,0,cnt);
			}
			ByteStream.PutByte(f,(Byte) BackMode);
			ByteStream.PutInt32(f,ColorBack.ToArgb());
			ByteStream.PutByte(f,(Byte) FadeMode);
			ByteStream.PutInt32(f,ColorFrom.ToArgb());
			ByteStream.PutInt32(f,ColorTo.ToArgb());
			ByteStream.PutByte(f,(Byte) ImageMode);
			ByteStream.PutInt64(f,ImageIndex);
			ByteStream.PutInt16(f,(short) ImageOpacity);
			ByteStream.PutByte(f,(Byte) Animate);
			{
				byte[] b=coding.GetBytes(ExtEnter);
				int cnt=b.Length;
				ByteStream.PutInt16(f,(Int16) cnt);
				f.Write(b,0,cnt);
			}
			{
				byte[] b=coding.GetBytes(ExtExit);
				int cnt=b.Length;
				ByteStream.PutInt16(f,(Int16) cnt);
				f.Write(b,0,cnt);
			}
			{
				byte[] b=coding.GetBytes(GoNext);
				int cnt=b.Length;
				ByteStream.PutInt16(f,(Int16) cnt);
				f.Write(b,0,cnt);
			}
			// Each frame is written as a marker byte 1, its length-prefixed Type string and then
			// the frame's own data. A single 0 byte after the last frame ends the list.
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame item=(PreFrame) List[pos];
				{
					ByteStream.PutByte(f,(Byte) 1);
					byte[] b=coding.GetBytes(item.Type);
					int cnt=b.Length;
					ByteStream.PutInt16(f,(Int16) cnt);
					f.Write(b,0,cnt);
				}
				item.FileOut(f);
			}
			ByteStream.PutByte(f,(Byte) 0);
		}
		// -----
		public void
		FileIn(FileStream f)
		{
			UTF8Encoding coding=new UTF8Encoding();
			int s,cnt;
			byte[] b;
			// s is the version of the stored data and decides below which optional fields are
			// present.
			s=ByteStream.GetByte(f);
			if(s > Version)
			{
				throw new Exception("Library.PreSlide.FileIn - Updated version required");
			}
			cnt=ByteStream.GetInt16(f);
			b=new byte[cnt];
			f.Read(b,0,cnt);
			Name=coding.GetString(b,0,cnt);
			// Stored modes are clamped to the ranges DrawSlide handles, so a stored ImageMode of 5
			// becomes 3. BackMode is clamped to 0..1 and FadeMode to 0..2.
			BackMode=Math.Min(1,Math.Max(0,(int) ByteStream.GetByte(f)));
			ColorBack=Color.FromArgb(ByteStream.GetInt32(f));
			FadeMode=Math.Min(2,Math.Max(0,(int) ByteStream.GetByte(f)));
			ColorFrom=Color.FromArgb(ByteStream.GetInt32(f));
			ColorTo=Color.FromArgb(ByteStream.GetInt32(f));
			ImageMode=Math.Min(3,Math.Max(0,(int) ByteStream.GetByte(f)));
			ImageIndex=ByteStream.GetInt64(f);
			// Opacity exists only from version 2 on. For older data the field keeps its current
			// value, which is 255 on a freshly built slide. The % 256 folds a stored 300 down to
			// 44.
			if(s > 1)
			{
				ImageOpacity=(ByteStream.GetInt16(f) % 256);
			}
			Animate=(int) ByteStream.GetByte(f);
			cnt=ByteStream.GetInt16(f);
			b=new byte[cnt];
			f.Read(b,0,cnt);
			ExtEnter=coding.GetString(b,0,cnt);
			// ExtExit exists only from version 1 on. For version 0 data it is left unchanged.
			if(s > 0)
			{
				cnt=ByteStream.GetInt16(f);
				b=new byte[cnt];
				f.Read(b,0,cnt);
				ExtExit=coding.GetString(b,0,cnt);
			}
			cnt=ByteStream.GetInt16(f);
			b=new byte[cnt];
			f.Read(b,0,cnt);
			GoNext=coding.GetString(b,0,cnt);
			// Existing frames are discarded before reading, so loading replaces the list rather
			// than appending to it.
			List.Clear();
			bool done=false;
			while(!done)
			{
				// 0 ends the list and 1 introduces a frame. Any other byte, or any Type string not
				// listed below, throws and leaves List partly filled.
				switch(ByteStream.GetByte(f))
				{
				case 0:
					done=true;
					break;
				case 1:
					cnt=ByteStream.GetInt16(f);
					b=new byte[cnt];
					f.Read(b,0,cnt);
					switch(coding.GetString(b,0,cnt))
					{
					case "Mat":
						{
							PreFrameMat item=new PreFrameMat();
							// Parent is assigned before the frame's FileIn runs, so the back
							// reference is already in place while the frame reads its data.
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Line":
						{
							PreFrameLine item=new PreFrameLine();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Text":
						{
							PreFrameText item=new PreFrameText();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Image":
						{
							PreFrameImage item=new PreFrameImage();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "File":
						{
							PreFrameFile item=new PreFrameFile();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Graph":
						{
							PreFrameGraph item=new PreFrameGraph();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Check":
						{
							PreFrameCheck item=new PreFrameCheck();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Radio":
						{
							PreFrameRadio item=new PreFrameRadio();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Edit":
						{
							PreFrameEdit item=new PreFrameEdit();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Number":
						{
							PreFrameNumber item=new PreFrameNumber();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "List":
						{
							PreFrameList item=new PreFrameList();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					case "Hyperlink":
						{
							PreFrameLink item=new PreFrameLink();
							item.Parent=this;
							item.FileIn(f);
							List.Add(item);
							break;
						}
					default:
						throw new Exception("Library.PreSlide.FileIn - Unknown list item \"" + coding.GetString(b,0,cnt) + "\"");
					}
					break;
				default:
					throw new Exception("Library.PreSlide.FileIn - Unknown record type");
				}
			}
		}
		// -----
		public void
		Import(PreSlide d)
		{
			// Deep copy: strings are duplicated, and each frame is rebuilt as a new object of the
			// same Type, re-parented to this slide and filled through its own Import. Parent and
			// the pool reference counts are not touched.
			Name=String.Copy(d.Name);
			BackMode=d.BackMode;
			ColorBack=d.ColorBack;
			FadeMode=d.FadeMode;
			ColorFrom=d.ColorFrom;
			ColorTo=d.ColorTo;
			ImageMode=d.ImageMode;
			ImageIndex=d.ImageIndex;
			ImageOpacity=d.ImageOpacity;
			Animate=d.Animate;
			ExtEnter=String.Copy(d.ExtEnter);
			ExtExit=String.Copy(d.ExtExit);
			GoNext=String.Copy(d.GoNext);
			List.Clear();
			for(int num=d.List.Count,pos=0;pos < num;pos++)
			{
				string type=((PreFrame) d.List[pos]).Type;
				switch(type)
				{
				case "Mat":
					{
						PreFrameMat item=new PreFrameMat();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Line":
					{
						PreFrameLine item=new PreFrameLine();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Text":
					{
						PreFrameText item=new PreFrameText();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Image":
					{
						PreFrameImage item=new PreFrameImage();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "File":
					{
						PreFrameFile item=new PreFrameFile();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Graph":
					{
						PreFrameGraph item=new PreFrameGraph();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Check":
					{
						PreFrameCheck item=new PreFrameCheck();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Radio":
					{
						PreFrameRadio item=new PreFrameRadio();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Edit":
					{
						PreFrameEdit item=new PreFrameEdit();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Number":
					{
						PreFrameNumber item=new PreFrameNumber();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "List":
					{
						PreFrameList item=new PreFrameList();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				case "Hyperlink":
					{
						PreFrameLink item=new PreFrameLink();
						item.Parent=this;
						item.Import(d.List[pos]);
						List.Add(item);
						break;
					}
				default:
					throw new Exception("Library.PreSlide.Import - Unknown list item \"" + type + "\"");
				}
			}
		}
		// -----
		public Bitmap
		DrawSlide(Size v,SlideMode m)
		{
			int pos,num;
			int xs=0;
			int ys=0;
			Bitmap i;
			Graphics g;
			// Parent converts the requested size v into the pixel size of the output bitmap,
			// stored in xs and ys.
			Parent.GetSize(v,ref xs,ref ys);
			i=new Bitmap(xs,ys);
			g=Graphics.FromImage(i);
			// Anti-aliasing and high-quality scaling are turned on only for previews and
			// templates; other modes draw with the Graphics defaults.
			switch(m)
			{
			case SlideMode.MakePreview:
			case SlideMode.MakeTemplate:
				g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
				g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
				break;
			}
			switch(BackMode)
			{
			case 0:
				{
					Brush b=new SolidBrush(ColorBack);
					g.FillRectangle(b,0,0,xs,ys);
					b.Dispose();
					break;
				}
			case 1:
				switch(FadeMode)
				{
				// Radial fade draws 64 filled ellipses centred just past the middle, shrinking
				// from largest to smallest. The first and largest uses ColorTo, and each later one
				// moves toward ColorFrom, so the centre approaches ColorFrom. For an 800x600
				// slide, xc=401, yc=301 and xe=501, so the first ellipse is 1336x1002 and the last
				// is 20x15.
				case 2:
					{
						int xc=(xs / 2) + 1;
						int yc=(ys / 2) + 1;
						int xe=(int) Math.Sqrt((xc * xc) + (yc * yc));
						int xm=((xe * 2) * 4) / 3;
						int ym=(xe * 2);
						num=64;
						for(pos=0;pos < num;pos++)
						{
							int nr=ColorTo.R + ((ColorFrom.R - ColorTo.R) * pos / num);
							int ng=ColorTo.G + ((ColorFrom.G - ColorTo.G) * pos / num);
							int nb=ColorTo.B + ((ColorFrom.B - ColorTo.B) * pos / num);
							Brush b=new SolidBrush(Color.FromArgb(nr,ng,nb));
							int dx=(xm * (num - pos) / num);
							int dy=(ym * (num - pos) / num);
							g.FillEllipse(b,xc - (dx / 2),yc - (dy / 2),dx,dy);
							b.Dispose();
						}
						break;
					}
				// Linear fade splits the slide into 64 bands that step from ColorFrom toward
				// ColorTo, with integer division choosing the band edges. FadeMode 0 makes
				// horizontal bands, where with ys=600 band 1 starts at y=9; FadeMode 1 makes
				// vertical bands.
				default:
					num=64;
					for(pos=0;pos < num;pos++)
					{
						int nr=ColorFrom.R + ((ColorTo.R - ColorFrom.R) * pos / num);
						int ng=ColorFrom.G + ((ColorTo.G - ColorFrom.G) * pos / num);
						int nb=ColorFrom.B + ((ColorTo.B - ColorFrom.B) * pos / num);
						Brush b=new SolidBrush(Color.FromArgb(nr,ng,nb));
						switch(FadeMode)
						{
						case 0:
						{
							int y1=ys * pos / num;
							int y2=ys * (pos + 1) / num;
							g.FillRectangle(b,0,y1,xs,y2);
							break;
						}
						case 1:
						{
							int x1=xs * pos / num;
							int x2=xs * (pos + 1) / num;
							g.FillRectangle(b,x1,0,x2,ys);
							break;
						}
						}
						b.Dispose();
					}
					break;
				}
				break;
			}
			if(ImageMode > 0)
			{
				// The colour matrix keeps RGB unchanged and multiplies alpha by ImageOpacity/255,
				// so 128 draws the picture at about half strength.
				int op=ImageOpacity;
				float fo=(1.0f * op) / 255.0f;
				System.Drawing.Imaging.ColorMatrix m2=new System.Drawing.Imaging.ColorMatrix();
				m2.Matrix00=1.0f;
				m2.Matrix11=1.0f;
				m2.Matrix22=1.0f;
				m2.Matrix33=fo;
				m2.Matrix44=1.0f;
				System.Drawing.Imaging.ImageAttributes a=new System.Drawing.Imaging.ImageAttributes();
				a.SetColorMatrix(m2,System.Drawing.Imaging.ColorMatrixFlag.Default,System.Drawing.Imaging.ColorAdjustType.Bitmap);
				Bitmap src=Parent.Pool.ItemGet(ImageIndex);
				Bitmap set=null;
				switch(ImageMode)
				{
				// Tile mode repeats the picture in rows from the top-left corner into a bitmap the
				// size of the slide.
				case 1:
					set=new Bitmap(xs,ys);
					{
						Graphics f=Graphics.FromImage(set);
						int bx=0;
						int by=0;
						bool done=false;
						do
						{
							f.DrawImage(src,bx,by);
							bx+=src.Size.Width;
							if(bx > xs)
							{
								bx=0;
								by+=src.Size.Height;
								if(by > ys)
								{
									done=true;
								}
							}
						}
						while(!done);
						f.Dispose();
					}
					break;
				// Center mode scales the picture to fit inside the slide while keeping its aspect
				// ratio. For an 800x600 slide and a 400x100 picture, sr=4 exceeds 1.33, so the
				// result is 800x200.
				case 2:
					{
						float ii=(1.0f * xs) / (1.0f * ys);
						float sr=(1.0f * src.Size.Width) / (1.0f * src.Size.Height);
						int xz,yz;
						if(sr > ii)
						{
							xz=xs;
							yz=(int) (xs / sr);
						}
						else
						{
							xz=(int) (ys * sr);
							yz=ys;
						}
						set=new Bitmap(xz,yz);
						Graphics f=Graphics.FromImage(set);
						f.DrawImage(src,new Rectangle(0,0,xz,yz));
						f.Dispose();
						break;
					}
				// Original mode copies the picture at its own size. When it is larger than the
				// slide, the centring below gives negative offsets and the edges fall outside the
				// bitmap.
				case 3:
					set=new Bitmap(src);
					break;
				}
				// Whatever set holds is centred on the slide, then drawn through the opacity
				// attributes and disposed.
				Rectangle r=new Rectangle((xs - set.Width) / 2,(ys - set.Height) / 2,set.Width,set.Height);
				g.DrawImage(set,r,0,0,r.Width,r.Height,GraphicsUnit.Pixel,a);
				set.Dispose();
				a.Dispose();
			}
			if(Parent.HeadMode > 0)
			{
				int op=Parent.HeadOpacity;
				float fo=(1.0f * op) / 255.0f;
				System.Drawing.Imaging.ColorMatrix m2=new System.Drawing.Imaging.ColorMatrix();
				m2.Matrix00=1.0f;
				m2.Matrix11=1.0f;
				m2.Matrix22=1.0f;
				m2.Matrix33=fo;
				m2.Matrix44=1.0f;
				System.Drawing.Imaging.ImageAttributes a=new System.Drawing.Imaging.ImageAttributes();
				a.SetColorMatrix(m2,System.Drawing.Imaging.ColorMatrixFlag.Default,System.Drawing.Imaging.ColorAdjustType.Bitmap);
				Bitmap src=Parent.Pool.ItemGet(Parent.HeadIndex);
				// The header height is HeadSize thousandths of the slide height, and its width
				// follows the picture's aspect ratio. With ys=600, HeadSize=100 and a 300x100
				// picture, the header is 180x60. HeadMode 1, 2 and 3 place it left, centred or
				// right along the top edge.
				int yh=(ys * Parent.HeadSize) / 1000;
				int xh=(yh * src.Size.Width) / src.Size.Height;
				int yp=0;
				int xp=0;
				switch(Parent.HeadMode)
				{
				case 1:
					break;
				case 2:
					xp=(xs - xh) / 2;
					break;
				case 3:
					xp=xs - xh;
					break;
				}
				g.DrawImage(src,new Rectangle(xp,yp,xh,yh),0,0,src.Width,src.Height,GraphicsUnit.Pixel,a);
				a.Dispose();
			}
			if(Parent.FootMode > 0)
			{
				int op=Parent.FootOpacity;
				float fo=(1.0f * op) / 255.0f;
				System.Drawing.Imaging.ColorMatrix m2=new System.Drawing.Imaging.ColorMatrix();
				m2.Matrix00=1.0f;
				m2.Matrix11=1.0f;
				m2.Matrix22=1.0f;
				m2.Matrix33=fo;
				m2.Matrix44=1.0f;
				System.Drawing.Imaging.ImageAttributes a=new System.Drawing.Imaging.ImageAttributes();
				a.SetColorMatrix(m2,System.Drawing.Imaging.ColorMatrixFlag.Default,System.Drawing.Imaging.ColorAdjustType.Bitmap);
				Bitmap src=Parent.Pool.ItemGet(Parent.FootIndex);
				// Same sizing as the header, using FootSize, but anchored to the bottom edge at
				// ys-yh.
				int yh=(ys * Parent.FootSize) / 1000;
				int xh=(yh * src.Size.Width) / src.Size.Height;
				int yp=ys - yh;
				int xp=0;
				switch(Parent.FootMode)
				{
				case 1:
					break;
				case 2:
					xp=(xs - xh) / 2;
					break;
				case 3:
					xp=xs - xh;
					break;
				}
				g.DrawImage(src,new Rectangle(xp,yp,xh,yh),0,0,src.Width,src.Height,GraphicsUnit.Pixel,a);
				a.Dispose();
			}
			// Frames with Stamp set are painted in every mode, before any other frame.
			num=List.Count;
			for(pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				if(f.Stamp)
				{
					f.Paint(g,i.Size,0);
				}
			}
			{
				SlideMode round=m;
				switch(round)
				{
				// Frames without Stamp are painted only for previews, on top of the stamped ones
				// and in list order.
				case SlideMode.MakePreview:
					for(pos=0;pos < num;pos++)
					{
						PreFrame f=(PreFrame) List[pos];
						if(!f.Stamp)
						{
							f.Paint(g,i.Size,0);
						}
					}
					break;
				}
			}
			g.Dispose();
			return i;
		}
		// -----
		public int
		HitTest(int tx,int ty)
		{
			int ht=-1;
			int num=List.Count;
			for(int pos=0;pos < num;pos++)
			{
				PreFrame frame=(PreFrame) List[pos];
				if(frame.Area.Contains(tx,ty))
				{
					ht=pos;
				}
			}
			return ht;
		}
		// -----
		public void
		DoCut()
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				f.DoCut();
			}
			// Drops this slide's reference to its background picture. The pool removes the entry
			// once no references remain.
			if(ImageMode > 0)
			{
				Parent.Pool.ItemOut(ImageIndex);
			}
		}
		// -----
		public void
		DoPaste()
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				f.DoPaste();
			}
			// Adds a pool reference for the background picture, balancing the one DoCut released.
			if(ImageMode > 0)
			{
				Parent.Pool.ItemCopy(ImageIndex);
			}
		}
		// -----
		public void
		DoUpdate(long index_from,long index_to)
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				f.DoUpdate(index_from,index_to);
			}
			if(ImageMode > 0)
			{
				if(ImageIndex == index_from)
				{
					ImageIndex=index_to;
				}
			}
		}
		// -----
		public void
		ImageOn(int mode,Bitmap b)
		{
			// ImageOff runs first so the previous picture's reference is released before the new
			// one is counted. The returned CRC becomes the key.
			ImageOff();
			ImageMode=mode;
			ImageIndex=Parent.Pool.ItemIn(b);
		}
		// -----
		public void
		ImageOff()
		{
			// Does nothing when no picture is shown, so it can be called repeatedly; otherwise it
			// releases the reference and resets both fields to 0.
			if(ImageMode > 0)
			{
				ImageMode=0;
				Parent.Pool.ItemOut(ImageIndex);
				ImageIndex=0;
			}
		}
		// -----
		public void
		DoEnter()
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				f.DoEnter();
			}
		}
		// -----
		public void
		DoExit()
		{
			for(int num=List.Count,pos=0;pos < num;pos++)
			{
				PreFrame f=(PreFrame) List[pos];
				f.DoExit();
			}
		}
	}
}
