/*
 * A scrolling grid control that draws a sparse table of cells, each holding up to a checkbox,
 * radio button, image and text laid out left to right, with heading rows that stay at the top and
 * the last FootnoteSize rows marked as footnotes. Cell objects live in gcell, whose row 0 and
 * column 0 hold column widths and row heights; public setters create cells on demand and then call
 * NewLayout, which totals the content extent, sizes the scroll bars, repaints at once and
 * refreshes the hover state. Painting renders the heading band and the body into separate bitmaps
 * shifted by the scroll indexes and copies them into a back buffer. Mouse handlers turn client
 * points into 1-based cell indexes through Translate and raise the ledger events, and a handler
 * that calls Reset stops the rest of that mouse sequence through the interrupt flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Library
    {
    //---------------------------------------------------------------------------
    // The Ledger ***************************************************************
    //---------------------------------------------------------------------------
    public class CtrlLedger : Control
        {
        /// <summary>
        /// Builds the control with an empty 0 by 0 grid, default column width 80 and row height 16,
        /// fonts and colors copied from the control's own Font, ForeColor and BackColor, and both
        /// scroll bars added as child controls. Both smooth scrollers report positions through
        /// SubScrollToPoint, so animated scrolling goes through the bars' ValueChanged handlers.
        /// </summary>
        public CtrlLedger()
            {
            this.TabStop = false;

            this.Paint += new PaintEventHandler(Ledger_Paint);
            this.Resize += new EventHandler(Ledger_Resize);
            this.DoubleClick += new EventHandler(Ledger_DoubleClick);
            this.MouseMove += new MouseEventHandler(Ledger_MouseMove);
            this.MouseDown += new MouseEventHandler(Ledger_MouseDown);
            this.MouseLeave += new EventHandler(Ledger_MouseLeave);
            this.MouseWheel += new MouseEventHandler(Ledger_MouseWheel);
            this.EnabledChanged += new EventHandler(Ledger_EnabledChanged);

            // The animation timer ticks every 50 milliseconds and drives both MyScroll and MyWheel
            // until neither has anything left to do (see TimerAnim_Tick).
            this.TimerAnim = new Timer();
            this.TimerAnim.Interval = 50;
            this.TimerAnim.Tick += new EventHandler(TimerAnim_Tick);

            this.ScrollV = new VScrollBar();
            this.ScrollV.ValueChanged += new EventHandler(ScrollV_ValueChanged);
            this.ScrollH = new HScrollBar();
            this.ScrollH.ValueChanged += new EventHandler(ScrollH_ValueChanged);
            this.Controls.Add(this.ScrollV);
            this.Controls.Add(this.ScrollH);

            this.MyWheel = new SmoothWheel();
            this.MyWheel.ScrollToPoint += new CallbackScrollToPoint(this.SubScrollToPoint);
            this.MyScroll = new SmoothScroll();
            this.MyScroll.ScrollToPoint += new CallbackScrollToPoint(this.SubScrollToPoint);

            // -1 means no mouse position is known yet, so the first CellTest always translates.
            this.x_mouse = -1;
            this.y_mouse = -1;

            this.x_hit = 0;
            this.y_hit = 0;
            this.r_hit = Rectangle.Empty;
            this.p_hit = Point.Empty;

            // Tip popup placement and timing: the popup appears t_offset pixels right of and below
            // the cursor, and t_on and t_off are passed to TipPopup.DisplayTimer as they are.
            this.t_popup = new TipPopup();
            this.t_offset = 24;
            this.t_on = 10;
            this.t_off = 200;
            this.t_active = false;

            this.x_track = 0;
            this.y_track = 0;
            this.track = false;

            this.x_event = 0;
            this.y_event = 0;

            // Default width and height given to any column or row that DoGrow, XInsert or YInsert
            // creates, and returned by GetXSize or GetYSize for indexes past the grid.
            this.x_size = 80;
            this.y_size = 16;

            this.flist = new ArrayList();
            this.blist = new ArrayList();

            // DefFont and DefColor copy the control's font and colors into the public fields that
            // later setters read.
            this.DefFont();
            this.DefColor();

            this.x_align = 0;
            this.y_align = 0;

            this.v_s_back = false;
            this.effects = false;

            this.grid_lines = LedgerGridLines.None;
            this.auto_sel = LedgerAutoSelect.None;
            this.sel_x = -1;
            this.sel_y = -1;

            this.scroll_v = true;
            this.scroll_h = true;
            this.hsize = 0;
            this.fsize = 0;

            this.suspended = false;

            this.x_index = 0;
            this.y_index = 0;

            this.xpel = 0;
            this.ypel = new PixelSize(0, 0);

            // EmptyGrid runs NewLayout, which sizes the scroll bars and repaints, so it must stay
            // after the bars, the smooth scrollers and the tip popup are made.
            this.EmptyGrid();

            this.interrupt = false;

            // Glyph sizes are measured once through the visual style renderers on a throwaway 1x1
            // bitmap's Graphics; without visual styles a fixed 12 by 12 box is used. DoCheck and
            // DoRadio copy these sizes into each cell, so they set the layout space of every
            // checkbox and radio.
            if(Application.RenderWithVisualStyles)
                {
                Bitmap tb = new Bitmap(1, 1);
                Graphics tg = Graphics.FromImage(tb);
                this.size_of_check = CheckBoxRenderer.GetGlyphSize(tg,
                                     CheckBoxState.CheckedNormal);
                this.size_of_radio = RadioButtonRenderer.GetGlyphSize(tg,
                                     RadioButtonState.CheckedNormal);
                tg.Dispose();
                tb.Dispose();
                }
            else
                {
                this.size_of_check = new Size(12, 12);
                this.size_of_radio = new Size(12, 12);
                }
	        }

        /// <summary>
        /// Finalizer: disposes the animation timer and then the cached fonts, brushes and cell
        /// bitmaps through Free.
        /// </summary>
        ~CtrlLedger()
            {
            this.TimerAnim.Dispose();
            this.Free();
	        }

        //*******************************************************************
        // public properties
        //*******************************************************************

        public bool TipActive
            {
            get
                {
                return this.t_active;
                }
            // Changing the setting first hides any popup that is showing while tips are active;
            // ResolveTip only shows a popup while t_active is set.
            set
                {
                if(this.t_active == true)
                    {
                    this.t_popup.DisplayOff();
                    }

                this.t_active = value;
                }
            }

        public bool HotTracking
            {
            get
                {
                return this.track;
                }
            // With tracking on, the hovered body cell's text is drawn twice, one pixel apart, so
            // it looks bolder; the redraw shows the change at once.
            set
                {
                this.track = value;
                this.DisplayDraw();
                }
            }

        /// <summary>
        /// Combines the four public font flags into the style that DoText, MeasureText and
        /// SizeToFit use. It reads the fields at call time, so the flags must be set before Set is
        /// called for the style to reach that cell.
        /// </summary>
        public FontStyle FontStyle
            {
            get
                {
                FontStyle fstyle = FontStyle.Regular;
                if(this.FontBold == true)
                    {
                    fstyle |= FontStyle.Bold;
                    }
                if(this.FontUnder == true)
                    {
                    fstyle |= FontStyle.Underline;
                    }
                if(this.FontItalic == true)
                    {
                    fstyle |= FontStyle.Italic;
                    }
                if(this.FontStrike == true)
                    {
                    fstyle |= FontStyle.Strikeout;
                    }
                return fstyle;
                }
           }

        /// <summary>
        /// Horizontal alignment copied into each cell when its content is set: 0 left, 1 centre, 2
        /// right, as CellItem.DPos applies it. Changing it affects only cells set afterwards and
        /// does not redraw; any other value throws.
        /// </summary>
        public int CellAlignX
            {
            get
                {
                return this.x_align;
                }
            set
                {
                switch(value)
                    {
                    case 0:
                    case 1:
                    case 2:
                        this.x_align = value;
                        break;
                    default:
                        throw new Exception("Library.CtrlLedger - " +
                            "Invalid alignment");
                    }
                }
            }

        /// <summary>
        /// Vertical counterpart: 0 top, 1 middle, 2 bottom; like CellAlignX it only reaches cells
        /// set later.
        /// </summary>
        public int CellAlignY
            {
            get
                {
                return this.y_align;
                }
            set
                {
                switch(value)
                    {
                    case 0:
                    case 1:
                    case 2:
                        this.y_align = value;
                        break;
                    default:
                        throw new Exception("Library.CtrlLedger - " +
                            "Invalid alignment");
                    }
                }
            }

        /// <summary>
        /// When visual styles are on, the backgrounds are painted with the tab body style instead
        /// of BackColor (see Ledger_Paint).
        /// </summary>
        public bool UseVisualStyleBackColor
            {
            get
                {
                return this.v_s_back;
                }
            set
                {
                this.v_s_back = value;
                this.DisplayDraw();
                }
            }

        /// <summary>
        /// Effects adds a vertical gradient, from half-transparent white to a faint black, over
        /// every body row that is not a footnote.
        /// </summary>
        public bool Effects
            {
            get
                {
                return this.effects;
                }
            set
                {
                this.effects = value;
                this.DisplayDraw();
                }
            }

        /// <summary>
        /// GridLines.Y draws horizontal lines at the top of body rows and GridLines.X vertical
        /// lines at the left edge of columns, both in ForeColor at alpha 64.
        /// </summary>
        public LedgerGridLines GridLines
            {
            get
                {
                return this.grid_lines;
                }
            set
                {
                this.grid_lines = value;
                this.DisplayDraw();
                }
            }

        /// <summary>
        /// AutoSelect decides whether a mouse down moves the column selection, the row selection or
        /// both (see Ledger_MouseDown); setting it changes nothing on screen.
        /// </summary>
        public LedgerAutoSelect AutoSelect
            {
            get
                {
                return this.auto_sel;
                }
            set
                {
                this.auto_sel = value;
		        }
            }

        /// <summary>
        /// The selected column as a 0-based index, so grid column x is x - 1; -1 means none.
        /// Out-of-range values and columns of zero width become -1, and SelectChange fires and the
        /// grid redraws only when the stored value actually changes. Example: on a 5-column grid, 4
        /// selects column 5 and 5 clears the selection.
        /// </summary>
        public int SelectedX
            {
            get
                {
                return this.sel_x;
                }
            set
                {
                int sel_test = value;
                if(sel_test < 0 || sel_test > (this.gsize.Width - 1))
                    {
                    sel_test = -1;
                    }
                else if(((int)this.gcell[sel_test + 1, 0]) == 0)
                    {
                    sel_test = -1;
                    }

                if(this.sel_x != sel_test)
                    {
                    this.sel_x = sel_test;
                    this.DisplayDraw();

                    if(this.SelectChange != null)
		                {
                        this.SelectChange();
		                }
		            }
		        }
            }

        /// <summary>
        /// The selected body row, 0-based from the first row after the headings: grid row y is y -
        /// 1 - HeadingSize. Footnote rows and zero-height rows cannot be selected. Example: with
        /// HeadingSize 2 and FootnoteSize 1 on a 10-row grid, valid values are 0 to 6, which are
        /// grid rows 3 to 9.
        /// </summary>
        public int SelectedY
            {
            get
                {
                return this.sel_y;
                }
            set
                {
                int sel_test = value;
                if(sel_test<0 || sel_test>(this.gsize.Height-1-hsize-fsize))
                    {
                    sel_test = -1;
                    }
                else if(((int)this.gcell[0, sel_test + 1 + hsize]) == 0)
                    {
                    sel_test = -1;
                    }

                if(this.sel_y != sel_test)
                    {
                    this.sel_y = sel_test;
                    this.DisplayDraw();

                    if(this.SelectChange != null)
		                {
                        this.SelectChange();
		                }
		            }
		        }
            }

        /// <summary>
        /// Turning a bar off hides it and pins its range to zero, but its strip stays out of the
        /// drawing area, because layout and painting always subtract the system scroll bar sizes.
        /// </summary>
        public bool CanScrollV
            {
            get
                {
                return this.scroll_v;
                }
            set
                {
                this.scroll_v = value;
                this.ScrollResize();
		        }
            }

        /// <summary>
        /// Horizontal counterpart of CanScrollV.
        /// </summary>
        public bool CanScrollH
            {
            get
                {
                return this.scroll_h;
                }
            set
                {
                this.scroll_h = value;
                this.ScrollResize();
		        }
            }

        /// <summary>
        /// Marks the first rows as headings, which stay at the top while the body scrolls. Because
        /// the body row numbering shifts, the selected row is cleared and the vertical scroll goes
        /// back to 0 before the relayout; SelectChange fires afterwards only if a row had been
        /// selected. Negative sizes throw.
        /// </summary>
        public int HeadingSize
            {
            get
                {
                return this.hsize;
                }
            set
                {
                if(value < 0)
                    {
                    throw new Exception("Library.CtrlLedger - Invalid size");
                    }

                this.hsize = value;

                bool LastExists = false;
                if(this.sel_y != -1)
                    {
                    this.sel_y = -1;
                    LastExists = true;
                    }

                this.y_index = 0;

                this.NewLayout();

                if((LastExists == true) && (this.SelectChange != null))
	                {
                    this.SelectChange();
		            }
		        }
            }

        /// <summary>
        /// Marks the last rows as footnotes, which cannot be selected and have a ForeColor rule
        /// above them. It clears the row selection like HeadingSize but only redraws: PixelTotal
        /// does not depend on fsize, so no relayout is needed.
        /// </summary>
        public int FootnoteSize
            {
            get
                {
                return this.fsize;
                }
            set
                {
                if(value < 0)
                    {
                    throw new Exception("Library.CtrlLedger - Invalid size");
                    }

                this.fsize = value;

                bool LastExists = false;
                if(this.sel_y != -1)
                    {
                    this.sel_y = -1;
                    LastExists = true;
                    }

                this.DisplayDraw();

                if((LastExists == true) && (this.SelectChange != null))
	                {
                    this.SelectChange();
		            }
		        }
            }

        /// <summary>
        /// True between Suspend and Resume; while set, layout totals, scroll bar sizing, drawing
        /// and hover updates are all skipped.
        /// </summary>
        public bool IsSuspended
            {
            get
                {
                return this.suspended;
                }
            }

        /// <summary>
        /// Number of columns; valid cell x indexes run from 1 to this value.
        /// </summary>
        public int GridWidth
            {
            get
                {
                return this.gsize.Width;
                }
            }

        /// <summary>
        /// Number of rows, headings and footnotes included; valid cell y indexes run from 1 to this
        /// value.
        /// </summary>
        public int GridHeight
            {
            get
                {
                return this.gsize.Height;
                }
            }

        /// <summary>
        /// Glyph size measured in the constructor; DSize and BRect use it for every checkbox.
        /// </summary>
        public Size SizeOfCheck
            {
            get
                {
                return this.size_of_check;
		        }
            }

        /// <summary>
        /// Glyph size measured in the constructor; DSize and RRect use it for every radio button.
        /// </summary>
        public Size SizeOfRadio
            {
            get
                {
                return this.size_of_radio;
		        }
            }

        //*******************************************************************
        // public methods
        //*******************************************************************

        public void Free()
            {
            // Disposes the cached fonts and brushes and every cell bitmap but leaves the lists and
            // the grid in place; Reset clears and rebuilds them right after calling it.
            int i;
            int j;

            for(i = 0; i < this.flist.Count; i++)
                {
                ((MyFont)this.flist[i]).Free();
                }

            for(i = 0; i < this.blist.Count; i++)
                {
                ((MyBrush)this.blist[i]).Free();
                }

            for(j = 1; j <= this.gsize.Height; j++)
                {
                for(i = 1; i <= this.gsize.Width; i++)
                    {
                    if(this.gcell[i, j] is CellItem)
                        {
                        ((CellItem)this.gcell[i, j]).Free();
                        }
                    }
                }
            }

        /// <summary>
        /// Returns the control to its constructed state: hover, tip and tracking off, fonts, colors
        /// and alignment re-read from the control, selection, scroll position and heading and
        /// footnote sizes cleared, resources freed and the grid emptied. Listeners hear of each
        /// change that really happened through CellOver with (0,0), SelectChange and Scrolled.
        /// </summary>
        public void Reset()
            {
            this.Cursor = null;

            this.x_mouse = -1;
            this.y_mouse = -1;

            this.x_hit = 0;
            this.y_hit = 0;
            this.r_hit = Rectangle.Empty;
            this.p_hit = Point.Empty;

            this.t_popup.DisplayOff();
            this.t_active = false;

            this.x_track = 0;
            this.y_track = 0;
            this.track = false;

            bool EventExists = false;
            if (this.x_event != 0 || this.y_event != 0)
                {
                EventExists = true;
                }
            this.x_event = 0;
            this.y_event = 0;
            if (EventExists == true && this.CellOver != null)
                {
                // x_event and y_event were zeroed just above, so this reports (0,0): no cell is
                // under the pointer any more.
                this.CellOver(this.x_event, this.y_event);
                }

            // Resources are disposed while the old list entries and cells can still be reached,
            // before the lists are cleared and the grid replaced.
            this.Free();

            this.flist.Clear();
            this.blist.Clear();

            this.DefFont();
            this.DefColor();

            this.x_align = 0;
            this.y_align = 0;

            this.effects = false;
            this.grid_lines = LedgerGridLines.None;
            this.auto_sel = LedgerAutoSelect.None;

            bool SelExists = false;
            if(this.sel_x != -1)
                {
                this.sel_x = -1;
                SelExists = true;
		        }
            if(this.sel_y != -1)
                {
                this.sel_y = -1;
                SelExists = true;
		        }

            if(SelExists == true && this.SelectChange != null)
	            {
                this.SelectChange();
		        }

            // Both bars are allowed again and headings and footnotes removed; the relayout comes
            // with EmptyGrid below.
            this.scroll_v = true;
            this.scroll_h = true;
            this.hsize = 0;
            this.fsize = 0;

            bool ComExists = false;
            // Scrolled fires only if the view was not already at the origin.
            if (this.x_index != 0 || this.y_index != 0)
                {
                ComExists = true;
                }
            this.x_index = 0;
            this.y_index = 0;
            if (ComExists == true && this.Scrolled != null)
                {
                this.Scrolled();
                }

            // EmptyGrid replaces gcell and runs NewLayout, which also refits the scroll bars to
            // the empty grid.
            this.EmptyGrid();

            // Set last so that a CellOver, CellClick or other handler that called Reset makes the
            // mouse handlers and BringIntoView skip their remaining steps, which would otherwise
            // index the emptied grid.
            this.interrupt = true;
            }

        // The grid grows to the index
        public void GrowTo(int x, int y)
            {
            // Only grows: values below the current size leave the grid as is, and layout runs only
            // when DoGrow actually enlarged it. New columns and rows get the default width and
            // height.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(this.DoGrow(x, y) == true)
                {
                this.NewLayout();
		        }
            }

        // The cell's state is enable/disable (gray)
        public void SetEnable(int x, int y, bool enable)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // DoCell creates the cell, growing the grid if needed, so setting a state on an empty
            // position makes it a real cell. A disabled cell is drawn at half alpha and is passed
            // over by Translate, so it takes no clicks or hover.
            CellItem c = this.DoCell(x, y);

            c.enable = enable;
            this.DisplayDraw();
            }

        // The cell's state is enable/disable (gray)
        public bool GetEnable(int x, int y)
            {
            // Getters never grow the grid: positions outside it or without a cell report the
            // default, here enabled.
            bool bret = true;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                bret = c.enable;
                }

            return bret;
            }

        // The cell grows to some x y size
        public void SetSpan(int x, int y, Size span)
            {
            this.SetSpan(x, y, span.Width, span.Height);
            }

        // The cell grows to some x y size
        public void SetSpan(int x, int y, int width, int height)
            {
            // A span makes the cell's background, lines, content and hit area cover width columns
            // and height rows starting at (x,y); the covered cells are not removed and are still
            // drawn. Spans reaching past the grid edge are cut there by SpanSize.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }
            if(width < 1 ||
               height < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid cell span");
                }

            CellItem c = this.DoCell(x, y);

            c.x_span = width;
            c.y_span = height;
            this.NewLayout();
            }

        // The cell spans some x y size
        public Size GetSpan(int x, int y)
            {
            // Cells that do not exist report a span of 1 by 1.
            Size bret = new Size(1, 1);

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                bret.Width = c.x_span;
                bret.Height = c.y_span;
                }

            return bret;
            }

        // The cell tag is anything
        public void SetTag(int x, int y, object tag)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // The tag is stored without a redraw or relayout; it is only for the caller.
            CellItem c = this.DoCell(x, y);

            c.tag = tag;
            }

        // The cell tag is anything
        public object GetTag(int x, int y)
            {
            object bret = null;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                bret = c.tag;
                }

            return bret;
            }

        // The cell text is a simple string - see Set and Get
        public void SetText(int x, int y, string text)
            {
            this.Set(x, y, text);
            }

        // The cell text is a simple string - see Set and Get
        public string GetText(int x, int y)
            {
            return this.Get(x, y);
            }

        // The cell text is set to a simple string
        public void Set(int x, int y, string text)
            {
            // DoText applies the current font, text color, background and alignment settings to
            // the cell, measures the text and relays the grid out, so each Set costs a full
            // NewLayout and a synchronous repaint unless the control is suspended.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            CellItem c = this.DoText(x, y, text);

            c.tstring = text;
            }

        // The cell text is returned as a simple string
        public string Get(int x, int y)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Missing cells read as an empty string rather than throwing.
            string bstring = string.Empty;
            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                bstring = c.tstring;
                }

            return bstring;
            }

        // The cell text is a simple string.
        public string this[int x, int y]
            {
            get
                {
                return this.Get(x, y);
                }
            // Same as Set, so an assignment also re-applies the current font and color settings to
            // the cell.
            set
                {
                this.Set(x, y, value);
                }
            }

        // The cell tip is a simple string
        public void SetTip(int x, int y, string hint)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // The tip is shown by ResolveTip in the cell's own font while TipActive is on; an
            // empty string means no tip.
            CellItem c = this.DoCell(x, y);

            c.hstring = hint;
            }

        // The cell tip is returned as a simple string
        public string GetTip(int x, int y)
            {
            string bhint = string.Empty;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                bhint = c.hstring;
                }

            return bhint;
            }

        // The bitmap is owned by the control after SetImage
        public void SetImage(int x, int y, Bitmap image)
            {
            // Scale 1 shows the bitmap at its pixel size.
            this.SetImage(x, y, image, 1);
            }

        // The bitmap is owned by the control after SetImage
        public void SetImage(int x, int y, Bitmap image, float scale)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // DoImage disposes a bitmap the cell held before unless it is the same object, so a
            // bitmap that was replaced must not be used again, and one passed in must not be
            // disposed by the caller. Passing null removes the image.
            this.DoImage(x, y, image, scale);
            }

        // * The returned bitmap is handled by the control
        public Bitmap GetImage(int x, int y)
            {
            // The bitmap returned still belongs to the cell; it is disposed when the cell's image
            // is replaced or the control is freed.
            Bitmap ret = null;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.ibitmap;
                }

            return ret;
            }

        // The cell is a link or not
        public void SetLink(int x, int y, bool is_link)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Link cells draw their text underlined in blue, or purple once marked visited, show
            // the hand cursor over their image or text, and raise LinkClick on a left click there.
            CellItem c = this.DoCell(x, y);

            c.is_link = is_link;
            this.DisplayDraw();
            }

        // The cell is a link or not
        public bool GetLink(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.is_link;
                }

            return ret;
            }

        // The cell text is a link
        public void SetAsLink(int x, int y, string text)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Sets the text with the current settings, as Set does, and marks it a link in one
            // step.
            CellItem c = this.DoText(x, y, text);

            c.is_link = true;
            this.DisplayDraw();
            }

        // The cell image is a link, scale like SetImage
        public void SetAsLink(int x, int y, Bitmap image, float scale)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Sets the image with the same ownership rules as SetImage and marks it a link.
            CellItem c = this.DoImage(x, y, image, scale);

            c.is_link = true;
            this.DisplayDraw();
            }

        // The cell has been visited or not
        public void SetVisited(int x, int y, bool is_visited)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Visited only changes the link color; it shows nothing on cells that are not links.
            CellItem c = this.DoCell(x, y);

            c.is_visited = is_visited;
            this.DisplayDraw();
            }

        // The cell has been visited or not
        public bool GetVisited(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.is_visited;
                }

            return ret;
            }

        // The cell has a checkbox or not
        public void HasCheck(int x, int y, bool has)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Adding a checkbox starts it unchecked and removing one clears its state; calling
            // with the value it already has keeps the state. Either way DoCommon re-applies the
            // current background and alignment settings to the cell.
            this.DoCheck(x, y, has);
            }

        // The cell has a checkbox or not
        public bool CanCheck(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.has_check;
                }

            return ret;
            }

        // The checkbox is checked or not
        public void SetCheck(int x, int y, bool check)
            {
            // A program change goes through the same QueryCheck veto and CheckChange notice as a
            // click. Setting the value it already has does nothing, and a cell without a checkbox
            // throws rather than getting one.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool ret = false;

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_check == true)
                    {
                    ret = true;

                    if(c.bstate != check)
                        {
                        bool test = true;
                        if(this.QueryCheck != null)
                            {
                            test = this.QueryCheck(x, y, check);
                            }
                        if(test == true)
                            {
                            c.bstate = check;
                            this.DisplayDraw();

                            if(this.CheckChange != null)
		                        {
                                this.CheckChange(x, y);
		                        }
		                    }
		                }
		            }
                }

            if(ret == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Checkbox not found at cell " + x.ToString() +
                    "," + y.ToString());
                }
            }

        // The checkbox is checked or not
        public bool GetCheck(int x, int y)
            {
            // Unlike most getters, this one throws for a cell that has no checkbox instead of
            // returning a default.
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool found = false;
            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_check == true)
                    {
                    found = true;
                    ret = c.bstate;
                    }
                }

            if(found == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Checkbox not found at cell " + x.ToString() +
                    "," + y.ToString());
                }

            return ret;
            }

        // The cell has a radio button or not
        public void HasRadio(int x, int y, bool has)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Switching a radio on or off resets it to unselected and clears its group, so
            // SetRadioGroup must come after HasRadio.
            this.DoRadio(x, y, has);
            }

        // The cell has a radio button or not
        public bool CanRadio(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.has_radio;
                }

            return ret;
            }

        // The radio button is selected or not
        public void SetRadio(int x, int y, bool select)
            {
            // Selecting first asks QueryRadio for this cell, then TryExclusive clears every other
            // selected radio in the same group. If a listener vetoes clearing any of them, this
            // radio stays unselected, while the others already cleared stay cleared. Clearing a
            // radio only asks QueryRadio and leaves the rest of the group alone.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool ret = false;

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_radio == true)
                    {
                    ret = true;

                    if(c.rstate != select)
                        {
                        bool test = true;
                        if(this.QueryRadio != null)
                            {
                            test = this.QueryRadio(x, y, select);
                            }
                        if(test == true)
                            {
                            bool doit = true;
                            if(select == true)
                                {
                                doit = this.TryExclusive(c.rgroup);
                                }

                            if(doit == true)
                                {
                                c.rstate = select;
                                this.DisplayDraw();

                                if(this.RadioChange != null)
		                            {
                                    this.RadioChange(x, y);
		                            }
		                        }
		                    }
		                }
		            }
                }

            if(ret == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Radio Button not found at cell " + x.ToString() +
                    "," + y.ToString());
                }
            }

        // The radio button is selected or not
        public bool GetRadio(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool found = false;
            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_radio == true)
                    {
                    found = true;
                    ret = c.rstate;
                    }
                }

            if(found == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Radio Button not found at cell " + x.ToString() +
                    "," + y.ToString());
                }

            return ret;
            }

        // The radio button group
        public void SetRadioGroup(int x, int y, string group)
            {
            // Group names are compared ignoring case by TryExclusive; radios left in the empty
            // group form one group together.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool ret = false;

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_radio == true)
                    {
                    ret = true;

                    c.rgroup = group;
		            }
                }

            if(ret == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Radio Button not found at cell " + x.ToString() +
                    "," + y.ToString());
                }
            }

        // The radio button group
        public string GetRadioGroup(int x, int y)
            {
            string ret = string.Empty;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            bool found = false;
            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];

                if(c.has_radio == true)
                    {
                    found = true;
                    ret = c.rgroup;
                    }
                }

            if(found == false)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Radio Button not found at cell " + x.ToString() +
                    "," + y.ToString());
                }

            return ret;
            }

        // The cell divider lines - none top left bottom right fill
        public void SetLines(int x, int y, LedgerCellLines cell_lines)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // Lines are drawn in ForeColor along the edges of the cell's spanned area, in the
            // content pass after the backgrounds.
            CellItem c = this.DoCell(x, y);

            c.cell_lines = cell_lines;
            this.DisplayDraw();
            }

        // The cell divider lines - none top left bottom right fill
        public LedgerCellLines GetLines(int x, int y)
            {
            LedgerCellLines ret = LedgerCellLines.None;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.cell_lines;
                }

            return ret;
            }

        // The cell is highlight or not
        public void SetHighlight(int x, int y, bool is_highlight)
            {
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            // The highlight color is taken from ColorOfHighlight now, so later changes to that
            // field reach only cells highlighted afterwards. A selected cell is drawn without its
            // highlight.
            CellItem c = this.DoCell(x, y);

            c.is_highlight = is_highlight;
            if(is_highlight == true)
                {
                c.c_o_h = this.ColorOfHighlight;
                }
            else
                {
                c.c_o_h = Color.Empty;
                }
            this.DisplayDraw();
            }

        // The cell is highlight or not
        public bool GetHighlight(int x, int y)
            {
            bool ret = false;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.is_highlight;
                }

            return ret;
            }

        // Whole at once backgrounds
        public void Repaint()
            {
            // Covers the whole grid; on a 0 by 0 grid the loops do nothing.
            this.Repaint(1, 1, this.gsize.Width, this.gsize.Height);
            }

        // Range at once backgrounds
        public void Repaint(int x, int y, int width, int height)
            {
            // Points existing cells in the range at brushes for the current ColorOfBack and
            // ColorOfText, for example after those fields were changed. No cells are created,
            // fonts are untouched and nothing is redrawn here: the new colors show at the next
            // paint. Ranges reaching past the grid are cut at its edge.
            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger.Repaint - " +
                    "Invalid index");
                }
            if(width < 0 ||
               height < 0)
                {
                throw new Exception("Library.CtrlLedger.Repaint - " +
                    "Invalid size");
                }

            if(x <= this.gsize.Width)
                {
                if(y > this.gsize.Height)
                    {
                    return;
                    }

                // A color equal to the control's BackColor or ForeColor gives index -1, so those
                // cells keep following the control's colors.
                int nbrush = this.FindBrush(this.ColorOfBack, this.BackColor);
                int tbrush = this.FindBrush(this.ColorOfText, this.ForeColor);

                int j;
                int i;

                // Example: x 2 and width 3 on a 3-column grid visit columns 2 and 3 only.
                for(j = y; j < y + height && j <= this.gsize.Height; j++)
                    {
                    for(i = x; i < x + width && i <= this.gsize.Width; i++)
                        {
                        if(this.gcell[i, j] is CellItem)
                            {
                            CellItem c;
                            c = (CellItem)this.gcell[i, j];
                            c.bnum_back = nbrush;
                            c.bnum_text = tbrush;
                            }
                        }
                    }
                }
            }

        // Measure a string - a trailing space is measured as a dot
        public Size MeasureText(string text)
            {
            // Measures with a temporary font built from the current font fields, the settings
            // DoText would give a cell, and disposes it afterwards.
            MyFont mf = new MyFont(this.FontName, this.FontSize, this.FontStyle);
            Size ret = this.Measure(text, mf.f);
            mf.Free();
            return ret;
            }

        // Shorten a string with ... to fit the width
        public string SizeToFit(string text, int width)
            {
            // Drops one character at a time from the end and appends "..." until the result is
            // narrower than width, strictly. Example: if "Balance" is too wide, "Balanc..." is
            // tried next, then "Balan...". Text that fits is returned unchanged, empty text stays
            // empty, and text that never fits ends as "..." even when that is still too wide.
            string sized = text;

            MyFont mf = new MyFont(this.FontName, this.FontSize, this.FontStyle);

            while(text.Length > 0)
                {
                if(this.Measure(sized, mf.f).Width < width)
                    {
                    break;
                    }

                text = text.Substring(0, text.Length - 1);

                sized = text + "...";
                }

            mf.Free();

            return sized;
            }

        // The cell display pixel size
        public Size CalcDisplaySize(int x, int y)
            {
            // Returns the natural size of the cell's content with padding (CellItem.DSize), not
            // the column width; missing cells give 0 by 0.
            Size ret = Size.Empty;

            if(x < 1 ||
               y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x <= this.gsize.Width &&
               y <= this.gsize.Height &&
               this.gcell[x, y] is CellItem)
                {
                CellItem c;
                c = (CellItem)this.gcell[x, y];
                ret = c.DSize;
                }

            return ret;
            }

        // The column's width
        public int GetXSize(int x)
            {
            // x 0 returns the sum of all column widths; an index past the grid returns the default
            // width a new column would get.
            int ret = 0;

            if(x == 0)
                {
                int lx = this.gsize.Width;
                for(int i = 1; i <= lx; i++)
                    {
                    ret += (int)this.gcell[i, 0];
                    }
                }
            else
                {
                if(x < 1)
                    {
                    throw new Exception("Library.CtrlLedger - Invalid index");
                    }

                if(x > this.gsize.Width)
                    {
                    ret = this.x_size;
                    }
                else
                    {
                    ret = (int)this.gcell[x, 0];
                    }
                }

            return ret;
            }

        // The row's height
        public int GetYSize(int y)
            {
            // Row counterpart of GetXSize: y 0 sums all row heights, an index past the grid
            // returns the default height.
            int ret = 0;

            if(y == 0)
                {
                int ly = this.gsize.Height;
                for(int j = 1; j <= ly; j++)
                    {
                    ret += (int)this.gcell[0, j];
                    }
                }
            else
                {
                if(y < 1)
                    {
                    throw new Exception("Library.CtrlLedger - Invalid index");
                    }

                if(y > this.gsize.Height)
                    {
                    ret = this.y_size;
                    }
                else
                    {
                    ret = (int)this.gcell[0, y];
                    }
                }

            return ret;
            }

        // The grid column's width in pixels
        public void XSize(int x, int pixel)
            {
            // Grows the grid to include column x if needed before storing the width, then relays
            // out. A width of 0 hides the column: layout and drawing step over it and SelectedX
            // refuses it.
            if(x < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            this.DoGrow(x, 0);
            this.gcell[x, 0] = pixel;
            this.NewLayout();
            }

        // The grid row's height in pixels
        public void YSize(int y, int pixel)
            {
            // Row counterpart of XSize; a height of 0 hides the row.
            if(y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            this.DoGrow(0, y);
            this.gcell[0, y] = pixel;
            this.NewLayout();
            }

        // The grid column's width sized from cells.
        public int XAuto(int x)
            {
            // Returns the widest content among the column's single-span cells, measured by DSize,
            // without applying it; passing the result to XSize fits the column. Spanning cells are
            // left out. Columns past the grid or without cells give 0.
            if(x < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            int ret = 0;

            if(x <= this.gsize.Width)
                {
                int j;
                for(j = 1; j <= this.gsize.Height; j++)
                    {
                    if(this.gcell[x, j] is CellItem)
                        {
                        CellItem c;
                        c = (CellItem)this.gcell[x, j];
                        if(c.x_span == 1)
                            {
                            ret = Math.Max(ret, c.DSize.Width);
                            }
                        }
                    }
                }

            return ret;
            }

        // The grid row's height sized from cells.
        public int YAuto(int y)
            {
            // Row counterpart of XAuto: the tallest single-span content of the row, not applied.
            if(y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            int ret = 0;

            if(y <= this.gsize.Height)
                {
                int i;
                for(i = 1; i <= this.gsize.Width; i++)
                    {
                    if(this.gcell[i, y] is CellItem)
                        {
                        CellItem c;
                        c = (CellItem)this.gcell[i, y];
                        if(c.y_span == 1)
                            {
                            ret = Math.Max(ret, c.DSize.Height);
                            }
                        }
                    }
                }

            return ret;
            }

        // Suspends recalculating and drawing the grid.
        public void Suspend()
            {
            // Meant to bracket batches of setters, each of which would otherwise relayout and
            // repaint synchronously. ResolveMouse is also skipped, so hover and tips are not
            // updated until Resume.
            this.suspended = true;
            }

        // Resumes grid layout and redraws.
        public void Resume()
            {
            // NewLayout runs even if nothing changed, so the scroll bars, drawing and hover state
            // catch up with every change made while suspended.
            this.suspended = false;

            // Redo the grid.
            this.NewLayout();
            }

        // Use these to move the grids cells.  Indexes are not preserved.

        // Insert a column before the index on the grid
        public void XInsert(int x)
            {
            // Builds a grid one column wider and copies each column at or after x one place to the
            // right, so column x is new and empty with the default width. An index past the last
            // column does nothing; appending is done with GrowTo or XSize.
            if(x < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x > this.gsize.Width)
                {
                return;
                }

            int rx;
            int i;
            int j;

            Size newsize = new Size(this.gsize.Width + 1, this.gsize.Height);
            object[,] cell = new object[newsize.Width + 1, newsize.Height + 1];

            for(j = 0; j <= this.gsize.Height; j++)
                {
                for(i = 0; i <= this.gsize.Width; i++)
                    {
                    if(i < x)
                        {
                        rx = i;
                        }
                    else
                        {
                        rx = i + 1;
                        }
                    cell[rx, j] = this.gcell[i, j];
                    }
                }

            // The copy left column x's width slot null, and the (int) casts elsewhere need a
            // number there, so it gets the default width.
            cell[x, 0] = this.x_size;

            this.gsize = newsize;
            this.gcell = cell;

            bool SelExists = false;
            if(this.sel_x >= x)
                {
                this.sel_x++;
                SelExists = true;
                }

            // Listeners are told of the moved selection only after the relayout.
            this.NewLayout();

            if((SelExists == true) && (this.SelectChange != null))
		        {
                this.SelectChange();
		        }
            }

        // Delete a column at the index on the grid
        public void XDelete(int x)
            {
            // Copies every column but x into a grid one column narrower; the removed column's
            // cells go with it. Indexes past the grid are ignored.
            if(x < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(x > this.gsize.Width)
                {
                return;
		        }

            int rx;
            int i;
            int j;

            // Example: deleting column 2 of 4 copies old columns 0, 1, 3 and 4 into new 0 to 3;
            // column 0 carries the row heights along.
            Size newsize = new Size(this.gsize.Width - 1, this.gsize.Height);
            object[,] cell = new object[newsize.Width + 1, newsize.Height + 1];

            for(j = 0; j <= newsize.Height; j++)
                {
                for(i = 0; i <= newsize.Width; i++)
                    {
                    if(i < x)
                        {
                        rx = i;
                        }
                    else
                        {
                        rx = i + 1;
                        }
                    cell[i, j] = this.gcell[rx, j];
                    }
                }

            this.gsize = newsize;
            this.gcell = cell;

            bool SelExists = false;
            if(this.sel_x == x)
                {
                this.sel_x = -1;
                SelExists = true;
                }
            else if(this.sel_x > x)
                {
                this.sel_x--;
                SelExists = true;
                }

            this.NewLayout();

            if((SelExists == true) && (this.SelectChange != null))
		        {
                this.SelectChange();
		        }
            }

        // Insert a row before the index on the grid
        public void YInsert(int y)
            {
            // Inserts an empty row of default height before row y. A row inserted among the
            // headings (y not past HeadingSize) becomes a heading too, since hsize grows by one;
            // otherwise a selected body row at or below it moves down one.
            if(y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(y > this.gsize.Height)
                {
                return;
                }

            int ry;
            int i;
            int j;

            Size newsize = new Size(this.gsize.Width, this.gsize.Height + 1);
            object[,] cell = new object[newsize.Width + 1, newsize.Height + 1];

            for(j = 0; j <= this.gsize.Height; j++)
                {
                if(j < y)
                    {
                    ry = j;
                    }
                else
                    {
                    ry = j + 1;
                    }
                for(i = 0; i <= this.gsize.Width; i++)
                    {
                    cell[i, ry] = this.gcell[i, j];
                    }
                }

            // The copy left row y's height slot null, so it gets the default height here.
            cell[0, y] = this.y_size;

            this.gsize = newsize;
            this.gcell = cell;

            bool SelExists = false;
            if(y > this.hsize)
                {
                // ry is the new row's 0-based body index. Example: with HeadingSize 2, inserting
                // at y 5 gives 2, and a selection of 2 or more shifts down to stay on its row.
                ry = y - hsize - 1;
                if(ry <= this.sel_y)
                    {
                    this.sel_y++;
                    SelExists = true;
                    }
                }
            else
                {
                hsize++;
                }

            this.NewLayout();

            if((SelExists == true) && (this.SelectChange != null))
		        {
                this.SelectChange();
		        }
            }

        // Delete a row at the index on the grid
        public void YDelete(int y)
            {
            // Removes row y. Deleting a heading row shrinks HeadingSize; deleting the selected
            // body row clears the selection, and deleting a row above it moves the selection up
            // one. FootnoteSize is not changed, so the footnote band stays the last fsize rows.
            if(y < 1)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            if(y > this.gsize.Height)
                {
                return;
		        }

            int ry;
            int i;
            int j;

            Size newsize
                = new Size(this.gsize.Width, this.gsize.Height - 1);
            object[,] cell = new object[newsize.Width + 1, newsize.Height + 1];

            for(j = 0; j <= newsize.Height; j++)
                {
                if(j < y)
                    {
                    ry = j;
                    }
                else
                    {
                    ry = j + 1;
                    }
                for(i = 0; i <= newsize.Width; i++)
                    {
                    cell[i, j] = this.gcell[i, ry];
                    }
                }

            this.gsize = newsize;
            this.gcell = cell;

            bool SelExists = false;
            if(y > this.hsize)
                {
                ry = y - this.hsize - 1;
                if(ry == this.sel_y)
                    {
                    this.sel_y = -1;
                    SelExists = true;
                    }
                else if(ry < this.sel_y)
                    {
                    this.sel_y--;
                    SelExists = true;
                    }
                }
            else
                {
                this.hsize--;
                }

            this.NewLayout();

            if((SelExists == true) && (this.SelectChange != null))
		        {
                this.SelectChange();
		        }
            }

        // Refresh the mouse state over the cells.
        public void MouseRefresh()
            {
            // Re-reads the cursor and updates hover and tips without raising CellOver. CellTest
            // keeps the last hit while the pointer stays at the same client point, so a pointer
            // that has not moved keeps its old cell.
            this.ResolveMouse();
            }

        // Use these to make sure the cell is visible !!!

        // Bring the cell into view. Passes None to keep the mouse status as is.
        public Point BringIntoView(int x, int y)
            {
            // Scrolls only; no events are raised.
            return this.BringIntoView(x, y, MouseButtons.None);
            }

        // Bring the cell into view - if click is not None, calls CellOver
        // and then CellClick, unless interrupted.
        public Point BringIntoView(int x, int y, MouseButtons click)
            {
            // Scrolls so cell (x,y) is visible, animating and blocking until the scroll ends, and
            // returns its top-left in client coordinates. Heading rows and cells outside the grid
            // throw, as does a cell larger than the view. With a button the cell is reported as if
            // clicked: CellOver, then CellClick with an empty in-cell point, skipped if a CellOver
            // handler called Reset.
            if(x < 1 || x > this.gsize.Width ||
               y < (this.hsize + 1) || y > this.gsize.Height)
                {
                throw new Exception("Library.CtrlLedger - Invalid index");
                }

            Rectangle r = this.ResolveView(x, y);

            if(MouseButtons.None != click)
                {
                this.interrupt = false;
                // Storing it as the current event cell means a later mouse move raises CellOver
                // only when it finds a different cell.
                this.x_event = x;
                this.y_event = y;
                if(this.CellOver != null)
                    {
                    this.CellOver(x, y);
                    }

                if(this.interrupt == false && this.CellClick != null)
                    {
                    this.CellClick(x, y, r, Point.Empty, click);
                    }
                }

            return new Point(r.X, r.Y);
            }

        // Translates map coordinates to indexes and rects.
        public bool Translate(int x_in, int y_in,
                              ref int x_out, ref int y_out,
                              ref Rectangle r_out, ref Point p_out)
            {
            // Finds the enabled cell under a client point and returns its 1-based indexes, its
            // rectangle in client coordinates and the point's offset inside it; returns false and
            // zeros when none is found. The point is moved into grid coordinates by the horizontal
            // scroll, and by the vertical scroll only below the heading band, since headings do
            // not scroll. Cells are tried row by row, left to right, each with its full span, and
            // the first enabled match wins; empty positions count as enabled.
            bool ret = false;

            x_out = 0;
            y_out = 0;
            r_out = Rectangle.Empty;
            p_out = Point.Empty;

           x_in += this.x_index;

           if(y_in > this.ypel.head)
               {
               y_in += this.y_index;
               }

            Point p = Point.Empty;
            Size s = Size.Empty;

            int j;
            int i;
            Size s2;

            // Example: 80-pixel columns, 16-pixel rows, no scroll: point (170, 20) lies in column
            // 3 (160 to 239) of row 2 (16 to 31), giving an offset of (10, 4).
            for(j = 1; j <= this.gsize.Height && ret == false; j++)
                {
                s.Height = (int)this.gcell[0, j];
                p.X = 0;
                for(i = 1; i <= this.gsize.Width && ret == false; i++)
                    {
                    s.Width = (int)this.gcell[i, 0];

                    s2 = s;
                    if(this.gcell[i, j] is CellItem)
                        {
                        CellItem c;
                        c = (CellItem)this.gcell[i, j];
                        // A spanning cell's hit area covers its whole span, and because it is
                        // visited before the cells it covers, it takes the points over them.
                        s2 = this.SpanSize(c, i, j);
                        }

                    if(y_in >= p.Y && y_in < (p.Y + s2.Height)
                    && x_in >= p.X && x_in < (p.X + s2.Width))
                        {
                        bool test = true;
                        if(this.gcell[i, j] is CellItem)
                            {
                            CellItem c;
                            c = (CellItem)this.gcell[i, j];
                            test = c.enable;
                            }
                        // A disabled cell is passed over and the search goes on, so a cell under
                        // its span can still be hit.
                        if(test == true)
                            {
                            x_out = i;
                            y_out = j;
                            r_out = new Rectangle(p, s2);
                            // The rectangle goes back to client coordinates by undoing the same
                            // scroll shifts that were applied to the point.
                            r_out.X -= this.x_index;
                            if(j > this.hsize)
                                {
                                r_out.Y -= this.y_index;
                                }
                            p_out = new Point(x_in - p.X, y_in - p.Y);
                            ret = true;
                            }
                        }

                    // p.X advances by the column's own width, not the span, so the next cell
                    // starts at its own column.
                    p.X += s.Width;
                    }

                p.Y += s.Height;
                }

            return ret;
            }

        // Translates map coordinates to indexes.
        public void HitTest(int x_in, int y_in, ref int x_out, ref int y_out)
            {
            // Like Translate but keeps only body rows: a hit on a heading or footnote row, or no
            // hit, leaves (0,0).
            x_out = 0;
            y_out = 0;

            int x = 0;
            int y = 0;

            Rectangle r = Rectangle.Empty;
            Point p = Point.Empty;

            this.Translate(x_in, y_in, ref x, ref y, ref r, ref p);

            if(y > this.hsize && y <= (this.gsize.Height - this.fsize))
                {
                x_out = x;
                y_out = y;
                }

            return;
            }

        //*******************************************************************
        // private methods *************************************************
        //*******************************************************************

        private bool QualifyView(Rectangle r_test)
            {
            // True when a client rectangle lies wholly inside the body view: below the heading
            // band and clear of both scroll bar strips, which are reserved even when a bar is
            // hidden. Heading cells and cells cut off by an edge fail it, so the mouse handlers
            // raise CellOver and CellClick only for fully visible body cells. Example: on a 300 by
            // 200 client with 17-pixel bars, a rectangle must end by x 283 and y 183.
            bool ret = false;

            int vsx = SystemInformation.VerticalScrollBarWidth;
            int hsx = SystemInformation.HorizontalScrollBarHeight;

            int cx = this.ClientSize.Width;
            int ly = this.ClientSize.Height;
            int lx = cx - vsx;
            int cy = ly - hsx;

            int xmin = 0;
            int ymin = this.ypel.head;

            if(r_test.X >= xmin &&
               r_test.X + r_test.Width <= lx &&
               r_test.Y >= ymin &&
               r_test.Y + r_test.Height <= cy)
                {
                ret = true;
                }

            return ret;
            }

        /// <summary>
        /// Works out the scroll position that puts cell (x,y) in view with the least movement and
        /// returns the cell's client rectangle there. Column and row offsets are summed from the
        /// size slots; the scroll index is raised just enough for the cell's far edge to fit and
        /// lowered to its near edge if the start would be cut off. Body rows are measured against
        /// the view below the headings, heading rows only have to fit the client, and the cell's
        /// own width and height are used, not its span.
        /// </summary>
        private Rectangle ResolveView(int x, int y)
            {
            Point result = new Point();

            int vsx = SystemInformation.VerticalScrollBarWidth;
            int hsx = SystemInformation.HorizontalScrollBarHeight;

            int cx = this.ClientSize.Width;
            int cy = this.ClientSize.Height;
            int lx = cx - vsx;
            int ly = cy - hsx;

            int left = 0;
            int top = 0;

            int i;
            for(i = 1; i < x; i++)
                {
                left += (int)this.gcell[i, 0];
                }
            for(i = 1; i < y; i++)
                {
                top += (int)this.gcell[0, i];
                }

            int width = (int)this.gcell[x, 0];
            int height = (int)this.gcell[0, y];
            int xtemp = this.x_index;
            int ytemp = this.y_index;

            if(width > lx)
                {
                throw new Exception("Library.CtrlLedger - " +
                    "Cannot view {Control too small}");
                }
            // Example: view width 283, cell left 400 and width 80, x_index 0: 400 + 80 - 283 =
            // 197, which is not past 400, so the view scrolls to 197 and the cell shows at client
            // x 204.
            if(xtemp < (left + width - lx))
                {
                xtemp = (left + width - lx);
                }
            if(xtemp > left)
                {
                xtemp = left;
                }
            result.X = (left - xtemp + 1);

            if(y > this.hsize)
                {
                if(height > (ly - this.ypel.head))
                    {
                    throw new Exception("Library.CtrlLedger - " +
                        "Cannot view {Control too small}");
                    }
                // Body row tops are measured from the end of the headings, where the body view
                // begins.
                top -= this.ypel.head;
                if(ytemp < (top + height - (ly - this.ypel.head)))
                    {
                    ytemp = (top + height - (ly - this.ypel.head));
                    }
                if(ytemp > top)
                    {
                    ytemp = top;
                    }
                result.Y = this.ypel.head + (top - ytemp) + 1;
                }
            else
                {
                if((top + height) > ly)
                    {
                    throw new Exception("Library.CtrlLedger - " +
                        "Cannot view {Control too small}");
                    }
                result.Y = top;
                }

            // The scroll is animated: the wheel animator is reset, MyScroll moves from the current
            // to the target position over timer ticks through SubScrollToPoint, and messages are
            // pumped until the timer stops, so this call returns only after the scroll has
            // finished.
            if(this.x_index != xtemp || this.y_index != ytemp)
                {
                this.MyWheel.Reset();

                this.MyScroll.Setup(new Point(this.x_index, this.y_index),
                                    new Point(xtemp, ytemp));
                this.MyScroll.Begin();
                this.TimerAnim.Enabled = true;
                while(this.TimerAnim.Enabled == true)
                    {
                    AnimWait.DoEvents();
                    }
                }

            return new Rectangle(result.X, result.Y, width, height);
            }

        private void ResolveMouse()
            {
            // Updates hover from the current cursor position. A pointer over a child control,
            // which here means a scroll bar, counts as outside the grid and clears the hover cell,
            // tracking and tip.
            if(this.suspended == false)
                {
                bool OnTarget = false;
                Point p;
                p = this.PointToClient(Cursor.Position);

                if(this.ClientRectangle.Contains(p) == true &&
                   this.GetChildAtPoint(p) == null)
                    {
                    OnTarget = true;
                    }

                int x_cell;
                int y_cell;
                Rectangle r_cell;
                Point p_cell;
                bool changed;

                if(OnTarget == true)
                    {
                    x_cell = 0;
                    y_cell = 0;
                    r_cell = Rectangle.Empty;
                    p_cell = Point.Empty;
                    changed = this.CellTest(p.X, p.Y, ref x_cell, ref y_cell,
                                           ref r_cell, ref p_cell);
                    if(changed == true)
                        {
                        this.ResolveTip();
                        }
                    }
                else
                    {
                    // Setting x_mouse to -1 makes the next CellTest see a new position and
                    // translate again.
                    this.x_mouse = -1;
                    this.y_mouse = -1;

                    this.x_hit = 0;
                    this.y_hit = 0;
                    this.r_hit = Rectangle.Empty;
                    this.p_hit = Point.Empty;

                    this.CellTrackOff();
                    this.t_popup.DisplayOff();
                    }
                }
            }

        private void ResolveTip()
            {
            // Shows the hovered cell's tip when tips are on and it has one, otherwise hides the
            // popup. The text is prefixed with TipPopup markup that scales it and sets the font to
            // the cell's own name, size and styles.
            if(this.t_active == true)
                {
                bool nohint = true;
                // x_track and y_track are 0 when no body cell is hovered, which skips the lookup.
                if(this.x_track > 0 &&
                   this.y_track > 0 &&
                   this.gcell[x_track, y_track] is CellItem)
                    {
                    CellItem c;
                    c = (CellItem)this.gcell[x_track, y_track];
                    if(c.has_hint == true)
                        {
                        Font f = this.GetTheFont(c.fnum);
                        string text
                            = "~Scale,1.5~" +
                              "~Font," +
                              f.Name + "," +
                              ((int)f.Size).ToString() + "," +
                              f.Bold.ToString() + "," +
                              f.Underline.ToString() + "," +
                              f.Italic.ToString() + "~" +
                              c.hstring;
                        // The popup belongs to the top-level form and appears at the cursor's
                        // screen position plus t_offset.
                        this.t_popup.DisplayTimer(true, (Form)(this.TopLevelControl), text,
                            Cursor.Position.X + this.t_offset,
                            Cursor.Position.Y + this.t_offset,
                            this.t_on, this.t_off);
                        nohint = false;
                        }
                    }

                if(nohint == true)
                    {
                    this.t_popup.DisplayOff();
                    }
                }
            }

       /// <summary>
       /// Measures with a 1x1 bitmap's Graphics in the typographic format that DrawLedger draws
       /// with, so measured and drawn text agree. An empty string measures 0 by 0. A final space is
       /// swapped for a dot, since typographic measuring leaves trailing spaces out; only the last
       /// space is handled this way.
       /// </summary>
       private Size Measure(string text, Font f)
            {
            Size ret = Size.Empty;

            Bitmap bm = new Bitmap(1, 1);
            Graphics dc = Graphics.FromImage(bm);

            if(text.Length != 0)
                {
                if(text.EndsWith(" "))
                    {
                    text = text.Substring(0, text.Length - 1) + ".";
                    }
                ret = dc.MeasureString(text, f, 0, StringFormat.GenericTypographic).ToSize();
                }

            dc.Dispose();
            bm.Dispose();

            return ret;
            }

        /// <summary>
        /// Enlarges gcell so it holds column x and row y, keeping every existing slot; it never
        /// shrinks. Passing 0 for one index grows only the other. Returns true when the grid
        /// changed, which tells GrowTo to relayout.
        /// </summary>
        private bool DoGrow(int x, int y)
            {
            int i;
            int j;

            bool ret = false;

            if(x > this.gsize.Width ||
               y > this.gsize.Height)
                {
                Size newsize
                    = new Size(Math.Max(this.gsize.Width, x),
                               Math.Max(this.gsize.Height, y));
                object[,] cell = new object[newsize.Width + 1, newsize.Height + 1];

                for(j = 0; j <= this.gsize.Height; j++)
                    {
                    for(i = 0; i <= this.gsize.Width; i++)
                        {
                        cell[i, j] = this.gcell[i, j];
                        }
                    }
                // New size slots get the defaults; new cell slots stay null until a setter creates
                // a CellItem there.
                for(i = this.gsize.Width + 1; i <= newsize.Width; i++)
                    {
                    cell[i, 0] = this.x_size;
                    }
                for(j = this.gsize.Height + 1; j <= newsize.Height; j++)
                    {
                    cell[0, j] = this.y_size;
                    }

                this.gsize = newsize;
                this.gcell = cell;

                ret = true;
                }

            return ret;
            }

        /// <summary>
        /// Returns the cell at (x,y), creating one with default settings and growing the grid when
        /// none exists. It does not relayout; the public setters that need it do so themselves.
        /// </summary>
        private CellItem DoCell(int x, int y)
            {
            CellItem ret = null;

            this.DoGrow(x, y);

            if(this.gcell[x, y] is CellItem)
                {
                ret = (CellItem)this.gcell[x, y];
                }
            else
                {
                ret = new CellItem();
                this.gcell[x, y] = ret;
                }

            return ret;
            }

        /// <summary>
        /// Every content setter goes through here, so setting text, an image, a checkbox or a radio
        /// re-applies the current ColorOfBack and alignment, replacing what the cell had.
        /// </summary>
        private CellItem DoCommon(int x, int y)
            {
            CellItem c = this.DoCell(x, y);

            c.bnum_back = this.FindBrush(this.ColorOfBack, this.BackColor);
            c.x_align = this.x_align;
            c.y_align = this.y_align;

            return c;
            }

        /// <summary>
        /// Font and text brush are looked up in the caches so equal settings share one object; the
        /// measured size feeds DSize and thus the layout.
        /// </summary>
        private CellItem DoText(int x, int y, string text)
            {
            CellItem c = this.DoCommon(x, y);

            c.fnum = this.FindFont(this.FontName, this.FontSize,
                                   this.FontStyle);

            Color fcolor = this.ColorOfText;
            c.bnum_text = this.FindBrush(fcolor, this.ForeColor);

            c.tstring = text;
            c.tsize = this.Measure(text, GetTheFont(c.fnum));

            this.NewLayout();

            return c;
            }

        /// <summary>
        /// Disposes the cell's old bitmap when another replaces it or null removes it; passing the
        /// same bitmap again keeps it alive. The new bitmap belongs to the cell from here on.
        /// </summary>
        private CellItem DoImage(int x, int y, Bitmap image, float scale)
            {
            CellItem c = this.DoCommon(x, y);

            if(c.ibitmap != null)
                {
                if(image != null)
                    {
                    if(!ReferenceEquals(c.ibitmap, image))
                        {
                        c.ibitmap.Dispose();
                        }
                    }
                else
                    {
                    c.ibitmap.Dispose();
                    }
                }

            c.ibitmap = image;
            c.iscale = scale;

            this.NewLayout();

            return c;
            }

        /// <summary>
        /// Relayout runs even when the checkbox state is unchanged, since DoCommon may have changed
        /// the alignment.
        /// </summary>
        private CellItem DoCheck(int x, int y, bool has_check)
            {
            CellItem c = this.DoCommon(x, y);

            if(c.has_check != has_check)
                {
                if(has_check == true)
                    {
                    c.has_check = true;
                    c.bsize = this.size_of_check;
                    c.bstate = false;
                    }
                else
                    {
                    c.has_check = false;
                    c.bsize = Size.Empty;
                    c.bstate = false;
                    }
                }

            this.NewLayout();

            return c;
            }

        private CellItem DoRadio(int x, int y, bool has_radio)
            {
            CellItem c = this.DoCommon(x, y);

            if(c.has_radio != has_radio)
                {
                if(has_radio == true)
                    {
                    c.has_radio = true;
                    c.rgroup = string.Empty;
                    c.rsize = this.size_of_radio;
                    c.rstate = false;
                    }
                else
                    {
                    c.has_radio = false;
                    c.rgroup = string.Empty;
                    c.rsize = Size.Empty;
                    c.rstate = false;
                    }
                }

            this.NewLayout();

            return c;
            }

        /// <summary>
        /// Index -1, which a cell keeps until text is set, gives the control's own Font.
        /// </summary>
        private Font GetTheFont(int fnum)
            {
            Font ret;

            if(fnum == -1)
                {
                ret = this.Font;
                }
            else
                {
                ret = ((MyFont)this.flist[fnum]).f;
                }

            return ret;
            }

        /// <summary>
        /// Linear search of the font cache by name ignoring case, size and style; a miss adds a new
        /// pixel-unit font. Indexes stay valid because the cache only grows until Reset clears it.
        /// </summary>
        private int FindFont(string f_name, int f_size,
                               FontStyle f_style)
            {
            int ret = -1;

            int c = this.flist.Count;
            for(int i = 0; i < c; i++)
                {
                MyFont mf = (MyFont)this.flist[i];
                if(mf.Test(f_name, f_size, f_style) == true)
                    {
                    ret = i;
                    break;
                    }
                }

            if(ret == -1)
                {
                ret = this.flist.Count;
                this.flist.Add(new MyFont(f_name, f_size, f_style));
                }

            return ret;
            }

        /// <summary>
        /// Returns -1 when the color is the control color passed as c_known, so the cell follows
        /// that control color at paint time; otherwise finds or adds a cached brush of the same
        /// ARGB value. Example: with BackColor white, a white ColorOfBack gives -1 and the cell
        /// background is not filled at all.
        /// </summary>
        private int FindBrush(Color c_brush, Color c_known)
            {
            int ret = -1;

            if(c_brush != c_known)
                {
                int c = this.blist.Count;
                for(int i = 0; i < c; i++)
                    {
                    MyBrush mb = (MyBrush)this.blist[i];
                    if(mb.Test(c_brush) == true)
                        {
                        ret = i;
                        break;
                        }
                    }

                if(ret == -1)
                    {
                    ret = this.blist.Count;
                    this.blist.Add(new MyBrush(c_brush));
                    }
                }

            return ret;
            }

        /// <summary>
        /// Pixel size of the area a cell covers: the widths of its spanned columns and heights of
        /// its spanned rows summed, cut at the grid edge. Example: x_span 3 at column 4 of a
        /// 5-column grid with 80-pixel columns gives a width of 160.
        /// </summary>
        private Size SpanSize(CellItem c, int x, int y)
            {
            Size ret = Size.Empty;

            if(c.x_span == 1)
                {
                ret.Width = (int)this.gcell[x, 0];
                }
            else
                {
                int i;
                for(i = 0; i < c.x_span; i++)
                    {
                    int nx = x + i;
                    if(nx > this.gsize.Width)
                        {
                        break;
                        }
                    ret.Width += (int)this.gcell[nx, 0];
                    }
                }

            if(c.y_span == 1)
                {
                ret.Height = (int)this.gcell[0, y];
                }
            else
                {
                int j;
                for(j = 0; j < c.y_span; j++)
                    {
                    int ny = y + j;
                    if(ny > this.gsize.Height)
                        {
                        break;
                        }
                    ret.Height += (int)this.gcell[0, ny];
                    }
                }

            return ret;
            }

        /// <summary>
        /// Copies the control's Font into the public font fields; the size is truncated to a whole
        /// number, and FindFont later builds pixel-unit fonts from that number.
        /// </summary>
        private void DefFont()
            {
            this.FontName = this.Font.Name;
            this.FontSize = (int)this.Font.Size;
            this.FontBold = this.Font.Bold;
            this.FontUnder = this.Font.Underline;
            this.FontItalic = this.Font.Italic;
            this.FontStrike = this.Font.Strikeout;
            }

        /// <summary>
        /// Defaults for the public color fields: the control's own back and fore colors, which
        /// FindBrush maps to -1, and yellow for highlights.
        /// </summary>
        private void DefColor()
            {
            this.ColorOfBack = this.BackColor;
            this.ColorOfText = this.ForeColor;
            this.ColorOfHighlight = Color.Yellow;
            }

        /// <summary>
        /// A 0 by 0 grid still needs the [0,0] slot, so gcell is 1 by 1.
        /// </summary>
        private void EmptyGrid()
            {
            this.gsize = Size.Empty;
            this.gcell = new object[this.gsize.Width + 1, this.gsize.Height + 1];
            this.gcell[0, 0] = 0;
            this.NewLayout();
            }

        /// <summary>
        /// The common path after a change of structure or content: totals the pixel extent, sizes
        /// the scroll bars, repaints and refreshes hover. A changed extent resets both smooth
        /// scrollers, whose targets and limits were taken from the old one.
        /// </summary>
        private void NewLayout()
            {
            if(this.PixelTotal() == true)
                {
                this.MyScroll.Reset();
                this.MyWheel.Reset();
                }

            this.ScrollResize();
            this.DisplayDraw();
            this.ResolveMouse();
            }

        /// <summary>
        /// Sets xpel to the right edge and ypel to the heading and body heights of all content, and
        /// returns true when any of them changed. Each cell counts with its span and with its
        /// checkbox, radio, image and text rectangles, so content larger than its cell widens the
        /// extent. Zero-width columns and zero-height rows are skipped.
        /// </summary>
        private bool PixelTotal()
            {
            bool ret = false;

            if(this.suspended == false)
                {
                int lx = 0;
                int ly = 0;
                int t_head = 0;
                int t_body = 0;

                Point p = new Point(0, 0);
                Size s = new Size(0, 0);

                int nx;
                int j;
                int i;

                for(j = 1; j <= this.gsize.Height; j++)
                    {
                    p.X = 0;
                    s.Height = (int)this.gcell[0, j];
                    if(s.Height != 0)
                        {
                        int ny = p.Y + s.Height;
                        for(i = 1; i <= this.gsize.Width; i++)
                            {
                            s.Width = (int)this.gcell[i, 0];
                            if(s.Width != 0)
                                {
                                nx = p.X + s.Width;
                                int qx = nx;
                                int qy = ny;

                                if(this.gcell[i, j] is CellItem)
                                    {
                                    CellItem c;
                                    Size ds;

                                    c = (CellItem)this.gcell[i, j];
                                    ds = this.SpanSize(c, i, j);

                                    if(c.has_check == true)
                                        {
                                        Rectangle ra;
                                        ra = c.BRect(p, ds);
                                        qx = Math.Max(qx, ra.Right);
                                        qy = Math.Max(qy, ra.Bottom);
                                        }

                                    if(c.has_radio == true)
                                        {
                                        Rectangle ra;
                                        ra = c.RRect(p, ds);
                                        qx = Math.Max(qx, ra.Right);
                                        qy = Math.Max(qy, ra.Bottom);
                                        }

                                    if(c.has_image == true)
                                        {
                                        Rectangle ra;
                                        ra = c.IRect(p, ds);
                                        qx = Math.Max(qx, ra.Right);
                                        qy = Math.Max(qy, ra.Bottom);
                                        }

                                    if(c.has_text == true)
                                        {
                                        Rectangle ra;
                                        ra = c.TRect(p, ds);
                                        qx = Math.Max(qx, ra.Right);
                                        qy = Math.Max(qy, ra.Bottom);
                                        }
                                    }

                                lx = Math.Max(lx, qx);
                                ly = Math.Max(ly, qy);
                                // While still in the heading rows, the heading height follows the
                                // lowest bottom seen so far, overflowing content included.
                                if(j <= this.hsize)
                                    {
                                    t_head = ly;
                                    }
                                }

                            p.X += s.Width;
                            }
                        }

                    // At the first body row the heading height becomes that row's top, the plain
                    // sum of the heading row heights; the overflow figure from above stays only
                    // when every row is a heading. Example: headings of 16 and 20 pixels give
                    // t_head 36.
                    if(j == this.hsize + 1)
                        {
                        t_head = p.Y;
                        }

                    p.Y += s.Height;
                    }

                // Example: a heading height of 36 and a lowest bottom of 356 give a body height of
                // 320.
                t_body = ly - t_head;

                if(this.xpel != lx)
                    {
                    this.xpel = lx;

                    ret = true;
                    }

                if(this.ypel.head != t_head ||
                   this.ypel.body != t_body)
                    {
                    this.ypel.head = t_head;
                    this.ypel.body = t_body;

                    ret = true;
                    }
                }

            return ret;
            }

        /// <summary>
        /// Places the bars in the reserved strips at the right and bottom and sets their ranges
        /// from the content extent. The vertical bar starts below the heading band and scrolls only
        /// the body. A bar shows only when content is longer than the bar; otherwise its scroll
        /// index returns to 0.
        /// </summary>
        private void ScrollResize()
            {
            if(this.suspended == false)
                {
                int vsx = SystemInformation.VerticalScrollBarWidth;
                int hsx = SystemInformation.HorizontalScrollBarHeight;

                int cx = ClientSize.Width;
                int cy = ClientSize.Height;
                int lx = cx - vsx;
                int ly = cy - hsx;

                Rectangle r_v = new Rectangle(lx, 0, vsx, ly);
                Rectangle r_h = new Rectangle(0, ly, lx, hsx);

                // setup vertical
                if(this.scroll_v == true)
                    {
                    // In the designer the bar is only shown, disabled and with an empty range.
                    if(this.DesignMode == true)
                        {
                        this.ScrollV.SetBounds(r_v.X, r_v.Y,
                                               r_v.Width, r_v.Height);
                        this.ScrollV.Value = 0;
                        this.ScrollV.Minimum = 0;
                        this.ScrollV.Maximum = 0;
                        this.ScrollV.Enabled = false;
                        this.ScrollV.Visible = true;
                        }
                    else
                        {
                        // When the headings fill the whole height there is no body to scroll, so
                        // the bar is hidden.
                        if(ly > this.ypel.head)
                            {
                            r_v.Height -= this.ypel.head;
                            r_v.Y += this.ypel.head;

                            this.ScrollV.SetBounds(r_v.X, r_v.Y,
                                                   r_v.Width, r_v.Height);

                            if(this.ypel.body > this.ScrollV.Size.Height)
                                {
                                // Maximum is body - 1 and LargeChange the bar length, so the
                                // highest value a user can reach is body minus bar length, and the
                                // scroll index is clamped to that. Example: body 500 and bar 150
                                // give Maximum 499 and an index of at most 350.
                                int y_max = this.ypel.body - ScrollV.Size.Height;
                                if(this.y_index > y_max)
                                    {
                                    this.y_index = y_max;
                                    }

                                ScrollV.Minimum = 0;
                                // Setting Value outside Minimum to Maximum throws, so a growing
                                // range raises Maximum first and a shrinking one sets the already
                                // clamped Value first. Setting Value raises ValueChanged, which
                                // copies it back into y_index and redraws.
                                if(ScrollV.Maximum < this.ypel.body - 1)
                                    {
                                    ScrollV.Maximum = this.ypel.body - 1;
                                    ScrollV.Value = this.y_index;
                                    }
                                else
                                    {
                                    ScrollV.Value = this.y_index;
                                    ScrollV.Maximum = this.ypel.body - 1;
                                    }
                                // The small step equals the default row height of 16, and the
                                // horizontal bar's 80 the default column width.
                                ScrollV.SmallChange = 16;
                                ScrollV.LargeChange = ScrollV.Size.Height;

                                this.ScrollV.Visible = true;
                                }
                            else
                                {
                                this.y_index = 0;
                                ScrollV.Value = 0;
                                ScrollV.Minimum = 0;
                                ScrollV.Maximum = 0;
                                this.ScrollV.Visible = false;
                                }
                            }
                        else
                            {
                            this.ScrollV.Visible = false;

                            ScrollV.Value = 0;
                            ScrollV.Minimum = 0;
                            ScrollV.Maximum = 0;
                            ScrollV.SetBounds(r_v.X, r_v.Y,
                                              r_v.Width, r_v.Height);
                            }
                        }
                    }
                else
                    {
                    this.ScrollV.Visible = false;

                    ScrollV.Value = 0;
                    ScrollV.Minimum = 0;
                    ScrollV.Maximum = 0;
                    ScrollV.SetBounds(r_v.X, r_v.Y,
                                      r_v.Width, r_v.Height);
                    }

                // setup horizontal
                if(this.scroll_h == true)
                    {
                    if(this.DesignMode == true)
                        {
                        this.ScrollH.SetBounds(r_h.X, r_h.Y,
                                               r_h.Width, r_h.Height);
                        this.ScrollH.Value = 0;
                        this.ScrollH.Minimum = 0;
                        this.ScrollH.Maximum = 0;
                        this.ScrollH.Enabled = false;
                        this.ScrollH.Visible = true;
                        }
                    else
                        {
                        if(lx > 0)
                            {
                            this.ScrollH.SetBounds(r_h.X, r_h.Y,
                                                   r_h.Width, r_h.Height);

                            // Same scheme as the vertical bar, measured against the total content
                            // width xpel.
                            if(this.xpel > this.ScrollH.Size.Width)
                                {
                                int x_max = this.xpel - ScrollH.Size.Width;
                                if(this.x_index > x_max)
                                    {
                                    this.x_index = x_max;
                                    }

                                ScrollH.Minimum = 0;
                                if(ScrollH.Maximum < this.xpel - 1)
                                    {
                                    ScrollH.Maximum = this.xpel - 1;
                                    ScrollH.Value = this.x_index;
                                    }
                                else
                                    {
                                    ScrollH.Value = this.x_index;
                                    ScrollH.Maximum = this.xpel - 1;
                                    }
                                ScrollH.SmallChange = 80;
                                ScrollH.LargeChange = ScrollH.Size.Width;

                                this.ScrollH.Visible = true;
                                }
                            else
                                {
                                this.x_index = 0;
                                ScrollH.Value = 0;
                                ScrollH.Minimum = 0;
                                ScrollH.Maximum = 0;
                                this.ScrollH.Visible = false;
                                }
                            } 
                        else
                            {
                            this.ScrollH.Visible = false;

                            ScrollH.Value = 0;
                            ScrollH.Minimum = 0;
                            ScrollH.Maximum = 0;
                            ScrollH.SetBounds(r_h.X, r_h.Y,
                                              r_h.Width, r_h.Height);
                            }
                        }
                    }
                else
                    {
                    this.ScrollH.Visible = false;

                    ScrollH.Value = 0;
                    ScrollH.Minimum = 0;
                    ScrollH.Maximum = 0;
                    ScrollH.SetBounds(r_h.X, r_h.Y,
                                      r_h.Width, r_h.Height);
                    }
                }
            }

        /// <summary>
        /// Invalidates the control, not its children, and paints at once with Update, so a setter's
        /// change is on screen when it returns; skipped while suspended.
        /// </summary>
        private void DisplayDraw()
            {
            if(this.suspended == false)
                {
                this.Invalidate(false);
                this.Update();
                }
            }

        /// <summary>
        /// Draws rows y_start to y_stop into g, shifted left by ix and up by iy, over an area bx by
        /// by. The first pass fills backgrounds, the selection color for selected cells and a
        /// cached brush for cells that have one, then the footnote rule, grid lines and effects;
        /// the second draws lines, images, text, checkboxes, radios and highlights, so content lies
        /// over them. The brushes passed in are the defaults for text, selected text, selected
        /// background, links and visited links.
        /// </summary>
        private void DrawLedger(Graphics g,
                                int y_start, int y_stop,
                                int ix, int iy,
                                int bx, int by,
                                Brush b_def_f, Brush b_sel_f, Brush b_sel_b,
                                Brush b_link, Brush b_visited)
            {
            // Color matrix that halves alpha, used for disabled cells' images.
            ColorMatrix cmxt = new ColorMatrix();
            cmxt.Matrix00 = 1;
            cmxt.Matrix11 = 1;
            cmxt.Matrix22 = 1;
            cmxt.Matrix33 = (float)0.5;
            cmxt.Matrix44 = 1;
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorMatrix(cmxt, ColorMatrixFlag.Default,
                                      ColorAdjustType.Bitmap);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;

            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            Point p = new Point(0, 0);
            Size s = new Size(0, 0);

            bool[] base_draw = { false, true };
            // Pass false paints backgrounds and rules, pass true the cell content.
            foreach(bool mode in base_draw)
                {
                p.Y = iy * -1;
                int j;
                for(j = y_start; j <= y_stop; j++)
                    {
                    s.Height = (int)this.gcell[0, j];
                    if(s.Height != 0)
                        {
                        bool bhead;
                        if(j <= this.hsize)
                            {
                            bhead = true;
                            }
                        else
                            {
                            bhead = false;
                            }

                        bool bfoot;
                        if(j > (this.gsize.Height - this.fsize))
                            {
                            bfoot = true;
                            }
                        else
                            {
                            bfoot = false;
                            }

                        p.X = ix * -1;
                        int i;
                        for(i = 1; i <= this.gsize.Width; i++)
                            {
                            s.Width = (int)this.gcell[i, 0];
                            if(s.Width != 0)
                                {
                                if(this.gcell[i, j] is CellItem)
                                    {
                                    CellItem c;
                                    c = (CellItem)this.gcell[i, j];

                                    // && binds tighter than ||, so this marks a body cell on the
                                    // selected row, or any cell of the selected column, heading
                                    // and footnote rows included. sel_x and sel_y are 0-based,
                                    // hence the - 1.
                                    bool sel_me = false;
                                    if(bhead == false
                                    && bfoot == false
                                    && (j - 1 - this.hsize) == this.sel_y
                                    || (i - 1) == this.sel_x)
                                        {
                                        sel_me = true;
                                        }

                                    Size ds = this.SpanSize(c, i, j);

                                    if(mode == true)
                                        {
                                        // Cell lines run along the spanned area's edges; the
                                        // bottom and right lines sit on the first pixel of the
                                        // next row or column.
                                        if((c.cell_lines & LedgerCellLines.Top)
                                            == LedgerCellLines.Top)
                                            {
                                            Pen lp = new Pen(this.ForeColor);
                                            g.DrawLine(lp, p.X, p.Y, p.X + ds.Width, p.Y);
                                            lp.Dispose();
                                            }
                                        if((c.cell_lines & LedgerCellLines.Bottom)
                                            == LedgerCellLines.Bottom)
                                            {
                                            Pen lp = new Pen(this.ForeColor);
                                            g.DrawLine(lp, p.X, p.Y + ds.Height, p.X + ds.Width, p.Y + ds.Height);
                                            lp.Dispose();
                                            }
                                        if((c.cell_lines & LedgerCellLines.Left)
                                            == LedgerCellLines.Left)
                                            {
                                            Pen lp = new Pen(this.ForeColor);
                                            g.DrawLine(lp, p.X, p.Y, p.X, p.Y + ds.Height);
                                            lp.Dispose();
                                            }
                                        if((c.cell_lines & LedgerCellLines.Right)
                                            == LedgerCellLines.Right)
                                            {
                                            Pen lp = new Pen(this.ForeColor);
                                            g.DrawLine(lp, p.X + ds.Width, p.Y, p.X + ds.Width, p.Y + ds.Height);
                                            lp.Dispose();
                                            }

                                        if(c.has_image == true)
                                            {
                                            Rectangle r = c.IRect(p, ds);
                                            // IsVisible skips parts wholly outside the clip area.
                                            if(g.IsVisible(r) == true)
                                                {
                                                if(c.enable == true)
                                                    {
                                                    g.DrawImage(c.ibitmap,
                                                                r, 0, 0,
                                                                c.ibitmap.Size.Width,
                                                                c.ibitmap.Size.Height,
                                                                GraphicsUnit.Pixel);
                                                    }
                                                else
                                                    {
                                                    // Disabled images are drawn through attr at half
                                                    // alpha.
                                                    g.DrawImage(c.ibitmap,
                                                                r, 0, 0,
                                                                c.ibitmap.Size.Width,
                                                                c.ibitmap.Size.Height,
                                                                GraphicsUnit.Pixel,
                                                                attr);
                                                    }
                                                }
                                            }

                                        if(c.has_text == true)
                                            {
                                            Rectangle r = c.TRect(p, ds);
                                            if(g.IsVisible(r) == true)
                                                {
                                                int owner = 0;
                                                Brush fg;
                                                if(sel_me == true)
                                                    {
                                                    fg = b_sel_f;
                                                    }
                                                else
                                                    {
                                                    if(c.is_link == true)
                                                        {
                                                        if(c.is_visited == true)
                                                            {
                                                            fg = b_visited;
                                                            }
                                                        else
                                                            {
                                                            fg = b_link;
                                                            }
                                                        }
                                                    else
                                                        {
                                                        if(c.bnum_text != -1)
                                                            {
                                                            fg = ((MyBrush)this.blist[c.bnum_text]).b;
                                                            }
                                                        else
                                                            {
                                                            fg = b_def_f;
                                                            }
                                                        }
                                                    }

                                                // A disabled cell's text brush is a half-alpha copy,
                                                // marked by owner bit 1 for disposal below. The cast
                                                // holds because every brush used here is a
                                                // SolidBrush.
                                                if(c.enable == false)
                                                    {
                                                    Color lc
                                                        = ((SolidBrush)fg).Color;
                                                    fg = new SolidBrush(Color.FromArgb(lc.A / 2, lc.R, lc.G, lc.B));
                                                    owner = owner | 1;
                                                    }

                                                Font f = GetTheFont(c.fnum);
                                                // Links get an underlined copy of the font, marked
                                                // by owner bit 2 and disposed after drawing.
                                                if(c.is_link)
                                                    {
                                                    string fname = f.Name;
                                                    float fsize = f.Size;
                                                    FontStyle fstyle
                                                        = f.Style | FontStyle.Underline;
                                                    f = new Font(fname, fsize, fstyle, GraphicsUnit.Pixel, 0);
                                                    owner = owner | 2;
                                                    }

                                                // Hot tracking: an extra copy one pixel to the left
                                                // thickens the hovered cell's text.
                                                if(this.track == true
                                                && j == this.y_track
                                                && i == this.x_track)
                                                    {
                                                    g.DrawString(c.tstring, f,
                                                                 fg,
                                                                 r.X-1, r.Y,
                                                                 StringFormat.GenericTypographic);
                                                    }

                                                g.DrawString(c.tstring, f,
                                                             fg,
                                                             r.X, r.Y,
                                                             StringFormat.GenericTypographic);

                                                if((owner & 1) == 1)
                                                    {
                                                    fg.Dispose();
                                                    }

                                                if((owner & 2) == 2)
                                                    {
                                                    f.Dispose();
                                                    }
                                                }
                                            }

                                        if(c.has_check == true)
                                            {
                                            Rectangle r = c.BRect(p, ds);
                                            if(g.IsVisible(r) == true)
                                                {
                                                // With visual styles the system glyph is drawn at
                                                // the rectangle's corner; otherwise a flat box with
                                                // gray and black edges and a two-stroke tick is
                                                // drawn by hand.
                                                if(Application.RenderWithVisualStyles == true)
                                                    {
                                                    CheckBoxState st;
                                                    if(c.enable == true)
                                                        {
                                                        if(c.bstate == true)
                                                            {
                                                            st = CheckBoxState.CheckedNormal;
                                                            }
                                                        else
                                                            {
                                                            st = CheckBoxState.UncheckedNormal;
                                                            }
                                                        }
                                                    else
                                                        {
                                                        if(c.bstate == true)
                                                            {
                                                            st = CheckBoxState.CheckedDisabled;
                                                            }
                                                        else
                                                            {
                                                            st = CheckBoxState.UncheckedDisabled;
                                                            }
                                                        }
                                                    CheckBoxRenderer.DrawCheckBox(g, r.Location, st);
                                                    }
                                                else
                                                    {
                                                    g.FillRectangle(Brushes.White, r);

                                                    g.DrawLine(Pens.DarkGray,
                                                               r.X, r.Y + r.Height,
                                                               r.X, r.Y);
                                                    g.DrawLine(Pens.DarkGray,
                                                               r.X, r.Y,
                                                               r.X + r.Width, r.Y);
                                                    g.DrawLine(Pens.Black,
                                                               r.X + 1, r.Y + r.Height - 1,
                                                               r.X + 1, r.Y + 1);
                                                    g.DrawLine(Pens.Black,
                                                               r.X + 1, r.Y + 1,
                                                               r.X + r.Width - 1, r.Y + 1);
                                                    g.DrawLine(Pens.LightGray,
                                                               r.X + r.Width - 1, r.Y + 1,
                                                               r.X + r.Width - 1, r.Y + r.Height - 1);
                                                    g.DrawLine(Pens.LightGray,
                                                               r.X + r.Width - 1, r.Y + r.Height - 1,
                                                               r.X + 1, r.Y + r.Height - 1);

                                                    if(c.bstate == true)
                                                        {
                                                        int k;
                                                        for(k = 0; k < 2; k++)
                                                            {
                                                            // The tick is drawn twice, one pixel apart, at
                                                            // proportions of the box width. Example: for a
                                                            // 12-pixel box and k 1 the strokes run (4,6) to
                                                            // (6,9) and (6,9) to (9,3) relative to the box.
                                                            g.DrawLine(Pens.Black,
                                                                               r.X + (int)(r.Width * 0.35) + k - 1, r.Y + (int)(r.Width * 0.5),
                                                                               r.X + (int)(r.Width * 0.5) + k - 1, r.Y + (int)(r.Width * 0.8));
                                                            g.DrawLine(Pens.Black,
                                                                               r.X + (int)(r.Width * 0.5) + k - 1, r.Y + (int)(r.Width * 0.8),
                                                                               r.X + (int)(r.Width * 0.8) + k - 1, r.Y + (int)(r.Width * 0.25));
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        if(c.has_radio == true)
                                            {
                                            Rectangle r = c.RRect(p, ds);
                                            if(g.IsVisible(r) == true)
                                                {
                                                if(Application.RenderWithVisualStyles == true)
                                                    {
                                                    RadioButtonState st;
                                                    if(c.enable == true)
                                                        {
                                                        if(c.rstate == true)
                                                            {
                                                            st = RadioButtonState.CheckedNormal;
                                                            }
                                                        else
                                                            {
                                                            st = RadioButtonState.UncheckedNormal;
                                                            }
                                                        }
                                                    else
                                                        {
                                                        if(c.rstate == true)
                                                            {
                                                            st = RadioButtonState.CheckedDisabled;
                                                            }
                                                        else
                                                            {
                                                            st = RadioButtonState.UncheckedDisabled;
                                                            }
                                                        }
                                                    RadioButtonRenderer.DrawRadioButton(g, r.Location, st);
                                                    }
                                                else
                                                    {
                                                    Rectangle r_e;

                                                    r_e = new Rectangle(r.X, r.Y, r.Width, r.Height);
                                                    g.FillEllipse(Brushes.White, r_e);

                                                    r_e = new Rectangle(r.X, r.Y, r.Width, r.Height);
                                                    r_e.Offset(-1, -1);
                                                    g.DrawEllipse(Pens.LightGray, r_e);

                                                    r_e = new Rectangle(r.X, r.Y, r.Width, r.Height);
                                                    g.DrawEllipse(Pens.DarkGray, r_e);

                                                    if(c.rstate == true)
                                                        {
                                                        r_e = new Rectangle(r.X, r.Y, r.Width, r.Height);
                                                        // Without visual styles the selected dot is the box
                                                        // shrunk by 3 pixels on every side.
                                                        r_e.Inflate(-3, -3);
                                                        g.FillEllipse(Brushes.Black, r_e);
                                                        }
                                                    }
                                                }
                                            }

                                        // The highlight is a rounded rectangle over the cell's
                                        // span, drawn last; a selected cell is left without it.
                                        if(c.is_highlight == true && sel_me == false)
                                            {
                                            GraphicsPath path
                                                = AutoShape.RectangleRounded(new Rectangle(p.X, p.Y, ds.Width, ds.Height), 3f);
                                            ShapeRender.Highlight(g, path, c.c_o_h);
                                            }
                                        }
                                    else
                                        {
                                        if(g.IsVisible(p.X, p.Y, ds.Width, ds.Height) == true)
                                            {
                                            Brush fg;
                                            // Selected cells fill with the system highlight color,
                                            // one pixel past the right and bottom edges.
                                            if(sel_me == true)
                                                {
                                                fg = b_sel_b;
                                                g.FillRectangle(fg,
                                                                p.X, p.Y, ds.Width + 1,
                                                                ds.Height + 1);
                                                }
                                            else
                                                {
                                                // Cells with index -1 are not filled: the bitmap was
                                                // already filled with the control's background.
                                                if(c.bnum_back != -1)
                                                    {
                                                    fg = ((MyBrush)this.blist[c.bnum_back]).b;
                                                    g.FillRectangle(fg,
                                                                    p.X, p.Y, ds.Width + 1,
                                                                    ds.Height + 1);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                p.X += s.Width;
                                }
                            }
                        }

                    if(mode == false)
                        {
                        // The footnote rule lies at the top of the first footnote row; with
                        // FootnoteSize 0 that row number is one past the grid and never matches.
                        if(j == this.gsize.Height - this.fsize + 1)
                            {
                            Color c = this.ForeColor;
                            Pen lp = new Pen(c);
                            g.DrawLine(lp,
                                       0, p.Y, bx - 1, p.Y);
                            lp.Dispose();
                            }
                        }

                    p.Y += s.Height;
                    }

                if(mode == false)
                    {
                    if((this.grid_lines & LedgerGridLines.Y)
                        == LedgerGridLines.Y)
                        {
                        Color c = Color.FromArgb(64, this.ForeColor);
                        Pen lp = new Pen(c);
                        int y = iy * -1;
                        for(j = y_start; j <= y_stop; j++)
                            {
                            int lq = (int)this.gcell[0, j];
                            // Horizontal lines go at row tops that fall strictly inside the
                            // bitmap, so none is drawn on its top edge; heading and footnote rows
                            // get none.
                            if(lq > 0 && y > 0 && y < by)
                                {
                                if(j > this.hsize &&
                                   j < gsize.Height - this.fsize + 1)
                                    {
                                    g.DrawLine(lp, 0, y, bx - 1, y);
                                    }
                                }
                            y += lq;
                            }
                        lp.Dispose();
                        }
                    if((this.grid_lines & LedgerGridLines.X)
                        == LedgerGridLines.X)
                        {
                        Color c = Color.FromArgb(64, this.ForeColor);
                        Pen lp = new Pen(c);
                        int x = ix * -1;
                        for(int i = 1; i <= this.gsize.Width; i++)
                            {
                            int ls = (int)this.gcell[i, 0];
                            // Vertical lines go at each column's left edge inside the bitmap, in
                            // whatever row range is drawn, headings included.
                            if(ls > 0 && x > 0 && x < bx)
                                {
                                g.DrawLine(lp, x, 0, x, by - 1);
                                }
                            x += ls;
                            }
                        lp.Dispose();
                        }
                    if(this.effects == true)
                        {
                        Color c1 = Color.FromArgb(128, 255, 255, 255);
                        Color c2 = Color.FromArgb(16, 0, 0, 0);
                        int y = iy * -1;
                        for(j = y_start; j <= y_stop; j++)
                            {
                            int ls = (int)this.gcell[0, j];
                            if(ls > 0)
                                {
                                if((y + ls) >= 0 || y < by)
                                    {
                                    if(j > this.hsize &&
                                       j < gsize.Height - this.fsize + 1)
                                        {
                                        // Effects shades each body row with a vertical gradient
                                        // across the full bitmap width.
                                        Rectangle lr 
                                            = new Rectangle(0, y, bx, ls);
                                        Brush b
                                            = new LinearGradientBrush(lr, c1, c2, LinearGradientMode.Vertical);
                                        g.FillRectangle(b, lr);
                                        b.Dispose();
                                        }
                                    }
                                }
                            y += ls;
                            }
                        }
                    }
                }
            attr.Dispose();
            }

        /// <summary>
        /// Translates a client point only when it differs from the last one, keeping the result in
        /// the x_hit fields, and hands that result back through the refs. On a change it moves hot
        /// tracking to the hit cell when it is a body row and turns tracking off otherwise. Returns
        /// whether the point changed, which decides whether the tip is refreshed.
        /// </summary>
        private bool CellTest(int x_test, int y_test,
                              ref int x_cell, ref int y_cell,
                              ref Rectangle r_cell,
                              ref Point p_cell)
            {
            bool Changed = true;

            if(this.x_mouse == x_test &&
               this.y_mouse == y_test)
                {
                Changed = false;
                }
            else
                {
                this.x_mouse = x_test;
                this.y_mouse = y_test;

                this.Translate(this.x_mouse, this.y_mouse,
                              ref this.x_hit, ref this.y_hit,
                              ref this.r_hit, ref this.p_hit);
                }

            x_cell = this.x_hit;
            y_cell = this.y_hit;
            r_cell.X = this.r_hit.X;
            r_cell.Y = this.r_hit.Y;
            r_cell.Width = this.r_hit.Width;
            r_cell.Height = this.r_hit.Height;
            p_cell.X = this.p_hit.X;
            p_cell.Y = this.p_hit.Y;

            if(Changed == true)
                {
                if(y_cell > this.hsize
                    && y_cell <= (this.gsize.Height - this.fsize))
                    {
                    this.CellTrack(x_cell, y_cell, r_cell, p_cell);
                    }
                else
                    {
                    this.CellTrackOff();
                    }
                }

            return Changed;
            }

        private void CellTrackOff()
            {
            this.CellTrack(0, 0, Rectangle.Empty, Point.Empty);
            }

        /// <summary>
        /// Records the hovered cell and redraws only when it changed and HotTracking is on; (0,0)
        /// means none.
        /// </summary>
        private bool CellTrack(int x_cell, int y_cell,
                               Rectangle r_cell, Point p_cell)
            {
            bool Changed = true;

            if(this.x_track == x_cell && this.y_track == y_cell)
                {
                Changed = false;
                }
            else
                {
                this.x_track = x_cell;
                this.y_track = y_cell;

                if(this.track == true)
                    {
                    this.DisplayDraw();
                    }
                }

            return Changed;
            }

        /// <summary>
        /// Clears every selected radio in group g, comparing names without case, asking QueryRadio
        /// for each and raising RadioChange for each one cleared. Returns false if any listener
        /// refused; the clears already made are kept and redrawn then. On success nothing is
        /// redrawn here, since the caller redraws after selecting the new radio.
        /// </summary>
        private bool TryExclusive(string g)
            {
            bool ret = true;

            bool dirty = false;

            int j;
            int i;

            for(j = 1; j <= this.gsize.Height; j++)
                {
                for(i = 1; i <= this.gsize.Width; i++)
                    {
                    if(this.gcell[i, j] is CellItem)
                        {
                        CellItem c;
                        c = (CellItem)this.gcell[i, j];
                        if(c.has_radio == true &&
                           string.Compare(c.rgroup, g, true) == 0 &&
                           c.rstate == true)
                            {
                            bool test = true;
                            if(this.QueryRadio != null)
                                {
                                test = this.QueryRadio(i, j, false);
                                }
                            if(test == true)
                                {
                                c.rstate = false;
                                dirty = true;

                                if(this.RadioChange != null)
		                            {
                                    this.RadioChange(i, j);
		                            }
		                        }
		                    else
		                        {
                                ret = false;
		                        }
		                    }
		                }
                    }
                }

            if(ret == false)
                {
                if(dirty == true)
                    {
                    this.DisplayDraw();
		            }
		        }

            return ret;
            }

        /// <summary>
        /// Receives positions from both smooth scrollers and applies them to the bars; the bars'
        /// ValueChanged handlers then set the scroll indexes, redraw and raise Scrolled. Each value
        /// must lie within its bar's Minimum and Maximum, or setting Value throws.
        /// </summary>
        private void SubScrollToPoint(Point TPos)
            {
            if(this.ScrollH.Value != TPos.X)
                {
                this.ScrollH.Value = TPos.X;
                }
            if(this.ScrollV.Value != TPos.Y)
                {
                this.ScrollV.Value = TPos.Y;
                }
            }

        /// <summary>
        /// Raised with the cell under the pointer when it changes to another fully visible body
        /// cell and with (0,0) when there is none; also raised by BringIntoView with a button, by
        /// MouseLeave and by Reset.
        /// </summary>
        public event EventLedgerCellOver CellOver;

        /// <summary>
        /// Raised on mouse down over a fully visible body cell with its client rectangle and the
        /// point inside it, before auto-selection, links, checkboxes and radios are handled.
        /// </summary>
        public event EventLedgerCellClick CellClick;

        public event EventLedgerLinkClick LinkClick;

        /// <summary>
        /// Asked before a checkbox changes, with the state it would take; returning false vetoes
        /// the change.
        /// </summary>
        public event EventLedgerQueryCheck QueryCheck;

        public event EventLedgerCheckChange CheckChange;

        /// <summary>
        /// Asked before a radio is selected or cleared, including each group member TryExclusive
        /// clears; returning false vetoes.
        /// </summary>
        public event EventLedgerQueryRadio QueryRadio;

        public event EventLedgerRadioChange RadioChange;

        /// <summary>
        /// Raised after the selected column or row changes, by the setters, mouse auto-selection,
        /// inserts, deletes, HeadingSize, FootnoteSize and Reset.
        /// </summary>
        public event EventLedgerSelectChange SelectChange;

        /// <summary>
        /// Raised after a scroll bar value changes, and by Reset when the scroll position was not
        /// at the origin.
        /// </summary>
        public event EventLedgerScrolled Scrolled;

        /// <summary>
        /// Raised on a double click over a body row.
        /// </summary>
        public event EventLedgerDoubleClick CellDoubleClick;

        //*******************************************************************
        // event handlers
        //*******************************************************************

        protected override void OnPaintBackground(PaintEventArgs pevent)
            {
            // do nothing -- prevent erase
            }

        /// <summary>
        /// Paints through a client-sized back buffer: the background, then the body and heading
        /// band drawn into their own bitmaps and copied in through a color matrix whose alpha is
        /// halved when the control is disabled, then the buffer onto the screen in one draw.
        /// OnPaintBackground does nothing, so this buffer is the only paint. The drawing area
        /// excludes both scroll bar strips.
        /// </summary>
        private void Ledger_Paint(object sender, PaintEventArgs e)
            {
            int vsx = SystemInformation.VerticalScrollBarWidth;
            int hsx = SystemInformation.HorizontalScrollBarHeight;

            int cx = ClientSize.Width;
            int cy = ClientSize.Height;
            int lx = cx - vsx;
            int ly = cy - hsx;
            if(lx <= 0 || ly <= 0) return; // Mono paints a control before it has a size (1x1)

            Color fcolor = this.ForeColor;
            Color bcolor = this.BackColor;
            Brush fg = new SolidBrush(fcolor);
            Brush bg = new SolidBrush(bcolor);

            // Selection uses the system highlight colors; links are blue and visited links purple.
            Color sfcolor = Color.FromKnownColor(KnownColor.HighlightText);
            Color sbcolor = Color.FromKnownColor(KnownColor.Highlight);
            Brush fge = new SolidBrush(sfcolor);
            Brush bge = new SolidBrush(sbcolor);

            Color lsfcolor = Color.FromArgb(0, 0, 255);
            Brush lfge = new SolidBrush(lsfcolor);
            Color lvfcolor = Color.FromArgb(128, 0, 128);
            Brush lvfge = new SolidBrush(lvfcolor);

            // The buffer covers the whole client, so a strip whose bar is hidden shows the
            // background.
            Bitmap bb = new Bitmap(cx, cy);
            Graphics gb = Graphics.FromImage(bb);

            if(Application.RenderWithVisualStyles && this.v_s_back)
                {
                VisualStyleRenderer r;
                r = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                r.DrawBackground(gb, new Rectangle(0, 0, bb.Width, bb.Height));
                }
            else
                {
                gb.FillRectangle(bg, 0, 0, bb.Width, bb.Height);
                }

            // effect to apply
            ColorMatrix cmxt = new ColorMatrix();
            cmxt.Matrix00 = 1;
            cmxt.Matrix11 = 1;
            cmxt.Matrix22 = 1;
            // A disabled control draws its whole grid at half alpha; attr is applied to each body
            // and heading bitmap as it is copied in.
            if(this.Enabled == true)
                {
                cmxt.Matrix33 = 1;
                }
            else
                {
                cmxt.Matrix33 = (float)0.5;
                }
            cmxt.Matrix44 = 1;

            ImageAttributes attr = new ImageAttributes();
            attr.SetColorMatrix(cmxt, ColorMatrixFlag.Default,
                                      ColorAdjustType.Bitmap);

            // copy the body to the back
            if(this.ypel.head == 0)
                {
                // No heading part picked and displayed
                Bitmap b_body = new Bitmap(lx, ly);
                // Without a heading height the body bitmap fills the whole drawing area, drawing
                // rows from hsize + 1 with both scroll shifts.
                Graphics g_body = Graphics.FromImage(b_body);

                if(Application.RenderWithVisualStyles && this.v_s_back)
                    {
                    VisualStyleRenderer r;
                    r = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                    r.DrawBackground(g_body, new Rectangle(0, 0,
                                     b_body.Width, b_body.Height));
                    }
                else
                    {
                    g_body.FillRectangle(bg,
                                         0, 0,
                                         b_body.Width, b_body.Height);
                    }

                this.DrawLedger(g_body,
                                this.hsize + 1, this.gsize.Height,
                                this.x_index, this.y_index,
                                lx, ly,
                                fg, fge, bge, lfge, lvfge);

                g_body.Dispose();

                gb.DrawImage(b_body,
                             new Rectangle(0, 0, b_body.Width, b_body.Height),
                             0, 0, b_body.Width, b_body.Height,
                             GraphicsUnit.Pixel,
                             attr);

                b_body.Dispose();
                }
            else if(this.ypel.head > ly)
                {
                // Head part all that happens, all that is seen
                Bitmap b_head = new Bitmap(lx, ly);
                // Headings taller than the view: only the heading rows are drawn, with no vertical
                // shift, and the body is not seen.
                Graphics g_head = Graphics.FromImage(b_head);

                if(Application.RenderWithVisualStyles && this.v_s_back)
                    {
                    VisualStyleRenderer r;
                    r = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                    r.DrawBackground(g_head, new Rectangle(0, 0,
                                     b_head.Width, b_head.Height));
                    }
                else
                    {
                    g_head.FillRectangle(bg,
                                         0, 0,
                                         b_head.Width, b_head.Height);
                    }

                this.DrawLedger(g_head,
                                1, this.hsize,
                                this.x_index, 0,
                                lx, ly,
                                fg, fge, bge, lfge, lvfge);

                g_head.Dispose();

                gb.DrawImage(b_head,
                             new Rectangle(0, 0, b_head.Width, b_head.Height),
                             0, 0, b_head.Width, b_head.Height,
                             GraphicsUnit.Pixel,
                             attr);

                b_head.Dispose();
                }
            else
                {
                // Head and body visible
                // With 1 pixel border grid on the head
                int by = ly - (this.ypel.head + 1);
                // The body goes below a strip of head + 1 pixels, the heading rows plus a
                // one-pixel ForeColor rule. Example: ly 183 and head 32 make the body bitmap 150
                // high, copied in at y 33.
                int bx = lx;
                Bitmap b_body = new Bitmap(bx, by);
                Graphics g_body = Graphics.FromImage(b_body);

                if(Application.RenderWithVisualStyles && this.v_s_back)
                    {
                    VisualStyleRenderer r;
                    r = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                    r.DrawBackground(g_body, new Rectangle(0, 0,
                                     b_body.Width, b_body.Height));
                    }
                else
                    {
                    g_body.FillRectangle(bg,
                                         0, 0,
                                         b_body.Width, b_body.Height);
                    }

                // Body rows are shifted by both scroll indexes; the heading rows below only by the
                // horizontal one, as headings do not scroll vertically.
                this.DrawLedger(g_body,
                                this.hsize + 1, this.gsize.Height,
                                this.x_index, this.y_index,
                                bx, by,
                                fg, fge, bge, lfge, lvfge);

                g_body.Dispose();

                by = this.ypel.head + 1;
                Bitmap b_head = new Bitmap(bx, by);
                Graphics g_head = Graphics.FromImage(b_head);

                if(Application.RenderWithVisualStyles && this.v_s_back)
                    {
                    VisualStyleRenderer r;
                    r = new VisualStyleRenderer(VisualStyleElement.Tab.Body.Normal);
                    r.DrawBackground(g_head, new Rectangle(0, 0,
                                     b_head.Width, b_head.Height));
                    }
                else
                    {
                    g_head.FillRectangle(bg,
                                         0, 0,
                                         b_head.Width, b_head.Height);
                    }

                this.DrawLedger(g_head,
                                1, this.hsize,
                                this.x_index, 0,
                                bx, by,
                                fg, fge, bge, lfge, lvfge);

                Color c = this.ForeColor;
                Pen lp = new Pen(c);
                // The rule lies on the last pixel row of the heading bitmap.
                g_head.DrawLine(lp,
                                0, by - 1,
                                bx - 1, by - 1);
                lp.Dispose();

                g_head.Dispose();

                gb.DrawImage(b_head,
                              new Rectangle(0, 0, b_head.Width, b_head.Height),
                              0, 0, b_head.Width, b_head.Height,
                              GraphicsUnit.Pixel,
                              attr);

                gb.DrawImage(b_body,
                              new Rectangle(0, by, b_body.Width, b_body.Height),
                              0, 0, b_body.Width, b_body.Height,
                              GraphicsUnit.Pixel,
                              attr);

                b_head.Dispose();
                b_body.Dispose();
                }

            gb.Dispose();
            e.Graphics.DrawImage(bb, 0, 0);
            bb.Dispose();

            attr.Dispose();

            lfge.Dispose();
            lvfge.Dispose();

            bge.Dispose();
            fge.Dispose();
            bg.Dispose();
            fg.Dispose();

            return;
            }

        /// <summary>
        /// Zero-sized client areas are skipped; otherwise the bars are refitted and the grid
        /// redrawn without a full NewLayout, since the content extent does not depend on the
        /// control's size.
        /// </summary>
        private void Ledger_Resize(object sender, EventArgs e)
            {
            if(this.ClientSize.Width != 0 && this.ClientSize.Height != 0)
                {
                this.ScrollResize();
                this.DisplayDraw();
                }
            return;
            }

        /// <summary>
        /// Uses the current cursor position, since the double-click event carries no point, and
        /// raises CellDoubleClick only for a hit on a body row; disabled cells give no hit.
        /// </summary>
        private void Ledger_DoubleClick(object sender, EventArgs e)
            {
            this.t_popup.DisplayOff();

            Point p = Cursor.Position;
            Point m = this.PointToClient(p);

            int x_cell = 0;
            int y_cell = 0;
            Rectangle r_cell = Rectangle.Empty;
            Point p_cell = Point.Empty;
            this.Translate(m.X, m.Y, ref x_cell, ref y_cell,
                           ref r_cell, ref p_cell);

            if(y_cell > this.hsize
                && y_cell <= (this.gsize.Height - this.fsize))
                {
                if(this.CellDoubleClick != null)
                    {
                    this.CellDoubleClick(x_cell, y_cell);
                    }
                }

            return;
            }

        /// <summary>
        /// Updates hover and tip, then raises CellOver when the fully visible body cell under the
        /// pointer changes, with (0,0) when there is none, and finally sets the hand cursor over a
        /// link's image or text. A CellOver handler that calls Reset stops the cursor step.
        /// </summary>
        private void Ledger_MouseMove(object sender, MouseEventArgs e)
            {
            int x_cell = 0;
            int y_cell = 0;
            Rectangle r_cell = Rectangle.Empty;
            Point p_cell = Point.Empty;

            bool changed = this.CellTest(e.X, e.Y, ref x_cell, ref y_cell,
					             ref r_cell, ref p_cell);

            if(changed == true)
                {
                this.ResolveTip();
                }

            this.interrupt = false;
            int x_target = 0;
            int y_target = 0;
            // Only fully visible body cells become the target; anything else reports (0,0).
            if(this.QualifyView(r_cell))
                {
                x_target = x_cell;
                y_target = y_cell;
                }

            if(this.x_event != x_target || this.y_event != y_target)
                {
                this.x_event = x_target;
                this.y_event = y_target;

                if(this.CellOver != null)
                    {
                    this.CellOver(this.x_event, this.y_event);
                    }
                }

            if(this.interrupt == false)
                {
                bool showhand = false;

                if(x_cell > 0 &&
                   y_cell > 0)
                    {
                    if(this.gcell[x_cell, y_cell] is CellItem)
                        {
                        CellItem c;
		                c = (CellItem)this.gcell[x_cell, y_cell];
 
                        if(c.is_link == true)
                            {
                            Size s = SpanSize(c, x_cell, y_cell);
                            // p_cell is relative to the cell, matching the hit tests, which place
                            // content at Point.Empty.
                            if(c.HitImage(s, p_cell) ||
                               c.HitText(s, p_cell))
                                {
                                showhand = true;
                                }
                            }
                        }
                    }

                if(showhand == true)
                    {
                    Cursor = Cursors.Hand;
                    }
                else
                    {
                    Cursor = null;
                    }
                }
  
            return;
            }

        /// <summary>
        /// Takes focus, which the wheel handler requires, then handles the press in stages:
        /// CellOver for a changed target, CellClick for a fully visible body cell, auto-selection,
        /// a link click, then a checkbox toggle and a radio selection. Each stage runs only if no
        /// handler reset the control during the ones before; links, checkboxes and radios react to
        /// the left button only.
        /// </summary>
        private void Ledger_MouseDown(object sender, MouseEventArgs e)
            {
            if(this.Focused == false)
                {
                this.Focus();
                }

            int x_cell = 0;
            int y_cell = 0;
            Rectangle r_cell = Rectangle.Empty;
            Point p_cell = Point.Empty;

            this.CellTest(e.X, e.Y, ref x_cell, ref y_cell,
                          ref r_cell, ref p_cell);

            this.t_popup.DisplayOff();

            this.interrupt = false;
            int x_target = 0;
            int y_target = 0;
            if(this.QualifyView(r_cell))
                {
                x_target = x_cell;
                y_target = y_cell;
                }

            if(this.x_event != x_target || this.y_event != y_target)
                {
                this.x_event = x_target;
                this.y_event = y_target;

                if(this.CellOver != null)
                    {
                    this.CellOver(this.x_event, this.y_event);
                    }
                }

            if(this.interrupt == false)
                {
                if(x_target > 0 && y_target > 0 &&
                   this.CellClick != null)
                    {
                    this.CellClick(x_cell, y_cell,
                                   r_cell, p_cell, e.Button);
                    }

                if(this.interrupt == false)
                    {
                    bool redraw = false;

                    if((this.auto_sel & LedgerAutoSelect.X)
                        == LedgerAutoSelect.X)
                        {
                        // Column auto-selection takes any hit, heading rows and partly visible
                        // cells included, stored 0-based.
                        if(x_cell > 0 &&
                           this.sel_x != (x_cell-1))
                            {
                            this.sel_x = x_cell - 1;
                            redraw = true;
                            }
                        }

                    if((this.auto_sel & LedgerAutoSelect.Y)
                        == LedgerAutoSelect.Y)
                        {
                        // Row auto-selection takes body rows only, stored 0-based after the
                        // headings.
                        if(y_cell > this.hsize
                            && y_cell <= (this.gsize.Height - this.fsize)
                            && this.sel_y != (y_cell - 1 - this.hsize))
                            {
                            this.sel_y = y_cell - 1 - this.hsize;
                            redraw = true;
                            }
                        }

                    if(redraw == true)
                        {
                        this.DisplayDraw();
                        if(this.SelectChange != null)
                            {
                            this.SelectChange();
                            }
                        }

                    if(this.interrupt == false)
                        {
                        if(e.Button == MouseButtons.Left
                        && x_cell > 0
                        && y_cell > 0
                        && this.gcell[x_cell, y_cell] is CellItem)
                            {
                            CellItem c;
                            c = (CellItem)this.gcell[x_cell, y_cell];
                            if(c.is_link == true)
                                {
                                Size s = SpanSize(c, x_cell, y_cell);
                                if(c.HitImage(s, p_cell) ||
                                   c.HitText(s, p_cell))
                                    {
                                    if(this.LinkClick != null)
                                        {
                                        this.LinkClick(x_cell,
                                                       y_cell,
                                                       e.Button);
                                        }
                                    }
                                }
                            }

                        if(this.interrupt == false)
                            {
                            if(e.Button == MouseButtons.Left
                            && x_cell > 0
                            && y_cell > 0
                            && this.gcell[x_cell, y_cell] is CellItem)
                                {
                                CellItem c;
                                c = (CellItem)this.gcell[x_cell, y_cell];
                                Size s = SpanSize(c, x_cell, y_cell);
                                // A click on the checkbox glyph flips its state unless QueryCheck
                                // refuses, as SetCheck would.
                                if(c.HitCheck(s, p_cell) == true)
                                    {
                                    bool test = true;
                                    if(this.QueryCheck != null)
                                        {
                                        test = this.QueryCheck(x_cell, y_cell,
                                               !c.bstate);
                                        }
                                    if(test == true)
                                        {
                                        c.bstate = !c.bstate;
                                        this.DisplayDraw();

                                        if(this.CheckChange != null)
		                                    {
                                            this.CheckChange(x_cell, y_cell);
		                                    }
		                                }
                                    }
                                }

                            if(e.Button == MouseButtons.Left
                            && x_cell > 0
                            && y_cell > 0
                            && this.gcell[x_cell, y_cell] is CellItem)
                                {
                                CellItem c;
                                c = (CellItem)this.gcell[x_cell, y_cell];
                                Size s = SpanSize(c, x_cell, y_cell);
                                // Only an unselected radio reacts; clicking a selected one does
                                // not clear it.
                                if(c.HitRadio(s, p_cell) == true
                                && c.rstate == false)
                                    {
                                    bool test = true;
                                    if(this.QueryRadio != null)
                                        {
                                        test = this.QueryRadio(x_cell,
                                               y_cell, true);
                                        }
                                    if(test == true)
                                        {
                                        bool doit = this.TryExclusive(c.rgroup);
                                        if(doit == true)
                                            {
                                            c.rstate = true;
                                            this.DisplayDraw();

                                            if(this.RadioChange != null)
		                                        {
                                                this.RadioChange(x_cell, y_cell);
		                                        }
		                                    }
		                                }
                                    }
                                }
                            }
                        }
                    }
                }

            return;
            }

        /// <summary>
        /// Clears the hover cache, tracking, tip and cursor, and raises CellOver with (0,0) if a
        /// cell had been reported.
        /// </summary>
        private void Ledger_MouseLeave(object sender, EventArgs e)
            {
            this.Cursor = null;

            this.x_mouse = -1;
            this.y_mouse = -1;

            this.x_hit = 0;
            this.y_hit = 0;
            this.r_hit = Rectangle.Empty;
            this.p_hit = Point.Empty;

            this.CellTrackOff();
            this.t_popup.DisplayOff();

            bool EventExists = false;
            if(this.x_event != 0 || this.y_event != 0)
                {
                EventExists = true;
		        }
            this.x_event = 0;
            this.y_event = 0;
            if(EventExists == true && this.CellOver != null)
	            {
                this.CellOver(this.x_event, this.y_event);
		        }

            return;
            }

        /// <summary>
        /// Scrolls the body vertically only, and only when the control has focus and the vertical
        /// bar shows; ignored while a BringIntoView scroll runs. The wheel delta becomes a push for
        /// MyWheel, with the largest allowed scroll positions as the limit.
        /// </summary>
        private void Ledger_MouseWheel(object sender, MouseEventArgs e)
            {
            if(this.Focused == true)
                {
                if(this.ScrollV.Visible == true)
                    {
                    Size limit = Size.Empty;
                    if(this.ScrollH.Visible == true)
                        {
                        limit.Width = this.xpel - this.ScrollH.Size.Width;
                        }
                    if(this.ScrollV.Visible == true)
                        {
                        limit.Height = this.ypel.body - this.ScrollV.Size.Height;
                        }

                    // Example: one notch up (delta 120) with 3 scroll lines gives dy 3; with a
                    // 13-pixel font pdis is 2, so the push is (0, -6).
                    int dy
                        = e.Delta * SystemInformation.MouseWheelScrollLines / 120;

                    if(dy != 0 && this.MyScroll.Busy == false)
                        {
                        int pdis = (this.Font.Height) / 6;
                        this.MyWheel.Force(
                            new Point(this.x_index, this.y_index),
                            limit,
                            new Point(0, dy * -1 * pdis));
                        this.TimerAnim.Enabled = true;
                        }
                    }
                }

            return;
            }

        private void Ledger_EnabledChanged(object sender, EventArgs e)
            {
            this.DisplayDraw();

            return;
            }

        /// <summary>
        /// Advances both animators each tick and stops the timer when neither has more to do, which
        /// also ends the wait loop in ResolveView. The &amp;&amp; stops evaluating once
        /// MyScroll.Timer returns true, so the wheel takes no step on ticks where the scroll
        /// animation is still running.
        /// </summary>
        private void TimerAnim_Tick(object sender, EventArgs e)
           {
            if(this.MyScroll.Timer() == false &&
               this.MyWheel.Timer() == false)
                {
                this.TimerAnim.Enabled = false;
                }

            return;
            }

        /// <summary>
        /// Scroll bar changes, by the user or through SubScrollToPoint, land here: the tip is
        /// hidden, the new value becomes the scroll index used by painting and Translate, and
        /// Scrolled is raised after the redraw.
        /// </summary>
        private void ScrollV_ValueChanged(object sender, EventArgs e)
            {
            this.t_popup.DisplayOff();
            this.y_index = ScrollV.Value;
            this.DisplayDraw();
            this.ResolveMouse();

            if(this.Scrolled != null)
                {
                this.Scrolled();
                }

            return;
            }

        /// <summary>
        /// Horizontal counterpart: the bar value becomes x_index.
        /// </summary>
        private void ScrollH_ValueChanged(object sender, EventArgs e)
            {
            this.t_popup.DisplayOff();
            this.x_index = ScrollH.Value;
            this.DisplayDraw();
            this.ResolveMouse();

            if(this.Scrolled != null)
                {
                this.Scrolled();
                }

            return;
            }

        //*******************************************************************
        // serial members
        //*******************************************************************
        // private
        private SmoothWheel MyWheel;
        /// <summary>
        /// MyScroll animates BringIntoView scrolls and MyWheel wheel pushes; both report positions
        /// through SubScrollToPoint.
        /// </summary>
        private SmoothScroll MyScroll;
        // private data
        private System.Windows.Forms.Timer TimerAnim;
        private System.Windows.Forms.VScrollBar ScrollV;
        private System.Windows.Forms.HScrollBar ScrollH;
        /// <summary>
        /// Last client point seen by CellTest; -1 forces a new translation.
        /// </summary>
        private int x_mouse;
        private int y_mouse;
        /// <summary>
        /// Result of translating that point: cell indexes, client rectangle and offset inside the
        /// cell; (0,0) when nothing was hit.
        /// </summary>
        private int x_hit;
        private int y_hit;
        private Rectangle r_hit;
        private Point p_hit;
        private TipPopup t_popup;
        private int t_offset;
        private int t_on;
        private int t_off;
        private bool t_active;
        /// <summary>
        /// Hovered body cell for hot tracking and tips; (0,0) when none.
        /// </summary>
        private int x_track;
        private int y_track;
        private bool track;
        /// <summary>
        /// Cell last reported through CellOver; (0,0) when none, so a change can be detected.
        /// </summary>
        private int x_event;
        private int y_event;
        private int x_size;
        private int y_size;
        /// <summary>
        /// Font and brush caches; cells hold indexes into them, -1 meaning the control's own font
        /// or color.
        /// </summary>
        private ArrayList flist;
        private ArrayList blist;
        /// <summary>
        /// Current font for cells set from now on; read by DoText, MeasureText and SizeToFit.
        /// </summary>
        public string FontName;
        public int FontSize;
        public bool FontBold;
        public bool FontUnder;
        public bool FontItalic;
        public bool FontStrike;
        /// <summary>
        /// Current background, text and highlight colors for cells set from now on; Repaint
        /// re-applies the first two to existing cells.
        /// </summary>
        public Color ColorOfBack;
        public Color ColorOfText;
        public Color ColorOfHighlight;
        /// <summary>
        /// Current alignment, 0 to 2, copied into cells by DoCommon.
        /// </summary>
        private int x_align;
        private int y_align;
        private bool v_s_back;
        private bool effects;
        private LedgerGridLines grid_lines;
        private LedgerAutoSelect auto_sel;
        /// <summary>
        /// 0-based selected column and body row, -1 for none.
        /// </summary>
        private int sel_x;
        private int sel_y;
        private bool scroll_v;
        private bool scroll_h;
        /// <summary>
        /// Number of heading rows at the top and footnote rows at the bottom.
        /// </summary>
        private int hsize;
        private int fsize;
        private bool suspended;
        /// <summary>
        /// Scroll offsets in pixels: x_index shifts the whole grid, y_index the body only.
        /// </summary>
        private int x_index;
        private int y_index;
        /// <summary>
        /// Content extent from PixelTotal: total width, and heading and body heights.
        /// </summary>
        private int xpel;
        private PixelSize ypel;
        /// <summary>
        /// gsize counts columns and rows; gcell is one larger each way, with column widths in row
        /// 0, row heights in column 0, and null or a CellItem at every 1-based position.
        /// </summary>
        private Size gsize;
        private object[,] gcell;
        /// <summary>
        /// Cleared before a mouse or BringIntoView event sequence and set by Reset; checked between
        /// steps to stop after a handler reset the control.
        /// </summary>
        private bool interrupt;
        private Size size_of_check;
        private Size size_of_radio;

        //*******************************************************************
        // subclasses
        //*******************************************************************

        protected class MyFont
            {
            /// <summary>
            /// A cached font in pixel units, shared by every cell whose fnum points at it.
            /// </summary>
            public Font f;

            public MyFont(string fname, int fsize, FontStyle fstyle)
                {
                this.f = new Font(fname, fsize, fstyle, GraphicsUnit.Pixel, 0);
                }

            ~MyFont()
                {
                this.Free();
                }

            public void Free()
                {
                this.f.Dispose();
                }

            /// <summary>
            /// Matches on name ignoring case, size and style; the float size is compared with the
            /// whole-number size it was built from.
            /// </summary>
            public bool Test(string fname, int fsize, FontStyle fstyle)
                {
                bool ret = false;

                if(string.Compare(this.f.Name, fname, true) == 0
                && this.f.Size == fsize
                && this.f.Style == fstyle)
                    {
                    ret = true;
                    }

                return ret;
                }
            }

        protected class MyBrush
            {
            public SolidBrush b;

            public MyBrush(Color bcolor)
                {
                this.b = new SolidBrush(bcolor);
                }

            ~MyBrush()
                {
                this.Free();
                }

            public void Free()
                {
                this.b.Dispose();
                }

            /// <summary>
            /// Compares the four channels only, so a named color and an ARGB color of the same
            /// value share a brush.
            /// </summary>
            public bool Test(Color bcolor)
                {
                bool ret = false;

                if(this.b.Color.A == bcolor.A
                && this.b.Color.R == bcolor.R
                && this.b.Color.G == bcolor.G
                && this.b.Color.B == bcolor.B)
                    {
                    ret = true;
                    }

                return ret;
                }
            }

        /// <summary>
        /// One grid cell: state, layout settings and content, with indexes into the control's font
        /// and brush caches. Its content is a row of up to four parts, checkbox, radio, image and
        /// text, laid out by DSize, DPos and the Rect methods.
        /// </summary>
        protected class CellItem
            {
            public bool enable;

            /// <summary>
            /// Background brush index; -1 leaves the background unfilled.
            /// </summary>
            public int bnum_back;

            public int x_align;
            public int y_align;

            public int x_span;
            public int y_span;

            /// <summary>
            /// fnum indexes the font cache, -1 for the control's Font; bnum_text likewise for the
            /// text brush.
            /// </summary>
            public int fnum;
            public int bnum_text;

            public object tag;

            public string tstring;
            /// <summary>
            /// Measured text size, set together with the text.
            /// </summary>
            public Size tsize;

            public string hstring;

            public bool has_check;
            /// <summary>
            /// Glyph sizes stay empty while the part is absent, so DSize adds nothing for them.
            /// </summary>
            public Size bsize;
            public bool bstate;

            public bool has_radio;
            public string rgroup;
            public Size rsize;
            public bool rstate;

            public Bitmap ibitmap;
            /// <summary>
            /// Factor applied to the bitmap's pixel size for layout and drawing.
            /// </summary>
            public float iscale;

            public bool is_link;
            public bool is_visited;

            public LedgerCellLines cell_lines;
            public bool is_highlight;
            /// <summary>
            /// Highlight color captured by SetHighlight.
            /// </summary>
            public Color c_o_h;

            public CellItem()
                {
                this.enable = true;

                this.bnum_back = -1;

                this.x_align = 0;
                this.y_align = 0;

                this.x_span = 1;
                this.y_span = 1;

                this.fnum = -1;
                this.bnum_text = -1;

                this.tag = null;

                this.tstring = string.Empty;
                this.tsize = Size.Empty;

                this.hstring = string.Empty;

                this.has_check = false;
                this.bsize = Size.Empty;
                this.bstate = false;

                this.has_radio = false;
                this.rgroup = string.Empty;
                this.rsize = Size.Empty;
                this.rstate = false;

                this.ibitmap = null;
                this.iscale = 1;

                this.is_link = false;
                this.is_visited = false;

                this.cell_lines = LedgerCellLines.None;
                this.is_highlight = false;
                this.c_o_h = Color.Empty;
                }

            /// <summary>
            /// Also disposes a held bitmap when the cell is collected.
            /// </summary>
            ~CellItem()
                {
                this.Free();
                }

            public bool has_text
                {
                get
                    {
                    bool ret = false;

                    if(this.tstring.Length > 0)
                        {
                        ret = true;
                        }

                    return ret;
                    }
                }

            public bool has_hint
                {
                get
                    {
                    bool ret = false;

                    if(this.hstring.Length > 0)
                        {
                        ret = true;
                        }

                    return ret;
                    }
                }

            public bool has_image
                {
                get
                    {
                    bool ret = false;

                    if(this.ibitmap != null)
                        {
                        ret = true;
                        }

                    return ret;
                    }
                }

            // for CtrlLedger only
            public static int XPad = 2;
            // for CtrlLedger only
            public static int YPad = 1;

            // for CtrlLedger only
            public void Free()
                {
                if(this.ibitmap != null)
                    {
                    this.ibitmap.Dispose();
                    }
                }

            // for CtrlLedger only
            public Size DSize
                {
                // Width is the sum of each present part plus XPad on both sides; height is the
                // tallest part plus YPad above and below. Example: a 13 by 13 checkbox and 40 by
                // 15 text give 2+13+2+2+40+2 = 61 by max(15, 17) = 17.
                get
                    {
                    Size ret = Size.Empty;

                    if(this.has_check == true)
                        {
                        ret.Width
                            += CellItem.XPad
                            + this.bsize.Width
                            + CellItem.XPad;
                        ret.Height
                            = Math.Max(ret.Height,
                            CellItem.YPad
                            + this.bsize.Height
                            + CellItem.YPad);
                        }

                    if(this.has_radio == true)
                        {
                        ret.Width
                            += CellItem.XPad
                            + this.rsize.Width
                            + CellItem.XPad;
                        ret.Height
                            = Math.Max(ret.Height,
                            CellItem.YPad
                            + this.rsize.Height
                            + CellItem.YPad);
                        }

                    if(this.has_image == true)
                        {
                        // The image counts at its scaled size, truncated; example: 32 by 32 at 0.5
                        // is 16 by 16.
                        Size size = new Size((int)(this.ibitmap.Size.Width * this.iscale), (int)(this.ibitmap.Size.Height * this.iscale));

                        ret.Width
                            += CellItem.XPad
                            + size.Width
                            + CellItem.XPad;
                        ret.Height
                            = Math.Max(ret.Height,
                            CellItem.YPad
                            + size.Height
                            + CellItem.YPad);
                        }

                    if(this.has_text == true)
                        {
                        ret.Width
                            += CellItem.XPad
                            + this.tsize.Width
                            + CellItem.XPad;
                        ret.Height
                            = Math.Max(ret.Height,
                            CellItem.YPad
                            + this.tsize.Height
                            + CellItem.YPad);
                        }

                    return ret;
                    }
                }

            // for CtrlLedger only
            public Point DPos(Point cpos, Size csize, Size dsize)
                {
                // Top-left of a content block of size dsize inside a cell at cpos of size csize.
                // Example: a 61-wide block centred in an 80-wide cell starts 9 pixels in (19 / 2
                // rounded down); content wider than the cell gives a negative offset and overflows
                // to the left.
                Point ret = new Point(cpos.X, cpos.Y);

                switch(this.x_align)
                    {
                    case 1:
                        ret.X += (csize.Width - dsize.Width) / 2;
                        break;
                    case 2:
                        ret.X += (csize.Width - dsize.Width);
                        break;
                    case 0:
                        break;
                    }

                switch(this.y_align)
                    {
                    case 1:
                        ret.Y += (csize.Height - dsize.Height) / 2;
                        break;
                    case 2:
                        ret.Y += (csize.Height - dsize.Height);
                        break;
                    case 0:
                        break;
                    }

                return ret;
                }

            // for CtrlLedger only
            public Rectangle BRect(Point cpos, Size csize)
                {
                // The checkbox sits first, XPad in, centred vertically within the block.
                Size dsize = this.DSize;
                Point dpos = this.DPos(cpos, csize, dsize);
                Point mpos = new Point(dpos.X, dpos.Y);

                mpos.X += CellItem.XPad;
                mpos.Y += (dsize.Height - this.bsize.Height) / 2;

                return new Rectangle(mpos, this.bsize);
                }

            // for CtrlLedger only
            public Rectangle RRect(Point cpos, Size csize)
                {
                // The radio follows the checkbox when there is one.
                Size dsize = this.DSize;
                Point dpos = this.DPos(cpos, csize, dsize);
                Point mpos = new Point(dpos.X, dpos.Y);

                if(this.has_check == true)
                    {
                    mpos.X += CellItem.XPad + this.bsize.Width;
                    }

                mpos.X += CellItem.XPad;
                mpos.Y += (dsize.Height - this.rsize.Height) / 2;

                return new Rectangle(mpos, this.rsize);
                }

            // for CtrlLedger only
            public Rectangle IRect(Point cpos, Size csize)
                {
                // Needs a bitmap, so callers test has_image first; the image follows the checkbox
                // and radio.
                Size dsize = this.DSize;
                Point dpos = this.DPos(cpos, csize, dsize);
                Point mpos = new Point(dpos.X, dpos.Y);

                if(this.has_check == true)
                    {
                    mpos.X += CellItem.XPad + this.bsize.Width;
                    }
                if(this.has_radio == true)
                    {
                    mpos.X += CellItem.XPad + this.rsize.Width;
                    }

                Size size = new Size((int)(this.ibitmap.Size.Width * this.iscale), (int)(this.ibitmap.Size.Height * this.iscale));
                mpos.X += CellItem.XPad;
                mpos.Y += (dsize.Height - size.Height) / 2;

                return new Rectangle(mpos, size);
                }

            // for CtrlLedger only
            public Rectangle TRect(Point cpos, Size csize)
                {
                // Text comes last, after whichever other parts are present.
                Size dsize = this.DSize;
                Point dpos = this.DPos(cpos, csize, dsize);
                Point mpos = new Point(dpos.X, dpos.Y);

                if(this.has_check == true)
                    {
                    mpos.X += CellItem.XPad + this.bsize.Width;
                    }
                if(this.has_radio == true)
                    {
                    mpos.X += CellItem.XPad + this.rsize.Width;
                    }
                if(this.has_image == true)
                    {
                    Size size = new Size((int)(this.ibitmap.Size.Width * this.iscale), (int)(this.ibitmap.Size.Height * this.iscale));
                    mpos.X += CellItem.XPad + size.Width;
                    }

                mpos.X += CellItem.XPad;
                mpos.Y += (dsize.Height - this.tsize.Height) / 2;

                return new Rectangle(mpos, this.tsize);
                }

            // for CtrlLedger only
            public bool HitCheck(Size csize, Point p)
                {
                // p is relative to the cell's top-left, so the rectangle is built at Point.Empty;
                // csize should be the spanned size used for drawing.
                bool ret = false;

                if(this.has_check == true)
                    {
                    ret = this.BRect(Point.Empty, csize).Contains(p);
                    }

                return ret;
                }

            // for CtrlLedger only
            public bool HitRadio(Size csize, Point p)
                {
                bool ret = false;

                if(this.has_radio == true)
                    {
                    ret = this.RRect(Point.Empty, csize).Contains(p);
                    }

                return ret;
                }

            // for CtrlLedger only
            public bool HitImage(Size csize, Point p)
                {
                bool ret = false;

                if(this.has_image == true)
                    {
                    ret = this.IRect(Point.Empty, csize).Contains(p);
                    }

                return ret;
                }

            // for CtrlLedger only
            public bool HitText(Size csize, Point p)
                {
                bool ret = false;

                if(this.has_text == true)
                    {
                    ret = this.TRect(Point.Empty, csize).Contains(p);
                    }

                return ret;
                }
            }

	    /// <summary>
	    /// Heights from PixelTotal: head is the pixel height of the heading band, body the content
	    /// height below it.
	    /// </summary>
	    protected class PixelSize
		    {
		    public int head;
		    public int body;

		    public PixelSize()
			    {
			    this.head = 0;
			    this.body = 0;
		        }

		    public PixelSize(int head, int body)
			    {
			    this.head = head;
			    this.body = body;
		        }
	        }
        }
    }
