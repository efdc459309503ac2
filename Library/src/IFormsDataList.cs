/*
 * A list field for a form: it holds an ordered list of item strings and the index of the selected
 * item, with optional script bodies for entry, exit and change events. The selection can change
 * through PropSet, DataIn, Import, or a drop-down created by InputOn and removed by InputOff.
 * Changes made through PropSet or the drop-down run OnChange, which can veto them, and otherwise
 * mark the owning form dirty. Setting List recomputes font_size through Design, and Paint,
 * ToCanvas and InputOn then draw with that size. FileOut and FileIn handle the same binary layout
 * in the same order, after the base class's part.
 */
using System;
using System.IO;
using System.Xml;

namespace Library
{
    // FormsData is the base form of all form data. It
    // is inherited by each form data.

    public class IFormsDataList: IFormsData
    {
        public string OnEntry; // Script Code of Entry Event
        public string OnExit;  // Script Code of Exit Event
        public string OnChange; // Script Code of Changing Event
		/// <summary>
		/// Zero places the text at the area's top-left; a positive value sends drawing through the
		/// FixLen helpers. The file stores it as a 16-bit value.
		/// </summary>
		public int FixedLen;  // If it is not zero, the data has a fixed length
        /// <summary>
        /// Items are stored trimmed, with control characters removed by the List setter.
        /// </summary>
        private System.Collections.ArrayList my_list; // List Of String
        /// <summary>
        /// -1 means nothing is selected; the SelIndex and SelText setters only store -1 or a valid
        /// index.
        /// </summary>
        private int my_index;        // Index of Selection
        /// <summary>
        /// Set by SetFontSize, so it stays zero until List has been assigned.
        /// </summary>
        private int font_size;       // Font Size


        public IFormsDataList()
        {
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnChange = string.Empty;
			FixedLen = 0;

            my_list = new System.Collections.ArrayList();
            my_index = -1;
            font_size = 0;

        }

        // Get the script codes of the list

        public override string Scripts
        {
            get
            {
                string s1 = base.Scripts;

				string s2;
				// A handler block is emitted only when its body has non-whitespace text; for Name
				// "A" and OnEntry "x" the result contains "Sub A_Entry  {}", then "x", then
				// "EndSub".
				if (OnEntry.Trim().Length != 0)
					s2 = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
				else
					s2 = string.Empty;

				string s3;
				if (OnExit.Trim().Length != 0)
					s3 = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
				else
					s3 = string.Empty;

				string s4;
				if (OnChange.Trim().Length != 0)
					s4 = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				else
					s4 = string.Empty;

                return s1 + s2 + s3 + s4;
            }
        }

        // Error message if this data is not valid

        public override string Status
        {
            get
            {
                string er = string.Empty;
                // An empty string means valid; an error is reported only for a visible, enabled,
                // required field with no selection.
                if (Visible && Enable)
                    if (Require && this.SelIndex == -1)
                        er = Parent.Parent.GetString("RequireSelect")+" "+Title;

                return er;
            }

        }
        
        // Item List

        public string List
        {
            get
            {
                string s=string.Empty;

                // Each item is followed by CRLF, so the result ends with CRLF, and an empty list
                // gives an empty string.
                for(int i = my_list.Count,k=0;k<i;k++)
                {
                    s += (string)my_list[k] + "\r\n";
                }

                return s;
            }
            set
            {
                my_list.Clear();

                string s=string.Empty;

                // The loop runs one step past the end (k==i) so a last item with no trailing CR is
                // still added. For "a\r\nb", the '\r' ends "a", the '\n' is dropped as a control
                // code, and "b" is added at the end. An empty segment between two CRs is added as
                // an empty item, but an empty tail is not, so the getter's trailing CRLF adds no
                // item.
                for(int i=value.Length,k=0;k<=i;k++)
                {
                    bool e=false;

                    if(k==i)
                    {
                        if(s.Length>0)
                            e=true;
                    }
                    else
                    {
                        char c=value[k];
                        if(c=='\r') // End Of Item
                            e=true;
                        else if(c>=' ') // Not Control Code
                            s+=c;
                    }

                    if(e)
                    {
                        my_list.Add(s.Trim());
                        s=string.Empty;
                    }
                }

                // The fitted font size depends on the items, so it is recomputed on each
                // assignment.
                Design();
            }
        }

