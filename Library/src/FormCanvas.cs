/*
 * Shows a fixed 240 by 140 borderless popup that names a document and a printer while its owner
 * form is disabled. Start sets the owner, places the popup, shows it and then disables the owner.
 * Stop re-enables and reactivates the owner and then hides the popup. Load reads a printer bitmap
 * from a resource file whose path the name-based constructor builds. Paint composes a heading,
 * that bitmap and four centered text lines into an off-screen bitmap and then copies it to the
 * screen.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Library;

namespace Library
{
	public class FormCanvas : System.Windows.Forms.Form{
		/// <summary>
		/// Full path of the resource file that holds the printer bitmap; only the name-based
		/// constructor sets it, and Load reads it.
		/// </summary>
		private string   rname;
		public  string   ndocument;
		public  string   ndevice;
		/// <summary>
		/// Printer bitmap loaded in Load with black made transparent; it is disposed when the form
		/// closes.
		/// </summary>
		private Bitmap   iprinter;

		//=============================================================================
		#region Designer
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private Library.CtrlStringTable TableMess;

		/// <summary> 
		/// Clean up all resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.TableMess = new Library.CtrlStringTable();
			this.SuspendLayout();
			// 
			// TableMess
			// 
			this.TableMess.Location = new System.Drawing.Point(180, 116);
			this.TableMess.Name = "TableMess";
			this.TableMess.Size = new System.Drawing.Size(52, 16);
			this.TableMess.TabIndex = 0;
			this.TableMess.Table = new Library.StringTable("<StringTable><DrawHeading Text=\"Printing\" /><DrawOn Text=\"on\" /><DrawPrinting Text=\"P" +
				"rinting\" /></StringTable>");
			this.TableMess.TabStop = false;
			this.TableMess.Visible = false;
			// 
			// FormCanvas
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(240, 140);
			this.ControlBox = false;
			this.Controls.Add(this.TableMess);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCanvas";
			this.Opacity = 0;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.FormCanvas_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormCanvas_Paint);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCanvas_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Construction
		//-------------------------------------------------------------------------
		public FormCanvas(XmlElement e){
			InitializeComponent();
			LangManager.PushControl(e, this);
		}
		//-------------------------------------------------------------------------
		public FormCanvas(string NameDocument,string NameDevice){
			InitializeComponent();
			Cursor = Cursors.WaitCursor;
			//---------------------------------------------------------------------
			Library.AssemblyInfo a=new Library.AssemblyInfo();
			string s1=a.RPath;
			string s2="LibCanvas.NETRes";
			// The RPath value and the fixed file name are joined directly, with no separator added
			// between them.
			rname  =s1+s2;
			//---------------------------------------------------------------------
			ndocument=NameDocument;
			ndevice	 =NameDevice;
			iprinter=null;
			//---------------------------------------------------------------------
			Tag="Popup";
		}
		//-------------------------------------------------------------------------
		public void Start(System.Windows.Forms.Form f){
			// Uses the positioning overload with zero offsets.
			Start(f,0,0);
		}
		//-------------------------------------------------------------------------
		public void Start(System.Windows.Forms.Form f,int x_pos,int y_pos){
			// Owner is set first so that Stop can later find the form to re-enable; PopupUtility
			// then places the popup relative to that form, using the given offsets.
			Owner    =f;
			//---------------------------------------------------------------------
			Location=PopupUtility.Location(f,this,x_pos,y_pos);
			//---------------------------------------------------------------------
			Show();
			Activate();
			// The owner is disabled only after the popup is shown and activated, so input goes to
			// the popup. A null owner is allowed and is skipped.
			if(f!=null){ f.Enabled=false; }
		}
		//-------------------------------------------------------------------------
		public void Stop(){
			Form f=Owner;
			// The owner is re-enabled and activated before the popup hides, so it can take focus
			// again. Hiding keeps the form alive, so Start can be called again.
			if(f!=null){ f.Enabled=true;  f.Activate(); }
			Hide();
		}
		#endregion
		#region Operating
		//-------------------------------------------------------------------------
		private void FormCanvas_Load(object sender, System.EventArgs e) {
			// If the resource file is missing, Load throws an exception that names the path.
			// Otherwise the bitmap is extracted with a "file|entry" path handed to ResLoad.
			if(File.Exists(rname)==true){
				ResLoad i_res=new ResLoad();
				iprinter=i_res.LoadImage(rname+"|Printer.BMP");
				// Black pixels become transparent so the gray face shows through around the
				// printer picture.
				iprinter.MakeTransparent(Color.Black);
			}else{
				throw new Exception("Library.FormCanvas - File \""+rname+"\" is missing");
			}
		}
		//-------------------------------------------------------------------------
		private void FormCanvas_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			iprinter.Dispose();
		}
		//-------------------------------------------------------------------------
		protected override void OnPaintBackground(PaintEventArgs pevent){}
		//-------------------------------------------------------------------------
		private void FormCanvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			// Everything is drawn into an off-screen bitmap the size of the client area and copied
			// once at the end. Because OnPaintBackground is empty, the background is never erased
			// first, so each repaint is a single copy.
			int cw=ClientSize.Width;
			int ch=ClientSize.Height;
			Bitmap   frame=new Bitmap(cw,ch);
			Graphics gfx  =Graphics.FromImage(frame);
			Brush    brs;
			//---------------------------------------------------------------------
			brs=new SolidBrush(Color.FromArgb(96,96,96));
			gfx.FillRectangle(brs,0,0,cw,ch);
			brs.Dispose();
			//---------------------------------------------------------------------
			gfx.SmoothingMode    =System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			gfx.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			gfx.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
			//---------------------------------------------------------------------
			Effects.Make3dEdge(gfx,new Rectangle(0,0,cw,ch));
			//---------------------------------------------------------------------
			Font  f1=new Font("Microsoft Sans Serif",15.75F,FontStyle.Bold,GraphicsUnit.Point);
			//---------------------------------------------------------------------
			string m1=TableMess.Table["DrawHeading"];
			Size s1=gfx.MeasureString(m1,f1).ToSize();
			// The heading is centered horizontally: with cw 240 and a measured width of 100, x1 is
			// 70.
			int x1=(cw-s1.Width)/2;
			int y1=8;
			// Offset of the translucent black shadow, which is drawn before the light heading text
			// so the text sits on top.
			int o =2;
			//---------------------------------------------------------------------
			brs=new SolidBrush(Color.FromArgb(96,Color.Black));
			gfx.DrawString(m1,f1,brs,(x1+o),(y1+o));
			brs.Dispose();
			//---------------------------------------------------------------------
			brs=new SolidBrush(Color.FromArgb(240,240,240));
			gfx.DrawString(m1,f1,brs,x1,y1);
			brs.Dispose();
			//---------------------------------------------------------------------
			f1.Dispose();
			//---------------------------------------------------------------------
			int x2=(cw-iprinter.Size.Width)/2;
			// The bitmap is centered in the area below a 20-pixel band: with ch 140 and a
			// 48-pixel-high bitmap, y2 is 20 + 36 = 56.
			int y2=20+(ch-20-iprinter.Size.Height)/2;
			gfx.DrawImage(iprinter,x2,y2);
			//---------------------------------------------------------------------
			string m2=String.Empty;
			Size s2=System.Drawing.Size.Empty;
			int x3=0,y3=0;
			// The text block starts at a fixed y of 72, and each of the four lines moves y3 down
			// by its own measured height.
			y3+=72;
			//---------------------------------------------------------------------
			m2=TableMess.Table["DrawPrinting"];
			s2=gfx.MeasureString(m2,this.Font).ToSize();
			x3=(cw-s2.Width)/2;
			gfx.DrawString(m2,this.Font,Brushes.White,x3,y3);
			y3+=s2.Height;
			//---------------------------------------------------------------------
			m2=ndocument;
			s2=gfx.MeasureString(m2,this.Font).ToSize();
			x3=(cw-s2.Width)/2;
			gfx.DrawString(m2,this.Font,Brushes.White,x3,y3);
			y3+=s2.Height;
			//---------------------------------------------------------------------
			m2=TableMess.Table["DrawOn"];
			s2=gfx.MeasureString(m2,this.Font).ToSize();
			x3=(cw-s2.Width)/2;
			gfx.DrawString(m2,this.Font,Brushes.White,x3,y3);
			y3+=s2.Height;
			//---------------------------------------------------------------------
			m2=ndevice;
			s2=gfx.MeasureString(m2,this.Font).ToSize();
			x3=(cw-s2.Width)/2;
			gfx.DrawString(m2,this.Font,Brushes.White,x3,y3);
			y3+=s2.Height;
			//---------------------------------------------------------------------
			Effects.Make3dFace(gfx,new Rectangle(0,0,cw,ch));
			//---------------------------------------------------------------------
			gfx.Dispose();
			// The frame's Graphics is disposed before the frame is drawn to the screen, and the
			// frame is released right after.
			e.Graphics.DrawImage(frame,0,0);
			frame.Dispose();
		}
		#endregion
	}
}
