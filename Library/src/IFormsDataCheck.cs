/*
 * A checkbox field that either toggles on its own or belongs to a named group, where checking one
 * member first unchecks a checked member of the same group. It builds handler script text, reports
 * a missing choice in a required group, saves itself to a binary stream and to XML, and draws a
 * hook or cross mark. Clicks and the "CHECK" property setter both run the OnChange script, and a
 * true result from it undoes the change. Group members are found in the parent's List, while
 * Parent.Parent runs the scripts, supplies the mark colour and receives the Dirty flag.
 */
using System;
using System.IO;
using System.Xml;

namespace Library
{
    // FormsData is the base form of all form data. It
    // is inherited by each form data.


    public class IFormsDataCheck: IFormsData
    {
        public string OnClick; // Script Code of Click Event
        public string OnChange; // Script Code of Change Event
        public int Style;       // Mark Style
        public bool Check;      // Is Checked
        /// <summary>
        /// my_multi and my_group are kept in step through Multi and Group: turning Multi off
        /// empties the group, and assigning any Group, even an empty one, turns Multi on.
        /// </summary>
        private bool my_multi;  // Multi
        private string my_group; // Group

        public IFormsDataCheck()
        {
            OnClick=string.Empty;
            OnChange=string.Empty;
            Style=0;
            Check=false;
            my_multi=false;
            my_group=string.Empty;
        }

        // Get Scripts

        public override string Scripts
        {
            get
            {
                // The base scripts come first, and each handler block is added only when its text
                // is not blank; a field named "A" with click text "x" adds "Sub A_Click {}", "x"
                // and "EndSub" on separate lines.
                string s1=base.Scripts;

				string s2;


				if(OnClick.Trim().Length!=0)
					s2="\r\n\r\nSub "+Name+"_Click  {}\r\n"+OnClick+"\r\nEndSub\r\n";
				else
					s2=string.Empty;


				string s3;
				if(OnChange.Trim().Length!=0)
					s3="\r\n\r\nSub "+Name+"_Change {}\r\n"+OnChange+"\r\nEndSub\r\n";
				else
					s3=string.Empty;

                return s1+s2+s3;
            }
        }

        // Error message if this data is not valid

        public override string Status
        {
            get
            {
                string er=string.Empty;
                // Only a visible, enabled, required group member is validated; an empty result
                // means valid.
                if(Visible && Enable)
                {
                    if(Require && Multi)
                    {
                        bool b=false;
                        // Every checkbox in the parent list is scanned, this one included, with
                        // the group name compared case-insensitively; if no member of group "Size"
                        // is checked the message is "Select the Size".
                        for(int i=Parent.List.Count,k=0;k<i;k++)
                        {
                            IFormsData e=(IFormsData)Parent.List[k];
                            if(e is IFormsDataCheck)
                            {
                                IFormsDataCheck f=(IFormsDataCheck)e;
			                    if(f.Multi && string.Compare(this.Group,f.Group,true)==0 && f.Check==true)
			                    {
				                    b=true;
				                    break;
			                    }
		                    }
		                }
                        if(b==false)
                            er="Select the "+Group;
                    }
                }
				
				return er;
            }
        }

        // MutiCheck

        public bool Multi
        {
            get { return my_multi; }
            set
            {
                my_multi=value;
                if(my_multi==false)
                    my_group=string.Empty;
            }
        }


        // Group

        public string Group
        {
            get { return my_group; }
            set
            {
                my_group=value;
                my_multi=true;
            }
        }

        // Type Of IFormsData

        public override string Type
        {
            get {return "Check";}
        }

		// Mode Of IFormsData

		public override int Mode
		{
			get {return 1;}
		}
        
        // Convert To String

        public override string ToString()
        {
            // Gives the text form of the Check flag, "True" or "False".
            return Check.ToString();
        }

        // Out File

        public override void FileOut(FileStream f)
        {
            // The layout after the base fields is a version byte 0, the two scripts as UTF-8 with
            // 32-bit lengths, a style byte, a multi flag optionally followed by the group with a
            // 16-bit length, and a check flag; FileIn reads back in exactly this order.
            base.FileOut(f);

            System.Text.Encoding c0=new System.Text.UTF8Encoding();

            ByteStream.PutByte(f,0); // Version 0

			byte[] bx;
			int n;

            bx=c0.GetBytes(OnClick);
            n=bx.Length;
            ByteStream.PutInt32(f,n);
            f.Write(bx,0,n);

            bx=c0.GetBytes(OnChange);
            n=bx.Length;
            ByteStream.PutInt32(f,n);
			f.Write(bx,0,n);

            // Style is written as a single byte, so only values 0 to 255 come back unchanged.
            ByteStream.PutByte(f,(byte)Style);


            if(Multi==false)
                ByteStream.PutByte(f,0);
            else
            {
                ByteStream.PutByte(f,0xff);
                bx=c0.GetBytes(Group);
                n=bx.Length;
                ByteStream.PutInt16(f,(short)n);
			    f.Write(bx,0,n);
            }

            if(Check==false)
                ByteStream.PutByte(f,0);
            else
                ByteStream.PutByte(f,0xff);
		}