        // Current Text

        public string SelText
        {
            get
            {
                string s=string.Empty;

                if(my_index!=-1)
                    s=(string)my_list[my_index];

                return s;
            }
            set
            {
                // Matching ignores case and takes the first equal item; if no item matches, the
                // selection becomes -1.
                string s=value.Trim();
                int n=-1;

                for(int i=my_list.Count,k=0;k<i;k++)
                {
                    if(string.Compare(s,(string)my_list[k],true)==0)
                    {
                        n=k;
                        break;
                    }
                }

                my_index=n;
            }
        }
   
        // Current Index

        public int SelIndex
        {
            get { return my_index; }
            set
            {
                int n=value;
                int n0=0;
                int n1=my_list.Count-1;

                // Out-of-range values clear the selection instead of throwing; with 3 items, 5
                // gives -1, and with an empty list every value gives -1.
                if(n<n0 || n>n1)
                    n=-1;

                my_index=n;
            }
        }

        // Is Valid

        public bool Valid
        {
            get
            {
                bool b=false;
                if(my_index!=-1)
                    b=true;
                return b;
            }
        }

        // Type Of IFormsData

        public override string Type
        {
            get {return "List";}
        }

		// Mode Of IFormsData

		public override int Mode
		{
			get {return 2;}
		}
        // Convert To String

        public override string ToString()
        {
            return SelText;
        }

        // Out File

        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            System.Text.Encoding c0=new System.Text.UTF8Encoding();

            // FileIn reads FixedLen only when this byte is greater than zero, so data written
            // without it still loads.
            ByteStream.PutByte(f,1); // Version 1(Include FixedLen)

			byte[] bx;
			int n;

            // The script bodies carry 32-bit length prefixes, while the item list below uses a
            // 16-bit prefix.
            bx=c0.GetBytes(OnEntry);
            n=bx.Length;
            ByteStream.PutInt32(f,n);
            f.Write(bx,0,n);

            bx=c0.GetBytes(OnExit);
            n=bx.Length;
            ByteStream.PutInt32(f,n);
			f.Write(bx,0,n);

            bx=c0.GetBytes(OnChange);
            n=bx.Length;
            ByteStream.PutInt32(f,n);
			f.Write(bx,0,n);

            ByteStream.PutInt16(f,(short)FixedLen);

			bx=c0.GetBytes(this.List);
			n=bx.Length;
			// FileIn reads this length back as unsigned, so lengths up to 65535 bytes survive a
			// save and load.
			ByteStream.PutInt16(f,(short)n);
			f.Write(bx,0,n);

			// A selection of -1 is stored as a 16-bit -1 and restored as no selection.
			ByteStream.PutInt16(f,(short)this.SelIndex);
		}


        // From File

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            System.Text.Encoding c0=new System.Text.UTF8Encoding();

            byte[] bx;
            int n,vs;

            vs=ByteStream.GetByte(f); // Read Version

            n=ByteStream.GetInt32(f);
            bx=ReadBlock(f,n);
            OnEntry=c0.GetString(bx,0,n);

            n=ByteStream.GetInt32(f);
            bx=ReadBlock(f,n);
            OnExit=c0.GetString(bx,0,n);

            n=ByteStream.GetInt32(f);
            bx=ReadBlock(f,n);
            OnChange=c0.GetString(bx,0,n);

            if(vs>0)
            {
                FixedLen=ByteStream.GetInt16(f);
            }

            // The cast to ushort turns a stored length such as 40000, which reads back as a
            // negative 16-bit value, into its positive size.
            n=(ushort)ByteStream.GetInt16(f);
            bx=ReadBlock(f,n);
            // The list must be loaded before SelIndex, because the index is range-checked against
            // the current items.
            this.List=c0.GetString(bx,0,n);

