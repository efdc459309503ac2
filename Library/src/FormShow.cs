/*
 * Runs an authored presentation inside a modal dialog whose only visible child is PanelShow.
 * DoShow loads the three navigation button bitmaps and opens the dialog, and FormShow_Load picks
 * the first slide. Every later move goes through GoNext, GoBack, DoStop or DoRestart, which push
 * or pop slide indices on Stack so that its top entry is the current slide. TimerAnim first plays
 * a transition into the new slide's template picture and then reveals its frames one at a time
 * into TheImage, which PanelShow_Paint centres at DPos. Mouse and key handlers track the hovered,
 * pressed and input frames in UserMouseOver, UserMouseClick and UserInput. PreShow calls back into
 * Substitute, GetObject, SetObject and DoAction to read and write DataBank variables.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library
{
	public partial class FormShow : System.Windows.Forms.Form
	{
		public string VNum;
		public string Comment;
		public string RPath;
		/// <summary>
		/// Path of the settings file, set in FormShow_Load to RPath plus a fixed file name and
		/// reused by FormShow_FormClosing to save the window size.
		/// </summary>
		private string IName;
		public InitFile Init;
		private TipPopup t_popup;
		/// <summary>
		/// Distance in pixels from the cursor at which the hint popup appears; t_on and t_off are
		/// passed to TipPopup.DisplayTimer unchanged.
		/// </summary>
		private int t_offset;
		private int t_on;
		private int t_off;
		// data bank
		public PreShow TheShow;
		/// <summary>
		/// Variable store read and written by Substitute, GetObject and SetObject, and handed to
		/// ExternalLoad so external programs work on the same values.
		/// </summary>
		public Packet DataBank;
		// external proxy
		public ProxyMode proxy_mode;
		/// <summary>
		/// Connection settings used by External only when proxy_mode is ProxyMode.Sevice; in local
		/// mode they are not read.
		/// </summary>
		public ProxySetup proxy_setup;
		public string TheURL;
		public int TheTimeout;
		public string TheGate;
		public string TheKey;
		// other stuff
		private ArrayList Stack;
		/// <summary>
		/// AnimFrame is -1 while the slide transition plays, then the index of the frame being
		/// revealed; AnimStep counts ticks within the current stage and is 0 at its start.
		/// </summary>
		private int AnimFrame;
		private int AnimStep;
		/// <summary>
		/// Transition in progress, non-null only during the slide-transition stage; Interrupt
		/// disposes both of its images.
		/// </summary>
		private PreAnim TheAnim;
		/// <summary>
		/// Current slide picture at image size, drawn at DPos; released through DumpImage before
		/// each replacement.
		/// </summary>
		private Bitmap TheImage;
		/// <summary>
		/// DSize is the panel's client size; DPos is the top-left offset that centres TheImage
		/// within it, and every hit test subtracts it.
		/// </summary>
		private Size DSize;
		private Point DPos;
		/// <summary>
		/// A counter rather than a flag: mouse handlers act only at zero, and deactivation and the
		/// right-click menu each add one and later take it away.
		/// </summary>
		private int MouseLock;
		/// <summary>
		/// Last mouse position handled, used to drop repeated MouseMove events at the same spot; -1
		/// means none yet.
		/// </summary>
		private int hit_x, hit_y;
		// button bitmaps
		private Bitmap BBack, BNext, BStop;
		// button placement
		private Rectangle RBack, RNext, RStop;
		// run time
		private int UserMouseOver, UserMouseClick, UserInput;

		// constructor
		public FormShow(XmlElement e)
		{
			// Sets up the designer controls and registers the dialog types for language data, then
			// hands the element and this form to LangManager.PushControl.
			InitializeComponent();
			LangDocument.Add(new Type[] {
				typeof(FormMessageBox),
				typeof(FormShowPrint),typeof(FormOutput)});
			LangManager.PushControl(e,this);
		}
		// constructor
		public FormShow()
		{
			InitializeComponent();
			LangDocument.Add(new Type[] {
				typeof(FormMessageBox),
				typeof(FormShowPrint),typeof(FormOutput)});
			// basic stuff
			AssemblyInfo a = new AssemblyInfo();
			VNum = a.Version.ToString();
			Comment = a.Description;
			RPath = a.RPath;
			VNum = "1";
			IName = string.Empty;
			// Settings are read from file in FormShow_Load, not here.
			Init = new InitFile();
			// tool tip
			t_popup = new TipPopup();
			t_offset = 24;
			t_on = 0;
			t_off = 200;
			// data bank
			TheShow = new PreShow();
			// PreShow reaches back into this form through these callbacks for variable text,
			// variable values, actions, strings and language data, so they must be wired before
			// any slide code runs.
			TheShow.Substitute += new CallbackSubstitute(Substitute);
			TheShow.GetObject += new CallbackGetObject(GetObject);
			TheShow.SetObject += new CallbackSetObject(SetObject);
			TheShow.DoAction += new CallbackDoAction(DoAction);
			TheShow.GetString += new CallbackGetString(GetString);
			TheShow.GetElement += new CallbackGetElement(GetElement);
			DataBank = new Packet();
			// external proxy
			proxy_mode = ProxyMode.Local;
			proxy_setup = new ProxySetup();
			TheURL = string.Empty;
			TheTimeout = 0;
			TheGate = string.Empty;
			TheKey = string.Empty;
			// other stuff
			Stack = new ArrayList();
			AnimFrame = 0;
			AnimStep = 0;
			TheAnim = null;
			TheImage = null;
			DSize = Size.Empty;
			DPos = Point.Empty;
			// Starts at one, so mouse events are ignored until FormShow_Activated lowers it to
			// zero once the window is active.
			MouseLock = 0;
			MouseLock++;
			// -1 makes sure the first MouseMove is never taken for a repeat.
			hit_x = -1;
			hit_y = -1;
			// button bitmaps
			BBack = null;
			BNext = null;
			BStop = null;
			// button placemant
			RBack = Rectangle.Empty;
			RNext = Rectangle.Empty;
			RStop = Rectangle.Empty;
			// run time
			UserMouseOver = -1;
			UserMouseClick = -1;
			UserInput = -1;
			KeyPreview = true;
		}
		// Release external resources
		public void Release()
		{
			TheShow.Release();
		}
		// entry points
		public DialogResult DoShow()
		{
			// Uses the application's active form as owner, which is null when no form of the
			// application is active.
			return DoShow(ActiveForm);
		}
		public DialogResult DoShow(Form the_parent)
		{
			DialogResult result = DialogResult.None;
			// check slides
			if (TheShow.List.Count == 0)
			{
				// get error strings
				string h = TableMess.Table["ErrHeading"];
				// An empty show never opens the dialog and reports Abort.
				string m = TableMess.Table["ErrEmpty"];
				// build message and out it
				MessageBox.Show(the_parent,m,h,
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				result = DialogResult.Abort;
			}
			else
			{
				// load buttons
				string s = RPath + "LibPresent.NETRes";
				// The navigation bitmaps come from a resource file under RPath. Its absence throws
				// rather than returning a result, since ContMap and ContDraw read these bitmaps
				// unconditionally.
				if (System.IO.File.Exists(s))
				{
					ResLoad r = new ResLoad();
					BBack = r.LoadImage(s + "|" + "DoBack.BMP");
					// Black pixels become transparent so the buttons blend with the slide image
					// beneath them.
					BBack.MakeTransparent(Color.FromKnownColor(KnownColor.Black));
					BNext = r.LoadImage(s + "|" + "DoNext.BMP");
					BNext.MakeTransparent(Color.FromKnownColor(KnownColor.Black));
					BStop = r.LoadImage(s + "|" + "DoStop.BMP");
					BStop.MakeTransparent(Color.FromKnownColor(KnownColor.Black));
				}
				else
				{
					throw new Exception("Library.FormShow - File \"" + s + "\" is missing");
				}
				// show
				result = this.ShowDialog(the_parent);
				// dump buttons
				BBack.Dispose();
				BNext.Dispose();
				BStop.Dispose();
			}
			return result;

		}
		// output to printer or pdf
		public void Output(Form the_parent,InitFile init_parent,
			float grow_rate)
		{
			// create dialog and do it
			FormShowPrint d = new FormShowPrint(grow_rate);
			// Repeats the print-setup dialog and preview until the preview closes with something
			// other than Cancel; any answer but Yes from the setup dialog leaves at once.
			LangManager.PullControl(LangDocument.Document.DocumentElement,d);
			// set up title
			if (TheShow.Title.Length > 0)
			{
				d.Text = TheShow.Title;
			}
			// ensure config stays the same
			d.Init.Parent = init_parent;
			// start up dialogs
			DialogResult result;
			DialogResult result2 = DialogResult.None;
			do
			{
				// output dialog
				result = d.ShowDialog(the_parent);
				if (result != DialogResult.Yes)
				{
					break;
				}
				// get output params and set up print vars
				int per_page = d.PerPage;
				// Page measures are in units where 1440 make one inch at dpi dots per inch, so
				// pixels become units by *1440/dpi. bm is the outer margin and br the gap between
				// cells.
				int dpi = 120;
				int bm = 1440;
				int br = bm / 2;
				int hm;
				int vm;
				int pw = 0;
				int ph = 0;
				// hm columns by vm rows per page. Layouts of 1 and 4 use a page wider than tall, 2
				// and 8 a page taller than wide, and any other count throws.
				switch (per_page)
				{
					case 1:
						// 1 per page
						hm = 1;
						vm = 1;
						pw = 11 * 1440;
						ph = 8 * 1440 + 720;
						break;
					case 2:
						// 2 per page
						hm = 1;
						vm = 2;
						pw = 8 * 1440 + 720;
						ph = 11 * 1440;
						break;
					case 4:
						// 4 per page
						hm = 2;
						vm = 2;
						pw = 11 * 1440;
						ph = 8 * 1440 + 720;
						break;
					case 8:
						// 8 per page
						hm = 2;
						vm = 4;
						pw = 8 * 1440 + 720;
						ph = 11 * 1440;
						break;
					default:
						throw new Exception("Unknown page layout");
				}
				// create target
				int lm = (pw - bm * 2 - br * (hm - 1)) / hm;
				int vm2 = (ph - bm * 2 - br * (vm - 1)) / vm;
				Size s2 = new Size(lm * dpi / 1440,vm2 * dpi / 1440);
				Canvas c = new Canvas();
				// set up pdf writer
				c.Reset(string.Empty,pw,ph);
				// do printing
				int page = 1;
				int n = 1;
				int m = 1;
				for (int i = 0, j = Stack.Count; i < j; i++)
				{
					// Only slides on the run stack are printed, in visiting order, so a slide
					// visited twice prints twice.
					int s3 = (int)Stack[i];
					PreSlide pv = (PreSlide)TheShow.List[s3];
					// Enter code runs before drawing and exit code after, as it does during normal
					// play.
					pv.DoEnter();
					Bitmap bm2 = pv.DrawSlide(s2,SlideMode.MakePreview);
					pv.DoExit();
					// Bitmap size back into units, then centred in its cell: px is the margin plus
					// the column offset plus half the unused width.
					int iw = bm2.Width * 1440 / dpi;
					int ih = bm2.Height * 1440 / dpi;
					int px = bm + (lm + br) * (n - 1) + (lm - iw) / 2;
					int py = bm + (vm2 + br) * (m - 1) + (vm2 - ih) / 2;
					c.PageNumber = page;
					c.PutImage(px,py,iw,ih,bm2,false);
					// Trace for 2 by 2: cells go (1,1), (2,1), (1,2), (2,2); after the fourth, m
					// wraps to 1 and page becomes 2.
					if (n == hm)
					{
						n = 0;
						if (m == vm)
						{
							m = 0;
							page++;
						}
						m++;
					}
					n++;
				}
				// ready to show it off
				FormOutput d2 = new FormOutput(FormOutputMode.Out2);
				LangManager.PullControl(LangDocument.Document.DocumentElement,d2);
				if (TheShow.Title.Length > 0)
				{
					d2.Text = TheShow.Title;
				}
				d2.Init.Parent = init_parent;
				d2.TheCanvas = c;
				// Cancel here means go back to the setup dialog for another try, which the loop
				// condition handles.
				result2 = d2.ShowDialog(the_parent);
				// dump the print pdf buffer
				c.Reset();
			}
			while (result2 == DialogResult.Cancel);
		}
		// get stack data
		public int GetStackCount()
		{
			return Stack.Count;
		}
		/// <summary>
		/// Throws for any index outside 0..Count-1, which includes every index when the stack is
		/// empty.
		/// </summary>
		public int GetStackSlide(int i)
		{
			// check index
			int n = 0;
			int max = Stack.Count - 1;
			if (i < n || i > max)
			{
				throw new Exception("Library.FormShow - Invalid stack index");
			}
			return (int)Stack[i];
		}
		// messages
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			int ID = m.Msg;
			// 274 is WM_SYSCOMMAND and 61536 (0xF060) is SC_CLOSE,
			// sent when the user closes the window from its menu or caption
			if (ID == 274)
			{
				IntPtr par = m.WParam;
				int p = par.ToInt32();
				if (p == 61536)
				{
					// Stops animation, cancels any open input and clears mouse states, then runs
					// the current slide's exit code before the base handler closes the form.
					Interrupt();
					DoInputOff(true);
					DoMouseUp();
					DoMouseOff();
					GetSlide().DoExit();
				}
			}
			base.WndProc(ref m);
		}
		// events
		private void FormShow_Load(object sender, System.EventArgs e)
		{
			// The window size is restored against the show's AspectX to AspectY ratio.
			IName = RPath + "LibFormShow.Init";
			Init.FileLoad(IName);
			Init.FormLoad(this,new FormSize(FormSizeMode.InitPixels,
				0.8f,FormSizeMode.InitPixels,0.8f,
				(float)TheShow.AspectX / (float)TheShow.AspectY));
			// set up title
			if (TheShow.Title.Length > 0)
			{
				Text = TheShow.Title;
			}
			// clear run stack
			Stack.Clear();
			// set image size
			DSize.Width = PanelShow.Size.Width;
			DSize.Height = PanelShow.Size.Height;
			// generate image for first slide
			DumpImage();
			// The first transition starts from a blank slide-sized image in the panel colour,
			// since no slide is on screen yet.
			TheImage = MakeEmpty();
			// set display point
			DPos.X = (DSize.Width - TheImage.Size.Width) / 2;
			DPos.Y = (DSize.Height - TheImage.Size.Height) / 2;
			// generate button placement
			ContMap();
			// do external enter for whole show...
			if (External(TheShow.ExtEnter))
			{
				// A failing show-level external program cancels the dialog before any slide is
				// entered.
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}
			// find index of first slide
			string s = Substitute(TheShow.GoNext.Trim()).Trim();
			// test for magic word
			if (string.Compare(s,"BACK",true) == 0)
			{
				// BACK as the show's first target means leave straight away.
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}
			// map the next slide
			int slide_index = 0;
			if (s.Length > 0 && string.Compare(s,"NEXT",true) != 0)
			{
				if (string.Compare(s,"END",true) == 0)
				{
					slide_index = TheShow.List.Count;
				}
				else
				{
					slide_index = -1;
					for (int i = 0, j = TheShow.List.Count; i < j; i++)
					{
						if (string.Compare(s,
							((PreSlide)TheShow.List[i]).Name,true) == 0)
						{
							slide_index = i;
							break;
						}
					}
					if (slide_index == -1)
					{
						throw new Exception("Slide \"" + s + "\" not found");
					}
				}
			}
			// test for show end
			if (slide_index == TheShow.List.Count)
			{
				// END closes the dialog at once with OK.
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			// move to the next slide
			PreSlide pv1 = (PreSlide)TheShow.List[slide_index];
			// do external enter for the slide
			if (External(pv1.ExtEnter))
			{
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}
			// do enter map code for slide
			pv1.DoEnter();
			// add slide to run stack
			Stack.Add(slide_index);
			// enable frame animation
			AnimFrame = -1;
			AnimStep = 0;
			TimerAnim.Enabled = true;
		}
		/// <summary>
		/// Runs the show-level exit program on every close, whatever the reason, then saves the
		/// window size and frees the slide image.
		/// </summary>
		private void FormShow_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// do external exit for whole show...
			External(TheShow.ExtExit);
			// get window size
			Init.FormSave(this);
			// save form init
			Init.FileSave(IName);
			// remove imagery
			DumpImage();
		}
		private void FormShow_Activated(object sender, System.EventArgs e)
		{
			// Paired with FormShow_Deactivate, so mouse handling is on only while the window is
			// active.
			MouseLock--;
		}
		private void FormShow_Deactivate(object sender, System.EventArgs e)
		{
			// Also raised while a message box owned by the form is up, so clicks during it are not
			// handled as slide clicks.
			MouseLock++;
			t_popup.DisplayOff();
		}
		private void FormShow_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// cancel tooltip
			t_popup.DisplayOff();
			// handle the key
			switch (e.KeyCode)
			{
				// With no input open, Tab and Shift+Tab move between slides; with one open, they
				// move to the next or previous frame of mode 2 or 3, wrapping around.
				case Keys.Tab:
					// if not in input do tab around slide
					if (UserInput == -1)
					{
						if (e.Shift)
						{
							GoBack();
						}
						else
						{
							GoNext();
						}
						e.Handled = true;
					}
					else
					{
						// work out the active and activate the next
						PreSlide s = GetSlide();
						// Example with 5 frames and input on frame 3: Tab tries 4 then 0,
						// Shift+Tab tries 2 then 1. The search stops on the first input frame or
						// on coming back to frame 3.
						int n = s.List.Count;
						int i = UserInput;
						bool done = false;
						while (!done)
						{
							if (e.Shift)
							{
								if (i == 0)
								{
									i = n;
								}
								i--;
							}
							else
							{
								i++;
								if (i == n)
								{
									i = 0;
								}
							}
							if (i != UserInput)
							{
								// look for next click frame
								PreFrame pv1 = (PreFrame)s.List[i];
								if (pv1.Mode == 2 || pv1.Mode == 3)
								{
									// If the current input refuses to close, it stays active and
									// no other frame is opened.
									if (!DoInputOff(false))
									{
										DoInputOn(i,0,0);
									}
									done = true;
								}
							}
							else
							{
								// did not find one - bail out
								done = true;
							}
						}
						e.Handled = true;
					}
					break;
				// Backspace, arrows and page keys navigate only when no input is open; otherwise
				// they are left unhandled for the input.
				case Keys.Back:
					// back step
					if (UserInput == -1)
					{
						GoBack();
						e.Handled = true;
					}
					break;
				// Return commits an open input instead of advancing, and Escape cancels it instead
				// of asking to stop.
				case Keys.Return:
					// next step
					if (UserInput == -1)
					{
						GoNext();
					}
					else
					{
						DoInputOff(false);
					}
					e.Handled = true;
					break;
				case Keys.Escape:
					// stop show
					if (UserInput == -1)
					{
						AskStop();
					}
					else
					{
						DoInputOff(true);
					}
					e.Handled = true;
					break;
				case Keys.Prior:
				case Keys.Left:
				case Keys.Up:
					// back step
					if (UserInput == -1)
					{
						GoBack();
						e.Handled = true;
					}
					break;
				case Keys.Space:
				case Keys.Next:
				case Keys.Right:
				case Keys.Down:
					// next step
					if (UserInput == -1)
					{
						GoNext();
						e.Handled = true;
					}
					break;
			}
		}
		private void PanelShow_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Composites background, slide and buttons into one offscreen bitmap and draws it
			// once, since MyPanel paints no background of its own.
			if (DSize.Width > 0 && DSize.Height > 0)
			{
				Bitmap c = new Bitmap(DSize.Width,DSize.Height);
				Graphics g = Graphics.FromImage(c);
				SolidBrush b = new SolidBrush(PanelShow.BackColor);
				g.FillRectangle(b,0,0,DSize.Width,DSize.Height);
				b.Dispose();
				g.DrawImage(TheImage,DPos.X,DPos.Y);
				ContDraw(g,DPos.X,DPos.Y);
				g.Dispose();
				e.Graphics.DrawImage(c,0,0);
				c.Dispose();
			}
		}
		private void PanelShow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (MouseLock == 0)
			{
				// Mouse events that repeat the last position are ignored.
				if (hit_x != e.X || hit_y != e.Y)
				{
					hit_x = e.X;
					hit_y = e.Y;
					// cease time popup
					t_popup.DisplayOff();
					// forget if its animating
					if (TimerAnim.Enabled)
					{
						// Hover and drag are suspended while TimerAnim runs.
						return;
					}
					// hit test the mouse
					int px = e.X - DPos.X;
					int py = e.Y - DPos.Y;
					// While a frame is pressed, movement only drags that frame and no hover is
					// tested.
					int i = UserMouseClick;
					if (i != -1)
					{
						// it was a mouse_down on at least one frame...
						// ...continue to drag, but thats all...
						PreFrame pv1 = GetFrame(i);
						if (pv1.MouseDrag(px,py,PanelShow,DPos,TheImage.Size))
						{
							Display();
						}
					}
					else
					{
						// control in scope of slide?
						int fx = (px * 1000) / TheImage.Size.Width;
						int fy = (py * 1000) / TheImage.Size.Height;
						PreSlide pv1 = GetSlide();
						// Only mode 1 frames react to hover; moving from one to another first
						// clears the old one's hover state.
						int j = pv1.HitTest(fx,fy);
						// we are interested in mouse enables...
						if (j != -1 && GetFrame(j).Mode == 1)
						{
							// yep we are on a mouse frame...
							// maybe draw mouse undone..
							if (UserMouseOver != j)
							{
								DoMouseOff();
							}
							// ...draw it mouse over at least
							DoMouseOn(j,px,py);
						}
						else
						{
							// if it was a mouse-over...
							// ...change it back to normal image...
							// ...cos we are moving off it...
							DoMouseOff();
						}
					}
				}
			}
		}
		private void PanelShow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (MouseLock == 0)
			{
				hit_x = e.X;
				hit_y = e.Y;
				// cease the time popup
				t_popup.DisplayOff();
				switch (e.Button)
				{
					case MouseButtons.Left:
						// hit test the mouse
						int px = e.X - DPos.X;
						int py = e.Y - DPos.Y;
						// look at buttons first
						bool hit = false;
						// Buttons are tested first, and only when TheShow.Button is not 0; their
						// rectangles are in image coordinates, like px and py.
						if (TheShow.Button > 0)
						{
							if (RBack.Contains(px,py))
							{
								GoBack();
								hit = true;
							}
							else if (RStop.Contains(px,py))
							{
								AskStop();
								hit = true;
							}
							else if (RNext.Contains(px,py))
							{
								GoNext();
								hit = true;
							}
						}
						if (hit)
						{
							break;
						}
						// its not a button, maybe it is something
						// that animates mouse-clicks
						// animation currently running?
						if (TimerAnim.Enabled)
						{
							// Clicks on slide content are ignored during animation, though the
							// buttons above still respond.
							break;
						}
						// control in scope of slide?
						int fx = (px * 1000) / TheImage.Size.Width;
						int fy = (py * 1000) / TheImage.Size.Height;
						PreSlide pv1 = GetSlide();
						int j = pv1.HitTest(fx,fy);
						// decide what action to do...
						bool did_step_out = false;
						// Clicking empty space or a mode 0 frame does not advance. It closes any
						// input and, if none stays open, shows the navigation hint popup.
						if (j == -1)
						{
							// slide as an object is out of range...
							// ...so trigger shows that uses stepping...
							// ...by the left-click anywhere on screen...
							if (!DoInputOff(false))
							{
								// bring up the mouse states off
								DoMouseUp();
								DoMouseOff();
								did_step_out = true;
							}
						}
						else
						{
							// slide has an active object...
							switch (GetFrame(j).Mode)
							{
								case 0:
									// its a framewhich is entirely dummy...
									// ...so step if any inputs are sitting...
									if (!DoInputOff(false))
									{
										// bring up the mouse states off
										DoMouseUp();
										DoMouseOff();
										did_step_out = true;
									}
									break;
								// Mode 1 frames get both hover and pressed states; the press is
								// released in PanelShow_MouseUp.
								case 1:
									// its a mouse-click frame...
									// ...step if there is inputs, so...
									// ...we dont click through inputs...
									if (!DoInputOff(false))
									{
										// bring up the mouse states off
										DoMouseUp();
										if (UserMouseOver != j)
										{
											DoMouseOff();
										}
										// ...draw it mouse over at least
										DoMouseOn(j,px,py);
										// ...and draw it down also
										DoMouseDown(j,px,py);
									}
									break;
								// Mode 2: clicking the frame already taking input does nothing,
								// and an open input that refuses to close blocks the switch.
								case 2:
									// its a click for input
									// ...so bring up the mouse states off
									DoMouseUp();
									DoMouseOff();
									if (UserInput == j || DoInputOff(false))
									{
										break;
									}
									DoInputOn(j,px,py);
									break;
								// Mode 3 opens input whenever the current one closes, even when it
								// is the same frame.
								case 3:
									// its a text input frame...
									// ...we are expecting text input...
									// ...so bring up the mouse states off
									DoMouseUp();
									DoMouseOff();
									if (!DoInputOff(false))
									{
										DoInputOn(j,px,py);
									}
									break;
							}
						}
						if (did_step_out)
						{
							// work out popup string
							string help1 = TableMess.Table["HintEnter"];
							string help2 = TableMess.Table["HintBack"];
							string help3 = TableMess.Table["HintEsc"];
							string help4 = TableMess.Table["HintRightClick"];
							// The hint carries inline tilde tags for tab positions and fonts,
							// passed as is to TipPopup, with one hint per line at growing vertical
							// offsets.
							string s0 =
								"~XTab,0~" + "~YTab,0~" +
								"~Font,Microsoft Sans Serif,14,false,false,false~" +
								help1 +
								"~XTab,0~" + "~YTab,16~" +
								"~Font,Microsoft Sans Serif,14,false,false,false~" +
								help2 +
								"~XTab,0~" + "~YTab,32~" +
								"~Font,Microsoft Sans Serif,14,false,false,false~" +
								help3 +
								"~XTab,0~" + "~YTab,56~" +
								"~Font,Microsoft Sans Serif,14,false,false,true~" +
								help4;
							// bring up the bubble help popup
							t_popup.DisplayTimer(true,this,s0,
								Cursor.Position.X + t_offset,
								Cursor.Position.Y + t_offset,
								t_on,t_off);
						}
						break;
					// Right-click raises MouseLock around a context menu of Next, Back, Stop and
					// Restart, so slide handlers ignore events until it is closed.
					case MouseButtons.Right:
						// inhibit paranoid messages
						MouseLock++;
						// get menu strings
						string t11 = TableMess.Table["MenuNext"];
						string t12 = TableMess.Table["MenuBack"];
						string t13 = TableMess.Table["MenuStop"];
						string t14 = TableMess.Table["MenuRestart"];
						// build the menu
						ContextMenu cm = new ContextMenu();
						cm.MenuItems.Add(new MenuItem(t11,new EventHandler(MenuNext)));
						cm.MenuItems.Add(new MenuItem(t12,new EventHandler(MenuBack)));
						cm.MenuItems.Add("-");
						cm.MenuItems.Add(new MenuItem(t13,new EventHandler(MenuStop)));
						cm.MenuItems.Add("-");
						cm.MenuItems.Add(new MenuItem(t14,new EventHandler(MenuRestart)));
						// show it
						cm.Show(this,PointToClient(Cursor.Position));
						// Runs pending messages before MouseLock drops back.
						Application.DoEvents();
						// continue with all messages
						MouseLock--;
						break;
				}
			}
		}
		private void PanelShow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (MouseLock == 0)
			{
				hit_x = e.X;
				hit_y = e.Y;
				// forget if its animating
				if (TimerAnim.Enabled)
				{
					return;
				}
				// remove the click state of the object that we clicked
				DoMouseUp();
				// put it back to mouse over state
				// hit test the mouse
				int mx = e.X - DPos.X;
				int my = e.Y - DPos.Y;
				int fx = (mx * 1000) / TheImage.Size.Width;
				int fy = (my * 1000) / TheImage.Size.Height;
				PreSlide s = GetSlide();
				int i = s.HitTest(fx,fy);
				// we are interested in mouse enables...
				if (i != -1 && GetFrame(i).Mode == 1)
				{
					// yep we are on a mouse frame...
					// set overlay mouse over...
					if (UserMouseOver != i)
					{
						DoMouseOff();
					}
					DoMouseOn(i,mx,my);
				}
				else
				{
					// its not clickable
					DoMouseOff();
				}
			}
		}
		private void PanelShow_MouseLeave(object sender, System.EventArgs e)
		{
			if (MouseLock == 0)
			{
				// Leaving the panel resets the last position so re-entry is always handled, and
				// drops hover and press states.
				hit_x = -1;
				hit_y = -1;
				// cease the time popup
				t_popup.DisplayOff();
				// forget if its animating
				if (TimerAnim.Enabled)
				{
					return;
				}
				// bring the object back to plain state
				DoMouseUp();
				DoMouseOff();
			}
		}
		private void PanelShow_SizeChanged(object sender, EventArgs e)
		{
			// quit if no slides ready
			if (Stack.Count == 0)
			{
				// Nothing to redraw until a slide is on the stack.
				return;
			}
			// switch off any input
			DoInputOff(true);
			// halt any animation
			Interrupt();
			// get new viewport size
			DSize.Width = PanelShow.Size.Width;
			// Any animation has been cut short above, so the slide is redrawn whole at the new
			// size, without a transition, and recentred.
			DSize.Height = PanelShow.Size.Height;
			// dump the Image
			DumpImage();
			// generate new Image
			TheImage = GetSlide().DrawSlide(DSize,SlideMode.MakePreview);
			// generate new display position
			DPos.X = (DSize.Width - TheImage.Size.Width) / 2;
			DPos.Y = (DSize.Height - TheImage.Size.Height) / 2;
			// generate button placement
			ContMap();
			// do paint
			PanelShow.Invalidate();
			PanelShow.Update();
		}
		private void MenuBack(object sender, EventArgs e)
		{
			GoBack();
		}
		private void MenuNext(object sender, EventArgs e)
		{
			GoNext();
		}
		private void MenuStop(object sender, EventArgs e)
		{
			AskStop();
		}
		private void MenuRestart(object sender, EventArgs e)
		{
			AskRestart();
		}
		private void MenuMaximize(object sender, EventArgs e)
		{
		}
		private void TimerAnim_Tick(object sender, System.EventArgs e)
		{
			// wrap all of this in a try since weird things happen
			// when forms close and bizarre errors appear
			try
			{
				// get the panel graphics context
				if (TimerAnim.Enabled)
				{
					// Draws straight onto the panel each tick; a later full repaint uses TheImage
					// instead.
					Graphics g = PanelShow.CreateGraphics();
					// Stage -1 is a transition from the current TheImage to the new slide's
					// template picture, chosen by the slide's Animate value: 1 fades, 2 and 3
					// weave, 4 to 7 slide with modes 0 to 3, and anything else uses plain PreAnim.
					if (AnimFrame == -1)
					{
						// need slide animation...
						if (AnimStep == 0)
						{
							// get slide data
							PreSlide pv1 = GetSlide();
							// generate the new image
							Bitmap bm = pv1.DrawSlide(DSize,SlideMode.MakeTemplate);
							// decide animation type
							switch (pv1.Animate)
							{
									// animation type
								case 1:
									TheAnim = new PreAnimFade(TheImage,bm);
									break;
								case 2:
									TheAnim = new PreAnimWeave(TheImage,bm,0);
									break;
								case 3:
									TheAnim = new PreAnimWeave(TheImage,bm,1);
									break;
								case 4:
									TheAnim = new PreAnimSlide(TheImage,bm,0);
									break;
								case 5:
									TheAnim = new PreAnimSlide(TheImage,bm,1);
									break;
								case 6:
									TheAnim = new PreAnimSlide(TheImage,bm,2);
									break;
								case 7:
									TheAnim = new PreAnimSlide(TheImage,bm,3);
									break;
								default:
									TheAnim = new PreAnim(TheImage,bm);
									break;
							}
						}
							// create tmp frame buffer
							Bitmap tmp = new Bitmap(TheAnim.bx,TheAnim.by);
							Graphics tg = Graphics.FromImage(tmp);
							// do first anim step
							AnimStep++;
							bool done = TheAnim.Paint(tg,Point.Empty,AnimStep);
							// draw the object map
							ContDraw(tg,0,0);
							// get rid of graphics object
							tg.Dispose();
							// draw step to panel
							g.DrawImage(tmp,DPos.X,DPos.Y);
							tmp.Dispose();
							// step to next state
							if (done)
							{
								// done
								DumpImage();
								// move into new image
								TheImage = TheAnim.Image2;
								TheAnim = null;
								AnimFrame++;
								AnimStep = 0;
							}
					}
					else
					{
						// need frame animation...
						// get slide data
						PreSlide pv1 = GetSlide();
						// skip any stamp objects etc...
						bool skip = false;
						// At the start of each frame, stamp frames are skipped; reaching the end
						// of the list stops the timer, which ends animation for this slide.
						if (AnimStep == 0)
						{
							bool find = false;
							do
							{
								// quit if finished
								if (AnimFrame == pv1.List.Count)
								{
									skip = true;
									find = true;
								}
								else
								{
									// test for synamic frame...
									PreFrame pv2 = (PreFrame)pv1.List[AnimFrame];
									if (pv2.Stamp)
									{
										AnimFrame++;
									}
									else
									{
										find = true;
									}
								}
							}
							while (!find);
						}
						// quit if finished
						if (skip)
						{
							TimerAnim.Enabled = false;
						}
						else
						{
							// get frame
							PreFrame pv2 = (PreFrame)pv1.List[AnimFrame];
							// create tmp frame buffer
							Bitmap tmp = new Bitmap(TheImage);
							// Each step draws on a copy of TheImage, so partial steps never change
							// the stored picture.
							Graphics tg = Graphics.FromImage(tmp);
							tg.SmoothingMode = SmoothingMode.AntiAlias;
							tg.InterpolationMode = InterpolationMode.HighQualityBilinear;
							tg.TextRenderingHint = TextRenderingHint.AntiAlias;
							// do frame animation step
							AnimStep++;
							bool done = pv2.Paint(tg,tmp.Size,AnimStep);
							// draw the object map
							ContDraw(tg,0,0);
							// get rid of graphics object
							tg.Dispose();
							// draw step to panel
							g.DrawImage(tmp,DPos.X,DPos.Y);
							tmp.Dispose();
							// step to next state
							if (done)
							{
								// done - set new overlay
								Graphics tg2 = Graphics.FromImage(TheImage);
								// After the last step, the frame is painted onto TheImage itself
								// with step 0, so later frames build on it and repaints show it.
								tg2.SmoothingMode = SmoothingMode.AntiAlias;
								tg2.InterpolationMode = InterpolationMode.HighQualityBilinear;
								tg2.TextRenderingHint = TextRenderingHint.AntiAlias;
								pv2.Paint(tg2,TheImage.Size,0);
								tg2.Dispose();
								// step to next frame
								AnimFrame++;
								AnimStep = 0;
							}
						}
					}
					// dump the graphics object
					g.Dispose();
				}
			}
			catch (Exception z1)
			{
				// Any failure stops the timer and sets DialogResult to Abort, which closes the
				// modal dialog.
				TimerAnim.Enabled = false;
				MessageBox.Show(this,z1.Message,"Internal Error",
					MessageBoxButtons.OK,MessageBoxIcon.Error);
				DialogResult = DialogResult.Abort;
			}
		}
		// method for callbacks
		private string Substitute(string s)
		{
			// Copies text and replaces each {...} variable through VarText, which consumes up to
			// the matching brace; with name = Ann in DataBank, "Hi {name}!" gives "Hi Ann!". A
			// stray } throws, and any error shows a warning and returns the text built up to that
			// point.
			string r = string.Empty;
			int max = s.Length;
			if (max > 0)
			{
				try
				{
					int i = 0;
					while (i < max)
					{
						char c = s[i++];
						if (c == '{')
						{
							// make variable
							r += VarText(s,ref i);
						}
						else if (c == '}')
						{
							// invalid syntax
							throw new Exception("Unexpected variable terminator");
						}
						else
						{
							// add next char
							r += c;
						}
					}
				}
				catch (Exception z1)
				{
					MessageBox.Show(this,"Substitue (\"" + s + "\") failure {" +
						z1.Message + "}","Internal Error",
						MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
			return r;
		}
		private object GetObject(string n)
		{
			// Expands any {...} in the name first, then reads it with VarObject from position 0,
			// the top-level mode; errors show a warning and yield null.
			object r = null;
			int max = n.Length;
			if (max > 0)
			{
				try
				{
					int i = 0;
					string z = n;
					r = VarObject(Substitute(z),ref i);
				}
				catch (Exception z1)
				{
					MessageBox.Show(this,"GetObject (\"" +
						n + "\") failure {" +
						z1.Message + "}","Internal Error",
						MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
			return r;
		}
		private void SetObject(string n,object o)
		{
			// Writes o into DataBank under the name as given, with no {} expansion. A plain name
			// sets a scalar once the last character is read; name[expr] evaluates expr through
			// VarObject as an integer index, null meaning 0, and only spaces or tabs may follow.
			// Names failing Packet.IsNameValid throw, and any error becomes a warning box.
			int max = n.Length;
			if (max > 0)
			{
				try
				{
					int i = 0;
					string nam = string.Empty;
					bool idx = false;
					while (i < max)
					{
						char c = n[i++];
						if (c == '[')
						{
							// accrue index
							int w = 0;
							object e = VarObject(n,ref i);
							if (e != null)
							{
								try
								{
									w = Convert.ToInt32(e,CultureInfo.InvariantCulture.NumberFormat);
								}
								catch
								{
									throw new Exception("Variable index must be an integer");
								}
							}
							// project name
							nam = nam.Trim();
							if (nam.Length == 0)
							{
								throw new Exception("Invalid variable name");
							}
							if (Packet.IsNameValid(nam))
							{
								DataBank[nam,w] = o;
							}
							else
							{
								throw new Exception("Invalid variable name");
							}
							// set flag to say index
							idx = true;
						}
						else if (c == ']')
						{
							// unexpectd terminator
							throw new Exception("Syntax error in variable name");
						}
						else
						{
							// if in object, only accept white space
							if (idx)
							{
								if (c != ' ' && c != '\t')
								{
									throw new Exception("Syntax error in variable name");
								}
							}
							else
							{
								// accrue
								nam += c;
							}
							// test end of string
							if (i == n.Length)
							{
								// check name
								nam = nam.Trim();
								if (nam.Length == 0)
								{
									throw new Exception("Invalid variable name");
								}
								if (Packet.IsNameValid(nam))
								{
									DataBank[nam] = o;
								}
								else
								{
									throw new Exception("Invalid variable name");
								}
							}
						}
					}
				}
				catch (Exception z1)
				{
					MessageBox.Show(this,"SetObject (\"" + n + "\") failure {" +
						z1.Message + "}","Internal Error",
						MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
		}
		private void DoAction(string a)
		{
			// substitute...
			a = Substitute(a.Trim()).Trim();
			string sm1 = string.Empty;
			string sm2 = string.Empty;
			// Splits at the first space, so "external calc|x" gives "external" and "calc|x".
			int n = a.IndexOf(' ');
			if (n == -1)
			{
				sm1 = a;
			}
			else
			{
				sm1 = a.Substring(0,n).Trim();
				sm2 = a.Substring(n + 1).Trim();
			}
			// do it
			if (sm1.Length > 0)
			{
				// BACK, NEXT, STOP and RESTART reject any argument, EXTERNAL needs one and passes
				// it to External, and unknown words do nothing. Bad arguments throw to the PreShow
				// caller.
				switch (sm1.Trim().ToUpper())
				{
					case "BACK":
						if (sm2.Length > 0)
						{
							throw new Exception("Invalid action \"" + a + "\"");
						}
						GoBack();
						break;
					case "NEXT":
						if (sm2.Length > 0)
						{
							throw new Exception("Invalid action \"" + a + "\"");
						}
						GoNext();
						break;
					case "STOP":
						if (sm2.Length > 0)
						{
							throw new Exception("Invalid action \"" + a + "\"");
						}
						DoStop();
						break;
					case "RESTART":
						if (sm2.Length > 0)
						{
							throw new Exception("Invalid action \"" + a + "\"");
						}
						DoRestart();
						break;
					case "EXTERNAL":
						if (sm2.Length == 0)
						{
							throw new Exception("Invalid action \"" + a + "\"");
						}
						// do animation interrupt
						Interrupt();
						// run external
						External(sm2);
						break;
				}
			}
		}
		private string GetString(string n)
		{
			return TableMess.Table[n];
		}
		private XmlElement GetElement()
		{
			return LangDocument.Document.DocumentElement;
		}
		// sub routines
		private string VarText(string s,ref int k)
		{
			// Reads one variable after its opening brace and leaves k past the closing one. n is
			// the state: 0 in the name, 1 in an index after [, -1 after ]. Nested {...} are
			// expanded first, so {a{b}} looks up a followed by the value of b.
			string r = string.Empty;
			string name = string.Empty;
			string idx = string.Empty;
			int n = 0;
			bool done = false;
			do
			{
				// need terminator
				if (k == s.Length)
				{
					// Running out of text before the closing } throws.
					throw new Exception("Missing variable name terminator");
				}
				char c = s[k++];
				if (c == '{')
				{
					if (n == 0)
					{
						name += VarText(s,ref k);
					}
					else if (n == 1)
					{
						idx += VarText(s,ref k);
					}
					else
					{
						throw new Exception("Syntax error in variable name");
					}
				}
				else if (c == '}')
				{
					// got name, so look it up...
					name = name.Trim();
					// An empty name yields an empty string. A missing scalar falls back to RPATH
					// or WPATH, ignoring case, and otherwise also yields empty.
					if (name.Length != 0)
					{
						if (n == 0)
						{
							if (DataBank.TestValue(name))
							{
								r = MyConvert.ToString(DataBank[name]);
							}
							else
							{
								// special names
								switch (name.ToUpper())
								{
									case "RPATH":
										r = RPath;
										break;
									case "WPATH":
										r = TheShow.Path;
										break;
								}
							}
						}
						else if (n == 1)
						{
							throw new Exception("Missing variable index terminator");
						}
						else
						{
							// variable index
							int m = 0;
							// A blank index means 0; {list[2]} reads DataBank[list, 2], and an
							// array that does not exist gives empty.
							idx = idx.Trim();
							if (idx.Length != 0)
							{
								try
								{
									m = Convert.ToInt32(idx,CultureInfo.InvariantCulture.NumberFormat);
								}
								catch
								{
									throw new Exception("Variable index must be an integer");
								}
							}
							if (DataBank.TestArray(name))
							{
								r = MyConvert.ToString(DataBank[name,m]);
							}
						}
					}
					done = true;
				}
				else if (c == '[')
				{
					if (n == 0)
					{
						n = 1;
					}
					else
					{
						throw new Exception("Syntax error in variable name");
					}
				}
				else if (c == ']')
				{
					if (n == 1)
					{
						n = -1;
					}
					else
					{
						throw new Exception("Syntax error in variable name");
					}
				}
				else
				{
					// After ], only } may follow; any other character throws.
					if (n == 0)
					{
						name += c;
					}
					else if (n == 1)
					{
						idx += c;
					}
					else
					{
						throw new Exception("Syntax error in variable name");
					}
				}
			}
			while (!done);
			return r;
		}
		private object VarObject(string n,ref int k)
		{
			// At k = 0 this is top-level mode (bang): the name must be valid and run to the end of
			// the string. Deeper calls start after a [ and stop at the ]. A [ recurses for the
			// index, converts it to an integer, null giving 0, and reads the array entry if one
			// exists; after an index, only spaces or tabs may follow.
			object r = null;
			bool bang = false;
			// if its at index zero then it needs to terminate at a '}'
			// so it can be ascertained if its an argument at the begining of the show
			if (k == 0)
			{
				bang = true;
			}
			string name = string.Empty;
			bool idx = false;
			while (k < n.Length)
			{
				// bail out if a terminator found
				char c = n[k++];
				if (c == '[')
				{
					// accrue index
					int w = 0;
					object e = VarObject(n,ref k);
					if (e != null)
					{
						try
						{
							w = Convert.ToInt32(e,CultureInfo.InvariantCulture.NumberFormat);
						}
						catch
						{
							throw new Exception("Variable index must be an integer");
						}
					}
					// project name
					name = name.Trim();
					if (name.Length == 0)
					{
						throw new Exception("Invalid variable name");
					}
					if (Packet.IsNameValid(name))
					{
						if (DataBank.TestArray(name))
						{
							r = DataBank[name,w];
						}
					}
					else
					{
						throw new Exception("Invalid variable name");
					}
					// set flag to say index
					idx = true;
				}
				else if (c == ']')
				{
					if (bang)
					{
						// must terminate at a '}'
						throw new Exception("Syntax error in variable name");
					}
					else
					{
						// we are terminating a variable
						break;
					}
				}
				else
				{
					// if in object, only accept white space
					if (idx)
					{
						if (c != ' ' && c != '\t')
						{
							throw new Exception("Syntax error in variable name");
						}
					}
					else
					{
						// accrue
						name += c;
					}
					// test end of string
					if (k == n.Length)
					{
						// try and find variable
						name = name.Trim();
						// At the end of the string, a valid name reads its scalar if present and
						// otherwise gives null. An invalid name throws at top level but is handed
						// to AutoType.Data in a nested call.
						if (name.Length == 0)
						{
							throw new Exception("Invalid variable name");
						}
						if (Packet.IsNameValid(name))
						{
							if (DataBank.TestValue(name))
							{
								r = DataBank[name];
							}
						}
						else
						{
							if (bang)
							{
								throw new Exception("Invalid variable name");
							}
							else
							{
								r = AutoType.Data(name);
							}
						}
					}
				}
			}
			return r;
		}
		// generate sizes and positions
		private void ContMap()
		{
			// get width of the anti-collide part of all buttons
			int toto1 = BBack.Width + 4 + BStop.Width + 4 + BNext.Width;
			// The row height is taken from the Back bitmap alone.
			int toto2 = BBack.Height;
			// get top left placement of all buttons
			int tl1 = 8;
			int tl2 = 8;
			switch (TheShow.Button)
			{
				case 2:
					tl1 = (TheImage.Width - toto1) / 2;
					break;
				case 3:
					tl1 = TheImage.Width - toto1 - 8;
					break;
				case 4:
					tl2 = TheImage.Height - toto2 - 8;
					break;
				case 5:
					tl1 = (TheImage.Width - toto1) / 2;
					tl2 = TheImage.Height - toto2 - 8;
					break;
				case 6:
					tl1 = TheImage.Width - toto1 - 8;
					tl2 = TheImage.Height - toto2 - 8;
					break;
			}
			// place back button rect
			RBack.X = tl1;
			RBack.Y = tl2;
			RBack.Width = BBack.Width;
			RBack.Height = BBack.Height;
			// place stop button rect
			tl1 += RBack.Width + 4;
			RStop.X = tl1;
			RStop.Y = tl2;
			RStop.Width = BStop.Width;
			RStop.Height = BStop.Height;
			// place next button rect
			tl1 += RStop.Width + 4;
			RNext.X = tl1;
			RNext.Y = tl2;
			RNext.Width = BNext.Width;
			RNext.Height = BNext.Height;
		}
		// draw objects
		private void ContDraw(Graphics g,int px,int py)
		{
			// draw buttons
			if (TheShow.Button > 0)
			{
				// px and py offset the row: DPos when drawing on the panel, 0 when drawing into an
				// animation buffer that is itself placed at DPos.
				g.DrawImage(BBack,px + RBack.X,py + RBack.Y);
				g.DrawImage(BStop,px + RStop.X,py + RStop.Y);
				g.DrawImage(BNext,px + RNext.X,py + RNext.Y);
			}
		}
		// remove overlay image
		private void DumpImage()
		{
			if (TheImage != null)
			{
				TheImage.Dispose();
				TheImage = null;
			}
		}
		// make empty slide
		private Bitmap MakeEmpty()
		{
			// TheShow.GetSize gives the slide size that fits DSize; the blank is filled with the
			// panel colour so the first transition starts from the background.
			int w = 0;
			int h = 0;
			TheShow.GetSize(DSize,ref w,ref h);
			Bitmap n = new Bitmap(w,h);
			Graphics g = Graphics.FromImage(n);
			Color c = PanelShow.BackColor;
			Brush b = new SolidBrush(c);
			g.FillRectangle(b,0,0,w,h);
			b.Dispose();
			g.Dispose();
			return n;
		}
		// show current slide and repaint
		private PreSlide GetSlide()
		{
			// Top of the run stack; on an empty stack the ArrayList index is -1 and throws, so a
			// slide must have been pushed.
			return (PreSlide)TheShow.List[(int)Stack[Stack.Count - 1]];
		}
		private PreFrame GetFrame(int f)
		{
			return (PreFrame)GetSlide().List[f];
		}
		private void Display()
		{
			// remove old image
			DumpImage();
			// generate new overlay image
			PreSlide s = GetSlide();
			// Rebuilds TheImage from the slide's present state in preview mode and repaints at
			// once.
			TheImage = s.DrawSlide(DSize,SlideMode.MakePreview);
			// present it
			PanelShow.Invalidate();
			PanelShow.Update();
		}
		// interrupt animation
		private void Interrupt()
		{
			// Acts only while TimerAnim runs: stops it, frees the transition's two images if one
			// is in progress, and shows the slide's state through Display.
			if (TimerAnim.Enabled)
			{
				// do stop...
				TimerAnim.Enabled = false;
				// dump the transition framebuffers
				if (TheAnim != null)
				{
					TheAnim.Image1.Dispose();
					TheAnim.Image2.Dispose();
					TheAnim = null;
				}
				// show the new slide state
				Display();
			}
		}
		// navigation
		private void GoBack()
		{
			// Leaving the first slide asks first; on yes the stack empties and DialogResult Cancel
			// closes the dialog. Otherwise the previous slide's enter code runs again and it is
			// redrawn directly, with no transition.
			bool able = false;
			if (Stack.Count == 1)
			{
				// ask if ok to leave show
				string h1 = TableMess.Table["AskHeading"];
				string m1 = TableMess.Table["AskExit"];
				DialogResult d1 = MessageBox.Show(this,m1,h1,
					MessageBoxButtons.YesNo,MessageBoxIcon.Question);
				if (d1 == DialogResult.Yes)
				{
					able = true;
				}
			}
			else
			{
				able = true;
			}
			if (able)
			{
				// do animation interrupt
				Interrupt();
				// clear input if any
				DoInputOff(true);
				// bring up the mouse states off
				DoMouseUp();
				DoMouseOff();
				// do exit code on slide
				GetSlide().DoExit();
				// remove last slide
				Stack.RemoveAt(Stack.Count - 1);
				// get on with it...
				if (Stack.Count == 0)
				{
					// ...starting from title
					DialogResult = DialogResult.Cancel;
				}
				else
				{
					// do enter code on slide
					GetSlide().DoEnter();
					// ...restaring from another slide
					Display();
				}
			}
		}
		/// <summary>
		/// An open input that refuses to close, or a failed validation, stops the move. Otherwise
		/// the slide's exit code and exit program run, and its GoNext text picks the target: BACK
		/// pops, blank or NEXT takes the next index, END finishes with OK, and any other word names
		/// a slide.
		/// </summary>
		private void GoNext()
		{
			// do animation interrupt
			Interrupt();
			// step input - punch through to next...
			if (!DoInputOff(false))
			{
				// ok to go...
				// bring up the mouse states off
				DoMouseUp();
				DoMouseOff();
				// do any input validation...
				if (!DoValidate())
				{
					// do exit code on slide
					GetSlide().DoExit();
					// do map code for new slide
					bool ok = true;
					// If the exit program fails, ok stays true and the same slide re-enters and is
					// redrawn; the same happens when the target's enter program fails.
					if (!External(GetSlide().ExtExit))
					{
						// do action on what to do next,
						// even overriding end of slides...
						string s = Substitute(GetSlide().GoNext.Trim()).Trim();
						if (string.Compare(s,"BACK",true) == 0)
						{
							// do magic word
							Stack.RemoveAt(Stack.Count - 1);
							// get on with it...
							if (Stack.Count == 0)
							{
								// ...starting from title
								DialogResult = DialogResult.Cancel;
							}
							else
							{
								// do enter code on slide
								GetSlide().DoEnter();
								// ...restaring from another slide
								Display();
							}
							ok = false;
						}
						else
						{
							// find index of next slide
							int i = (int)Stack[Stack.Count - 1] + 1;
							if (s.Length > 0 && string.Compare(s,"NEXT",true) != 0)
							{
								if (string.Compare(s,"END",true) == 0)
								{
									i = TheShow.List.Count;
								}
								else
								{
									i = -1;
									for (int k = TheShow.List.Count, j = 0; j < k; j++)
									{
										if (string.Compare(s,((PreSlide)TheShow.List[j]).Name,true) == 0)
										{
											i = j;
											break;
										}
									}
									if (i == -1)
									{
										throw new Exception("Slide \"" + s + "\" not found");
									}
								}
							}
							// test for show end
							if (i == TheShow.List.Count)
							{
								// all done
								DialogResult = DialogResult.OK;
								ok = false;
							}
							else
							{
								// move to new slide
								PreSlide pv1 = (PreSlide)TheShow.List[i];
								// do external enter for the slide
								if (!External(pv1.ExtEnter))
								{
									// do enter map code for new slide
									pv1.DoEnter();
									// add slide to run stack
									Stack.Add(i);
									// enable frame animation
									AnimFrame = -1;
									AnimStep = 0;
									TimerAnim.Enabled = true;
									ok = false;
								}
							}
						}
					}
					// produce next image
					if (ok)
					{
						// do enter map code for old slide
						GetSlide().DoEnter();
						// done...
						Display();
					}
				}
			}
		}
		/// <summary>
		/// Tidies the current slide and closes with Cancel without asking; AskStop puts a yes/no
		/// question in front of it.
		/// </summary>
		private void DoStop()
		{
			// do animation interrupt
			Interrupt();
			// clear input if any
			DoInputOff(true);
			// bring up the mouse states off
			DoMouseUp();
			DoMouseOff();
			// do exit code on slide
			GetSlide().DoExit();
			// done...
			DialogResult = DialogResult.Cancel;
		}
		private void DoRestart()
		{
			// do animation interrupt
			Interrupt();
			// clear input if any
			DoInputOff(true);
			// bring up the mouse states off
			DoMouseUp();
			DoMouseOff();
			// do exit code on slide
			GetSlide().DoExit();
			// restart the show from the first slide
			int n = (int)Stack[0];
			// Restarts from the first slide visited, which need not be slide 0, clearing the
			// history and starting from a blank image with a fresh transition.
			Stack.Clear();
			// clear the old slide
			DumpImage();
			TheImage = MakeEmpty();
			PanelShow.Invalidate();
			PanelShow.Update();
			// get start slide
			PreSlide pv1 = (PreSlide)TheShow.List[n];
			// do enter map code for slide
			pv1.DoEnter();
			// add slide to run stack
			Stack.Add(n);
			// enable frame animation
			AnimFrame = -1;
			AnimStep = 0;
			TimerAnim.Enabled = true;
		}
		// ask user
		private void AskStop()
		{
			// ask if ok
			string h1 = TableMess.Table["AskHeading"];
			string m1 = TableMess.Table["AskStop"];
			DialogResult d1 = MessageBox.Show(this,m1,h1,
				MessageBoxButtons.YesNo,MessageBoxIcon.Question);
			if (d1 == DialogResult.Yes)
			{
				DoStop();
			}
		}
		private void AskRestart()
		{
			// ask if ok
			string h1 = TableMess.Table["AskHeading"];
			string m1 = TableMess.Table["AskRestart"];
			DialogResult d1 = MessageBox.Show(this,m1,h1,
				MessageBoxButtons.YesNo,MessageBoxIcon.Question);
			if (d1 == DialogResult.Yes)
			{
				DoRestart();
			}
		}
		// external drive
		private bool External(string m)
		{
			// Runs an external program written as prog|data after {} expansion; blank text does
			// nothing. In ProxyMode.Sevice the call goes through ExternalLoad.Service with the
			// stored connection settings, and otherwise through ExternalLoad.Invoke with the
			// show's path; both receive DataBank. Returns true only when the call threw, after
			// showing its message.
			bool h = false;
			// append
			m = Substitute(m.Trim()).Trim();
			if (m.Length > 0)
			{
				string prog = string.Empty;
				string data = string.Empty;
				// args
				int j = m.IndexOf('|');
				if (j == -1)
				{
					prog = m;
				}
				else
				{
					prog = m.Substring(0,j).Trim();
					data = m.Substring(j + 1).Trim();
				}
				// run it
				this.Cursor = Cursors.WaitCursor;
				try
				{
					if (proxy_mode == ProxyMode.Sevice)
					{
						// use the service
						ExternalLoad.Service(this,proxy_setup,
							TheURL,TheTimeout,TheGate,TheKey,
							prog,DataBank,data);
					}
					else
					{
						// use the old one
						ExternalLoad.Invoke(TheShow.Path,prog,DataBank,data);
					}
				}
				catch (Exception z)
				{
					MessageBox.Show(z.Message,"Internal Error",
						MessageBoxButtons.OK,MessageBoxIcon.Warning);
					h = true;
				}
				// The wait cursor is restored even after a failure, because the exception is
				// caught above.
				this.Cursor = Cursors.Default;
			}
			return h;
		}
		// mouse clicks...
		private void DoMouseOff()
		{
			// Frame mouse methods return true when the look changed, and only then is the slide
			// rebuilt and repainted. This clears the hover state and cursor, and does nothing when
			// no frame is hovered.
			int h = UserMouseOver;
			if (h != -1)
			{
				PreFrame pv1 = GetFrame(h);
				if (pv1.MouseOff())
				{
					Display();
				}
				UserMouseOver = -1;
				// default cursor
				this.Cursor = Cursors.Default;
			}
		}
		private void DoMouseOn(int f,int mx,int my)
		{
			PreFrame pv1 = GetFrame(f);
			if (pv1.MouseOn(mx,my,PanelShow,DPos,TheImage.Size))
			{
				Display();
			}
			UserMouseOver = f;
			// change cursor
			if (pv1.HotSpot(mx,my,TheImage.Size))
			{
				// The hand cursor shows only over the frame's hot spot, not its whole area.
				this.Cursor = Cursors.Hand;
			}
			else
			{
				this.Cursor = Cursors.Default;
			}
		}
		private void DoMouseUp()
		{
			int h = UserMouseClick;
			if (h != -1)
			{
				PreFrame pv1 = GetFrame(h);
				if (pv1.MouseUp())
				{
					Display();
				}
				UserMouseClick = -1;
			}
		}
		private void DoMouseDown(int f,int mx,int my)
		{
			PreFrame pv1 = GetFrame(f);
			if (pv1.MouseDown(mx,my,PanelShow,DPos,TheImage.Size))
			{
				Display();
			}
			UserMouseClick = f;
		}
		// text inputs...
		// returns true if its still running
		private bool DoInputOff(bool cancel)
		{
			// Returns true when the open input frame declines to close, leaving UserInput set.
			// Otherwise UserInput is cleared, with a redraw unless cancelling; with no open input
			// the result is false.
			bool r = false;
			int n = UserInput;
			if (n != -1)
			{
				PreFrame pv1 = GetFrame(n);
				if (pv1.InputOff(cancel))
				{
					r = true;
				}
				else
				{
					if (!cancel)
					{
						Display();
					}
					UserInput = -1;
				}
			}
			return r;
		}
		// return true if its still running
		private bool DoInputOn(int f,int mx,int my)
		{
			// UserInput is recorded only when the frame's InputOn returns false; a true result is
			// passed back with no frame recorded.
			bool r = false;
			PreFrame pv1 = GetFrame(f);
			// control in scope of slide?
			if (pv1.InputOn(mx,my,PanelShow,DPos,TheImage.Size))
			{
				r = true;
			}
			else
			{
				UserInput = f;
			}
			return r;
		}
		// validation
		// returns true if still running any validations
		private bool DoValidate()
		{
			// Checks frames in order and stops at the first whose Validate returns true; if that
			// frame takes input (mode 2 or 3), input opens on it. Returns true when a frame
			// failed, which halts GoNext.
			bool v = false;
			// check each frame...
			PreSlide pv1 = (PreSlide)TheShow.List[(int)Stack[Stack.Count - 1]];
			for (int i = 0, j = pv1.List.Count; i < j; i++)
			{
				PreFrame pv2 = (PreFrame)pv1.List[i];
				// we found an invalid...
				if (pv2.Validate())
				{
					v = true;
					if (pv2.Mode == 2 || pv2.Mode == 3)
					{
						// inputable frame - call for input...
						// we will handle the actual unwind elsewhere...
						DoInputOn(i,0,0);
					}
					// bail out of checks...
					break;
				}
			}
			return v;
		}
	}
}
