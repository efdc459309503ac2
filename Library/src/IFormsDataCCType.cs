/*
 * Holds a card type chosen from a list of type codes and edits it through a drop-down combo box.
 * The List setter keeps only lines that match a known CreditCardNumber type code, then refits the
 * font so every type name fits the field area. TypeCode and my_index track the selection. A change
 * through PropSet or the combo box runs the OnChange script, which can veto it by returning true.
 * When a change is kept, linked card-number fields whose type no longer matches are invalidated.
 * InputOff expects the combo box that InputOn built, because it reads that box's InputTag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using Library;
namespace Library{
public class IFormsDataCCType:IFormsData{
	/* FIELDS */
	public string OnEntry;
	public string OnExit;
	public string OnChange;
	public int FixedLen;
	/// <summary>
	/// Each entry is a DataListItem with the type name as text and the type code as data; my_index
	/// is the selected position, or -1 when nothing is selected.
	/// </summary>
	private ArrayList my_list;
	private int my_index;
	/// <summary>
	/// Point size chosen by SetFontSize, counting down from font_size_max.
	/// </summary>
	private int font_size;
	/* CONSTRUCTORs */
	public IFormsDataCCType():base(){
		OnEntry=string.Empty;
		OnExit=string.Empty;
		OnChange=string.Empty;
		FixedLen=0;
		my_list=new ArrayList();
		my_index=-1;
		font_size=0;
	}
	/* PROPERTIES */
	public override string Scripts{get{
		// Each non-blank handler is wrapped in a Sub Name_Entry, _Exit or _Change block ending in
		// EndSub and appended after the base scripts; blank handlers add nothing.
		string rv=base.Scripts;
		string wrc_1;
		if (OnEntry.Trim().Length!=0
			)
			wrc_1="\r\n\r\nSub "+Name+"_Entry  {}\r\n"+OnEntry+"\r\nEndSub\r\n";
		else
			wrc_1=string.Empty;
		string wrc_2;
		if (OnExit.Trim().Length!=0
			)
			wrc_2="\r\n\r\nSub "+Name+"_Exit   {}\r\n"+OnExit+"\r\nEndSub\r\n";
		else
			wrc_2=string.Empty;
		string wrc_3;
		if (OnChange.Trim().Length!=0
			)
			wrc_3="\r\n\r\nSub "+Name+"_Change {}\r\n"+OnChange+"\r\nEndSub\r\n";
		else
			wrc_3=string.Empty;
		rv+=wrc_1+wrc_2+wrc_3;
		return rv;
	}}
	public override string Status{get{
		string rv=string.Empty;
		// A prompt is shown only for a visible, enabled, required field with no type selected.
		if (Visible
			&& Enable
			&& Require
			&& !Valid
			)
			rv="Select the "+Title;
		return rv;
	}}
	/// <summary>
	/// Joins the codes (data), not the names, each followed by CRLF, so the output can be fed back
	/// into the setter.
	/// </summary>
	public string List{get{
		string rv=string.Empty;
		int wrc_1=my_list.Count;
		for (int wrc_0=0;wrc_0<wrc_1;wrc_0++){
			rv+=(string)((DataListItem)my_list[wrc_0]).data+"\r\n";
		}
		return rv;
	}set{
		// Splits on CR and drops characters below space, so LF is ignored. The loop runs one past
		// the end so a last line without a CR is still used. A line is kept only if it matches a
		// code case-insensitively, and the stored code takes the casing from GetTypeCodes. A
		// repeated code is added again.
		my_list.Clear();
		string[] ctlist=CreditCardNumber.GetTypeCodes();
		string line=string.Empty;
		int wrc_2=value.Length;
		for (int wrc_3=0;
			wrc_3<=wrc_2;
			wrc_3++){
			bool add=false;
			if (wrc_3==wrc_2){
				if (line.Length>0)
					add=true;
			}
			else{
			char wrc_4=value[wrc_3];
			if (wrc_4=='\r')
				add=true;
			else if (wrc_4>=' '){
				line+=wrc_4;
			}}
			if (add){
				int wrc_5=ctlist.Length;
				for (int wrc_6=0;wrc_6<wrc_5;wrc_6++){
					string tc=ctlist[wrc_6];
					if (string.Compare(tc,line,true)==0){
						string tn=CreditCardNumber.GetTypeName(tc);
						my_list.Add(new DataListItem(tn,tc));
						break;
					}
				}
				line=string.Empty;
			}
		}
		// Empty input, or input where no line matched, falls back to offering every known type
		// code.
		if (my_list.Count==0){
			int wrc_7=ctlist.Length;
			for (int wrc_8=0;wrc_8<wrc_7;wrc_8++){
				string tc=ctlist[wrc_8];
				string tn=CreditCardNumber.GetTypeName(tc);
				my_list.Add(new DataListItem(tn,tc));
			}
		}
		// Item names changed, so the font is refitted.
		Design();
	}}
	public string TypeCode{get{
		string rv=string.Empty;
		if (my_index!=-1){
			rv=(string)((DataListItem)my_list[my_index]).data;
		}
		return rv;
	}set{
		// The trimmed value is matched case-insensitively and the first match wins; an empty or
		// unknown code leaves the selection at -1.
		string target=value.Trim();
		int newindex=-1;
		int wrc_1=my_list.Count;
		for (int wrc_0=0;wrc_0<wrc_1;wrc_0++){
			if (string.Compare(target,(string)((DataListItem)my_list[wrc_0]).data,
				true)==0){
				newindex=wrc_0;
				break;
			}
		}
		my_index=newindex;
	}}
	public string TypeName{get{
		string rv=string.Empty;
		if (my_index!=-1){
			rv=((DataListItem)my_list[my_index]).text;
		}
		return rv;
	}}
	/// <summary>
	/// True whenever any item is selected.
	/// </summary>
	public bool Valid{get{
		bool rv=false;
		if (TypeCode.Length>0
			)
			rv=true;
		return rv;
	}}
	public override string Type{get{
		return "CCType";
	}}
	public override int Mode{get{
		return 2;
	}}
	/* METHODS */
	public override string ToString(){
		return TypeName;
	}
	public override void FileOut(FileStream f){
		base.FileOut(f);
		byte[] x;
		int            length;
		UTF8Encoding gtp=new UTF8Encoding();
		// Record layout: a placeholder byte, three Int32-length-prefixed UTF-8 scripts, an Int16
		// FixedLen, then Int16-length-prefixed List and TypeCode. FileIn reads them in the same
		// order.
		ByteStream.PutByte(f,(byte)0);	// space holder;
		x=gtp.GetBytes(OnEntry);
		length=x.Length;
		ByteStream.PutInt32(f,length);
		f.Write(x,0,length);
		x=gtp.GetBytes(OnExit);
		length=x.Length;
		ByteStream.PutInt32(f,length);
		f.Write(x,0,length);
		x=gtp.GetBytes(OnChange);
		length=x.Length;
		ByteStream.PutInt32(f,length);
		f.Write(x,0,length);
		ByteStream.PutInt16(f,(short)FixedLen);
		x=gtp.GetBytes(List);
		length=x.Length;
		ByteStream.PutInt16(f,(short)length);
		f.Write(x,0,length);
		x=gtp.GetBytes(TypeCode);
		length=x.Length;
		ByteStream.PutInt16(f,(short)length);
		f.Write(x,0,length);
	}
	public override void FileIn(FileStream f){
		base.FileIn(f);
		byte[] x;
		int            length;
		UTF8Encoding gtp=new UTF8Encoding();
		ByteStream.GetByte(f);		// space holder;
		length=ByteStream.GetInt32(f);
		x=new byte[length];
		f.Read(x,0,length);
		OnEntry=gtp.GetString(x,0,length);
		length=ByteStream.GetInt32(f);
		x=new byte[length];
		f.Read(x,0,length);
		OnExit=gtp.GetString(x,0,length);
		length=ByteStream.GetInt32(f);
		x=new byte[length];
		f.Read(x,0,length);
		OnChange=gtp.GetString(x,0,length);
		FixedLen=ByteStream.GetInt16(f);
		length=ByteStream.GetInt16(f);
		x=new byte[length];
		f.Read(x,0,length);
		// List is restored before TypeCode because the TypeCode setter searches my_list.
		List=gtp.GetString(x,0,length);
		length=ByteStream.GetInt16(f);
		x=new byte[length];
		f.Read(x,0,length);
		TypeCode=gtp.GetString(x,0,length);
	}
	public override void DataOut(XmlElement e){
		base.DataOut(e);
		e.SetAttribute("TypeCode",TypeCode);
	}
	public override void DataIn(XmlElement e){
		base.DataIn(e);
		if (e.HasAttribute("TypeCode"))
			TypeCode=e.GetAttribute("TypeCode");
	}
	public override object PropGet(string n){
		object rv=null;
		switch(n.Trim().ToUpper()){
		case "TYPECODE": rv=TypeCode;break;
		case "TYPENAME": rv=TypeName;break;
		case "VALID": rv=Valid;break;
		default: rv=base.PropGet(n);break;
		}
		return rv;
	}
	public override bool PropSet(string n,object data){
		bool rv=false;
		string ecaption="Property \""+n.Trim()+"\"";
		switch(n.Trim().ToUpper()){
		case "TYPECODE" : {
			if (data==null) data=string.Empty;
			if (data is string
				){
				rv=true;
				string wrc_5=TypeCode;
				// If the index does not change, no script runs. If OnChange returns true, the old
				// code is restored and false is returned. Otherwise linked number fields are
				// checked and the form is marked dirty. Non-string data throws.
				TypeCode=(string)data;
				if (TypeCode!=wrc_5
					){
						object hr=Parent.Parent.DoScript(OnChange,"Change for data "+Name);
						if (hr is bool
						&& ((bool)hr)
						){
							TypeCode=wrc_5;
							rv=false;
						}
						else{
							ResolveLink();
							Parent.Parent.Dirty=true;
						}
					}
			}
			else
				throw new Exception(ecaption+" type mismatch");
		}break;
		case "TYPENAME" : {
			throw new Exception(ecaption+" is read-only");
		}
		case "VALID" : {
			// Only false is accepted; it clears the selection under the same veto rules as
			// TYPECODE.
			if (data==null) data=false;
			if (data is bool
				){
				bool chk=(bool)data;
				if (chk
					)
					throw new Exception(ecaption+" can only be set to false");
				rv=true;
				string wrc_6=TypeCode;
				TypeCode=string.Empty;
				if (TypeCode!=wrc_6
					){
						object hr=Parent.Parent.DoScript(OnChange,"Change for data "+Name);
						if (hr is bool
						&& ((bool)hr)
						){
							TypeCode=wrc_6;
							rv=false;
						}
						else{
							ResolveLink();
							Parent.Parent.Dirty=true;
						}
					}
			}
			else
				throw new Exception(ecaption+" type mismatch");
		}break;
		default: rv=base.PropSet(n,data);break;
		}
		return rv;
	}
	public override void Import(object data){
		base.Import(data);
		IFormsDataCCType prm=(IFormsDataCCType)data;
		OnEntry     =string.Copy(prm.OnEntry);
		OnExit      =string.Copy(prm.OnExit);
		OnChange    =string.Copy(prm.OnChange);
		FixedLen    =prm.FixedLen;
		// List before TypeCode, for the same lookup reason as in FileIn.
		List        =prm.List;
		TypeCode    =prm.TypeCode;
	}
	/* rendering */
	public override void ToCanvas(Canvas c)
	{
		string text=TypeName;
		if (text.Length>0
			){
			c.FontSize=font_size;
			// Fixed-length fields are laid out by FixLenCanvas; otherwise the name starts at the
			// area's top-left corner.
			if (FixedLen>0
				){
				FixLenCanvas(FixedLen,c,text);
			}
			else{
				int x=my_area.Left;
				int y=my_area.Top;
				c.CursorX=x;
				c.CursorY=y;
				c.PutText(text);
			}
		}
	}	
	public override void Show(int rx,int ry,Graphics gview,bool mark)
	{
		if (Parent.Parent.Design
			){
			if (mark
				&& FixedLen>0
				)
				FixLenShow(FixedLen,rx,ry,gview);
		}
	}
	public override void Paint(int rx,int ry,Graphics gview)
	{
		string text=TypeName;
		if (text.Length>0
			){
			Color color=Parent.Parent.ColorOfData;
			SolidBrush brush=new SolidBrush(color);
			// Points become pixels as size*ry/72, so 10 pt at 96 dpi is about 13.33 px. Area is in
			// twips, so Left*rx/1440 gives pixels.
			float fs=font_size*ry/(float)(72f);
			Font font=new Font(font_name,fs,GraphicsUnit.Pixel);
			if (FixedLen>0
				){
				FixLenPaint(FixedLen,rx,ry,gview,font,brush,text);
			}
			else{
				int x
				,y;
				x=Area.Left*rx/1440;
				y=Area.Top*ry/1440;
				gview.DrawString(text,font,brush,x,y);
			}
			font.Dispose();
			brush.Dispose();
		}
	}
	/* input */
	public override bool InputOn(int rx,int ry,Control parent,int cx,int cy)
	{
		bool rv=false;
		// The entry script can refuse editing by returning true; then no combo box is built and
		// true is returned.
		object hr=Parent.Parent.DoScript(OnEntry,"Entry for data "+Name);
		Parent.Parent.Clean();
		if (hr is bool
			&& ((bool)hr)
			){
			rv=true;
		}
		else{
			int i=SystemInformation.VerticalScrollBarWidth;
			cx-=2;
			cy-=2;
			// Width adds the scrollbar width plus 4 px so the drop-down arrow does not cover the
			// text; the origin is shifted 2 px up and left.
			int dx=Area.Width*rx/1440+i+4;
			int dy=Area.Height*ry/1440+4;
			InputTag tag=new InputTag();
			// Kept so a cancel can restore the selection.
			tag.UndoIndex=my_index;
			ComboBox input=new ComboBox();
			input.Name="input";
			input.Tag=tag;
			input.Location=new Point(cx,cy);
			input.Size=new Size(dx,dy);
			input.DropDownStyle=ComboBoxStyle.DropDownList;
			input.TabStop=false;
			float fs=font_size*ry/(float)(72f);
			input.Font=new Font(font_name,fs,GraphicsUnit.Pixel);
			int wrc_1=my_list.Count;
			for (int wrc_0=0;wrc_0<wrc_1;wrc_0++){
					input.Items.Add(my_list[wrc_0]);
			}
			// An index of -1 shows no selection.
			input.SelectedIndex=my_index;
			input.SelectedIndexChanged+=new EventHandler(SelChange);
			InputShow(parent,input);
		}
		return rv;
	}
	public override bool InputOff(Control input,bool cancel)
	{
		bool rv=false;
		ComboBox edit=(ComboBox)input;
		InputTag tag=(InputTag)edit.Tag;
		// On commit, SelChange has already applied the choice, so only links are checked. On
		// cancel, the saved index is restored and OnChange runs with its result ignored.
		if (! cancel
			){
			ResolveLink();
		}
		else{
			my_index=tag.UndoIndex;
			Parent.Parent.DoScript(OnChange,"Change for data "+Name);
			Parent.Parent.Dirty=true;
			Parent.Parent.Clean();
		}
		// rv stays false here, so the box is always hidden and the exit script always runs.
		if (!rv
			){
			InputHide(edit);
			Parent.Parent.DoScript(OnExit,"Exit for data "+Name);
			Parent.Parent.Clean();
		}
		return rv;
	}
	/* local */
	protected class InputTag
	{
		public int UndoIndex;
		public InputTag():base(){
				UndoIndex=0;
		}
	}
	/// <summary>
	/// Case-insensitive test of whether a code is among the offered types.
	/// </summary>
	public bool CanType(string type_code)
	{
		bool rv=false;
		int wrc_1=my_list.Count;
		for (int wrc_0=0;wrc_0<wrc_1;wrc_0++){
			string tc=(string)((DataListItem)my_list[wrc_0]).data;
			if (string.Compare(tc,type_code,true)==0
				){
				rv=true;
				break;
			}
		}
		return rv;
	}
	protected override void Design()
	{
		SetFontSize();
	}
	private bool SetFontSize(){
		bool rv=false;
		Bitmap bitmap=new Bitmap(1,1);
		Graphics gdi=Graphics.FromImage(bitmap);
		font_size=font_size_max;
		do {
				rv=false;
				// Each pass measures every name at 96 dpi, enlarged by 5%. Pixels become twips via
				// *1440/96 (so 100 px is 1500 twips). If any name exceeds the area width or
				// height, the size drops one point, stopping at font_size_min.
				float fs=font_size*96/(float)(72f);
				fs*=(float)(1.05);			// measure won't fit, losing rightmost pixel;
				Font font=new Font(font_name,fs,GraphicsUnit.Pixel);
				int wrc=my_list.Count;
				for (int wrc_0=0;wrc_0<wrc;wrc_0++){
					string tn=((DataListItem)my_list[wrc_0]).text;
					Size msize=gdi.MeasureString(tn,font,0,StringFormat.GenericTypographic).ToSize();
					int dx=msize.Width*1440/96;
					int dy=msize.Height*1440/96;
					if (dx>Area.Width
						|| dy>Area.Height
						){
						rv=true;
						break;
					}
				}
				font.Dispose();
				if (rv
					){
					if (font_size==font_size_min
						)
						break;
					font_size--;
				}
		} while (rv);
		gdi.Dispose();
		bitmap.Dispose();
		// True only when even font_size_min did not fit.
		return rv;
	}
	protected void ResolveLink()
	{	if (Valid
			){
			int wrc=Parent.List.Count;
			for (int wrc_0=0;wrc_0<wrc;wrc_0++){
				IFormsData data=(IFormsData)Parent.List[wrc_0];
				if (data is IFormsDataCCNumber
					){
					IFormsDataCCNumber ccn=(IFormsDataCCNumber)data;
					if (ccn.LinkToType.Length>0
						&& string.Compare(Name,ccn.LinkToType,true)==0
						&& ccn.Valid
						&& string.Compare(TypeCode,ccn.TypeCode,true)!=0
						)
						ccn.PropSet("VALID",false);
				}
			}
		}
	}
	private void SelChange(object sender,EventArgs e)
	{
		ComboBox combobox=(ComboBox)sender;
		InputTag tag=(InputTag)combobox.Tag;
		// The choice is applied at once. A veto restores both my_index and the combo box.
		// Re-setting SelectedIndex re-enters this handler, but my_index already matches, so
		// nothing repeats.
		if (my_index!=combobox.SelectedIndex
			){
			int prev_index=my_index;
			my_index=combobox.SelectedIndex;
			object hr=Parent.Parent.DoScript(OnChange,"Change for data "+Name);
			if (hr is bool
				&& ((bool)hr)
				){
				my_index=prev_index;
				combobox.SelectedIndex=my_index;
			}
			else{
				Parent.Parent.Dirty=true;
			}
			Parent.Parent.Clean();
		}
	}
	}// end of class;
}// end of namespace;