        // From File

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            System.Text.Encoding c0=new System.Text.UTF8Encoding();

            byte[] bx;
            int n,vs;

            vs=ByteStream.GetByte(f); // Read Version, always 0

            n=ByteStream.GetInt32(f);
            bx=ReadBlock(f,n);
            OnClick=c0.GetString(bx,0,n);

            n=ByteStream.GetInt32(f);
            bx=ReadBlock(f,n);
            OnChange=c0.GetString(bx,0,n);

            Style=ByteStream.GetByte(f);

            // Any nonzero byte counts as set, so the 0xff written by FileOut reads back as true.
            if(ByteStream.GetByte(f)==0)
                Multi=false;
            else
            {
                // Multi is set before Group is read; the Group setter would turn it on anyway.
                Multi=true;
                n=ByteStream.GetInt16(f);
                bx=ReadBlock(f,n);
                Group=c0.GetString(bx,0,n);
            }

            if(ByteStream.GetByte(f)==0)
                Check=false;
            else
                Check=true;
        }

        // Read a block of the given length from the file

        private static byte[] ReadBlock(FileStream f,int n)
        {
            // A negative length, or one running past the end of the file, throws
            // InvalidDataException before any array is allocated.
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

            // Only the check state goes into the XML element here; scripts, style and group are
            // kept in the binary form alone.
            e.SetAttribute("Check",MyConvert.ToString(Check));
        }

        // In Data

        public override void DataIn(System.Xml.XmlElement e)
        {
            base.DataIn(e);

            // A missing attribute leaves Check as it was.
            if(e.HasAttribute("Check"))
                Check=MyConvert.ToBoolean(e.GetAttribute("Check"));
        }

        // Property Get

        public override object PropGet(string n)
        {
            object e=null;

            // The name is trimmed and upper-cased, so "check" and " Check " both match; other
            // names go to the base class.
            switch(n.Trim().ToUpper())
            {
                case "CHECK": e=Check; break;
                default: e=base.PropGet(n); break;
            }

            return e;
        }

        // Property Set

        public override bool PropSet(string n,object data)
        {
            bool rc=false;
            string msg="Property \""+n.Trim()+"\"";

            switch(n.Trim().ToUpper())
            {
                case "CHECK":
                {
		            // A null value counts as false, and any other non-bool value throws.
		            if(data==null)
			            data=false;
		
		            if(!(data is bool))
			            throw new Exception(msg+" type mismatch");

		            bool c0=(bool)data;

                    rc=true;

		            // Setting the current value runs no script and still returns true.
		            if(Check!=c0) // Not Same
		            {
			            if(Multi==true) // Multi
			            {
				            // Checking a group member first asks Sibling to clear the checked
				            // member; if that member refuses, this one stays unchecked.
				            if(Check==false)
				            {
					            int i=-1;
					            if(!Sibling(ref i))
					            {
						            Check=true;
        							
						            // Change Event

						            object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

						            // A true result from OnChange cancels: this field is unchecked
						            // again and the sibling at index i is rechecked through
						            // PropSet, which runs that sibling's own OnChange.
						            if(r is bool && (bool)r==true)
						            {
							            Check=false;
							            if(i!=-1)
							            {
								            IFormsDataCheck f=(IFormsDataCheck)this.Parent.List[i];
								            f.PropSet("CHECK",true);
							            }

							            rc=false; // Cancel
						            }
						            else
							            Parent.Parent.Dirty=true;
					            }
				            }
				            else
				            {
					            // Unchecking a group member touches no sibling, and cancelling
					            // simply restores the check.
					            Check=false;

					            // Change Event

					            object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

					            if(r is bool && (bool)r==true)
					            {
						            Check=true;
						            rc=false; // Cancel
					            }
					            else
						            Parent.Parent.Dirty=true;
				            }
			            }
			            else
			            {
				            // A standalone checkbox just toggles, and a cancel toggles it back.
				            Check=!Check;

				            // Change Event

				            object r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

				            if(r is bool && (bool)r==true)
				            {
					            Check=!Check;
					            rc=false; // Cancel
				            }
				            else
					            Parent.Parent.Dirty=true;
			            }
		            }
                    break;
                }
                default:
                    rc=base.PropSet(n,data);
                    break;
            }

            return rc;
        }


        // Import

        public override void Import(object data)
        {
            base.Import(data);
            // Any data that is not an IFormsDataCheck throws an InvalidCastException here.
            IFormsDataCheck p=(IFormsDataCheck)data;
            OnClick=string.Copy(p.OnClick);
            OnChange=string.Copy(p.OnChange);

            this.Style=p.Style;
            // Multi is copied before Group because assigning Group forces Multi on; a standalone
            // source therefore leaves the group empty.
            this.Multi=p.Multi;
            
            if(this.Multi==true)
                this.Group=string.Copy(p.Group);

            Check=p.Check;
        }

        // Paint To Canvas

