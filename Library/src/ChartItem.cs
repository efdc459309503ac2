/*
 * Defines the chart items a chart list holds: an abstract base with colour, opacity, brightness
 * and shadow settings, a text item, and a polyline item. Each item is written to an XML element by
 * MakeElement and then MarkupOut, and read back by MarkupIn starting from its constructor
 * defaults. Attributes equal to those defaults are left out, so a round trip restores the same
 * values. Positions and sizes are fractions of the target rectangle, which Render maps to pixels.
 * The shared colour helpers turn these settings into fill and shadow colours.
 */
using System;
using System.Drawing;
using System.Xml;//XmlDocument
namespace Library
{
	//a base class of ChartText and ChartLine
	public abstract class ChartItem
	{
		public object Tag;
		//色を指定する、色を無指定に出来る
		public Color TheColor;	//指定色
		/// <summary>
		/// Multiplies the resolved colour's alpha; 1 leaves it unchanged and is not written to XML.
		/// </summary>
		public float Alpha;		//不透明度
		/// <summary>
		/// Multiplies each RGB channel of the resolved colour, with results clamped to 0..255.
		/// </summary>
		public float Gamma;		//輝度調整
		//影をつける
		public bool Shadow;
		/// <summary>
		/// Implementations create their own element, append it under e_root and return it so
		/// MarkupOut can fill it.
		/// </summary>
		public abstract XmlElement MakeElement(XmlElement e_root);
		public abstract void Render( Color DefaultColor , Graphics MyGraphics , RectangleF MyRect);
		//ctor
		protected ChartItem()
		{
			// These values are the defaults that MarkupOut omits, so they must stay in step with
			// it.
			Tag=null;
			TheColor=Color.Empty;
			Alpha=1;
			Gamma=1;
			Shadow=false;
		}
		//dtor
		~ChartItem()
		{
			// The base Free does nothing; subclasses may override it to release resources.
			Free();
		}
		//SetNode
		public virtual void MarkupOut(XmlElement e)
		{
			//色を指定する、色を無指定に出来る
			if(!TheColor.IsEmpty)
				e.SetAttribute("Color",MyDrawing.ToString(TheColor));
			// Only values that differ from the constructor defaults are written.
			if(Alpha!=1)
				e.SetAttribute("Alpha",MyConvert.ToString(Alpha));
			if(Gamma!=1)
				e.SetAttribute("Gamma",MyConvert.ToString(Gamma));
			if(Shadow)
				e.SetAttribute("Shadow",MyConvert.ToString(Shadow));
		}
		//GetNode
		public virtual void MarkupIn(XmlElement e)
		{
			//色を指定する、色を無指定に出来る
			if(e.HasAttribute("Color"))
				TheColor=MyDrawing.ToColor(e.GetAttribute("Color"));
			// A missing attribute leaves the current value, normally the constructor default.
			if(e.HasAttribute("Alpha"))
				Alpha=MyConvert.ToSingle(e.GetAttribute("Alpha"));
			if(e.HasAttribute("Gamma"))
				Gamma=MyConvert.ToSingle(e.GetAttribute("Gamma"));
			if(e.HasAttribute("Shadow"))
				Shadow=MyConvert.ToBoolean(e.GetAttribute("Shadow"));
		}
		/// <summary>
		/// 背景色で、このオブジェクトの色区分用の色を調整する
		/// </summary>
		/// <param name="DefaultColor"></param>
		/// <returns></returns>
		protected Color GetObjectColor(Color DefaultColor)
		{
			// Resolves the colour in order: own colour or default, then alpha, then brightness.
			Color c=DefaultColor;
			//色を指定する、色を無指定に出来る
			if(!TheColor.IsEmpty)
				c=TheColor;
			//不透明度の調整
			if(Alpha!=1)
			{
				// Example: an alpha of 255 with Alpha 0.5 gives (int)127.5 = 127.
				int a=Math.Max(0, Math.Min(255, (int)(c.A * Alpha)));
				c=Color.FromArgb(a,c.R,c.G,c.B);
			}
			//輝度調整
			if(Gamma!=1)
			{
				// Example: Gamma 1.2 turns R=200 into 240, while R=250 gives 300 and is clamped to
				// 255.
				int r=Math.Max(0, Math.Min(255 , (int)(c.R * Gamma)));
				int g=Math.Max(0, Math.Min(255 , (int)(c.G * Gamma)));
				int bl=Math.Max(0, Math.Min(255 , (int)(c.B * Gamma)));
				c=Color.FromArgb(c.A,r,g,bl);
			}
			return c;
		}
		/// <summary>
		/// 影の為の基本色。真っ黒。
		/// </summary>
		protected Color GetShadowColor()
		{
			// Black shadow whose base alpha of 64 is scaled by Alpha; for example, Alpha 0.5 gives
			// 32.
			int a=Math.Max(0, Math.Min(255, (int)(64f * Alpha)));
			Color c=Color.FromArgb(a,0,0,0);
			return c;
		}
		/// <summary>
		/// オブジェクトの色から、影の色を調整する
		/// </summary>
		/// <param name="ObjectColor"></param>
		/// <returns></returns>
		protected Color GetShadowColor(Color ObjectColor)
		{
			// Integer arithmetic scales 64 by the object's alpha: A=255 gives 64 and A=127 gives
			// 8128/255 = 31.
			int a=64*ObjectColor.A/255;
			Color c=Color.FromArgb(a,0,0,0);
			return c;
		}
		//area free
		public virtual void Free()
		{
		}
	}
	//text object
	public class ChartText : ChartItem
	{
		public string Text;
		/// <summary>
		/// Anchor point as fractions of the target rectangle's width and height; the alignments
		/// decide which corner or centre sits on it.
		/// </summary>
		public PointF ThePoint;
		public ChartXAlign	XAlign;
		public ChartYAlign	YAlign;
		public string FName;
		public System.Drawing.FontStyle FStyle;
		/// <summary>
		/// Font height as a fraction of the target rectangle's height; Render draws nothing when it
		/// is zero or less.
		/// </summary>
		public float FSize;
		/// <summary>
		/// Only TextIntegrity uses it, to choose which way an overlapping text moves.
		/// </summary>
		public float Rank;//描画順を制御する（Textのみ）
		/// <summary>
		/// ctor
		/// </summary>
		public ChartText()
		{
			Text=string.Empty;
			ThePoint=PointF.Empty;
			XAlign=ChartXAlign.Left;
			YAlign=ChartYAlign.Top;
			FName="Microsoft Sans Serif";
			FStyle=System.Drawing.FontStyle.Regular;
			FSize=0.05f;
			Rank=0;
		}
		/// <summary>
		/// this object XML tag
		/// </summary>
		public static string Name
		{
			get
			{
				return "Text";
			}
		}
		//returns item rect by relative unit (Unit:Image width)
		public RectangleF GetRect(ChartList chart)
		{
			//文字列のサイズを計算する
			SizeF s=chart.Measure(FName,FStyle,FSize,Text);
			//文字列の左上座標を、整列に従って戻す
			PointF p=new PointF(this.ThePoint.X,this.ThePoint.Y);
			// Builds the text box in relative units from Measure, then shifts the anchor left or
			// up by all or half of the measured size, as the alignment requires.
			switch(XAlign)
			{
			case ChartXAlign.Left:
				break;
			case ChartXAlign.Center:
				p.X-=s.Width/2;
				break;
			case ChartXAlign.Right:
				p.X-=s.Width;
				break;
			default:
				break;
			}
			switch(YAlign)
			{
			case ChartYAlign.Top:
				break;
			case ChartYAlign.Center:
				p.Y-=s.Height/2;
				break;
			case ChartYAlign.Bottom:
				p.Y-=s.Height;
				break;
			default:
				break;
			}
			// Shrinks each side by a tenth of FSize so boxes that only touch at their padding
			// don't count as overlapping in TextIntegrity.
			RectangleF r=new RectangleF(p,s);
			//少し大き目なので、削ることによって比較しやすくする。
			r.Inflate(-FSize*0.1f,-FSize*0.1f);
			return r;
		}
		//make XML element
		public override XmlElement MakeElement(XmlElement e_root)
		{
			//make root element
			XmlElement e=e_root.OwnerDocument.CreateElement(Name);
			// Appends to e_root before returning, so callers only fill in the attributes.
			e_root.AppendChild(e);
			return e;
		}
		//SetNode
		public override void MarkupOut(XmlElement e)
		{
			// Point and FSize are always written, unlike the other attributes.
			base.MarkupOut(e);
			//文字列
			if(Text.Length>0)
				e.SetAttribute("Text",Text);
			//基本座標
			e.SetAttribute("Point",MyDrawing.ToString(ThePoint));
			//整列
			if(XAlign!=ChartXAlign.Left)
				e.SetAttribute("XAlign",MyConvert.ToString((int)XAlign));
			if(YAlign!=ChartYAlign.Top)
				e.SetAttribute("YAlign",MyConvert.ToString((int)YAlign));
			//文字↓
			if(string.Compare(FName,"Microsoft Sans Serif",true)!=0)
				e.SetAttribute("FName",FName);
			//FStyle
			if(FStyle!=FontStyle.Regular)
				e.SetAttribute("FStyle",MyDrawing.ToString(FStyle));
			//サイズ
			e.SetAttribute("FSize",MyConvert.ToString(FSize));
			//Rankは規定値０以外の場合のみ出力
			if(Rank!=0)
				e.SetAttribute("Rank",MyConvert.ToString(Rank));
		}
		//GetNode
		public override void MarkupIn(XmlElement e)
		{
			// The base reads colour, alpha, gamma and shadow first.
			base.MarkupIn(e);
			//文字列
			if(e.HasAttribute("Text"))
				Text=e.GetAttribute("Text");
			//基本座標
			if(e.HasAttribute("Point"))
				ThePoint=MyDrawing.ToPointF(e.GetAttribute("Point"));
			//整列
			if(e.HasAttribute("XAlign"))
			{
				try
				{
					// If conversion throws, the default is restored; an integer that converts but
					// is not a defined member is still cast and kept.
					XAlign=(ChartXAlign)MyConvert.ToInt32(e.GetAttribute("XAlign"));
				}
				catch
				{
					XAlign=ChartXAlign.Left;
				}
			}
			if(e.HasAttribute("YAlign"))
			{
				try
				{
					YAlign=(ChartYAlign)MyConvert.ToInt32(e.GetAttribute("YAlign"));
				}
				catch
				{
					YAlign=ChartYAlign.Top;
				}
			}
			//文字↓
			if(e.HasAttribute("FName"))
				FName=e.GetAttribute("FName");
			//FStyle
			if(e.HasAttribute("FStyle"))
				FStyle=MyDrawing.ToFontStyle(e.GetAttribute("FStyle"));
			//サイズ
			if(e.HasAttribute("FSize"))
				FSize=MyConvert.ToSingle(e.GetAttribute("FSize"));
			//Rank
			if(e.HasAttribute("Rank"))
				Rank=MyConvert.ToSingle(e.GetAttribute("Rank"));
		}
		//draw the image
		public override void Render(Color DefaultColor , Graphics MyGraphics , RectangleF MyRect)
		{
			//サイズが０の時は、文字の描画をしない（幅の０は無い）
			if((this.Text.Length>0)&&(FSize>0))
			{
				//文字のサイズを決める
				float f_size=FSize*MyRect.Height;
				//メッシュ用のフォントを作る
				Font MyFont=new Font(FName,f_size,FStyle,GraphicsUnit.Pixel);
				//文字長さ
				SizeF tr=MyGraphics.MeasureString(Text,MyFont);
				//文字の座標
				float f_x=MyRect.X+ThePoint.X*MyRect.Width;
				// Maps the relative anchor to pixels inside MyRect, then shifts it by the measured
				// string size for alignment.
				float f_y=MyRect.Y+ThePoint.Y*MyRect.Height;
				//XAlign
				switch(XAlign)
				{
				case ChartXAlign.Center:
					f_x-=tr.Width/2;
					break;
				case ChartXAlign.Right:
					f_x-=tr.Width;
					break;
				case ChartXAlign.Left:
				default:
					break;
				}
				//YAlign
				switch(YAlign)
				{
				case ChartYAlign.Center:
					f_y-=tr.Height/2;
					break;
				case ChartYAlign.Bottom:
					f_y-=tr.Height;
					break;
				case ChartYAlign.Top:
				default:
					break;
				}
				//get color
				Color c=GetObjectColor(DefaultColor);
				// The shadow colour comes from the final object colour, so a more transparent text
				// gets a fainter shadow.
				Brush brush=new SolidBrush(c);
				//影の時のずらし幅
				float f_sh=Math.Max(1,f_size*0.035f);
				//影の色
				Color sc=GetShadowColor(c);
				// The shadow is offset by 3.5% of the font pixel size, but at least 1 pixel; for
				// example, a 20 px font gives 0.7, raised to 1.
				Brush sb=new SolidBrush(sc);
				//draw
				if(Shadow)
					MyGraphics.DrawString(Text,MyFont,sb,f_x+f_sh,f_y+f_sh);
				// The shadow is drawn first, so the text lies on top of it.
				MyGraphics.DrawString(Text,MyFont,brush,f_x,f_y);
				//Dispose
				sb.Dispose();
				brush.Dispose();
				MyFont.Dispose();
			}
		}	//end draw text

	}	//end class ChartText
	//line object
	public class ChartLine : ChartItem
	{
		/// <summary>
		/// Holds boxed PointF values in relative units; the indexer unboxes them.
		/// </summary>
		public System.Collections.ArrayList List;//PointF
		//輪郭と始点と終点と結点の状態
		public float	Wide;	//輪郭太さ	//単位は、基本エレメントの高さ（白黒で言えば、白部分の太さが基本エレメントの太さの相対値）
		/// <summary>
		/// Pen width as a fraction of the target rectangle's height; 0 is the default and is not
		/// written to XML.
		/// </summary>
		public System.Drawing.Drawing2D.DashStyle	Dash;		//輪郭点線
		public System.Drawing.Drawing2D.LineCap		CapStart;	//始点箇所
		public System.Drawing.Drawing2D.LineCap		CapStop;	//終点箇所
		//線と点
		public ChartLine()
		{
			// Starts empty; Render draws nothing until at least one point is added.
			List=new System.Collections.ArrayList();
			//輪郭と始点と終点と結点の状態
			Wide=0;
			Dash=System.Drawing.Drawing2D.DashStyle.Solid;
			CapStart=System.Drawing.Drawing2D.LineCap.Flat;
			CapStop=System.Drawing.Drawing2D.LineCap.Flat;
		}
		public int Count
		{
			get
			{
				return List.Count;
			}
		}
		public PointF this[int i]
		{
			get
			{
				return (PointF)List[i];
			}
		}
		public static string Name
		{
			get
			{
				return "Line";
			}
		}
		public void Clear()
		{
			List.Clear();
		}
		public int Add(PointF p)
		{
			return List.Add(p);
		}
		//make XML element
		public override XmlElement MakeElement(XmlElement e_root)
		{
			//make root element
			XmlElement e=e_root.OwnerDocument.CreateElement(Name);
			e_root.AppendChild(e);
			return e;
		}
		//SetNode
		public override void MarkupOut(XmlElement e)
		{
			// Each point is written as a child "Node" element with a Location attribute, in list
			// order.
			base.MarkupOut(e);
			//輪郭と始点と終点と結点の状態
			if(Wide!=0)
				e.SetAttribute("Wide",MyConvert.ToString(Wide));
			if(Dash!=System.Drawing.Drawing2D.DashStyle.Solid)
				e.SetAttribute("Dash",MyConvert.ToString((int)Dash));
			if(CapStart!=System.Drawing.Drawing2D.LineCap.Flat)
				e.SetAttribute("CapStart",MyConvert.ToString((int)CapStart));
			if(CapStop!=System.Drawing.Drawing2D.LineCap.Flat)
				e.SetAttribute("CapStop",MyConvert.ToString((int)CapStop));
			//座標Nが存在する場合のみ、座標列を出力する（例：位置調整用など）
			int i_count=List.Count;
			if(i_count>0)
			{
				for(int i=0;i<i_count;i++)
				{
					PointF p=(PointF)List[i];
					//make root element
					XmlElement elem=e.OwnerDocument.CreateElement("Node");
					e.AppendChild(elem);
					//位置
					elem.SetAttribute("Location",MyDrawing.ToString(p));
				}
			}
		}
		//GetNode
		public override void MarkupIn(XmlElement e)
		{
			// Points are appended to the existing list, so reading into a line that already holds
			// points adds to them.
			base.MarkupIn(e);
			//輪郭と始点と終点と結点の状態
			if(e.HasAttribute("Wide"))
				Wide=MyConvert.ToSingle(e.GetAttribute("Wide"));
			if(e.HasAttribute("Dash"))
			{
				try
				{
					// Same fallback as the text alignments: only a thrown conversion resets the
					// value to its default.
					Dash=(System.Drawing.Drawing2D.DashStyle)MyConvert.ToInt32(e.GetAttribute("Dash"));
				}
				catch
				{
					Dash=System.Drawing.Drawing2D.DashStyle.Solid;
				}
			}
			if(e.HasAttribute("CapStart"))
			{
				try
				{
					CapStart=(System.Drawing.Drawing2D.LineCap)MyConvert.ToInt32(e.GetAttribute("CapStart"));
				}
				catch
				{
					CapStart=System.Drawing.Drawing2D.LineCap.Flat;
				}
			}
			if(e.HasAttribute("CapStop"))
			{
				try
				{
					CapStop=(System.Drawing.Drawing2D.LineCap)MyConvert.ToInt32(e.GetAttribute("CapStop"));
				}
				catch
				{
					CapStop=System.Drawing.Drawing2D.LineCap.Flat;
				}
			}
			//子ノードの全てをマルチプルノード名で取り出す
			int e_count=e.ChildNodes.Count;
			// Only element children named "Node", in any case, become points; other nodes are
			// skipped.
			for(int j=0;j<e_count;j++)
			{
				XmlNode n=e.ChildNodes[j];
				//Elementなら読み出す
				if((n.NodeType==XmlNodeType.Element)&&(string.Compare(n.Name,"Node",true)==0))
				{
					//the Element object.
					XmlElement elem=(XmlElement)n;
					//初期化用の変数
					PointF p=PointF.Empty;	//座標ノードの引数
					//タグの属性を読み込む
					if(elem.HasAttribute("Location"))
					{
						// A Node without Location adds PointF.Empty, the point (0,0).
						p=MyDrawing.ToPointF(elem.GetAttribute("Location"));
					}
					//追加する
					List.Add(p);
				}//end if Element
			}//end for each element
		}
		//draw the image
		public override void Render(Color DefaultColor , Graphics MyGraphics , RectangleF MyRect)
		{
			// One point is drawn as a filled circle, and two or more as a polyline; dash and caps
			// apply only to the polyline.
			int i_count=this.List.Count;
			if(i_count==0)
				return;
			//one circle
			if(i_count==1)
			{
				//get color
				Color c=GetObjectColor(DefaultColor);
				Brush brush=new SolidBrush(c);
				//影の色
				Color sc=GetShadowColor(c);
				Brush sb=new SolidBrush(sc);
				// Circle diameter in pixels is Wide times the rectangle height times 1.15; for
				// example, Wide 0.02 at height 400 gives 9.2.
				float r_w=Wide*MyRect.Height*1.15f;//大きくしないと輪郭が片側出ない。
				float r_h=r_w;
				//影のずれ
				float f_sh=Math.Max(1,r_w*0.2f);
				//draw backcolor
				PointF p=(PointF)List[0];
				float f_x=MyRect.X + p.X*MyRect.Width;
				float f_y=MyRect.Y + p.Y*MyRect.Height;
				RectangleF rc=new RectangleF(f_x-r_w/2,f_y-r_w/2,r_w,r_h);
				RectangleF sr=new RectangleF(f_x-r_w/2+f_sh,f_y-r_w/2+f_sh,r_w,r_h);
				if(Shadow)
					MyGraphics.FillEllipse(sb,sr);
				MyGraphics.FillEllipse(brush,rc);
				//clean up
				sb.Dispose();
				brush.Dispose();
			}
			else
			{
				// Converts every point to pixels, and builds a copy offset by the shadow shift,
				// 20% of the pen width but at least 1 pixel.
				float wide=Wide*MyRect.Height;
				PointF[] rp=new PointF[i_count];
				float f_sh=Math.Max(1,wide*0.2f);
				PointF[] sp=new PointF[i_count];
				for(int i=0;i<i_count;i++)
				{
					PointF p=(PointF)List[i];
					float x=MyRect.X + p.X*MyRect.Width;
					float y=MyRect.Y + p.Y*MyRect.Height;
					rp[i].X=x;
					rp[i].Y=y;
					sp[i].X=x+f_sh;
					sp[i].Y=y+f_sh;
				}
				//get color
				Color lc=GetObjectColor(DefaultColor);
				// The shadow pen matches this pen in width, dash and caps, so the shadow keeps the
				// same shape.
				Pen rpen=new Pen(lc,wide);
				rpen.DashStyle=this.Dash;
				rpen.StartCap=this.CapStart;
				rpen.EndCap=this.CapStop;
				//影の色
				Color sd=GetShadowColor(lc);
				Pen sback=new Pen(sd,wide);
				sback.DashStyle=this.Dash;
				sback.StartCap=this.CapStart;
				sback.EndCap=this.CapStop;
				//draw the image
				if(Shadow)
					MyGraphics.DrawLines(sback,sp);
				MyGraphics.DrawLines(rpen,rp);
				//clean up
				sback.Dispose();
				rpen.Dispose();
			}
		}	//end draw the image
	}	//end class ChartLine
}
