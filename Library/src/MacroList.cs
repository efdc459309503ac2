/*
 * Describes a drawing as a list of items whose sizes are relative rather than in pixels; Ratio
 * gives the drawing's width over its height. MacroList holds the items and writes itself to, or
 * reads itself from, a MacroList XML element. When reading, it creates each child item from the
 * element's name and lets that item's MarkupIn and MarkupOut handle its own attributes. Text,
 * images and nested drawings work out their bounding rectangles from an anchor point and an
 * alignment. A nested drawing carries a whole MacroList, so documents nest recursively. Free
 * releases the bitmaps that items hold, and replacing an image or a nested list releases the
 * previous one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;
using Library;

namespace Library
{
	/// <summary>
	/// Says whether the anchor point is the left edge, the center or the right edge of an item's
	/// rectangle; XML stores the integer values.
	/// </summary>
	public enum MacroXAlign{
		Left=0,
		Center=1,
		Right=2
	}
	//=============================================================================
	public class MacroList{
		/// <summary>
		/// Slot for the caller's own use; it is not saved to XML.
		/// </summary>
		public  object 	   Tag;
		/// <summary>
		/// Width-to-height ratio of the drawing. It is 4/3 unless passed to the constructor or read
		/// from a Ratio attribute. Measure divides text width by it, and MacroSub multiplies by it
		/// to get a nested drawing's width.
		/// </summary>
		private float      my_ratio;
		/// <summary>
		/// Holds MacroItem objects; the indexer, MarkupOut and Free all cast each entry to
		/// MacroItem.
		/// </summary>
		public  ArrayList  List;
		//-------------------------------------------------------------------------
		public float Ratio{get{ return my_ratio; } }

		//-------------------------------------------------------------------------
		public MacroList(){
			Tag=null;
			my_ratio=4f/3f;
			List=new ArrayList();
		}
		//-------------------------------------------------------------------------
		public MacroList(string  t){
			Tag=null;
			my_ratio=4f/3f;
			List=new ArrayList();
			// If the text does not parse, or its root is not MacroList, the list stays empty with
			// the default ratio.
			DocumentIn(t);
		}
		//-------------------------------------------------------------------------
		public MacroList(XmlDocument d){
			Tag=null;
			my_ratio=4f/3f;
			List=new ArrayList();
			DocumentIn(d);
		}
		//-------------------------------------------------------------------------
		public MacroList(float  Ratio){
			Tag=null;
			my_ratio=Ratio;
			List=new ArrayList();
		}
		//-------------------------------------------------------------------------
		~MacroList(){
			// The finalizer releases item resources as well, so Free may run more than once; the
			// items shown tolerate this because releasing sets their references to null.
			Free();
		}
		#region XML
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroList";}}
		//-------------------------------------------------------------------------
		public int Count{get{return List.Count;}}
		public MacroItem this[int i]{get{return (MacroItem)List[i];}}
		//-------------------------------------------------------------------------
		public void Clear(){
			// Items are released before they are removed, so bitmaps held by images and nested
			// drawings are disposed rather than left to finalizers.
			Free();
			List.Clear();
		}
		//-------------------------------------------------------------------------
		public int Add(MacroItem item){
			// Returns the index of the new item.
			return List.Add(item);
		}
		//-------------------------------------------------------------------------
		public XmlDocument DocumentOut(){
			XmlDocument  d=new XmlDocument();
			// The root element uses the shared MarkupName, which DocumentIn and MacroSub look for
			// when reading back.
			XmlElement   e=d.CreateElement(MarkupName);
			d.AppendChild(e);
			MarkupOut(e);
			return d;
		}
		//-------------------------------------------------------------------------
		public void DocumentIn(string t){
			XmlDocument  d=new XmlDocument();
			// A parse error is swallowed. That leaves an empty document whose DocumentElement is
			// null, so the next call loads nothing.
			try{ d.LoadXml(t); }catch{}
			DocumentIn(d);
		}
		//-------------------------------------------------------------------------
		public void DocumentIn(XmlDocument  d){
			XmlElement  e=d.DocumentElement;
			if(e!=null){
				// The root name is compared case-insensitively; any other root is ignored
				// silently.
				if(String.Compare(e.Name,MarkupName,true)==0){
					MarkupIn(e);
				}
			}
		}
		//-------------------------------------------------------------------------
		public void MarkupOut(XmlElement e){
			// Ratio is written as an attribute first. Each item then creates its own child element
			// through MakeElement and fills it, so the element order matches the list order.
			e.SetAttribute("Ratio",MyConvert.ToString(my_ratio));
			int   n=List.Count;
			for(int i=0;i<n;i++){
				MacroItem m=(MacroItem)List[i];
				m.MarkupOut(m.MakeElement(e));
			}
		}
		//-------------------------------------------------------------------------
		public void MarkupIn(XmlElement e){
			// Items are appended to whatever the list already holds, so loading into a non-empty
			// list keeps the old items; call Clear first to replace them. If Ratio is absent, the
			// current ratio is kept.
			if(e.HasAttribute("Ratio")==true){ my_ratio=MyConvert.ToSingle(e.GetAttribute("Ratio")); }
			int  n=e.ChildNodes.Count;
			for(int i=0;i<n;i++){
				XmlNode   k=e.ChildNodes[i];
				// Only element children count; text, comments and elements with unknown names are
				// skipped.
				if(k.NodeType==XmlNodeType.Element){
					         // Each known type's name is compared case-insensitively; a matching
					         // item reads its own attributes before it is added.
					         MacroItem  o=null;
					if(String.Compare(k.Name,MacroText.MarkupName,true)==0){ o=new MacroText(); }
					if(String.Compare(k.Name,MacroLine.MarkupName,true)==0){ o=new MacroLine(); }
					if(String.Compare(k.Name,MacroPath.MarkupName,true)==0){ o=new MacroPath(); }
					if(String.Compare(k.Name,MacroImage.MarkupName,true)==0){ o=new MacroImage(); }
					if(String.Compare(k.Name,MacroSub.MarkupName,true)==0){ o=new MacroSub(); }
					if(o!=null){
						o.MarkupIn((XmlElement)k);
						List.Add(o);
					}
				}
			}
		}
		#endregion
		//-------------------------------------------------------------------------
		public SizeF Measure(string f_name,FontStyle f_style,float f_size,string text){
			// Text is measured with a font 500 times the relative size, then scaled back: width is
			// divided by 500 times Ratio, and height by 500. For example, with Ratio 4/3 and size
			// 0.05 the font is 25 pixels and boosted_wd is 666, so a measured 200 by 30 becomes
			// about 0.30 by 0.06.
			int       boost_factor=500;
			int       boosted_wd  =(int)(boost_factor*Ratio);
			// The 1 by 1 bitmap only supplies a Graphics for MeasureString; nothing is drawn on
			// it.
			Bitmap    image       =new Bitmap(1,1);
			Graphics  gfx         =Graphics.FromImage(image);
			float     f_height    =f_size*boost_factor;
			Font      font        =new Font(f_name,f_height,f_style,GraphicsUnit.Pixel);
			SizeF     f_extent    =gfx.MeasureString(text,font);
			font.Dispose();
			gfx.Dispose();
			image.Dispose();
			return new SizeF(f_extent.Width/boosted_wd,f_extent.Height/boost_factor);
		}
		//-------------------------------------------------------------------------
		public void Free(){
			// Releases each item's resources but leaves the items in the list; Clear calls this
			// before emptying the list.
			int   n=List.Count;
			for(int i=0;i<n;i++){
				MacroItem m=(MacroItem)List[i];
				m.Free();
			}
		}
	}
	//=============================================================================
	public abstract class MacroItem{
		/// <summary>
		/// Slot for the caller's own use; it is not saved to XML.
		/// </summary>
		public object Tag;
		/// <summary>
		/// Color.Empty until set or loaded; every item type writes and reads it as the Color
		/// attribute through MyDrawing.
		/// </summary>
		public Color  TheColor;
		//-------------------------------------------------------------------------
		public abstract XmlElement MakeElement(XmlElement e_root);
		//-------------------------------------------------------------------------
		protected MacroItem(){
			Tag=null;
			TheColor=Color.Empty;
		}
		//-------------------------------------------------------------------------
		~MacroItem(){
			// Each item also frees itself when finalized, which runs any override of Free.
			Free();
		}
		#region XML
		//-------------------------------------------------------------------------
		public virtual void MarkupOut(XmlElement e){
			// Subclass overrides call this first, so Color comes before their own attributes.
			e.SetAttribute("Color",MyDrawing.ToString(TheColor));
		}
		//-------------------------------------------------------------------------
		public virtual void MarkupIn(XmlElement e){
			// Color is read even when the attribute is absent, in which case the empty string from
			// GetAttribute is passed to MyDrawing.ToColor.
			TheColor=MyDrawing.ToColor(e.GetAttribute("Color"));
		}
		#endregion
		//-------------------------------------------------------------------------
		public virtual void Free(){
		}
	}
	//=============================================================================
	public class MacroText : MacroItem{
		public string       Text;
		/// <summary>
		/// Anchor point against which XAlign and YAlign position the text rectangle.
		/// </summary>
		public PointF       ThePoint;
		public MacroXAlign  XAlign;
		public MacroYAlign  YAlign;
		public string		FName;
		public FontStyle    FStyle;
		/// <summary>
		/// Font height relative to the drawing's height; the default 0.05 is one twentieth of it.
		/// </summary>
		public float        FSize;
		//-------------------------------------------------------------------------
		public MacroText() : base(){
			Text   	=String.Empty;
			ThePoint=PointF.Empty;
			XAlign  =MacroXAlign.Left;
			YAlign  =MacroYAlign.Top;
			FName   ="Microsoft Sans Serif";
			FStyle  =FontStyle.Regular;
			FSize   =0.05f;
		}
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroText";}}
		//-------------------------------------------------------------------------
		public RectangleF GetRect(MacroList macro){
			// The size comes from MacroList.Measure, so it depends on the owning list's Ratio. The
			// anchor is then moved left by all or half the width for Right or Center, and up by
			// all or half the height for Bottom or Center. For example, point (0.5,0.5), a size of
			// 0.3 by 0.06, Center and Bottom give a rectangle at (0.35,0.44).
			SizeF  text_size=macro.Measure(FName,FStyle,FSize,Text);
			PointF text_point=new PointF(ThePoint.X,ThePoint.Y);
			switch(XAlign){
				case MacroXAlign.Center:
					text_point.X-=(text_size.Width/2);
					break;
				case MacroXAlign.Right:
					text_point.X-=(text_size.Width);
					break;
				// Left, and any other integer value read from XML, leave the point unchanged.
				default: break;
			}
			switch(YAlign){
				case MacroYAlign.Center:
					text_point.Y-=(text_size.Height/2);
					break;
				case MacroYAlign.Bottom:
					text_point.Y-=(text_size.Height);
					break;
				default: break;
			}
			RectangleF text_rect=new RectangleF(text_point,text_size);
			return text_rect;
		}
		#region XML
		//-------------------------------------------------------------------------
		public override XmlElement MakeElement(XmlElement e_root){
			// Creates the item's element in the parent's document and appends it before returning,
			// so MarkupOut fills it in place; the other item types do the same.
			XmlElement e=e_root.OwnerDocument.CreateElement(MarkupName);
			e_root.AppendChild(e);
			return e;
		}
		//-------------------------------------------------------------------------
		public override void MarkupOut(XmlElement e){
			base.MarkupOut(e);
			e.SetAttribute("Text",Text);
			e.SetAttribute("Point",MyDrawing.ToString(ThePoint));
			// Alignments are stored as their integer values.
			e.SetAttribute("XAlign",MyConvert.ToString((int)XAlign));
			e.SetAttribute("YAlign",MyConvert.ToString((int)YAlign));
			e.SetAttribute("FName",FName);
			e.SetAttribute("FStyle",MyDrawing.ToString(FStyle));
			e.SetAttribute("FSize",MyConvert.ToString(FSize));
		}
		//-------------------------------------------------------------------------
		public override void MarkupIn(XmlElement e){
			base.MarkupIn(e);
			// Each attribute is optional; a missing one keeps the current value, so a freshly
			// built item keeps its constructor defaults.
			if(e.HasAttribute("Text"  )==true){ Text    =e.GetAttribute("Text"); }
			if(e.HasAttribute("Point")==true){ ThePoint =MyDrawing.ToPointF(e.GetAttribute("Point")); }
			if(e.HasAttribute("XAlign")==true){
				try{
					// The cast accepts any integer as it is; only a conversion that throws falls
					// back to Left.
					XAlign  =(MacroXAlign)MyConvert.ToInt32(e.GetAttribute("XAlign"));
				}catch{ XAlign=MacroXAlign.Left;  }
			}
			if(e.HasAttribute("YAlign")==true){
				try{
					YAlign  =(MacroYAlign)MyConvert.ToInt32(e.GetAttribute("YAlign"));
				}catch{ YAlign=MacroYAlign.Top;   }
			}
			if(e.HasAttribute("FName" )==true){ FName   =e.GetAttribute("FName"); }
			if(e.HasAttribute("FStyle")==true){ FStyle  =MyDrawing.ToFontStyle(e.GetAttribute("FStyle")); }
			if(e.HasAttribute("FSize" )==true){ FSize   =MyConvert.ToSingle(e.GetAttribute("FSize")); }
		}
		#endregion
	}
	//=============================================================================
	public class MacroLine : MacroItem{
		/// <summary>
		/// Polyline points, in order, as boxed PointF values; the indexer unboxes them.
		/// </summary>
		public  ArrayList  List;
		/// <summary>
		/// Width value saved and loaded as the Wide attribute; zero by default.
		/// </summary>
		public  float      Wide;
		//-------------------------------------------------------------------------
		public MacroLine() : base(){
			List   =new ArrayList();
			Wide   =0f;
		}
		//-------------------------------------------------------------------------
		public int Count{get{return List.Count;}}
		public PointF this[int  i]{get{return (PointF)List[i];}}
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroLine";}}
		//-------------------------------------------------------------------------
		public void Clear(){
			List.Clear();
		}
		//-------------------------------------------------------------------------
		public int Add(PointF p){
			// Points are boxed; duplicates are accepted, and so is any number of points.
			return List.Add(p);
		}
		#region XML
		//-------------------------------------------------------------------------
		public override XmlElement MakeElement(XmlElement e_root){
			XmlElement e=e_root.OwnerDocument.CreateElement(MarkupName);
			e_root.AppendChild(e);
			return e;
		}
		//-------------------------------------------------------------------------
		public override void MarkupOut(XmlElement e){
			base.MarkupOut(e);
			// After the Color and Wide attributes, each point becomes a Node child with a Location
			// attribute, in list order.
			e.SetAttribute("Wide",MyConvert.ToString(Wide));
			int     n=List.Count;
			if(n>0){
				for(int i=0;i<n;i++){
					PointF      p=(PointF)List[i];
					XmlElement  t=e.OwnerDocument.CreateElement("Node");
					e.AppendChild(t);
					t.SetAttribute("Location",MyDrawing.ToString(p));
				}
			}
		}
		//-------------------------------------------------------------------------
		public override void MarkupIn(XmlElement e){
			base.MarkupIn(e);
			// Points are appended to the existing ones. A Node without Location adds PointF.Empty,
			// which keeps the node count and order.
			if(e.HasAttribute("Wide")==true){ Wide=MyConvert.ToSingle(e.GetAttribute("Wide")); }
			int  n=e.ChildNodes.Count;
			for(int i=0;i<n;i++){
				XmlNode k=e.ChildNodes[i];
				// Node is matched case-insensitively; other children are ignored.
				if((k.NodeType==XmlNodeType.Element)&&
					(String.Compare(k.Name,"Node",true)==0)){
					XmlElement  o=(XmlElement)k;
					PointF      p=PointF.Empty;
					if(o.HasAttribute("Location")==true){
						p=MyDrawing.ToPointF(o.GetAttribute("Location"));
					}
					List.Add(p);
				}
			}
		}
		#endregion
	}
	//=============================================================================
	public class MacroPath : MacroItem{
		/// <summary>
		/// One path point together with its point-type byte from GraphicsPath.PathTypes, saved as
		/// the Location and Type attributes.
		/// </summary>
		private class MyNode{
			public PointF  p;
			/// <summary>
			/// Raw type byte, stored and restored unchanged.
			/// </summary>
			public byte    t;
			//---------------------------------------------------------------------
			public MyNode(){
				p=PointF.Empty;
				t=0;
			}
			//---------------------------------------------------------------------
			public MyNode(PointF p,byte t){
				this.p=p;
				this.t=t;
			}
			#region XML
			//---------------------------------------------------------------------
			public void MarkupOut(XmlElement  e){
				e.SetAttribute("Location",MyDrawing.ToString(p));
				e.SetAttribute("Type",MyConvert.ToString(t));
			}
			//---------------------------------------------------------------------
			public void MarkupIn(XmlElement  e){
				if(e.HasAttribute("Location")==true){ p=MyDrawing.ToPointF(e.GetAttribute("Location")); }
				if(e.HasAttribute("Type")==true){ t=MyConvert.ToByte(e.GetAttribute("Type")); }
			}
			#endregion
		}
		//=========================================================================
		private class MyPath{
			public ArrayList  list;
			//---------------------------------------------------------------------
			public MyPath(){
				list=new ArrayList();
			}
			//---------------------------------------------------------------------
			public MyPath(GraphicsPath  Path){
				list=new ArrayList();
				// Points and types are copied in pairs, so index i in each array stays matched.
				int n=Path.PointCount;
				if(n>0){
					for(int i=0;i<n;i++){
						PointF  p=Path.PathPoints[i];
						byte    t=Path.PathTypes[i];
						list.Add(new MyNode(p,t));
					}
				}
			}
			//---------------------------------------------------------------------
			public GraphicsPath GetPath(){
				// With no nodes, an empty GraphicsPath is returned. Otherwise a point array and a
				// type array of equal length rebuild the path as stored.
				GraphicsPath  path=new GraphicsPath();
				int n=list.Count;
				if(n>0){
					PointF[]  point=new PointF[n];
					byte[]    type =new byte[n];
					for(int i=0;i<n;i++){
						MyNode k=(MyNode)list[i];
						point[i]=k.p;
						type [i]=k.t;
					}
					path.Dispose();
					path=new GraphicsPath(point,type);
				}
				return path;
			}
			//---------------------------------------------------------------------
			#region XML
			public void MarkupOut(XmlElement  e){
				// Writes one Node child per point, in path order; the order matters because each
				// type byte is read relative to the points before it.
				int n=list.Count;
				if(n>0){
					for(int i=0;i<n;i++){
						MyNode      node=(MyNode)list[i];
						XmlElement  path=e.OwnerDocument.CreateElement("Node");
						e.AppendChild(path);
						node.MarkupOut(path);
					}
				}
			}
			//---------------------------------------------------------------------
			public void MarkupIn(XmlElement  e){
				int  n=e.ChildNodes.Count;
				for(int i=0;i<n;i++){
					XmlNode k=e.ChildNodes[i];
					if((k.NodeType==XmlNodeType.Element)&&
						(String.Compare(k.Name,"Node",true)==0)){
						XmlElement  r=(XmlElement)k;
						MyNode      t=new MyNode();
						// A missing Location or Type leaves the MyNode defaults of PointF.Empty
						// and 0.
						t.MarkupIn(r);
						list.Add(t);
					}
				}
			}
			#endregion
		}
		//=========================================================================
		public GraphicsPath   Path;
		public float          Wide;
		/// <summary>
		/// Draw and Fill are saved and loaded as attributes; nothing in this class acts on them.
		/// </summary>
		public bool           Draw;
		public bool	          Fill;
		//-------------------------------------------------------------------------
		public MacroPath() : base(){
			Path  =new GraphicsPath();
			Wide  =0f;
			Draw  =false;
			Fill  =false;
		}
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroPath";}}
		#region XML
		//-------------------------------------------------------------------------
		public override XmlElement MakeElement(XmlElement e_root){
			XmlElement e=e_root.OwnerDocument.CreateElement(MarkupName);
			e_root.AppendChild(e);
			return e;
		}
		//-------------------------------------------------------------------------
		public override void MarkupOut(XmlElement e){
			base.MarkupOut(e);
			e.SetAttribute("Wide",MyConvert.ToString(Wide));
			e.SetAttribute("Draw",MyConvert.ToString(Draw));
			e.SetAttribute("Fill",MyConvert.ToString(Fill));
			// The path is copied into MyPath at save time, and the element is written from that
			// copy.
			MyPath  p=new MyPath(Path);
			p.MarkupOut(e);
		}
		//-------------------------------------------------------------------------
		public override void MarkupIn(XmlElement e){
			base.MarkupIn(e);
			if(e.HasAttribute("Wide")==true){ Wide=MyConvert.ToSingle(e.GetAttribute("Wide")); }
			if(e.HasAttribute("Draw")==true){ Draw=MyConvert.ToBoolean(e.GetAttribute("Draw")); }
			if(e.HasAttribute("Fill")==true){ Fill=MyConvert.ToBoolean(e.GetAttribute("Fill")); }
			// Path is replaced by a new GraphicsPath built from the Node children; if there are
			// none, it becomes an empty path.
			MyPath  p=new MyPath();
			p.MarkupIn(e);
			if(Path!=null){ Path.Dispose(); }
			Path=p.GetPath();
		}
		#endregion
		//-------------------------------------------------------------------------
		public override void Free(){
			// Releases the path handle; reading from XML builds a new path.
			if(Path!=null){ Path.Dispose(); Path=null; }
		}
	}
	//=============================================================================
	public class MacroImage : MacroItem{
		/// <summary>
		/// Bitmap owned by this item: the TheImage setter disposes the previous bitmap, and Free
		/// disposes the current one by setting it to null.
		/// </summary>
		private Bitmap      the_image;
		/// <summary>
		/// Saved and loaded only; nothing here reads it.
		/// </summary>
		public  bool        Cache;
		public  PointF      ThePoint;
		/// <summary>
		/// Height of the rectangle relative to the drawing; GetRect derives the width from the
		/// bitmap's aspect ratio.
		/// </summary>
		public  float       Height;
		public  MacroXAlign XAlign;
		public  MacroYAlign YAlign;
		//-------------------------------------------------------------------------
		public MacroImage() : base(){
			TheImage=null;
			Cache   =false;
			ThePoint=PointF.Empty;
			Height  =0f;
			XAlign  =MacroXAlign.Left;
			YAlign  =MacroYAlign.Top;
		}
		//-------------------------------------------------------------------------
		public Bitmap TheImage{
			get{ return the_image; }
			set{
				// From the moment a bitmap is assigned, the item owns it; assigning the bitmap it
				// already holds disposes that bitmap as well.
				if(the_image!=null){ the_image.Dispose(); }
				the_image=value;
			}
		}
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroImage";}}
		//-------------------------------------------------------------------------
		public RectangleF GetRect(){
			// Without a bitmap the result is RectangleF.Empty.
			RectangleF image_rect=RectangleF.Empty;
			if(TheImage!=null){
				float  image_height=Height;
				// The width keeps the bitmap's aspect ratio: a 200 by 100 bitmap at Height 0.3 is
				// 0.6 wide. With point (1,1), Center and Bottom, the rectangle starts at
				// (0.7,0.7).
				float  image_width =Height*TheImage.Width/TheImage.Height;
				SizeF  image_size  =new SizeF(image_width,image_height);
				//-----------------------------------------------------------------
				PointF image_point=new PointF(ThePoint.X,ThePoint.Y);
				switch(XAlign){
					case MacroXAlign.Center:
						image_point.X-=(image_size.Width/2);
						break;
					case MacroXAlign.Right:
						image_point.X-=(image_size.Width);
						break;
					default: break;
				}
				switch(YAlign){
					case MacroYAlign.Center:
						image_point.Y-=(image_size.Height/2);
						break;
					case MacroYAlign.Bottom:
						image_point.Y-=(image_size.Height);
						break;
					default: break;
				}
				image_rect=new RectangleF(image_point,image_size);
			}
			return image_rect;
		}
		#region XML
		//-------------------------------------------------------------------------
		public override XmlElement MakeElement(XmlElement e_root){
			XmlElement e=e_root.OwnerDocument.CreateElement(MarkupName);
			e_root.AppendChild(e);
			return e;
		}
		//-------------------------------------------------------------------------
		public override void MarkupOut(XmlElement e){
			base.MarkupOut(e);
			e.SetAttribute("Cache",MyConvert.ToString(Cache));
			e.SetAttribute("Point",MyDrawing.ToString(ThePoint));
			e.SetAttribute("Height",MyConvert.ToString(Height));
			e.SetAttribute("XAlign",MyConvert.ToString((int)XAlign));
			e.SetAttribute("YAlign",MyConvert.ToString((int)YAlign));
			if(TheImage!=null){
				// After the attributes, the bitmap is written into the element's text content as
				// base64 PNG data.
				string picture_b64=Picture.ToBase64(TheImage,System.Drawing.Imaging.ImageFormat.Png);
				XmlText   t=e.OwnerDocument.CreateTextNode(picture_b64);
				e.AppendChild(t);
			}
		}
		//-------------------------------------------------------------------------
		public override void MarkupIn(XmlElement e){
			base.MarkupIn(e);
			if(e.HasAttribute("Cache" )==true){ Cache   =MyConvert.ToBoolean(e.GetAttribute("Cache")); }
			if(e.HasAttribute("Point")==true){ ThePoint =MyDrawing.ToPointF(e.GetAttribute("Point")); }
			if(e.HasAttribute("Height")==true){ Height  =MyConvert.ToSingle(e.GetAttribute("Height")); }
			if(e.HasAttribute("XAlign")==true){
				try{
					XAlign  =(MacroXAlign)MyConvert.ToInt32(e.GetAttribute("XAlign"));
				}catch{ XAlign=MacroXAlign.Left;  }
			}
			if(e.HasAttribute("YAlign")==true){
				try{
					YAlign  =(MacroYAlign)MyConvert.ToInt32(e.GetAttribute("YAlign"));
				}catch{ YAlign=MacroYAlign.Top;   }
			}
			string b64="";
			// Only the first text child is used.
			foreach(XmlNode t in e.ChildNodes) {
				if(t.NodeType==XmlNodeType.Text) {
					b64=t.Value;
					break;
				}
			}
			// If there is no text, the item is left without an image, and any bitmap it held is
			// disposed through the setter.
			if(b64.Length>0){
				TheImage=Picture.FromBase64(b64);
			}else{
				TheImage=null;
			}
		}
		#endregion
		//-------------------------------------------------------------------------
		public override void Free(){
			// Setting the image to null disposes the bitmap through the setter.
			TheImage=null;
		}
	}
	//=============================================================================
	public class MacroSub : MacroItem{
		/// <summary>
		/// Nested drawing owned by this item; the setter frees the items of any list it replaces.
		/// </summary>
		private MacroList   the_macro;
		public  PointF      ThePoint;
		/// <summary>
		/// Height relative to the drawing; the width is this height times the nested list's Ratio.
		/// </summary>
		public  float       Height;
		public  MacroXAlign XAlign;
		public  MacroYAlign YAlign;
		//-------------------------------------------------------------------------
		public MacroSub() : base(){
			TheMacro=null;
			ThePoint=PointF.Empty;
			Height  =0f;
			XAlign  =MacroXAlign.Left;
			YAlign  =MacroYAlign.Top;
		}
		//-------------------------------------------------------------------------
		public MacroList TheMacro{
			get{ return the_macro; }
			set{
				// Only the old list's item resources are released; its item list is left as it is.
				if(the_macro!=null){ the_macro.Free(); }
				the_macro=value;
			}
		}
		//-------------------------------------------------------------------------
		public static string MarkupName{get{return "MacroSub";}}
		//-------------------------------------------------------------------------
		public RectangleF GetRect(){
			RectangleF  man_rect=RectangleF.Empty;
			if(TheMacro!=null){
				float  man_height=Height;
				// For example, Ratio 4/3 and Height 0.3 give a width of 0.4. With Right and Center
				// at point (1,0.5), the rectangle starts at (0.6,0.35).
				float  man_width =Height*TheMacro.Ratio;
				SizeF  man_size  =new SizeF(man_width,man_height);
				//-----------------------------------------------------------------
				PointF man_point=new PointF(ThePoint.X,ThePoint.Y);
				switch(XAlign){
					case MacroXAlign.Center:
						man_point.X-=(man_size.Width/2);
						break;
					case MacroXAlign.Right:
						man_point.X-=(man_size.Width);
						break;
					default: break;
				}
				switch(YAlign){
					case MacroYAlign.Center:
						man_point.Y-=(man_size.Height/2);
						break;
					case MacroYAlign.Bottom:
						man_point.Y-=(man_size.Height);
						break;
					default: break;
				}
				man_rect=new RectangleF(man_point,man_size);
			}
			return man_rect;
		}
		#region XML
		//-------------------------------------------------------------------------
		public override XmlElement MakeElement(XmlElement e_root){
			XmlElement e=e_root.OwnerDocument.CreateElement(MarkupName);
			e_root.AppendChild(e);
			return e;
		}
		//-------------------------------------------------------------------------
		public override void MarkupOut(XmlElement e){
			base.MarkupOut(e);
			e.SetAttribute("Point",MyDrawing.ToString(ThePoint));
			e.SetAttribute("Height",MyConvert.ToString(Height));
			e.SetAttribute("XAlign",MyConvert.ToString((int)XAlign));
			e.SetAttribute("YAlign",MyConvert.ToString((int)YAlign));
			// The nested list is written as a MacroList child element, so the MarkupIn of the same
			// class reads it back.
			if(TheMacro!=null){
				XmlElement  t=e.OwnerDocument.CreateElement(MacroList.MarkupName);
				e.AppendChild(t);
				TheMacro.MarkupOut(t);
			}
		}
		//-------------------------------------------------------------------------
		public override void MarkupIn(XmlElement e){
			base.MarkupIn(e);
			if(e.HasAttribute("Point")==true){ ThePoint =MyDrawing.ToPointF(e.GetAttribute("Point")); }
			if(e.HasAttribute("Height")==true){ Height  =MyConvert.ToSingle(e.GetAttribute("Height")); }
			if(e.HasAttribute("XAlign")==true){
				try{
					XAlign  =(MacroXAlign)MyConvert.ToInt32(e.GetAttribute("XAlign"));
				}catch{ XAlign=MacroXAlign.Left;  }
			}
			if(e.HasAttribute("YAlign")==true){
				try{
					YAlign  =(MacroYAlign)MyConvert.ToInt32(e.GetAttribute("YAlign"));
				}catch{ YAlign=MacroYAlign.Top;   }
			}
			// The previous nested list is released before reading. If there is no MacroList child,
			// the item stays without one.
			TheMacro=null;
			foreach(XmlNode t in e.ChildNodes) {
				if((t.NodeType==XmlNodeType.Element)&&
					(String.Compare(t.Name,MacroList.MarkupName,true)==0)) {
					XmlElement te=(XmlElement)t;
					TheMacro=new MacroList();
					TheMacro.MarkupIn(te);
					// Only the first MacroList child is loaded; any others are ignored.
					break;
				}
			}
		}
		#endregion
		//-------------------------------------------------------------------------
		public override void Free(){
			// Setting the list to null frees its items through the setter.
			TheMacro=null;
		}
	}
}