        public override void ToCanvas(Canvas c)
        {
            if(this.Check==true)
            {
                int lx,ty,cw,ch;

                lx=base.my_area.Left;
                ty=base.my_area.Top;
                cw=base.my_area.Width;
                ch=base.my_area.Height;

                int lw=45;
                switch(Style)
                {
                    case 0: // Hooked
                        // The hook is a short stroke from a quarter across and half down to the
                        // bottom centre, then a long stroke from the top right corner to the
                        // bottom centre; for an area at 0,0 sized 400 by 400 that is (100,200) to
                        // (200,400) and (400,0) to (200,400).
                        c.PutLine(lx+cw/4 , ty+ch/2 , lx+cw/2 , ty+ch , lw);
                        c.PutLine(lx+cw   , ty      , lx+cw/2 , ty+ch , lw);
                        break;

                    case 1: // Cross
                        // The cross joins opposite corners; a Style other than 0 or 1 draws
                        // nothing.
                        c.PutLine(lx      , ty      , lx+cw   , ty+ch , lw);
                        c.PutLine(lx+cw   , ty      , lx      , ty+ch , lw);
                        break;
                }
            }
        }

        // Paint To Graphics

        public override void Paint(int rx,int ry,System.Drawing.Graphics gview)
        {
            if(this.Check==true)
            {
                System.Drawing.Color color=Parent.Parent.ColorOfData;
                int lx,ty,cw,ch;

                // Area values are scaled by rx/1440 across and ry/1440 down, multiplying before
                // dividing; a width of 1440 at rx 96 becomes 96 pixels.
                lx=(int)(this.Area.Left*rx/1440);
                ty=(int)(this.Area.Top*ry/1440);
                cw=(int)(this.Area.Width*rx/1440);
                ch=(int)(this.Area.Height*ry/1440);

                // The fixed mark width of 45 is scaled like the heights, and round caps soften the
                // stroke ends; the pen is disposed after drawing.
                System.Drawing.Pen pen=new System.Drawing.Pen(color,45.0f*ry/1440.0f);
                pen.StartCap=System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap=System.Drawing.Drawing2D.LineCap.Round;

                switch(Style)  
                {
                    case 0: // Hooked
                        gview.DrawLine(pen,lx+cw/4 , ty+ch/2 , lx+cw/2 , ty+ch);
                        gview.DrawLine(pen,lx+cw   , ty      , lx+cw/2 , ty+ch);
                        break;

                    case 1: // Cross
                        gview.DrawLine(pen,lx      , ty      , lx+cw   , ty+ch);
                        gview.DrawLine(pen,lx+cw   , ty      , lx      , ty+ch);

                        break;
                }

                pen.Dispose();
            }
        } 

        // Mouse Click

        public override void Click(int rx,int ry,System.Windows.Forms.Control parent,int cx,int cy,int ax,int ay)
        {
            // OnClick runs first, and a true result stops the click before any change to the check
            // state.
            object r=Parent.Parent.DoScript(this.OnClick,"Click for data "+Name);
            Parent.Parent.Clean();
            if(r is bool && (bool)r==true)
                return;

            if(Multi==true) // Multi
            {
                // Clicking an already checked group member does nothing, so only PropSet can
                // uncheck a group member.
                if(Check==false)
                {
                    int i=-1;
                    if(!Sibling(ref i))
                    {
                        Check=true;

                        // Change Event

                        r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

                        // As in PropSet, a cancel unchecks this field and rechecks the sibling
                        // that Sibling cleared.
                        if(r is bool && (bool)r==true)
                        {
                            Check=false;
                            if(i!=-1)
                            {
                                IFormsDataCheck f=(IFormsDataCheck)this.Parent.List[i];
                                f.PropSet("CHECK",true);
                            }
                        }
                        else
                            Parent.Parent.Dirty=true;
                    }

                    Parent.Parent.Clean();
                }
            }
            else
            {
                Check=!Check;

                // Change Event

                r=Parent.Parent.DoScript(this.OnChange,"Change for data "+Name);

                if(r is bool && (bool)r==true)
                    Check=!Check;
                else
                    Parent.Parent.Dirty=true;

                Parent.Parent.Clean();
            }
        }


        // Clear the checked data of the same Group
        // Return True if it could not be cleared

        protected bool Sibling(ref int i)
        {
            // Finds the first checked member of the same group, compared case-insensitively,
            // stores its list index in i and unchecks it through PropSet, which runs its OnChange.
            // i stays -1 when no member is checked. Callers run this only while their own Check is
            // false, so the caller never matches itself.
            bool r=false;

            for(int k=Parent.List.Count,j=0;j<k;j++)
            {
                IFormsData d=(IFormsData)Parent.List[j];
                if(d is IFormsDataCheck)
                {
                    IFormsDataCheck c=(IFormsDataCheck)d;
			        if(c.Multi && string.Compare(Group,c.Group,true)==0 && c.Check==true)
			        {
				        i=j;
				        // PropSet returns false when the sibling's OnChange cancelled, which
				        // leaves that sibling checked.
				        if(c.PropSet("CHECK",false)==false)
					        r=true; // Non clear
				        break;
			        }
		        }
            }

            return r;
        }
    }
}
