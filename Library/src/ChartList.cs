/*
 * Holds an ordered list of chart items and a width-to-height ratio, and moves the list to and from
 * an XML "Chart" element. It can render onto a Graphics, a new Bitmap or a frozen WPF BitmapImage.
 * Every Render overload ends in the one that fits the target rectangle to the stored ratio and
 * then calls each item's Render in list order. Measure gives text sizes in relative units, and
 * TextIntegrity uses them through ChartText.GetRect to move a text off overlapping ones.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;//for Bitmap.Save
using System.Collections;//ArrayList
using System.Xml;//XmlDocument
using System.IO;//MemoryStream
namespace Library
{
	//image object list
	//描画するオブジェクトのリスト
	public class ChartList
	{
		public object Tag;
		/// <summary>
		/// Width divided by height of the drawing area; it sets how Render letterboxes and how
		/// Measure converts widths.
		/// </summary>
		private float my_ratio;
		public ArrayList List;//ChartItem
		//ctor
		public ChartList()
		{
			Tag=null;
			// The default ratio is 4:3.
			my_ratio=4.0F/3.0F;//1.3333334f
			List=new ArrayList();
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="Ratio">横と高さの比＝幅÷高さ</param>
		public ChartList(float Ratio)
		{
			my_ratio=Ratio;
			List=new ArrayList();
		}
		//ctor
		public ChartList(string t)
		{
			my_ratio=4.0F/3.0F;//1.3333334f
			List=new ArrayList();
			// Reads items and ratio from the XML string; bad XML leaves the list empty.
			DocumentIn(t);
		}
		//ctor
		public ChartList(XmlDocument d)
		{
			my_ratio=4.0F/3.0F;//1.3333334f
			List=new ArrayList();
			DocumentIn(d);
		}
		//dtor
		~ChartList()
		{
			Free();
		}
		/// <summary>
		/// 横と高さの比＝幅÷高さ
		/// </summary>
		public float Ratio
		{
			get
			{
				return my_ratio;
			}
		}
		/// <summary>
		/// 絵の数
		/// </summary>
		public int Count
		{
			get
			{
				return List.Count;
			}
		}
		/// <summary>
		/// 描画オブジェクトの配列を返す
		/// </summary>
		/// <param name="i">インデックス</param>
		public ChartItem this[int i]
		{
			get
			{
				return (ChartItem)List[i];
			}
		}
		/// <summary>
		/// XMLのエレメント名（タグ）
		/// </summary>
		public static string Name
		{
			get
			{
				return "Chart";
			}
		}
		//リストを空にする(destroy)
		public void Clear()
		{
			// Lets each item release its resources before the references are dropped.
			Free();
			List.Clear();
		}
		//add an item
		//アイテムを末尾に追加する
		public int Add(ChartItem item)
		{
			return List.Add(item);
		}
		//整合性をとる。文字位置の調整
		//重なったのあったら、ずらす。
		public void TextIntegrity(ChartText text)
		{
			// Moves a text vertically until its box overlaps no text in the list, then writes the
			// new anchor back to it.
			RectangleF rect=text.GetRect(this);
			float h_space=0.001f;//文字間の空間の高さ（画像の相対値。0.001は1000に対して１の大きさ）
			// Direction chosen at the first overlap and kept afterwards: -1 moves up, +1 moves
			// down, and 0 means the text never moved.
			int did=0;
			while(true)
			{
				bool moved=false;
				int i_count=List.Count;
				// Scans from the end; after each move the scan restarts, and the loop ends after a
				// full pass finds no overlap.
				for(int i_i=i_count;i_i>0;i_i--)
				{
					int i=i_i-1;
					ChartItem ci=(ChartItem)List[i];
					if(ci is ChartText)
					{
						ChartText t=(ChartText)ci;
						RectangleF irect=t.GetRect(this);
						if(irect.IntersectsWith(rect))
						{
							if(did==0)
							{
								// A text whose Rank is higher than the other text's moves up;
								// equal ranks move down.
								did=Math.Sign(t.Rank-text.Rank);
								if(did==0)
									did=1;
							}
							if(did<0)
								rect.Y-=rect.Y+rect.Height-irect.Y +h_space;
							if(did>0)
								rect.Y+=irect.Y+irect.Height-rect.Y +h_space;
							moved=true;
							break;
						}
					}
				}
				if(!moved)
					break;
			}
			// Turns the box corner back into an anchor point that matches the text's alignment,
			// the inverse of the offsets in GetRect.
			if(did!=0)
			{
				float f_x=rect.X;
				float f_y=rect.Y;
				switch(text.XAlign)
				{
				case ChartXAlign.Left://左寄せ=左辺を固定。
					break;
				case ChartXAlign.Center://中央寄せ=中心を固定。
					f_x+=rect.Width/2;
					break;
				case ChartXAlign.Right://右寄せ=右辺を固定。
					f_x+=rect.Width;
					break;
				default:
					break;
				}
				switch(text.YAlign)
				{
				case ChartYAlign.Top://上寄せ=上辺を固定。
					break;
				case ChartYAlign.Center://中央寄せ=中心を固定。
					f_y+=rect.Height/2;
					break;
				case ChartYAlign.Bottom://下寄せ=下辺を固定。
					f_y+=rect.Height;
					break;
				default:
					break;
				}
				text.ThePoint=new PointF(f_x,f_y);
			}
		}
		/// <summary>
		/// XMLドキュメントを出力する
		/// </summary>
		public XmlDocument DocumentOut()
		{
			// The root element is named "Chart", which is the name DocumentIn checks for.
			XmlDocument d=new XmlDocument();
			//make root element
			XmlElement e=d.CreateElement(Name);
			d.AppendChild(e);
			MarkupOut(e);
			return d;
		}
		public void DocumentIn(string t)
		{
			XmlDocument d=new XmlDocument();
			try
			{
				// On a parse failure the document stays empty, so DocumentIn finds no root and
				// loads nothing.
				d.LoadXml(t);
			}
			catch{}
			DocumentIn(d);
		}
		public void DocumentIn(XmlDocument d)
		{
			XmlElement e=d.DocumentElement;
			// The root name is compared without regard to case; any other root is ignored.
			if((e!=null)&&(string.Compare(e.Name,Name,true)==0))
			{
				MarkupIn(e);
			}
		}
		/// <summary>
		/// 新しいエレメント（マルチプルノード）をノードに付け加える
		/// </summary>
		/// <param name="e_root">付け加えたいエレメントの親</param>
		public XmlElement MakeElement(XmlElement e_root)
		{
			//make root element
			XmlElement e=e_root.OwnerDocument.CreateElement(Name);
			e_root.AppendChild(e);
			return e;
		}
		/// <summary>
		/// エレメントを出力する
		/// </summary>
		/// <param name="e">マルチプルノード</param>
		public void MarkupOut(XmlElement e)
		{
			//独自の属性
			e.SetAttribute("Ratio",Library.MyConvert.ToString(my_ratio));
			//全ての絵を出力する
			int i_count=List.Count;
			for(int i=0;i<i_count;i++)
			{
				// Each item creates its own child element and then fills it.
				ChartItem ci=(ChartItem)List[i];
				//新しいエレメントを作り、FormItemに出力させる
				ci.MarkupOut(ci.MakeElement(e));
			}
		}
		/// <summary>
		/// エレメントを入力する
		/// </summary>
		/// <param name="e">マルチプルノード</param>
		public void MarkupIn(XmlElement e)
		{
			// Items are appended to the current list, and Ratio is kept when the attribute is
			// absent.
			if(e.HasAttribute("Ratio"))
				my_ratio=MyConvert.ToSingle(e.GetAttribute("Ratio"));
			int e_count=e.ChildNodes.Count;
			for(int j=0;j<e_count;j++)
			{
				XmlNode n=e.ChildNodes[j];
				if(n.	NodeType==XmlNodeType.Element)
				{
					//the Element object.
					ChartItem ci=null;
					// The element name picks the item type; unmatched elements are skipped.
					if(string.Compare(n.Name,ChartText.Name,true)==0)
						ci=new ChartText();
					if(string.Compare(n.Name,ChartLine.Name,true)==0)
						ci=new ChartLine();
					if(string.Compare(n.Name,ChartPath.Name,true)==0)
						ci=new ChartPath();
					//found
					if(ci!=null)
					{
						//make a item and read
						ci.MarkupIn((XmlElement)n);
						//add
						List.Add(ci);
					}//end if found
				}//end if Element
			}//end for each Element
		}
		/// <summary>
		/// 描画の計算に必要な背景色と、画像の幅、高さを指定する
		/// </summary>
		/// <param name="DefaultColor">絵の背景色</param>
		/// <param name="size">画像のサイズ</param>
		/// <returns></returns>
		public Bitmap Draw(Color DefaultColor, Size size)
		{
			return Draw(DefaultColor,size.Width,size.Height);
		}
		/// <summary>
		/// 描画の計算に必要な背景色と、画像の幅、高さを指定する
		/// </summary>
		/// <param name="DefaultColor">絵の背景色</param>
		/// <param name="xsize">画像の横幅</param>
		/// <param name="ysize">画像の高さ</param>
		/// <returns></returns>
		public Bitmap Draw(Color DefaultColor, int xsize, int ysize)
		{
			// The bitmap is owned by the caller, who must dispose it.
			Bitmap b=new Bitmap(xsize,ysize);
			Render(DefaultColor,b);
			return b;
		}
		/// <summary>
		/// 画像の横と高さを指定して描画した画像を返す
		/// </summary>
		/// <param name="DefaultColor">背景色</param>
		/// <param name="size">横と高さ</param>
		/// <returns>画像</returns>
		public System.Windows.Media.Imaging.BitmapImage DrawWindowsImage(System.Windows.Media.Color DefaultColor ,System.Windows.Size size)
		{
			return DrawWindowsImage(DefaultColor,size.Width,size.Height);
		}
		/// <summary>
		/// 画像の横と高さを指定して描画した画像を返す
		/// </summary>
		/// <param name="DefaultColor">背景色</param>
		/// <param name="xsize">横</param>
		/// <param name="ysize">高さ</param>
		/// <returns>画像</returns>
		public System.Windows.Media.Imaging.BitmapImage DrawWindowsImage(System.Windows.Media.Color DefaultColor ,double xsize,double ysize)
		{
			//図を作る
			Bitmap image=Draw(System.Drawing.Color.FromArgb(DefaultColor.A,DefaultColor.R,DefaultColor.G,DefaultColor.B), (int)xsize ,(int)ysize );
			//WPFで使ってよいフォーマットに変換する（デイスクのテンポラリー・ファイルを介さずにストリームに出力する）
			MemoryStream ms=new MemoryStream();
			// The bitmap is encoded into memory as BMP, and the stream is rewound so BitmapImage
			// reads from the start.
			image.Save(ms , ImageFormat.Bmp );//デイスクのテンポラリー・ファイルを介さずにストリームに出力する
			ms.Position=0;
			image.Dispose();
			//ビット・イメージを作る
			System.Windows.Media.Imaging.BitmapImage b=new System.Windows.Media.Imaging.BitmapImage();
			b.BeginInit();
			b.StreamSource=ms;
			b.EndInit();
			// A frozen BitmapImage can be shared across WPF threads.
			b.Freeze();
			return b;
		}
		//draw the image
		//計算により画像にオブジェクトを描く
		public void Render( Color DefaultColor , Bitmap MyImage)
		{
			RectangleF MyRect=new RectangleF(0,0,MyImage.Width,MyImage.Height);
			Render(DefaultColor,MyImage,MyRect);
		}
		//draw the image
		//計算により画像にオブジェクトを描く
		public void Render( Color DefaultColor , Bitmap MyImage , RectangleF MyRect)
		{
			Graphics MyGraphics=Graphics.FromImage(MyImage);
			// Anti-aliasing is set here before the items draw, so text and lines come out smooth.
			MyGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			MyGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			MyGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit; //for MeasureString
			//draw
			Render(DefaultColor,MyGraphics,MyRect);
			//dtor
			MyGraphics.Dispose();
		}
		//draw the image
		//計算により画像にオブジェクトを描く
		public void Render( Color DefaultColor , Graphics MyGraphics)
		{
			// Uses the visible clip area as the target rectangle.
			RectangleF MyRect=MyGraphics.VisibleClipBounds;
			Render(DefaultColor,MyGraphics,MyRect);
		}
		//draw the image
		//計算により画像にオブジェクトを描く
		public void Render( Color DefaultColor , Graphics MyGraphics , RectangleF MyRect)
		{
			//アスペクト比を保ったため、画像の四角を変えた
			RectangleF tr=new RectangleF(MyRect.X,MyRect.Y,MyRect.Width,MyRect.Height);
			// Example: an 800x400 target with ratio 4/3 gives width 533.3 and X offset 133.3;
			// differences of 1 pixel or less keep MyRect.
			float i_ratio= ((float)(MyRect.Width)/(float)(MyRect.Height)); // i_ratio=幅/高さ
			if(i_ratio>my_ratio)//枠が細長いので、予定の画像は縁無し
			{
				//枠のリアルな幅と戻したもの
				float f_w_pixel=MyRect.Height * my_ratio; //高さから、アスペクト比を保った幅に戻す
				//幅をリアルな幅から引いて、僅かに大きいかどうか確認する
				if(Math.Abs(MyRect.Width - f_w_pixel) > 1)
				{
					tr.X=MyRect.X + ((MyRect.Width - f_w_pixel) / 2);
					tr.Y=MyRect.Y;
					tr.Width=f_w_pixel;
					tr.Height=MyRect.Height;
				}
			}
			else//枠が太いので、予定の画像は縁あり
			{
				//枠のリアルな高さ戻したもの
				float f_h_pixel=MyRect.Width / my_ratio; //幅から、アスペクト比を保った高さに戻す
				//幅をリアルな幅から引いて、僅かに大きいかどうか確認する
				if(Math.Abs(MyRect.Height - f_h_pixel) > 1)
				{
					tr.X=MyRect.X;
					tr.Y=MyRect.Y + ((MyRect.Height - f_h_pixel) / 2);
					tr.Width=MyRect.Width;
					tr.Height=f_h_pixel;
				}
			}
			//全ての絵を描く
			int i_count=List.Count;
			for(int i=0;i<i_count;i++)
			{
				ChartItem ci=(ChartItem)List[i];
				// Items draw in list order, so later items cover earlier ones.
				ci.Render(DefaultColor,MyGraphics,tr);
			}
		}
		/// <summary>
		/// 文字のサイズを計算する
		/// </summary>
		/// <param name="f_name">フォント名</param>
		/// <param name="f_style">傾き等のスタイル</param>
		/// <param name="f_size">フォントのサイズを相対値で（1は画像の幅）</param>
		/// <param name="text">文字列</param>
		/// <returns>文字の横と高さを相対値で（1は、画像の幅）</returns>
		public SizeF Measure( string f_name, System.Drawing.FontStyle f_style ,float f_size , string text)
		{
			// Measures on a 1x1 bitmap at a fixed 500-pixel height; the reference width is 500
			// times Ratio, 666 for 4:3.
			int m_h=500;	//key_value
			int m_w=(int)(m_h * Ratio);
			//ドロ－イング・キャンバスを作り、
			Bitmap MyImage=new Bitmap(1,1);
			Graphics MyGraphics=Graphics.FromImage(MyImage);
			//ピクセルを絶対単位にしてMeasureするとサイズがとれる。
			float f_size_pixel=f_size*m_h;
			// Example: f_size 0.05 gives a 25-pixel font.
			Font MyFont=new Font(f_name,f_size_pixel,f_style,GraphicsUnit.Pixel);
			System.Drawing.SizeF s=MyGraphics.MeasureString(text,MyFont);
			//dispose
			MyFont.Dispose();
			MyGraphics.Dispose();
			// Width is divided by the reference width and height by 500, matching how Render
			// scales X and Y.
			MyImage.Dispose();
			//絶対単位で得られた文字数を、相対単位に変換して返す
			return new SizeF( s.Width / m_w , s.Height / m_h);
		}
		/// <summary>
		/// エリアを解放
		/// </summary>
		public void Free()
		{
			//全ての絵を描く
			int i_count=List.Count;
			// Calls Free on each item but keeps the list intact; Clear empties it afterwards.
			for(int i=0;i<i_count;i++)
			{
				ChartItem ci=(ChartItem)List[i];
				ci.Free();
			}
		}
	}
}