            this.SelIndex=ByteStream.GetInt16(f);
        }


        // Read a block of the given length from the file

        private static byte[] ReadBlock(FileStream f,int n)
        {
            // Lengths that are negative or run past the end of the file are rejected before a
            // buffer is allocated.
            if(n<0 || n>f.Length-f.Position)
                throw new InvalidDataException("Invalid data length in file");

            byte[] bx=new byte[n];
            f.Read(bx,0,n);
            return bx;
        }

        // Out Data

        public override void DataOut(System.Xml.XmlElement e)
        {
            base.DataOut(e);

            e.SetAttribute("SelText",this.SelText);
            e.SetAttribute("SelIndex",MyConvert.ToString(this.SelIndex));
        }

        // In Data

        public override void DataIn(System.Xml.XmlElement e)
        {
            base.DataIn(e);

            // SelIndex takes precedence, and SelText is only a fallback; neither path runs
            // OnChange or marks the form dirty.
            if(e.HasAttribute("SelIndex"))
            {
                this.SelIndex=MyConvert.ToInt32(e.GetAttribute("SelIndex"));
                return;
            }


            if(e.HasAttribute("SelText"))
            {
                this.SelText=e.GetAttribute("SelText");
            }
        }

        // Property Get

        public override object PropGet(string n)
        {
            object data = null;

            // Names are matched after trimming and upper-casing; any other name goes to the base
            // class.
            switch(n.Trim().ToUpper())
            {
                case "SELTEXT": data=this.SelText; break;
                case "SELINDEX": data=this.SelIndex; break;
                case "VALID": data=this.Valid; break;
                default: data=base.PropGet(n); break;
            }

            return data;
        }

        // Property Set

        public override bool PropSet(string n,object data)
        {
            // The result is true when the property is handled here and the change stands, and
            // false when OnChange vetoes it.
            bool e=false;
            string msg="Property \""+n.Trim()+"\"";

            switch(n.Trim().ToUpper())
            {
		        case "SELTEXT":
		        {
			        if(data==null)
				        data=string.Empty;

			        if(!(data is string))
				        throw new Exception(msg+" type mismatch");

			        e=true;

			        int n0=this.SelIndex;

			        this.SelText=(string)data;

			        if(this.SelIndex!=n0)
			        {
				        // OnChange runs only when the index actually changed. A true result vetoes
				        // the change and restores the old index; for example, setting "x" when it
				        // is not in the list moves index 2 to -1, and a veto puts it back to 2.
				        object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

				        if(r is bool && (bool)r==true)
				        {
					        this.SelIndex=n0;
					        e=false;
				        }
				        else
					        Parent.Parent.Dirty=true;
			        }
			        break;
		        }

                case "SELINDEX":
                {
			        if(data==null)
				        data=-1;

			        if(!((data is short)||(data is int)||(data is long)))
				        throw new Exception(msg+" type mismatch");

			        e=true;

			        int n0=this.SelIndex;

			        // An out-of-range number becomes -1 through the SelIndex setter, which counts
			        // as a change if something was selected.
			        this.SelIndex=(int)MyConvert.ToInt32(data);

			        if(this.SelIndex!=n0)
			        {
				        object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

				        if(r is bool && (bool)r==true)
				        {
					        this.SelIndex=n0;
					        e=false;
				        }
				        else
					        Parent.Parent.Dirty=true;
			        }
			        break;
		        }

                case "VALID":
                {
			        if(data==null)
				        data=false;

			        if(!(data is bool))
				        throw new Exception(msg+" type mismatch");

			        // Valid can only be cleared; setting it to false removes the selection through
			        // the same veto path.
			        bool b=(bool)data;
			        if(b==true)
				        throw new Exception(msg+" can only be set to false");

			        e=true;

			        int n0=this.SelIndex; 

			        this.SelIndex=-1;

			        if(this.SelIndex!=n0)
			        {
				        object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

				        if(r is bool && (bool)r==true)
				        {
					        this.SelIndex=n0;
					        e=false;
				        }
				        else
					        Parent.Parent.Dirty=true;
			        }
			        break;
		        }

                default:
                    e=base.PropSet(n,data);
                    break;
            }

            return e;
        }

        // Import

        public override void Import(object data)
        {
            base.Import(data);
            // The cast throws if data is not a list field. The List is copied before SelIndex so
            // the index is checked against the copied items.
            IFormsDataList l=(IFormsDataList)data;
			OnEntry=string.Copy(l.OnEntry);
			OnExit=string.Copy(l.OnExit);
			OnChange=string.Copy(l.OnChange);
			FixedLen=l.FixedLen;
            this.List=l.List;
            this.SelIndex=l.SelIndex;
        }

        public override void ToCanvas(Canvas c)
        {
            string s=this.SelText;

            if(s.Length>0)
            {
                // Without a fixed length, the selected text is placed at the area's top-left
                // corner in the fitted font size.
                c.FontSize=font_size;

                if(FixedLen>0)
                {
                    FixLenCanvas(FixedLen,c,s);
                    return;
                }

                int l=base.my_area.Left;
                int t=base.my_area.Top;

                c.CursorX=l;
                c.CursorY=t;
                c.PutText(s);
            }
        }

        public override void Show(int rx,int ry,System.Drawing.Graphics gview,bool mark)
        {
            // Nothing is drawn outside design mode; in design mode, only a marked fixed-length
            // field draws its outline.
            if(Parent.Parent.Design)
            {
                if(mark && FixedLen>0) // Fixed Length Area
                    FixLenShow(FixedLen,rx,ry,gview);
            }
        } 

        // Paint To Graphics

        public override void Paint(int rx,int ry,System.Drawing.Graphics gview)
        {
            string s=this.SelText;

            if(s.Length>0)
            {
                System.Drawing.Color color=Parent.Parent.ColorOfData;
                System.Drawing.Brush brush=new System.Drawing.SolidBrush(color);

                // Points are converted to pixels at ry dots per inch; for example, 12 points at 96
                // gives 16 pixels.
                float fs=font_size*ry/72.0f;
                System.Drawing.Font font=new System.Drawing.Font(this.font_name,fs,System.Drawing.GraphicsUnit.Pixel);

                if(FixedLen>0)
                {
                    FixLenPaint(FixedLen,rx,ry,gview,font,brush,s);
                }
                else
                {
                    int lx,ty;
                    // Area is in 1/1440-inch units, so Left 1440 at rx 96 becomes 96 pixels.
                    lx=this.Area.Left*rx/1440;
                    ty=this.Area.Top*ry/1440;

                    gview.DrawString(s,font,brush,lx,ty);
                }

                font.Dispose();
                brush.Dispose();
            }
        }

        // Input On

        public override bool InputOn(int rx,int ry,System.Windows.Forms.Control parent,int cx,int cy)
        {
            bool rc=false;

            // OnEntry runs first. A true result cancels editing, no control is created, and true
            // is returned to the caller.
            object r=Parent.Parent.DoScript(this.OnEntry,"Entry for data "+Name);
            Parent.Parent.Clean();
            if(r is bool && (bool)r==true)
            {
                rc=true; // Cancel
                return rc;
            }


	        // Preparation
            int wsv=System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
	        // The combo box starts 2 pixels up and left of the cell and is 4 pixels larger, with
	        // room for a scroll bar in its width.
	        cx-=2;
	        cy-=2;

            int ww,wh;
            ww=(int)(this.Area.Width*rx/1440)+wsv+4;
            wh=(int)(this.Area.Height*ry/1440)+4;

	        // To Create List
            InputTag tag=new InputTag();

            // Records the selection at entry so InputOff can restore it on cancel.
            tag.UndoIndex=this.SelIndex;

	        System.Windows.Forms.ComboBox c0=new System.Windows.Forms.ComboBox();
	        c0.Name="input";
	        c0.Tag=tag;
	        c0.Location=new System.Drawing.Point(cx,cy);
	        c0.Size=new System.Drawing.Size(ww,wh);
	        // DropDownList style blocks typing, so only listed items can be chosen.
	        c0.DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;

	        // Create Font
	        c0.TabStop=false;

            float fs=this.font_size*ry/72.0f;
            c0.Font=new System.Drawing.Font(this.font_name,fs,System.Drawing.GraphicsUnit.Pixel);

	        for(int i=my_list.Count,k=0;k<i;k++)
                c0.Items.Add(my_list[k]);

	        // This is assigned before SelChange is attached, so the initial selection does not
	        // fire the change handler; -1 shows an empty box.
	        c0.SelectedIndex=this.SelIndex;

	        // Create Event

	        c0.SelectedIndexChanged+=new System.EventHandler(SelChange);

	        base.InputShow(parent,c0);

            return rc;
        }

        // Input Off

        public override bool InputOff(System.Windows.Forms.Control input,bool cancel)
        {
            bool r=false;

	        System.Windows.Forms.ComboBox c0=(System.Windows.Forms.ComboBox)input;
            InputTag tag=(InputTag)c0.Tag;

            // On cancel, the entry index is restored, and OnChange runs and the form is marked
            // dirty even if the index did not differ.
            if(cancel==true)
            {
                // Cancel

		        this.SelIndex=tag.UndoIndex;
                Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

                Parent.Parent.Dirty=true;
        		Parent.Parent.Clean();
            }

            if(r==false)
            {
		        // The control is removed before OnExit runs, whether or not the input was
		        // cancelled.
		        base.InputHide(c0);

		        // Exit Event

		        Parent.Parent.DoScript(this.OnExit,"Exit for data "+Name);
                Parent.Parent.Clean();
            }

            return r;
        }

        // Design

        protected override void Design()
        {
            SetFontSize();
        }

        // Set Auto Font Size

        private bool SetFontSize()
        {
	        bool e=false;
	        System.Drawing.Bitmap b=new System.Drawing.Bitmap(1,1);
	        System.Drawing.Graphics g=System.Drawing.Graphics.FromImage(b);

	        // Starts at the maximum size and lowers it one point at a time until every item's
	        // measured width and height fit inside Area, or the minimum is reached. It returns
	        // true when the items still do not fit at the minimum. An empty list fits at once.
	        font_size=font_size_max; // Initial

	        do
	        {
                e=false;

                float fs=font_size*96.0f/72.0f;
                // Measurement is done at 96 pixels per inch and scaled up by 5% before checking
                // the fit.
                fs=fs*1.05f; // MeasureString is a little small by experience

                System.Drawing.Font font=new System.Drawing.Font(this.font_name,fs,System.Drawing.GraphicsUnit.Pixel);

                for(int i=my_list.Count,k=0;k<i;k++)
                {
                    System.Drawing.Size size=g.MeasureString((string)my_list[k],font,0,System.Drawing.StringFormat.GenericTypographic).ToSize();

                    // Converts pixels at 96 per inch into Area's 1/1440-inch units; for example,
                    // 96 pixels becomes 1440.
                    int lw=(int)(size.Width*1440/96);
                    int lh=(int)(size.Height*1440/96);

                    if(lw>this.Area.Width || lh>this.Area.Height)
                    {
                        e=true;
                        break;
                    }
                }

                font.Dispose();

                if(e)
                {
                    if(font_size==font_size_min)
                        break;

                    font_size--;
                }
	        }
	        while(e);

	        g.Dispose();
	        b.Dispose();

	        return e;
        }

        // Change Event

        private void SelChange(object sender,EventArgs e)
        {
	        System.Windows.Forms.ComboBox c0=(System.Windows.Forms.ComboBox)sender;
            InputTag tag=(InputTag)c0.Tag;

	        // Resetting c0.SelectedIndex after a veto raises this event again; the equality test
	        // makes that second call do nothing.
	        if(this.SelIndex!=c0.SelectedIndex)
	        {
		        int prev=this.SelIndex;
		        this.SelIndex=c0.SelectedIndex;

		        // Change Event

		        object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

		        if(r is bool && (bool)r==true)
		        {
			        this.SelIndex=prev;
			        c0.SelectedIndex=this.SelIndex;
		        }
                else
        			Parent.Parent.Dirty=true;

        		Parent.Parent.Clean();
            }
        }

        // Input Tag

        protected class InputTag
        {
            /// <summary>
            /// The selection when editing began; InputOn always sets it from SelIndex.
            /// </summary>
            public int UndoIndex;
    
            public InputTag()
            {
                UndoIndex=0;
            }
        }
    }
}
