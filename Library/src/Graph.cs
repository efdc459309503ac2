/*
 * Builds a chart from labelled columns, numeric rows, data series or pie wedges, and renders it
 * into a bitmap or onto any Graphics surface. It also saves and loads all of its settings in a
 * tagged binary record format. Callers fill the lists with ColumnAdd, RowAdd, DataAdd, SetValue,
 * WedgeAdd and SetShare, or let AutoColumn and AutoRow derive them. Render fits the target to
 * my_ratio and paints backdrop and wallpaper. It then draws one of four things: a custom bitmap, a
 * custom chart, the Draw3d scene (ModeRender 0) or a flat ChartList (ModeRender 1). Both built-in
 * engines rebuild a LayoutGraph on every render to turn stacked series into spans normalised to
 * the value range. FileOut writes a header and then tagged records ending in 0x00; FileIn resets
 * the graph and replays those records through the public setters, so the same validation applies
 * on load.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

using Library;

namespace Library
	{
	/// <summary>
	/// Holds all chart state in ArrayLists of the nested record types; a wedge list that is not
	/// empty turns every render into a pie and ignores the series.
	/// </summary>
	public class Graph
		{
		#region Constants

		// Option flags
		public static int OptionStack         = 0x00000001;
		/// <summary>
		/// MaskPlus and MaskMinus are per-series flags read by MyData.Draw; MaskPlus hides positive
		/// values and MaskMinus hides negative ones, and zero is never hidden.
		/// </summary>
		public static int OptionMaskPlus      = 0x00000010;
		public static int OptionMaskMinus     = 0x00000020;
		/// <summary>
		/// Used only by area series (type 1) in the 3-D engine: each segment gets both end caps,
		/// and its right edge reuses the previous point's heights, so the area is drawn as flat
		/// steps.
		/// </summary>
		public static int OptionAreaPlateau   = 0x00000100;

		/// <summary>
		/// Shares its value with OptionStack but is tested only against a wedge's option field; it
		/// pushes that wedge out from the pie centre along its mid-angle.
		/// </summary>
		public static int OptionBreakout      = 0x00000001;

		#endregion

		#region Types

		/// <summary>
		/// The file header that FileOut writes and FileIn checks with Test, so foreign files are
		/// rejected before any record is read.
		/// </summary>
		protected class GraphHead : FileHead
			{
			public GraphHead() : base("Graph",0x01,0x00)
				{
				}
			}

		/// <summary>
		/// One legend line: the text shown and its swatch colour, built by PaintLegend from either
		/// the wedges or the series.
		/// </summary>
		protected class GraphLegend
			{
			public string		ID;
			public Color		c_draw;

			public GraphLegend(string ID,Color c_draw)
				{
				this.ID=ID;
				this.c_draw=c_draw;
				}
			}

		/// <summary>
		/// Title lines plus their line height as a fraction of the drawing height; TitleText keeps
		/// that fraction between 0.05 and 0.20.
		/// </summary>
		protected class MyTitle
			{
			public string[]		text;
			public float		s_text;

			public MyTitle()
				{
				Reset();
				}

			public void
			Reset()
				{
				text=new string[0];
				s_text=0.0F;
				}
			}

		/// <summary>
		/// Mode 1 limits the drawn index range of every series to index_min..index_max in the 3-D
		/// engine; mode 0 means no limit, and the flat engine does not read it.
		/// </summary>
		protected class MyClip
			{
			public int			mode;
			public int			index_min;
			public int			index_max;

			public MyClip()
				{
				Reset();
				}

			public void
			Reset()
				{
				mode=0;
				index_min=0;
				index_max=0;
				}
			}

		/// <summary>
		/// Backdrop fill: mode 0 paints nothing, mode 1 fills with c_from, and mode 2 fades from
		/// c_from at the top to c_to at the bottom.
		/// </summary>
		protected class MyBack
			{
			public int			mode;
			public Color		c_from;
			public Color 		c_to;

			public MyBack()
				{
				Reset();
				}

			public void
			Reset()
				{
				mode=0;
				c_from=Color.Black;
				c_to=Color.Black;
				}

			public void
			Paint(Graphics g_draw)
				{
				// Mode 0 leaves the surface untouched, so whatever is already there shows through
				// behind the wallpaper and chart.
				if (mode==0) return;

				RectangleF	r_draw=g_draw.VisibleClipBounds;
				int		x_draw=(int)r_draw.Width;
				int		y_draw=(int)g_draw.VisibleClipBounds.Height;

				// The backdrop is painted into a scratch bitmap the size of the visible clip,
				// which is then copied onto the target at its origin.
				Bitmap		b_draw=new Bitmap(x_draw,y_draw);
				Graphics	g_temp=Graphics.FromImage(b_draw);

				switch (mode)
					{
					case 1:
						{
						Brush brush=new SolidBrush(c_from);
						g_temp.FillRectangle(brush,0,0,x_draw,y_draw);
						brush.Dispose();
						break;
						}

					case 2:
						{
						// The fade uses 48 horizontal bands: the first 2 are pure c_from, the next
						// 44 interpolate, and the last 2 are pure c_to. For example, band 45 gives
						// j=43, which is c_from plus 43/44 of each channel difference. Integer
						// division keeps every channel between the two end values, so
						// Color.FromArgb never sees a value outside 0..255.
						int	slice=48;
						int	seamp=2;
						int	sslow=slice-seamp*2;
						int	dcolr=c_to.R-c_from.R;
						int	dcolg=c_to.G-c_from.G;
						int	dcolb=c_to.B-c_from.B;

						for (int i=0;i<slice;i++)
							{
							Color color=Color.Empty;

							if (i < seamp) color=c_from;
							else
								{
								int j=i-seamp;

								if (j < sslow) color=Color.FromArgb(
									   c_from.R+dcolr*j/sslow,
									   c_from.G+dcolg*j/sslow,
									   c_from.B+dcolb*j/sslow);
								else color=c_to;
								}

							Brush brush=new SolidBrush(color);
							// Each band is one pixel taller than y_draw/slice, so truncated
							// positions leave no gap; with a height of 600, band 1 starts at 12
							// and is 13 pixels tall.
							g_temp.FillRectangle(brush,0,
								 y_draw*i/slice,x_draw,y_draw/slice+1);
							brush.Dispose();
							}
						break;
						}
					}

				g_temp.Dispose();

				g_draw.DrawImage(b_draw,0,0);
				b_draw.Dispose();
				}
			}

		/// <summary>
		/// Wallpaper image, drawn centred in mode 1, tiled in mode 2 and stretched over the whole
		/// surface in mode 3; it owns the bitmap and disposes it when it is replaced or finalised.
		/// </summary>
		protected class MyPaper
			{
			public int			mode;
			private Bitmap		b_draw;

			public MyPaper()
				{
				Reset();
				}

			~MyPaper()
				{
				if (b_draw != null) b_draw.Dispose();
				}

			public void
			Reset()
				{
				mode=0;
				// Going through the property rather than the field disposes any current bitmap
				// before clearing it.
				b_paper=null;
				}

			public Bitmap b_paper
				{
				get
					{
					return b_draw;
					}
				set
					{
					// Assigning a new image disposes the previous one first, so callers must not
					// keep using a bitmap after handing over its replacement.
					if (b_draw != null) b_draw.Dispose();
					b_draw=value;
					}
				}

			public void
			Paint(Graphics g_draw)
				{
				if (mode==0) return;
				if (b_draw==null) return;

				RectangleF	r_draw=g_draw.VisibleClipBounds;
				int		x_draw=(int)r_draw.Width;
				int		y_draw=(int)g_draw.VisibleClipBounds.Height;

				switch (mode)
					{
					case 1:
						{
						// The offsets go negative when the image is larger than the surface, which
						// centres it and crops all four sides equally.
						int x=(x_draw-b_draw.Width)/2;
						int y=(y_draw-b_draw.Height)/2;

						g_draw.DrawImage(b_draw,x,y);
						return;
						}

					case 2:
						{
						int x=0,y=0;

						// Tiles are laid left to right, wrapping to a new row once x reaches the
						// width; the do-while draws at least one tile even on an empty surface.
						do	{
							g_draw.DrawImage(b_draw,x,y);
							x=x+b_paper.Width;

							if (x >= x_draw)
								{
								x=0;
								y=y+b_draw.Height;
								}
							}
							while (y < y_draw);

						return;
						}

					// Mode 3 leaves the switch to reach the stretched DrawImage below, while modes
					// 1 and 2 have already returned and any other mode draws nothing.
					case 3:
						break;

					default:
						return;
					}

				g_draw.DrawImage(b_draw,0,0,x_draw,y_draw);
				}
			}

		/// <summary>
		/// One x-axis position: its integer index, its label, and the label's pixel size measured
		/// with f_text when it was added.
		/// </summary>
		protected class MyColumn
			{
			public int			index;
			public string		text;
			public Size			s_text;

			public MyColumn()
				{
				index=0;
				text=String.Empty;
				s_text=Size.Empty;
				}
			}

		/// <summary>
		/// One horizontal gridline: its value on the data axis, its label, and the measured label
		/// size.
		/// </summary>
		protected class MyRow
			{
			public double		index;
			public string		text;
			public Size			s_text;

			public MyRow()
				{
				index=0.0;
				text=String.Empty;
				s_text=Size.Empty;
				}
			}

		/// <summary>
		/// One series covering indices index_min..index_max, stored with an offset of index_min.
		/// type selects area (1), bar (2) or line (3) drawing, and option carries the Stack, mask
		/// and plateau flags.
		/// </summary>
		protected class MyData
			{
			public string		ID;
			public int			index_min;
			public int			index_max;
			public double[]		data;
			public Color		c_draw;
			public int			type;
			public int			option;

			public MyData(int index_min,int index_max)
				{
				this.ID=String.Empty;
				this.index_min=index_min;
				this.index_max=index_max;

				// The array holds one slot per index; a series over 3..7 has 5 slots, and index 5
				// lives in data[2].
				data=new double[index_max-index_min+1];

				for (int index=index_min;index <= index_max;index++)
					data[index-index_min]=0.0;

				this.c_draw=Color.Black;

				this.type=0;
				this.option=0;
				}

			public double
			Get(int i)
				{
				double d=0.0;

				// Access outside the series range throws, so the renderers and LayoutData check
				// the range before calling Get for columns the series does not cover.
				if ((i < index_min) || (i > index_max))
					throw new Exception(
						"Library.Graph - Invalid index");

				d=data[i-index_min];

				return d;
				}

			public void
			Set(int i,double d)
				{
				if ((i < index_min) || (i > index_max))
					throw new Exception(
						"Library.Graph - Invalid index");

				data[i-index_min]=d;
				}

			/// <summary>
			/// Returns whether a point should be drawn after masking; the index must still lie
			/// within the series range or this throws.
			/// </summary>
			public bool
			Draw(int i)
				{
				bool draw=true;

				if ((i < index_min) || (i > index_max))
					throw new Exception(
						"Library.Graph - Invalid index");

				double data=this.data[i-index_min];

				if ((option & OptionMaskPlus) == OptionMaskPlus)
					{
					if (data > 0.0) draw=false;
					}

				if ((option & OptionMaskMinus) == OptionMaskMinus)
					{
					if (data < 0.0) draw=false;
					}

				return draw;
				}
			}

		/// <summary>
		/// One pie slice: its share value, colour, option flags, and an optional tag label with its
		/// measured size.
		/// </summary>
		protected class MyWedge
			{
			public string		ID;
			public double		data;
			public Color		c_draw;
			public int			option;
			public string		tag;
			public Size			s_tag;

			public MyWedge()
				{
				ID=String.Empty;
				data=0.0;
				c_draw=Color.Black;
				option=0;
				tag=String.Empty;
				s_tag=Size.Empty;
				}
			}

		/// <summary>
		/// The span one series occupies at one index, as fractions of y_min..y_max. The constructor
		/// advances the running base b by data through ref, so the next stacked series starts where
		/// this one ended. For example, with y_min=-10, y_max=30, b=5 and data=-8, it gives
		/// n_min=0.175 and n_max=0.375, and b becomes -3.
		/// </summary>
		protected class LayoutPoint
			{
			public double		n_min;
			public double		n_max;

			public LayoutPoint(double y_min,double y_max,ref double b,
				double data)
				{
				double start=b;
				b=b+data;
				double end=b;

				if (start > end)
					{
					double temp=start;
					start=end;
					end=temp;
					}

				// When y_max equals y_min these quotients are not finite; both engines test for
				// that range before using the points.
				n_min=(start-y_min)/(y_max-y_min);
				n_max=(end-y_min)/(y_max-y_min);
				}
			}

		/// <summary>
		/// The points of one series for every index from x_min to x_max, plus the zero-based depth
		/// slot the series occupies in the 3-D scene.
		/// </summary>
		protected class LayoutData
			{
			public ArrayList	the_points;
			public int			index;

			public LayoutData(int x_min,int x_max,double y_min,double y_max,
				int z_num,MyData d,double[] b)
				{
				the_points=new ArrayList();

				// z_num counts the unstacked series up to and including this one, so a stacked
				// series gets the same slot as the series it sits on.
				index=z_num-1;

				for (int i=x_min;i <= x_max;i++)
					{
					double data=0.0;

					// Indices the series does not cover contribute zero and leave the base
					// unchanged, but they still get a point, so GetPoint(i-x_min) stays aligned
					// for every series.
					if (i >= d.index_min && i <= d.index_max)
						data=d.Get(i);

					// b is LayoutGraph's shared base_sum array, so this constructor changes the
					// running totals the next series will start from.
					the_points.Add(new LayoutPoint(
						y_min,y_max,ref b[i-x_min],data));
					}
				}

			/// <summary>
			/// The argument is an offset from x_min, not a column index.
			/// </summary>
			public LayoutPoint GetPoint(int i)
				{
				return (LayoutPoint)the_points[i];
				}
			}

		/// <summary>
		/// Turns the columns, rows and series into a shared layout. The x range runs from the first
		/// to the last column, and the y range covers zero, the first and last row values, and
		/// every running stacked total. One LayoutData is then built per series in l_data order.
		/// </summary>
		protected class LayoutGraph
			{
			public ArrayList		the_data;

			public int				x_min;
			public int				x_max;
			public double			y_min;
			public double			y_max;
			public int				z_num;

			public LayoutGraph(
				ArrayList l_column,ArrayList l_row,ArrayList l_data)
				{
				the_data=new ArrayList();

				x_min=0;
				x_max=0;

				if (l_column.Count > 0)
					{
					// Taking the first and last entries as the extremes relies on ColumnAdd
					// keeping l_column sorted ascending; RowAdd does the same for l_row.
					x_min=((MyColumn)l_column[0]).index;
					x_max=((MyColumn)l_column[l_column.Count-1]).index;
					}

				y_min=0.0;
				y_max=0.0;

				if (l_row.Count > 0)
					{
					// Zero is always inside the range, so bars and areas have a baseline even when
					// all rows are positive or all negative.
					y_min=Math.Min(0.0,((MyRow)l_row[0]).index);
					y_max=Math.Max(0.0,((MyRow)l_row[l_row.Count-1]).index);
					}

				z_num=0;

				int index;
				// With no columns, x_min and x_max both stay 0, so the array still has one slot.
				double[] base_sum=new double[x_max-x_min+1];

				int l_number=l_data.Count;

				for (int l_index=0;l_index < l_number;l_index++)
					{
					MyData aid=(MyData)l_data[l_index];

					// An unstacked series starts again from zero, while a stacked one keeps adding
					// to the totals left by the series before it.
					if ((aid.option & OptionStack) == 0)
						{
						for (index=x_min;index <= x_max;index++)
							base_sum[index-x_min]=0.0;
						}

					// This first pass only widens the y range. For example, a series with value 4
					// followed by a stacked series with value 3 makes y_max at least 7.
					for (index=x_min;index <= x_max;index++)
						{
						double data=0.0;

						if (index >= aid.index_min && index <= aid.index_max)
							{
							data=aid.Get(index);
							}

						base_sum[index-x_min]=base_sum[index-x_min]+data;

						y_min=Math.Min(base_sum[index-x_min],y_min);
						y_max=Math.Max(base_sum[index-x_min],y_max);
						}
					}

				// A second stacking pass is needed because the points can only be normalised once
				// the final y range is known. DataAdd refuses Stack on the first series, so
				// base_sum is reset before that series here too.
				for (int l_index=0;l_index < l_number;l_index++)
					{
					MyData aid=(MyData)l_data[l_index];

					if ((aid.option & OptionStack) == 0)
						{
						// The slot count is incremented before the LayoutData is built, and
						// LayoutData stores z_num-1, so the first unstacked series gets slot 0.
						z_num=z_num+1;

						for (index=x_min;index <= x_max;index++)
							base_sum[index-x_min]=0.0;
						}

					the_data.Add(new LayoutData(
						x_min,x_max,y_min,y_max,z_num,aid,base_sum));
					}
				}

			public LayoutData GetData(int i)
				{
				return (LayoutData)the_data[i];
				}
			}

		#endregion

		#region Data

		/// <summary>
		/// Width over height of the area the chart is drawn into; Render fits every target
		/// rectangle to this ratio.
		/// </summary>
		private float			my_ratio;
		/// <summary>
		/// Caller-owned value that this class stores and never reads.
		/// </summary>
		public object			Tag;

		private string			name;

		// Persistent Data

		private ArrayList		l_column;
		/// <summary>
		/// Sorted ascending by index with no duplicates, as kept by RowAdd; l_column follows the
		/// same rule through ColumnAdd.
		/// </summary>
		private ArrayList		l_row;

		/// <summary>
		/// Series in insertion order; that order decides stacking, depth slots and legend order.
		/// </summary>
		private ArrayList		l_data;
		/// <summary>
		/// When this list is not empty, both engines draw a pie and ignore l_data, and the legend
		/// lists the wedges.
		/// </summary>
		private ArrayList		l_wedge;

		private MyTitle			title;

		/// <summary>
		/// Title and legend centres, as fractions of the drawing width and height, each clamped to
		/// 0..1 by its property.
		/// </summary>
		private PointF			p_title;
		private PointF			p_legend;

		private MyClip			clip;
		private MyBack			back;
		private MyPaper			paper;
		/// <summary>
		/// View and light angles in degrees for the 3-D engine; the flat pie also turns by
		/// r_view.X.
		/// </summary>
		private PointF			r_view;
		private PointF			r_light;

		/// <summary>
		/// Label, title and legend modes: 0 hides the item, while 1 and 2 choose a placement or,
		/// for the title and legend, plain versus plated.
		/// </summary>
		private int				m_label;
		private int				m_title;
		private int				m_legend;

		/// <summary>
		/// Background colour of the 3-D engine's bitmap, made transparent before that bitmap is
		/// composited, so it must differ from every colour used in the chart.
		/// </summary>
		private Color			c_mask;
		private Color			c_base;
		private Color			c_label;
		private Color			c_title;
		private Color			c_legend;
		/// <summary>
		/// Fill colour behind a plated title or legend; when it is pure black, the shadow and
		/// border are left out.
		/// </summary>
		private Color			c_plate;
		private int				l_node;
		/// <summary>
		/// Multiplier for line thickness in both engines, clamped to 0.1..10 by LineWidthScale.
		/// </summary>
		private float			l_scale;

		/// <summary>
		/// 24-pixel font used only to measure label sizes; the 3-D engine draws labels at the same
		/// size 24.
		/// </summary>
		private Font			f_text;

		private string			describe;

		// Rendering Control

		private int				m_render;

		// Custom Data

		private Bitmap			custom_bitmap;
		private ChartList		custom_chart;

		#endregion

		#region Constructor

		/// <summary>
		/// Defaults to a 4:3 aspect ratio; Setup must run before Clear, because Clear resets
		/// objects that Setup allocates.
		/// </summary>
		public Graph()
			{
			my_ratio=(float)4/(float)3;
			Tag=null;

			Setup();
			Clear();
			}

		public Graph(float Ratio)
			{
			my_ratio=Ratio;
			Tag=null;

			Setup();
			Clear();
			}

		/// <summary>
		/// Read-only; the ratio changes only through Reset(float) or a loaded 0x14 record.
		/// </summary>
		public float Ratio
			{
			get {return my_ratio; }
			}

		#endregion

		#region Interface

		public string Name
			{
			get {return name; }
			set {name=value; }
			}

		/// <summary>
		/// Values outside -25..25 degrees are clamped rather than rejected, both when set directly
		/// and when loaded.
		/// </summary>
		public float ViewX
			{
			set {float x=value;
				 if (x < -25.0F) x=-25.0F;
				 if (x >  25.0F) x= 25.0F;
				 r_view.X=x; }
			get {return r_view.X; }
			}

		/// <summary>
		/// Vertical view angle, clamped to 0..20 degrees.
		/// </summary>
		public float ViewY
			{
			set {float y=value;
				 if (y <   0.0F) y=  0.0F;
				 if (y >  20.0F) y= 20.0F;
				 r_view.Y=y; }
			get {return r_view.Y; }
			}

		public float LightX
			{
			set {float x=value;
				 if (x < -45.0F) x=-45.0F;
				 if (x >  45.0F) x= 45.0F;
				 r_light.X=x; }
			get {return r_light.X; }
			}

		/// <summary>
		/// Light elevation, clamped to -75..-25 degrees, so the light never sits level with the
		/// scene or beneath it.
		/// </summary>
		public float LightY
			{
			set {float y=value;
				 if (y < -75.0F) y=-75.0F;
				 if (y > -25.0F) y=-25.0F;
				 r_light.Y=y; }
			get {return r_light.Y; }
			}

		/// <summary>
		/// Modes 1 and 2 put the row labels on opposite sides of the 3-D base, chosen by the sign
		/// of ViewX; any value outside 0..2 throws.
		/// </summary>
		public int ModeLabel
			{
			set {int mode=value;

				 switch (mode)
					{
					case 0:
					case 1:
					case 2:
						m_label=mode;
						return;
					}

				 throw new Exception(
					"Library.Graph - Invalid \"ModeLabel\"");
			 	}

			get {return m_label; }
			}

		public int ModeTitle
			{
			set {int mode=value;

				 switch (mode)
					{
					case 0:
					case 1:
					case 2:
						m_title=mode;
						return;
					}

				 throw new Exception(
					"Library.Graph - Invalid \"ModeTitle\"");
			 	}

			get {return m_title; }
			}

		public int ModeLegend
			{
			set {int mode=value;

				 switch (mode)
					{
					case 0:
					case 1:
					case 2:
						m_legend=mode;
						return;
					}

				 throw new Exception(
					"Library.Graph - Invalid \"ModeLegend\"");
			 	}

			get {return m_legend; }
			}

		public Color ColorOfMask
			{
			set {c_mask=value; }
			get {return c_mask; }
			}

		public Color ColorOfBase
			{
			set {c_base=value; }
			get {return c_base; }
			}

		public Color ColorOfLabel
			{
			set {c_label=value; }
			get {return c_label; }
			}

		public Color ColorOfTitle
			{
			set {c_title=value; }
			get {return c_title; }
			}

		public Color ColorOfLegend
			{
			set {c_legend=value; }
			get {return c_legend; }
			}

		public Color ColorOfPlate
			{
			set {c_plate=value; }
			get {return c_plate; }
			}

		/// <summary>
		/// Only 0 (no nodes) and 1 (sphere or circle nodes on line series) are accepted.
		/// </summary>
		public int LineNode
			{
			set {int value_int=value;

				 switch (value_int)
					{
					case 0:
					case 1:
						l_node=value_int;
						return;
					}

				 throw new Exception(
					"Library.Graph - Invalid \"LineNode\"");
			 	}

			get {return l_node; }
			}

		public float LineWidthScale
			{
			set {float value_flt=value;
				 if (value_flt < 0.1F) value_flt=0.1F;
				 if (value_flt >  10F) value_flt= 10F;
				 l_scale=value_flt; }
			get {return l_scale; }
			}

		public float TitleX
			{
			set {float x=value;
				 if (x < 0.0F) x=0.0F;
				 if (x > 1.0F) x=1.0F;
				 p_title.X=x; }
			get {return p_title.X; }
			}

		public float TitleY
			{
			set {float y=value;
				 if (y < 0.0F) y=0.0F;
				 if (y > 1.0F) y=1.0F;
				 p_title.Y=y; }
			get {return p_title.Y; }
			}

		public float LegendX
			{
			set {float x=value;
				 if (x < 0.0F) x=0.0F;
				 if (x > 1.0F) x=1.0F;
				 p_legend.X=x; }
			get {return p_legend.X; }
			}

		public float LegendY
			{
			set {float y=value;
				 if (y < 0.0F) y=0.0F;
				 if (y > 1.0F) y=1.0F;
				 p_legend.Y=y; }
			get {return p_legend.Y; }
			}

		/// <summary>
		/// Serialises the view, light, title and legend positions and the render mode as
		/// Name(value) fields joined by '|'. The setter parses the same form case-insensitively,
		/// skips unknown names, and reports malformed fields as one wrapped exception.
		/// </summary>
		public string Layout
			{
			get {
				 string text=String.Empty;

				 text=text+"View("+MyDrawing.ToString(r_view)+")";
				 text=text+"|Light("+MyDrawing.ToString(r_light)+")";
				 text=text+"|Title("+MyDrawing.ToString(p_title)+")";
				 text=text+"|Legend("+MyDrawing.ToString(p_legend)+")";
				 text=text+"|Render("+MyConvert.ToString(m_render)+")";

				 return text;
				}

			set {
				 try
					{
					string parse=value.Trim();

					if (parse.Length > 0)
						{
						string[] block=parse.Split('|');

						foreach (string scan in block)
							{
							string field=scan.Trim();

							if (field.Length > 0)
								{
								int l_index=field.IndexOf('(');

								if (l_index != (-1))
									{
									int r_index=field.IndexOf(')',l_index+1);

									// A field is valid only when it contains '(' and its first ')'
									// after that is the last character; the item name before '('
									// and the parameter inside the parentheses must both be
									// non-empty.
									if (r_index != (-1) &&
										r_index == field.Length-1)
										{
										string item=field.Substring(
											0,l_index).Trim();

										if (item.Length > 0)
											{
											string parm=field.Substring(
												l_index+1,
												r_index-l_index-1).Trim();

											if (parm.Length > 0)
												{
												// Values are applied through the property setters,
												// so clamping applies; a View field with an X of 40
												// stores 25.
												switch (item.ToUpper())
													{
													case "VIEW":
														{
														PointF p=
															MyDrawing.ToPointF(parm);

														ViewX=p.X;
														ViewY=p.Y;
														continue;
														}

													case "LIGHT":
														{
														PointF p=
															MyDrawing.ToPointF(parm);

														LightX=p.X;
														LightY=p.Y;
														continue;
														}

													case "TITLE":
														{
														PointF p=
															MyDrawing.ToPointF(parm);

														TitleX=p.X;
														TitleY=p.Y;
														continue;
														}

													case "LEGEND":
														{
														PointF p=
															MyDrawing.ToPointF(parm);

														LegendX=p.X;
														LegendY=p.Y;
														continue;
														}

													case "RENDER":
														{
														int p=
															MyConvert.ToInt32(parm);

														ModeRender=p;
														continue;
														}
													}

												// Unknown item names are skipped, so layouts with
												// extra fields still load.
												continue;
												}

											throw new Exception(
												"Invalid item parameter.");
											}

										throw new Exception(
											"Invalid item name.");
										}

									throw new Exception(
										"Invalid item format.");
									}

								throw new Exception(
									"Invalid item format.");
								}
							}
						}
					}
				 catch (Exception e)
				 	{
					throw new Exception(
						"Library.Graph - Invalid \"Layout\" "+
						"{"+e.Message+"}");
					}
				}
			}

		public string Description
			{
			set {describe=value; }
			get {return describe; }
			}

		/// <summary>
		/// 0 draws with the Draw3d engine and 1 with the flat ChartList engine; other values throw.
		/// </summary>
		public int ModeRender
			{
			set {int mode=value;

				 switch (mode)
					{
					case 0:
					case 1:
						m_render=mode;
						return;
					}

				 throw new Exception(
					"Library.Graph - Invalid \"ModeRender\"");
				}

			get {return m_render; }
			}

		/// <summary>
		/// The graph takes ownership: the previous bitmap is disposed when replaced. While one is
		/// set, Render draws it instead of any chart, title or legend.
		/// </summary>
		public Bitmap CustomBitmap
			{
			set {if (custom_bitmap != null) custom_bitmap.Dispose();
				 custom_bitmap=value; }
			get {return custom_bitmap; }
			}

		/// <summary>
		/// The previous chart is freed when replaced; it is drawn only when no custom bitmap is
		/// set.
		/// </summary>
		public ChartList CustomChart
			{
			set {if (custom_chart != null) custom_chart.Free();
				 custom_chart=value; }
			get {return custom_chart; }
			}

		public bool IsCustom
			{
			get {
				bool custom=false;

				if (custom_bitmap != null) custom=true;
				else if (custom_chart != null) custom=true;

				return custom;
				}
			}

		#endregion

		#region Functions

		/// <summary>
		/// Allocates every container and puts placeholder values in place; the defaults a new graph
		/// actually shows come from Clear.
		/// </summary>
		private void
		Setup()
			{
			name=String.Empty;

			l_column=new ArrayList();
			l_row=new ArrayList();

			l_data=new ArrayList();
			l_wedge=new ArrayList();

			title=new MyTitle();

			p_title=PointF.Empty;
			p_legend=PointF.Empty;

			clip=new MyClip();
			back=new MyBack();
			paper=new MyPaper();
			r_view=PointF.Empty;
			r_light=PointF.Empty;

			m_label=0x00;
			m_title=0x00;
			m_legend=0x00;

			c_mask=Color.Empty;
			c_base=Color.Empty;
			c_label=Color.Empty;
			c_title=Color.Empty;
			c_legend=Color.Empty;
			c_plate=Color.Empty;
			l_node=0;
			l_scale=0.0F;

			f_text=new Font("Arial",24.0F,GraphicsUnit.Pixel);

			describe=String.Empty;

			m_render=0x00;

			custom_bitmap=null;
			custom_chart=null;
			}

		/// <summary>
		/// Restores the default chart without replacing the containers; my_ratio and f_text are
		/// kept.
		/// </summary>
		private void
		Clear()
			{
			name=String.Empty;

			l_column.Clear();
			l_row.Clear();

			l_data.Clear();
			l_wedge.Clear();

			title.Reset();

			p_title.X=0.50F;
			p_title.Y=0.10F;
			p_legend.X=0.85F;
			p_legend.Y=0.10F;

			clip.Reset();

			back.Reset();
			back.mode=2;
			// The default backdrop fades from black at the top to a dark blue at the bottom.
			back.c_from=Color.FromArgb(  0,  0,  0); 
			back.c_to=Color.FromArgb (48, 48,128); 

			paper.Reset();
			r_view.X=-18.0F;
			r_view.Y= 12.0F;
			r_light.X= -45.0F;
			r_light.Y= -60.0F;

			m_label=0x01;
			m_title=0x01;
			m_legend=0x01;

			c_mask=Color.FromArgb(  0,  0,  0);
			c_base=Color.FromArgb(128,255,128);

			c_label=Color.FromArgb(255,255,255);
			c_title=Color.FromArgb(255,255,255);
			c_legend=Color.FromArgb(255,255,255);
			c_plate=Color.FromArgb(128,128,128);

			l_node=0x01;
			l_scale=1.0F;

			describe=String.Empty;

			m_render=0x00;

			// Clearing through the properties disposes any custom bitmap and frees any custom
			// chart.
			CustomBitmap=null;
			CustomChart=null;
			}

		public void
		Reset()
			{
			Clear();
			}

		public void
		Reset(float Ratio)
			{
			my_ratio=Ratio;

			Clear();
			}

		/// <summary>
		/// Returns new GraphColumn copies, so editing the returned list does not change the graph.
		/// </summary>
		public ArrayList
		ColumnGet()
			{
			ArrayList list=new ArrayList();

			foreach (MyColumn value in l_column)
				list.Add(new GraphColumn(value.index,value.text));

			return list;
			}

		/// <summary>
		/// Replaces all columns; duplicates in the input are silently dropped, and a negative index
		/// throws after the earlier entries have already been added.
		/// </summary>
		public void
		ColumnSet(ArrayList list)
			{
			ColumnClear();

			foreach (GraphColumn value in list)
				ColumnAdd(value.index,value.text);
			}

		public void
		ColumnClear()
			{
			l_column.Clear();
			}

		public void
		ColumnAdd(int index,string text)
			{
			// Negative column indices are refused; series indices have the same lower bound in
			// DataAdd.
			if (index < 0)
				throw new Exception("Library.Graph - Invalid index");

			// The columns must be sequential, a duplicate index is not
			// allowed.  An item is inserted before the next higher index.

			bool dup=false;
			int l_count=l_column.Count;
			int l_index;

			for (l_index=0;l_index < l_count;l_index++)
				{
				MyColumn aid=(MyColumn)l_column[l_index];

				if (aid.index == index)
					{
					dup=true;
					break;
					}

				if (aid.index > index)
					break;
				}

			if (dup) return;

			MyColumn match=new MyColumn();

			match.index=index;
			match.text=text;
			match.s_text=TextSize(text,f_text);

			// The loop stops at the first larger index, or runs off the end and appends. Adding 4
			// to columns 1, 3, 5 stops at position 2, giving 1, 3, 4, 5; adding 3 again is
			// ignored.
			l_column.Insert(l_index,match);
			}

		public ArrayList
		RowGet()
			{
			ArrayList list=new ArrayList();

			foreach (MyRow value in l_row)
				list.Add(new GraphRow(value.index,value.text));

			return list;
			}

		public void
		RowSet(ArrayList list)
			{
			RowClear();

			foreach (GraphRow value in list)
				RowAdd(value.index,value.text);
			}

		public void
		RowClear()
			{
			l_row.Clear();
			}

		/// <summary>
		/// Unlike columns, row values may be negative or fractional; the label is measured once,
		/// here.
		/// </summary>
		public void
		RowAdd(double index,string text)
			{
			// The rows must be sequential, a duplicate index is not
			// allowed.  An item is inserted before the next higher index.

			bool dup=false;
			int l_count=l_row.Count;
			int l_index;

			for (l_index=0;l_index < l_count;l_index++)
				{
				MyRow aid=(MyRow)l_row[l_index];

				if (aid.index == index)
					{
					dup=true;
					break;
					}

				if (aid.index > index)
					break;
				}

			if (dup) return;

			MyRow match=new MyRow();

			match.index=index;
			match.text=text;
			match.s_text=TextSize(text,f_text);

			l_row.Insert(l_index,match);
			}

		public void
		DataClear()
			{
			l_data.Clear();
			}

		public void
		DataAdd(string ID,int index_min,int index_max,Color c_draw,float type)
			{
			// The float type is truncated to int, so 2.9 becomes a bar series, and the option is
			// always 0.
			DataAdd(ID,index_min,index_max,c_draw,(int)type,0);
			}

		public void
		DataAdd(string ID,int index_min,int index_max,Color c_draw,
			int type,int option)
			{
			// A series needs a non-negative start and at least one index.
			if ((index_min < 0) || (index_max < index_min))
				throw new Exception("Library.Graph - Invalid index");

			switch (type)
				{
				case 1:
				case 2:
				case 3:
					{
					bool	dup;
					int		l_number;
					int		l_index;

					// Find matching ID

					dup=false;
					l_number=l_data.Count;

					for (l_index=0;l_index < l_number;l_index++)
						{
						MyData aid=(MyData)l_data[l_index];

						// IDs are compared case-insensitively, so "Sales" and "SALES" count as
						// duplicates.
						if (String.Compare(aid.ID,ID,true) == 0)
							{
							dup=true;
							break;
							}
						}

					if (dup) throw new Exception(
						"Library.Graph - Duplicate ID");

					// The option must comply with the previous data

					if ((option & OptionStack) != 0)
						{
						// A stacked series needs a preceding series of the same type, and it
						// always stacks on the most recently added one.
						if (l_number == 0)
							throw new Exception(
								"Library.Graph - Option \"Stack\" "+
								"not valid for initial data");

						if (type != ((MyData)l_data[l_number-1]).type)
							throw new Exception(
								"Library.Graph - Option \"Stack\" "+
								"not valid for different types");
						}

					// Add new data

					MyData match=new MyData(index_min,index_max);

					match.ID=ID;
					match.c_draw=c_draw;
					match.type=type;
					match.option=option;

					l_data.Add(match);

					return;
					}
				}

			throw new Exception("Library.Graph - Invalid value");
			}

		/// <summary>
		/// Finds the series by case-insensitive ID; an unknown ID throws here, and an index outside
		/// the series range throws from MyData.Get.
		/// </summary>
		public double
		GetValue(string ID,int index)
			{
			double data=0.0;
			bool   fail=true;

			int l_number=l_data.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyData aid=(MyData)l_data[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					data=aid.Get(index);
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");

			return data;
			}

		public void
		SetValue(string ID,int index,double data)
			{
			bool fail=true;
			int  l_number=l_data.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyData aid=(MyData)l_data[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					aid.Set(index,data);
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");
			}

		public void
		WedgeClear()
			{
			l_wedge.Clear();
			}

		public void
		WedgeAdd(string ID,Color c_draw)
			{
			WedgeAdd(ID,c_draw,0);
			}

		/// <summary>
		/// A new wedge starts with a share of 0 and an empty tag until SetShare and SetTag are
		/// called; a duplicate ID throws.
		/// </summary>
		public void
		WedgeAdd(string ID,Color c_draw,int option)
			{
			bool fail=false;
			int  l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					fail=true;
					break;
					}
				}

			if (fail)
				throw new Exception("Library.Graph - Duplicate ID");

			MyWedge match=new MyWedge();

			match.ID=ID;
			match.c_draw=c_draw;
			match.option=option;

			l_wedge.Add(match);
			}

		public double
		GetShare(string ID)
			{
			double data=0.0;
			bool   fail=true;

			int l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					data=aid.data;
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");

			return data;
			}

		public void
		SetShare(string ID,double data)
			{
			bool fail=true;
			int  l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					aid.data=data;
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");
			}

		public string
		GetTag(string ID)
			{
			string data=String.Empty;
			bool   fail=true;

			int l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					data=aid.tag;
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");

			return data;
			}

		/// <summary>
		/// The tag is measured again here, because the 3-D pie uses that size to place the label.
		/// </summary>
		public void
		SetTag(string ID,string tag)
			{
			bool fail=true;
			int  l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				if (String.Compare(aid.ID,ID,true) == 0)
					{
					aid.tag=tag;
					aid.s_tag=TextSize(tag,f_text);
					fail=false;
					break;
					}
				}

			if (fail) throw new Exception("Library.Graph - Invalid ID");
			}

		/// <summary>
		/// Replaces the columns with ticks chosen by MakeColumn over the union of all series
		/// ranges, labelled with their index numbers; with no series, the columns are simply
		/// cleared.
		/// </summary>
		public void
		AutoColumn()
			{
			ColumnClear();

			int l_number=l_data.Count;

			if (l_number != 0)
				{
				int index_min=0;
				int index_max=0;

				for (int l_index=0;l_index < l_number;l_index++)
					{
					MyData aid=(MyData)l_data[l_index];

					if (l_index == 0)
						{
						index_min=aid.index_min;
						index_max=aid.index_max;
						}
					else
						{
						if (index_min > aid.index_min)
							index_min=aid.index_min;

						if (index_max < aid.index_max)
							index_max=aid.index_max;
						}
					}

				ArrayList list=MakeColumn(index_min,index_max);

				for (int index=0;index < list.Count;index++)
					{
					MyColumn aid=new MyColumn();

					aid.index=(int)list[index];
					aid.text=aid.index.ToString();
					aid.s_text=TextSize(aid.text,f_text);

					l_column.Add(aid);
					}
				}
			}

		/// <summary>
		/// Replaces the rows with ticks from MakeRow over the stacked value range. The range always
		/// includes zero, and if it collapses (for example, all values zero), no rows are added.
		/// </summary>
		public void
		AutoRow()
			{
			RowClear();

			int l_number=l_data.Count;

			if (l_number != 0)
				{
				int index_min=0;
				int index_max=0;
				int l_index;

				for (l_index=0;l_index < l_number;l_index++)
					{
					MyData aid=(MyData)l_data[l_index];

					if (l_index == 0)
						{
						index_min=aid.index_min;
						index_max=aid.index_max;
						}
					else
						{
						if (index_min > aid.index_min)
							index_min=aid.index_min;

						if (index_max < aid.index_max)
							index_max=aid.index_max;
						}
					}

				double data_min=0.0;
				double data_max=0.0;
				int index;

				// Totals are kept over the union index range with the same stacking rule as
				// LayoutGraph, so the ticks cover exactly what will be drawn.
				double[] base_sum=new double[index_max-index_min+1];

				for (l_index=0;l_index < l_number;l_index++)
					{
					MyData aid=(MyData)l_data[l_index];

					if ((aid.option & OptionStack) == 0)
						{
						for (index=index_min;index <= index_max;index++)
							base_sum[index-index_min]=0.0;
						}

					// Only the series' own indices are added, so where a stacked series does not
					// reach, the totals of the series below it remain.
					for (index=aid.index_min;index <= aid.index_max;index++)
						{
						base_sum[index-index_min]=
							base_sum[index-index_min]+aid.Get(index);

						data_min=Math.Min(
							base_sum[index-index_min],data_min);

						data_max=Math.Max(
							base_sum[index-index_min],data_max);
						}
					}

				if (data_min != data_max)
					{
					ArrayList list=MakeRow(data_min,data_max);

					for (index=0;index < list.Count;index++)
						{
						MyRow aid=new MyRow();

						aid.index=(double)list[index];
						aid.text=TextForm.SetReal(aid.index,0);
						aid.s_text=TextSize(aid.text,f_text);

						l_row.Add(aid);
						}
					}
				}
			}

		/// <summary>
		/// Lets callers preview the tick lists MakeColumn and MakeRow would produce without
		/// changing the graph.
		/// </summary>
		public ArrayList
		PeekColumn(int index_min,int index_max)
			{
			return MakeColumn(index_min,index_max);
			}

		public ArrayList
		PeekRow(double data_min,double data_max)
			{
			return MakeRow(data_min,data_max);
			}

		public void
		BackdropSolid(Color c_back)
			{
			back.Reset();

			back.mode=1;
			back.c_from=c_back;
			}

		public void
		BackdropFade(Color c_from,Color c_to)
			{
			back.Reset();

			back.mode=2;
			back.c_from=c_from;
			back.c_to=c_to;
			}

		public void
		WallpaperOff()
			{
			paper.Reset();
			}

		/// <summary>
		/// Loads the image through Picture.SafeLoad and hands it to the bitmap overload, which
		/// takes ownership; a missing file throws.
		/// </summary>
		public void
		WallpaperOn(int mode,string fname)
			{
			if (File.Exists(fname))
				{
				Bitmap b_paper=Picture.SafeLoad(fname);

				WallpaperOn(mode,b_paper);

				return;
				}

			throw new Exception(
				"Library.Graph - Image file \""+fname+"\" not found");
			}

		public void
		WallpaperOn(int mode,Bitmap b_paper)
			{
			// Resetting first disposes any current image, so an invalid mode leaves the wallpaper
			// off before the exception.
			paper.Reset();

			switch (mode)
				{
				case 1:
				case 2:
				case 3:
					paper.mode=mode;
					paper.b_paper=b_paper;
					return;
				}

			throw new Exception("Library.Graph - Invalid value");
			}

		public void
		ClippingOff()
			{
			clip.Reset();
			}

		public void
		ClippingOn(int index_min,int index_max)
			{
			clip.Reset();

			clip.mode=1;
			clip.index_min=index_min;
			clip.index_max=index_max;
			}

		/// <summary>
		/// Copies the caller's array and treats null as no lines; the line height is clamped to
		/// 5..20 percent of the drawing height.
		/// </summary>
		public void
		TitleText(string[] text,float s_text)
			{
			title.Reset();

			if (text == null)
				title.text=new string[0];
			else
				{
				int l_count=text.Length;

				title.text=new string[l_count];

				for (int l_index=0;l_index < l_count;l_index++)
					title.text[l_index]=text[l_index];
				}

			if (s_text < 0.05F) s_text=0.05F;
			if (s_text > 0.20F) s_text=0.20F;

			title.s_text=s_text;
			}

		public Bitmap
		Draw(Size size)
			{
			return Draw(size.Width,size.Height);
			}

		/// <summary>
		/// Returns a new bitmap the caller must dispose; the chart is letterboxed inside it when
		/// the size does not match Ratio.
		/// </summary>
		public Bitmap
		Draw(int xsize,int ysize)
			{
			Bitmap b_render=new Bitmap(xsize,ysize);

			Render(b_render);

			return b_render;
			}

		public BitmapImage
		DrawWindowsImage(System.Windows.Size size)
			{
			return DrawWindowsImage(size.Width,size.Height);
			}

		public BitmapImage
		DrawWindowsImage(double xsize,double ysize)
			{
			// Renders to a GDI+ bitmap, saves it as BMP into a memory stream, and decodes that
			// into a WPF BitmapImage.
			Bitmap x_image=Draw((int)xsize,(int)ysize);

			// Convert the Bitmap to a BitmapImage, prepared for Window

			MemoryStream x_stream=new MemoryStream();
			x_image.Save(x_stream,ImageFormat.Bmp);
			x_image.Dispose();
			// The stream must be rewound, because Save leaves its position at the end.
			x_stream.Position=0;

			BitmapImage image=new BitmapImage();

			image.BeginInit();
			image.StreamSource=x_stream;
			image.EndInit();
			// A frozen image is read-only and can be shared with other threads, such as the UI
			// thread.
			image.Freeze();

			return image;
			}

		public void
		Render(Bitmap b_render)
			{
			Rectangle r_render=new Rectangle(0,0,
					b_render.Width,b_render.Height);

			Render(b_render,r_render);
			}

		public void
		Render(Bitmap b_render,Rectangle r_render)
			{
			// Quality settings are applied to a Graphics created here and disposed once the render
			// is done.
			Graphics g_render=Graphics.FromImage(b_render);

			g_render.SmoothingMode=SmoothingMode.AntiAlias;
			g_render.InterpolationMode=InterpolationMode.HighQualityBilinear;
			g_render.TextRenderingHint=TextRenderingHint.AntiAliasGridFit;

			Render(g_render,r_render);
			g_render.Dispose();
			}

		public void
		Render(Graphics g_render)
			{
			// Uses the currently visible clip area of the supplied surface as the target
			// rectangle.
			Rectangle r_render=new Rectangle(
				(int)g_render.VisibleClipBounds.X,
				(int)g_render.VisibleClipBounds.Y,
				(int)g_render.VisibleClipBounds.Width,
				(int)g_render.VisibleClipBounds.Height);

			Render(g_render,r_render);
			}

		public void
		Render(Graphics g_render,Rectangle r_render)
			{
			int r_x=r_render.X;
			int r_y=r_render.Y;
			int r_w=r_render.Width;
			int r_h=r_render.Height;

			// Letterboxes the target to my_ratio. For example, 1000x600 is wider than 4:3, so
			// w=800 and the chart is drawn 800x600 at an x offset of 100. A difference of one
			// pixel or less is treated as an exact fit.
			float i_ratio=(float)r_render.Width/(float)r_render.Height;

			if (i_ratio > my_ratio)
				{
				int w=(int)(r_render.Height*my_ratio);

				if (Math.Abs(r_render.Width-w) > 1)
					{
					r_x=r_render.X+(r_render.Width-w)/2;
					r_y=r_render.Y;
					r_w=w;
					r_h=r_render.Height;
					}
				}
			else
				{
				int h=(int)(r_render.Width/my_ratio);

				if (Math.Abs(r_render.Height-h) > 1)
					{
					r_x=r_render.X;
					r_y=r_render.Y+(r_render.Height-h)/2;
					r_w=r_render.Width;
					r_h=h;
					}
				}

			// Everything is drawn into a private bitmap of the fitted size and copied to the
			// target at the end, so the margins outside the letterbox are never painted.
			Bitmap b_render=new Bitmap(r_w,r_h);
			Graphics t_render=Graphics.FromImage(b_render);

			t_render.SmoothingMode=SmoothingMode.AntiAlias;
			t_render.InterpolationMode=
				InterpolationMode.HighQualityBilinear;
			t_render.TextRenderingHint=
				TextRenderingHint.AntiAliasGridFit;

			// The backdrop goes first and the wallpaper over it; both cover the whole private
			// bitmap.
			back.Paint(t_render);
			paper.Paint(t_render);

			if (custom_bitmap != null)
				{
				int dr_h=0;
				int dr_w=0;
				int dr_x=0;
				int dr_y=0;

				float imageRatio=(float)custom_bitmap.Width/
					(float)custom_bitmap.Height;

				// The custom bitmap is fitted again to its own ratio: a 1:1 image in a 4:3 area of
				// 800x600 is drawn 600x600 at an x offset of 100.
				if (my_ratio > imageRatio)
					{
					int w=(int)(r_h*imageRatio);
					dr_x=(r_w-w)/2;
					dr_y=0;
					dr_w=w;
					dr_h=r_h;
					}
				else
					{
					int h=(int)(r_w/imageRatio);
					dr_x=0;
					dr_y=(r_h-h)/2;
					dr_w=r_w;
					dr_h=h;
					}

				t_render.DrawImage(custom_bitmap,dr_x,dr_y,dr_w,dr_h);
				}
			else if (custom_chart != null)
				{
				custom_chart.Render(c_base,t_render);
				}
			else
				{
				if (m_render == 0)
					{
					// Our own Graph Engine

					float[] render_size=new float[3];

					// The scene is laid out in fixed units, 600*ratio wide, 600 tall and 1000
					// deep, regardless of pixel size. The base slab is 60, 3 and 25 percent of
					// those sizes, and its centre sits at y=-192.
					render_size[0]=600.0F * my_ratio;
					render_size[1]=600.0F;
					render_size[2]=1000.0F;

					float[] b_size=new float[3];
					float[] b_posit=new float[3];

					b_size[0]=render_size[0] * 60 / 100;
					b_size[1]=render_size[1] *  3 / 100;
					b_size[2]=render_size[2] * 25 / 100;

					b_posit[0]=0.0F;
					b_posit[1]=-render_size[1]/2.0F+render_size[1] * 18/100;
					b_posit[2]=0.0F;

					float[] d_size=new float[3];
					float[] d_posit=new float[3];

					d_size[0]=render_size[0] * 55 / 100;
					d_size[1]=render_size[1] * 55 / 100;
					d_size[2]=render_size[2] * 20 / 100;

					d_posit[0]=0.0F;
					// The data region (55 percent wide and tall, 20 percent deep) sits on top of
					// the slab: -192 + 9 + 165 puts its centre at y=-18.
					d_posit[1]=b_posit[1]+b_size[1]/2.0F+d_size[1]/2.0F;
					d_posit[2]=0.0F;

					// The pie has a radius of 60 units and a height of 240 units.
					float shape_radius=(render_size[1] * 10 / 100);
					float shape_height=(render_size[1] * 40 / 100);

					float line_width=l_scale * 8.0F;

					Draw3d render=new Draw3d();
					render.BitmapNew(r_w,r_h);

					float viewX=r_view.X;
					float viewY=r_view.Y;

					// Pies are tilted a further 25 degrees so their top face shows; for a pie this
					// can push ViewY past its usual 20-degree limit.
					if (l_wedge.Count > 0) viewY+=25.0F;

					ArrayList vart=new ArrayList();

					// The first rotation is given ViewX with axis arguments (0,1,0); the second is
					// given ViewY with axis arguments that depend on ViewX. The light uses the
					// same pattern with its own angles.
					vart.Add(new Rotate3d(viewX,0.0F,1.0F,0.0F));
					vart.Add(new Rotate3d(viewY,Cos(viewX),0.0F,Sin(viewX)));

					ArrayList lart=new ArrayList();

					lart.Add(new Rotate3d(r_light.X,0.0F,1.0F,0.0F));
					lart.Add(new Rotate3d(r_light.Y,
						Cos(r_light.X),0.0F,Sin(r_light.X)));

					render.RenderStart(new Vector3d(render_size),vart,lart,
						ConvertColor(c_mask));

					render.TextFont(f_text.ToHfont(),0.10F);

					ArrayList section=new ArrayList();

					int BOX=27;
					int LINE=1;
					int WEDGE=29;

					// =======================================

					// Pie Graph

					int noWedge=l_wedge.Count;

					// Any wedge switches the scene to a pie and no series are drawn.
					if (noWedge != 0)
						{
						double totalData=0.0;

						int l_index;

						for (l_index=0;l_index < noWedge;l_index++)
							{
							MyWedge aid=(MyWedge)l_wedge[l_index];
							totalData=totalData+aid.data;
							}

						// Only wedges with a positive share get an angle, measured in radians as
						// 2π times their cumulative fraction of the total; shares of 3 and 1 give
						// 0..4.71 and 4.71..6.28.
						if (totalData > 0.0)
							{
							double endData=0.0;
							double nowData=0.0;

							for (l_index=0;l_index < noWedge;l_index++)
								{
								MyWedge     aid=(MyWedge)l_wedge[l_index];

								if (aid.data > 0.0)
									{
									nowData=endData + aid.data;

									float start=(float)(6.2831853*endData/totalData);
									float end=(float)(6.2831853*nowData/totalData);

									// Every wedge is lowered by 60 units; a breakout wedge is also
									// moved 60 units outward in x and z along its mid-angle.
									float[] breakOut={0.0F,-render_size[1]
										* 10 / 100,0.0F};

									if ((aid.option & OptionBreakout) == OptionBreakout)
										{
										float angle=(float)(start+end)/2.0F;
										float radius=(float)(render_size[1]*10/100);

										breakOut[0]=(float)(radius*Math.Sin(angle));
										breakOut[2]=(float)(radius*Math.Cos(angle));
										}

									render.DrawWedge(new Vector3d(breakOut),section,
										shape_height,shape_radius,start,end,360,
										ConvertColor(aid.c_draw),WEDGE);

									// The tag sits 270 units from the centre on the side given by
									// the mid-angle: right for angles up to 180 degrees, and left
									// beyond that, shifted by its width so it ends near the pie.
									// The rotation pair lays the text flat and turns it outward.
									// MatrixPush and MatrixPull keep that transform from affecting
									// later wedges.
									if (aid.tag.Length > 0)
										{
										// X

										float theta=-90.0F;

										// Y

										float angle=(float)(start+end)/2.0F;
										angle=Radian_Degree(angle);

										float[] posit=new float[3];

										if (angle > 180)
											posit[0]=-render_size[1]*45/100-
												aid.s_tag.Width;
										else
											posit[0]=render_size[1]*45/100;

										posit[1]=-aid.s_tag.Height*20/100;
										posit[2]=-render_size[1]*4/100;

										// Final Rotation

										ArrayList tart=new ArrayList();

										tart.Add(new Rotate3d(theta,1.0F,0.0F,0.0F));

										if (angle > 180)
											tart.Add(new Rotate3d(angle-270.0F,
												0.0F,0.0F,1.0F));
										else
											tart.Add(new Rotate3d(angle-90.0F,
												0.0F,0.0F,1.0F));

										render.MatrixPush(new Vector3d(),tart,
											new Vector3d(1.0F,1.0F,1.0F));

										render.DrawString(new Vector3d(posit),24.0F,
											ConvertColor(c_label),aid.tag);

										render.MatrixPull();
										}

									endData=nowData;
									}
								}
							}
						}
					else
						{
						// Line Graph

						int l_count=l_column.Count;
						int r_count=l_row.Count;
						int d_count=l_data.Count;

						// The base slab and labels are drawn whenever there are columns or series,
						// even if there is no value range to plot.
						if (l_count != 0 || d_count != 0)
							{
							// Draw the base

							render.DrawCube(new Vector3d(b_posit),section,
								new Vector3d(b_size),ConvertColor(c_base),BOX);

							// Draw the row markers, only left right, and show label

							bool show_label=true;

							if (m_label == 0) show_label=false;

							LayoutGraph theGraph=new LayoutGraph(
								l_column,l_row,l_data);

							// When the value range is empty, no series or row labels are drawn,
							// but column labels still are.
							if (theGraph.y_min != theGraph.y_max)
								{
								// The origin for series geometry is the left, bottom, front corner
								// of the data region; depth grows toward negative z.
								float i_x=d_posit[0]-d_size[0]/2.0F;
								float i_y=d_posit[1]-d_size[1]/2.0F;
								float i_z=d_posit[2]+d_size[2]/2.0F;

								float x_loc=0.0F;
								float y_loc=0.0F;
								float z_loc=0.0F;

								// Each column gets an equal share of the region's width, and each
								// unstacked series an equal slice of its depth.
								float x_siz=d_size[0]/l_count;
								float y_siz=d_size[1];
								float z_siz=d_size[2]/theGraph.z_num;

								// Bars and areas fill 80 percent of their column and slot, centred
								// by x_off; a single column is narrowed to 40 percent.
								float x_wid=x_siz*80/100;
								float y_hei=y_siz;
								float z_wid=z_siz*80/100;

								if (l_count == 1) x_wid=x_siz*40/100;

								float x_off=(x_siz-x_wid)/2.0F;
								float y_off=0.0F;
								float z_off=0.0F;

								for (int l_index=0;l_index < l_data.Count;l_index++)
									{
									MyData aid=(MyData)l_data[l_index];

									LayoutData lev=theGraph.GetData(l_index);

									// Stacked series share a depth slot: with 2 slots and a depth
									// of 200, slot 1 starts 100 units back.
									z_loc=d_size[2]*lev.index/theGraph.z_num;

									int i_min=aid.index_min;
									int i_max=aid.index_max;

									// Clipping only narrows the series range, so clip bounds
									// outside the series have no effect.
									switch (clip.mode)
										{
										case 1:
											{
											i_min=Math.Max(i_min,clip.index_min);
											i_max=Math.Min(i_max,clip.index_max);
											break;
											}
										}

									// Pdata and Ndata carry the previous lower and upper heights,
									// and Pindex the previous column index, between loop steps;
									// first marks that no segment has been drawn yet.
									bool first=true;

									float Pdata=0.0F;
									float Ndata=0.0F;
									int Pindex=0;

									for (int index=0;index < l_count;index++)
										{
										MyColumn dis=(MyColumn)l_column[index];

										// x_loc is the left edge of this column and word the left
										// edge of the previous one; their centres bound each area
										// or line segment.
										x_loc=d_size[0]*index/l_count;

										float word=0.0F;

										if (index != 0)
											word=d_size[0]*(index-1)/l_count;

										LayoutPoint now=lev.GetPoint(
											dis.index-theGraph.x_min);

										// A point is drawn only inside the series range and when
										// not masked by its option flags.
										bool draw=(dis.index >= aid.index_min &&
											dis.index <= aid.index_max) &&
											aid.Draw(dis.index);

										// The span is turned into scene units: v1 is the bottom
										// and v2 the top of this series at this column.
										float v1=y_hei*(float)now.n_min;
										float v2=y_hei*(float)now.n_max;

										y_loc=v1;

										switch (aid.type)
											{
											case 1:
												{
												// With a single column there is nothing to connect,
												// so an area series draws a box like a bar.
												if (index == 0 && l_count == 1)
													{
													if (v1 != v2)
														{
														if (draw)
															{
															float[] g_size=new float[3];

															g_size[0]=x_wid;
															g_size[1]=(float)(v2-v1);
															g_size[2]=z_wid;

															float[] g_posit=new float[3];

															g_posit[0]=i_x+x_loc+x_off
																+g_size[0]/2.0F;

															g_posit[1]=i_y+y_loc+y_off
																+g_size[1]/2.0F;

															g_posit[2]=i_z-z_loc-z_off
																-g_size[2]/2.0F;

															render.DrawCube(
																new Vector3d(g_posit),
																section,
																new Vector3d(g_size),
																ConvertColor(aid.c_draw),
																BOX);
															}
														}
													}

												// The segment from the previous column's centre to
												// this one is split into one step per index between
												// them. Previous index 2 and current index 5 give
												// three steps, for indices 3, 4 and 5, each a third
												// of the run, so index gaps between columns are
												// still filled.
												if (index != 0)
													{
													float xword=(word+x_siz/2);
													float xhere=(x_loc+x_siz/2);

													int windex=dis.index-Pindex;

													for (int i=0;i < windex;i++)
														{
														int Nindex=Pindex+i+1;

														now=lev.GetPoint(
															Nindex-theGraph.x_min);

														draw=(Nindex-1 >= aid.index_min &&
															Nindex-1 <= aid.index_max) &&
															aid.Draw(Nindex-1);

														float av1=y_hei*(float)now.n_min;
														float av2=y_hei*(float)now.n_max;

														float av1a=av1;
														float av2a=av2;

														// Steps outside the clip range are skipped, as is
														// the step at its lower bound, which has no drawn
														// predecessor.
														if (Nindex >= i_min && Nindex <= i_max)
															{
															if (Nindex != i_min)
																{
																if (draw)
																	{
																	bool start=false;
																	bool end=false;

																	// The first drawn step gets a vertical cap at its
																	// left edge; the last step of the series or clip
																	// range gets one at its right edge.
																	if (first)
																		{
																		first=false;
																		start=true;
																		}

																	if (Nindex == i_max ||
																		(index == l_count-1 &&
																		 i == windex-1))
																		end=true;

																	if ((aid.option &
																		OptionAreaPlateau)
																		== OptionAreaPlateau)
																		{
																		start=true;
																		end=true;

																		av1a=Pdata;
																		av2a=Ndata;
																		}

																	// Steps where both edges have zero height would give
																	// an empty polygon and are skipped.
																	if (Pdata!=Ndata ||
																		av1a!=av2a)
																		{
																		// A and B are the left and right x offsets of this
																		// step within the span between the two column
																		// centres.
																		float A=(xhere-xword)*(i+0)/windex;
																		float B=(xhere-xword)*(i+1)/windex;

																		ArrayList triangle=new ArrayList();
																		triangle.Clear();

																		// Front face: the right top and bottom, then the
																		// left bottom and top. A corner is left out when an
																		// edge has zero height, which turns the quad into a
																		// triangle.
																		if (av1a != av2a)
																			{
																			triangle.Add(new Vector3d(
																				i_x+xword+B,
																				i_y+av2a+y_off,
																				i_z-z_loc-z_off));
																			}

																		triangle.Add(new Vector3d(
																			i_x+xword+B,
																			i_y+av1a+y_off,
																			i_z-z_loc-z_off));

																		triangle.Add(new Vector3d(
																			i_x+xword+A,
																			i_y+Pdata+y_off,
																			i_z-z_loc-z_off));

																		if (Pdata != Ndata)
																			{
																			triangle.Add(new Vector3d(
																				i_x+xword+A,
																				i_y+Ndata+y_off,
																				i_z-z_loc-z_off));
																			}

																		render.DrawPolygon(triangle,
																			ConvertColor(aid.c_draw));

																		// The right cap is a vertical quad at B running back
																		// through the series depth z_wid.
																		if (end)
																			{
																			if (av1a != av2a)
																				{
																				triangle.Clear();

																				triangle.Add(new Vector3d(
																					i_x+xword+B,
																					i_y+av2a+y_off,
																					i_z-z_loc-z_off-z_wid));

																				triangle.Add(new Vector3d(
																					i_x+xword+B,
																					i_y+av1a+y_off,
																					i_z-z_loc-z_off-z_wid));

																				triangle.Add(new Vector3d(
																					i_x+xword+B,
																					i_y+av1a+y_off,
																					i_z-z_loc-z_off));

																				triangle.Add(new Vector3d(
																					i_x+xword+B,
																					i_y+av2a+y_off,
																					i_z-z_loc-z_off));

																				render.DrawPolygon(triangle,
																					ConvertColor(aid.c_draw));
																				}
																			}

																		if (start)
																			{
																			if (Pdata != Ndata)
																				{
																				triangle.Clear();

																				triangle.Add(new Vector3d(
																					i_x+xword+A,
																					i_y+Ndata+y_off,
																					i_z-z_loc-z_off));

																				triangle.Add(new Vector3d(
																					i_x+xword+A,
																					i_y+Pdata+y_off,
																					i_z-z_loc-z_off));

																				triangle.Add(new Vector3d(
																					i_x+xword+A,
																					i_y+Pdata+y_off,
																					i_z-z_loc-z_off-z_wid));

																				triangle.Add(new Vector3d(
																					i_x+xword+A,
																					i_y+Ndata+y_off,
																					i_z-z_loc-z_off-z_wid));

																				render.DrawPolygon(triangle,
																					ConvertColor(aid.c_draw));
																				}
																			}

																		// The top face joins the upper right and upper left
																		// edges across the full depth; no bottom face is
																		// drawn.
																		triangle.Clear();

																		triangle.Add(new Vector3d(
																			i_x+xword+B,
																			i_y+av2a+y_off,
																			i_z-z_loc-z_off-z_wid));

																		triangle.Add(new Vector3d(
																			i_x+xword+B,
																			i_y+av2a+y_off,
																			i_z-z_loc-z_off));

																		triangle.Add(new Vector3d(
																			i_x+xword+A,
																			i_y+Ndata+y_off,
																			i_z-z_loc-z_off));

																		triangle.Add(new Vector3d(
																			i_x+xword+A,
																			i_y+Ndata+y_off,
																			i_z-z_loc-z_off-z_wid));

																		render.DrawPolygon(triangle,
																			ConvertColor(aid.c_draw));
																		}
																	}
																}
															}

														// The current step's heights become the previous
														// ones for the next step, even when this step was
														// skipped.
														Pdata=av1;
														Ndata=av2;
														}
													}
												break;
												}

											case 2:
												// Bars are drawn only for columns inside the clip
												// range, with a non-zero span, and not masked.
												if (dis.index >= i_min &&
													dis.index <= i_max)
													{
													if (v1 != v2)
														{
														if (draw)
															{
															float[] g_size=new float[3];

															g_size[0]=x_wid;
															g_size[1]=(float)(v2-v1);
															g_size[2]=z_wid;

															float[] g_posit=new float[3];

															g_posit[0]=i_x+x_loc+x_off
																+g_size[0]/2.0F;

															g_posit[1]=i_y+y_loc+y_off
																+g_size[1]/2.0F;

															g_posit[2]=i_z-z_loc-z_off
																-g_size[2]/2.0F;

															render.DrawCube(
																new Vector3d(g_posit),
																section,
																new Vector3d(g_size),
																ConvertColor(aid.c_draw),
																BOX);
															}
														}
													}
												break;

											case 3:
												// A line series with a single column draws only its
												// node sphere, when nodes are enabled.
												if (index == 0 && l_count == 1)
													{
													if (v1 != v2)
														{
														if (draw)
															{
															float[] g_posit=new float[3];

															g_posit[0]=i_x+x_loc+d_size[0]/(l_count*2.0F);
															// The line's height is the series' own span v2-v1,
															// measured from the bottom of the data region, not
															// its stacked top.
															g_posit[1]=i_y+v2-v1;
															g_posit[2]=i_z-z_loc-z_siz/2.0F;

															switch (l_node)
																{
																case 1:
																	render.DrawSphere(
																		new Vector3d(g_posit),
																		line_width*1.75F,
																		32,20,
																		ConvertColor(aid.c_draw));
																	break;
																}
															}
														}
													}

												// A segment joins the previous column to this one,
												// so it needs a predecessor and this column must lie
												// inside the clip range past its lower bound.
												if ((index != 0) &&
													(dis.index >= i_min) &&
													(dis.index <= i_max) &&
													(dis.index != i_min))
													{
													// If both ends have zero span, nothing is drawn and
													// first is set again, so the next drawn segment adds
													// a starting node.
													if (Pdata != Ndata || v1 != v2)
														{
														if (draw)
															{
															float[] g_posit=new float[3];

															// The first drawn segment also places a node at the
															// previous column's centre; later segments share the
															// node drawn at the end of the one before.
															if (first)
																{
																first=false;

																g_posit[0]=i_x+word+d_size[0]/(l_count*2.0F);
																g_posit[1]=i_y+Ndata-Pdata;
																g_posit[2]=i_z-z_loc-z_siz/2.0F;

																switch (l_node)
																	{
																	case 1:
																		render.DrawSphere(
																			new Vector3d(g_posit),
																			line_width*1.75F,
																			32,20,
																			ConvertColor(aid.c_draw));
																		break;
																	}
																}

															g_posit[0]=i_x+x_loc+d_size[0]/(l_count*2.0F);
															g_posit[1]=i_y+v2-v1;
															g_posit[2]=i_z-z_loc-z_siz/2.0F;

															switch (l_node)
																{
																case 1:
																	render.DrawSphere(
																		new Vector3d(g_posit),
																		line_width*1.75F,
																		32,20,
																		ConvertColor(aid.c_draw));
																	break;
																}

															// The run is one unit longer than the column width
															// so neighbouring cylinders overlap. g_start lies
															// half the run and half the rise back from the
															// current node, and the cylinder is turned about z
															// by the slope in degrees. A run of 51 and rise of
															// 50 give about 44.4 degrees.
															float when=x_siz+1.0F;

															float size=(v2-v1)-(Ndata-Pdata);
															float hyp=(float)Math.Sqrt(when*when+size*size);

															float[] g_start=new float[3];

															g_start[0]=g_posit[0]-when/2.0F;
															g_start[1]=g_posit[1]-size/2.0F;
															g_start[2]=g_posit[2];

															float angle=Atan(size/when);

															ArrayList g_nart=new ArrayList();

															g_nart.Add(new Rotate3d(angle,0.0F,0.0F,1.0F));

															render.DrawCylinder(new Vector3d(g_start),g_nart,
																line_width,line_width,hyp,32,
																ConvertColor(aid.c_draw),LINE);
															}
														}
													else
														first=true;
													}
												break;
											}

										// Remembers this column as the predecessor for the next
										// column's segment.
										Pindex=dis.index;
										Pdata=v1;
										Ndata=v2;
										}
									}

								if (show_label)
									{
									float ycheck;
									bool mirror_l=false;
									bool mirror_r=false;

									// Mode 1 puts labels on the side away from the view direction
									// given by ViewX and mode 2 on the side toward it; mode 1 also
									// draws side gridlines there.
									if (m_label == 1)
										{
										if (r_view.X > 0.0F) mirror_r=true;
										else mirror_l=true;
										}

									if (m_label == 2)
										{
										if (r_view.X > 0.0F) mirror_l=true;
										else mirror_r=true;
										}

									// ycheck is the lowest height the next label may start at;
									// each label moves it up by its own height, so stacked labels
									// cannot overlap.
									ycheck=d_posit[1]-d_size[1]/2.0F;

									// Draw the Y-markings

									for (int l_index=0;l_index < r_count;l_index++)
										{
										MyRow dis=(MyRow)l_row[l_index];

										float v1=y_hei*(float)
											((dis.index-theGraph.y_min)/
											(theGraph.y_max-theGraph.y_min));

										// Rows at or below the bottom of the range get no
										// gridline, but their label is still drawn at the bottom
										// edge.
										if (v1 > 0.0F)
											{
											if (m_label == 1)
												{
												if (mirror_l)
													{
													render.DrawLine(new Vector3d(
														b_posit[0]-b_size[0]/2.0F,
														b_posit[1]+b_size[1]/2.0F+v1,
														b_posit[2]+b_size[2]/2.0F),
														new Vector3d(
														b_posit[0]-b_size[0]/2.0F,
														b_posit[1]+b_size[1]/2.0F+v1,
														b_posit[2]-b_size[2]/2.0F),
														1.0F,ConvertColor(c_label));
													}
												}

											// The gridline runs along the back edge of the slab
											// top at the row's height; mode 1 adds the short side
											// line.
											render.DrawLine(new Vector3d(
												b_posit[0]-b_size[0]/2.0F,
												b_posit[1]+b_size[1]/2.0F+v1,
												b_posit[2]-b_size[2]/2.0F),
												new Vector3d(
												b_posit[0]+b_size[0]/2.0F,
												b_posit[1]+b_size[1]/2.0F+v1,
												b_posit[2]-b_size[2]/2.0F),
												1.0F,ConvertColor(c_label));

											if (m_label == 1)
												{
												if (mirror_r)
													{
													render.DrawLine(new Vector3d(
														b_posit[0]+b_size[0]/2.0F,
														b_posit[1]+b_size[1]/2.0F+v1,
														b_posit[2]-b_size[2]/2.0F),
														new Vector3d(
														b_posit[0]+b_size[0]/2.0F,
														b_posit[1]+b_size[1]/2.0F+v1,
														b_posit[2]+b_size[2]/2.0F),
														1.0F,ConvertColor(c_label));
													}
												}
											}

										// Draw the label

										float[] posit=new float[3];

										// Labels sit 5 units beyond the chosen side of the slab;
										// on the left they are shifted by their own width so they
										// end at the slab.
										if (mirror_l)
											posit[0]=b_posit[0]-b_size[0]/2.0F-
												dis.s_text.Width-5.0F;

										if (mirror_r)
											posit[0]=b_posit[0]+b_size[0]/2.0F+5.0F;

										posit[1]=b_posit[1]+b_size[1]/2.0F+v1;
										if (posit[1] < ycheck) posit[1]=ycheck;

										if (m_label == 1)
											posit[2]=b_posit[2]+b_size[2]/2.0F;

										if (m_label == 2)
											posit[2]=b_posit[2]-b_size[2]/2.0F;

										render.DrawString(new Vector3d(posit),24.0F,
											ConvertColor(c_label),dis.text);

										ycheck=posit[1]+dis.s_text.Height;
										}
									}
								}

							// Draw the Column markings

							if (show_label)
								{
								float xcheck=d_posit[0]-d_size[0]/2.0F;

								for (int l_index=0;l_index < l_count;l_index++)
									{
									MyColumn dis=(MyColumn)l_column[l_index];

									float[] posit=new float[3];
									// Each column label is centred under its column, just below
									// the slab's front edge.
									posit[0]=d_posit[0]-d_size[0]/2.0F+
										d_size[0]*l_index/l_count+
										(d_size[0]/l_count-dis.s_text.Width)/2.0F;
									posit[1]=b_posit[1]-b_size[1]/2.0F-
										dis.s_text.Height;
									posit[2]=b_posit[2]+b_size[2]/2.0F;

									// A label that would overlap the previous one is pushed right;
									// xcheck moves to this label's right end.
									if (posit[0] < xcheck) posit[0]=xcheck;

									render.DrawString(new Vector3d(posit),24.0F,
										ConvertColor(c_label),dis.text);

									xcheck=posit[0]+dis.s_text.Width;
									}
								}
							}
						}

					render.RenderStop();

					// The engine's bitmap is copied into GDI+, and its mask colour is made
					// transparent so the backdrop and wallpaper show through before it is drawn on
					// top.
					Bitmap b_image=Bitmap.FromHbitmap(render.BitmapHandle);
					b_image.MakeTransparent(c_mask);
					t_render.DrawImage(b_image,0,0);
					b_image.Dispose();

					// The engine's own bitmap is released once it has been copied.
					render.BitmapDelete();
					}
				else
					{
					// Flat chart engine

					ChartList chart=new ChartList(my_ratio);

					int noWedge=l_wedge.Count;

					if (noWedge != 0)
						{
						double totalData=0.0;

						int l_index;

						for (l_index=0;l_index < noWedge;l_index++)
							{
							MyWedge aid=(MyWedge)l_wedge[l_index];
							totalData=totalData+aid.data;
							}

						if (totalData > 0.0)
							{
							double endData=0.0;
							double nowData=0.0;

							for (l_index=0;l_index < noWedge;l_index++)
								{
								MyWedge aid=(MyWedge)l_wedge[l_index];

								if (aid.data > 0.0)
									{
									nowData=endData + aid.data;

									// Pie angles are passed as fractions of a turn. From and To
									// are mirrored and offset by 1.25 and by ViewX/360, so with
									// ViewX 0 a first wedge of one half gets From 0.75 and To
									// 1.25.
									float start=(float)(endData/totalData);
									float end=(float)(nowData/totalData);

									PlotList plot=new PlotList();
									plot.TheColor=aid.c_draw;

									PlotData item=new PlotData();
									item.From=1.25F-end-r_view.X/360.0F;
									item.To=1.25F-start-r_view.X/360.0F;
									item.Label=aid.tag;

									if ((aid.option & OptionBreakout) == OptionBreakout)
										item.Option|=PlotData.OptBreakout;

									plot.Add(item);

									// Each wedge is sent as its own single-item plot, so each can
									// carry its own colour and breakout flag.
									PlotGraph.Pie(chart,plot);

									endData=nowData;
									}
								}
							}
						}
					else
						{
						int l_count=l_column.Count;
						int r_count=l_row.Count;
						int d_count=l_data.Count;

						if (l_count != 0 || d_count != 0)
							{
							LayoutGraph theGraph=new LayoutGraph(
								l_column,l_row,l_data);

							if (theGraph.y_min != theGraph.y_max)
								{
								// Axes are added only when labels are on. Row ticks are placed at
								// their normalised position in the value range, and column labels
								// are listed in order.
								if (m_label != 0)
									{
									PlotList x_axis=new PlotList();
									x_axis.TheColor=c_label;
									x_axis.FName="Arial";
									x_axis.FSize=0.04F;
									x_axis.FStyle=FontStyle.Regular;

									for (int index=0;index < l_count;index++)
										{
										MyColumn dis=(MyColumn)l_column[index];

										PlotData item=new PlotData();
										item.Label=dis.text;
										x_axis.Add(item);
										}

									PlotGraph.XAxis(chart,x_axis,true);

									PlotList y_axis=new PlotList();
									y_axis.TheColor=c_label;
									y_axis.FName="Arial";
									y_axis.FSize=0.04F;
									y_axis.FStyle=FontStyle.Regular;

									for (int index=0;index < r_count;index++)
										{
										MyRow dis=(MyRow)l_row[index];

										PlotData item=new PlotData();
										item.To=(float)((dis.index-theGraph.y_min)/
											(theGraph.y_max-theGraph.y_min));
										item.Label=dis.text;
										y_axis.Add(item);
										}

									PlotGraph.YAxis(chart,y_axis,PlotSide.Left,true,true);
									}

								// Series are handed to the chart from last to first in l_data,
								// each with the LayoutData at the same position.
								for (int l_index=d_count;l_index > 0;l_index--)
									{
									MyData aid=(MyData)l_data[l_index-1];

									int i_min=aid.index_min;
									int i_max=aid.index_max;

									LayoutData lev=theGraph.GetData(l_index-1);

									switch (aid.type)
										{
										case 1:
											{
											PlotList plot=new PlotList();
											plot.TheColor=aid.c_draw;
											plot.Option|=PlotList.OptLeadIn|PlotList.OptLeadOut;

											// Without columns there is no index range, so the area
											// series is skipped.
											if (l_count == 0) break;

											int c_min=((MyColumn)l_column[0]).index;
											int c_max=((MyColumn)l_column[l_column.Count-1]).index;

											// Areas take one entry for every index between the
											// first and last column, not only for column indices.
											for (int index=c_min;index <= c_max;index++)
												{
												PlotData item=null;

												if (index >= i_min && index <= i_max)
													{
													LayoutPoint now=lev.GetPoint(
														index-theGraph.x_min);

													if (aid.Draw(index))
														{
														item=new PlotData();
														item.From=(float)now.n_min;
														item.To=(float)now.n_max;
														}
													}

												// Null entries stand for indices outside the series
												// or masked points, keeping the list aligned with
												// the axis.
												plot.Add(item);
												}

											PlotGraph.Area(chart,plot);
											break;
											}

										case 2:
											{
											PlotList plot=new PlotList();
											plot.TheColor=aid.c_draw;

											for (int index=0;index < l_count;index++)
												{
												MyColumn dis=(MyColumn)l_column[index];

												PlotData item=null;

												if (dis.index >= i_min && dis.index <= i_max)
													{
													LayoutPoint now=lev.GetPoint(
														dis.index-theGraph.x_min);

													if (aid.Draw(dis.index))
														{
														item=new PlotData();
														item.From=(float)now.n_min;
														item.To=(float)now.n_max;
														}
													}

												plot.Add(item);
												}

											PlotGraph.Bar(chart,plot);
											break;
											}

										case 3:
											{
											PlotList plot=new PlotList();
											plot.TheColor=aid.c_draw;
											plot.Option|=PlotList.OptLeadIn|PlotList.OptLeadOut;

											for (int index=0;index < l_count;index++)
												{
												MyColumn dis=(MyColumn)l_column[index];

												PlotData item=null;

												if (dis.index >= i_min && dis.index <= i_max)
													{
													LayoutPoint now=lev.GetPoint(
														dis.index-theGraph.x_min);

													if (aid.Draw(dis.index))
														{
														item=new PlotData();
														item.From=(float)now.n_min;
														item.To=(float)now.n_max;
														}
													}

												plot.Add(item);
												}

											// Line width is 2.5 percent times the width scale, in
											// ChartList's own units.
											float width=0.025F*l_scale;
											PlotNode node=PlotNode.None;

											if (l_node == 1) node=PlotNode.Circle;

											PlotGraph.Line(chart,plot,width,node);
											break;
											}
										}
									}
								}
							}
						}

					// The flat chart fills the whole private bitmap, which already has the
					// letterbox ratio.
					chart.Render(c_base,t_render,new RectangleF(0.0F,0.0F,
						(float)b_render.Width,(float)b_render.Height));
					}

				// Title and legend are painted over either built-in engine's output; mode 2 adds a
				// plate behind them.
				switch (m_title)
					{
					case 1:
						PaintTitle(t_render,false);
						break;

					case 2:
						PaintTitle(t_render,true);
						break;

					case 0:
						break;
					}

				switch (m_legend)
					{
					case 0:
						break;

					case 1:
						PaintLegend(t_render,false);
						break;

					case 2:
						PaintLegend(t_render,true);
						break;
					}
				}

			t_render.Dispose();

			// The private bitmap is placed at the letterbox offset on the caller's surface.
			g_render.DrawImage(b_render,r_x,r_y);
			b_render.Dispose();
			}

		public string
		TextOut()
			{
			// Base64 text of the same bytes FileOut writes, for storing the graph as a string.
			byte[] data=DataOut();

			string text=Convert.ToBase64String(data);

			return text;
			}

		public byte[]
		DataOut()
			{
			// The record format is produced by FileOut into a temporary file, read back, and the
			// file deleted.
			string fname=Path.GetTempFileName();

			FileOut(fname);

			byte[] data=RawFile.Read(fname);
			File.Delete(fname);

			return data;
			}

		public void
		FileOut(string fname)
			{
			int index;

			UTF8Encoding convert=new UTF8Encoding();

			FileStream f=new FileStream(
				fname,FileMode.Create,FileAccess.Write);

			// Writes the header first; FileIn rejects the file if it does not match.
			GraphHead head=new GraphHead();

			head.Write(f);

			// GraphData

			int l_number=l_data.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyData aid=(MyData)l_data[l_index];

				// Tag 0x01 is a series: a UTF-8 ID with a 16-bit byte length, a 16-bit index
				// range, an ARGB colour, a type byte, a 32-bit option, then one double per index.
				ByteStream.PutByte(f,0x01);

				byte[] work;
				int l_work;

				work=convert.GetBytes(aid.ID);
				l_work=work.Length;
				ByteStream.PutInt16(f,(short)l_work);
				f.Write(work,0,l_work);

				// Indices are stored as 16-bit values, as are all string lengths in this format.
				ByteStream.PutInt16(f,(short)aid.index_min);
				ByteStream.PutInt16(f,(short)aid.index_max);

				ByteStream.PutInt32(f,aid.c_draw.ToArgb());

				ByteStream.PutByte(f,(byte)aid.type);
				ByteStream.PutInt32(f,aid.option);

				for (index=aid.index_min;index <= aid.index_max;index++)
					ByteStream.PutDouble(f,aid.Get(index));
				}

			// GraphColumn

			l_number=l_column.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyColumn aid=(MyColumn)l_column[l_index];

				// Tag 0x02 is one column (index and label), and 0x03 one row (a double value and
				// label), written in their sorted order.
				ByteStream.PutByte(f,0x02);
				ByteStream.PutInt16(f,(short)aid.index);

				byte[] work=convert.GetBytes(aid.text);
				int l_work=work.Length;

				ByteStream.PutInt16(f,(short)l_work);
				f.Write(work,0,l_work);
				}

			// GraphRows

			l_number=l_row.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyRow aid=(MyRow)l_row[l_index];

				ByteStream.PutByte(f,0x03);
				ByteStream.PutDouble(f,aid.index);

				byte[] work=convert.GetBytes(aid.text);
				int l_work=work.Length;

				ByteStream.PutInt16(f,(short)l_work);
				f.Write(work,0,l_work);
				}

			// The records from 0x04 to 0x0E hold the clip, view, light, backdrop, wallpaper,
			// label, title, legend and colour settings, always written in that fixed order.
			ByteStream.PutByte(f,0x04); 

			ByteStream.PutByte(f,(byte)clip.mode);

			ByteStream.PutInt16(f,(short)clip.index_min);
			ByteStream.PutInt16(f,(short)clip.index_max);

			ByteStream.PutByte(f,0x05); 

			ByteStream.PutSingle(f,r_view.X);
			ByteStream.PutSingle(f,r_view.Y);

			ByteStream.PutByte(f,0x06); 

			ByteStream.PutSingle(f,r_light.X);
			ByteStream.PutSingle(f,r_light.Y);

			ByteStream.PutByte(f,0x07); 

			ByteStream.PutByte(f,(byte)back.mode);

			ByteStream.PutInt32(f,back.c_from.ToArgb());
			ByteStream.PutInt32(f,back.c_to.ToArgb());

			ByteStream.PutByte(f,0x08); 

			// The wallpaper record has a mode byte, then a 32-bit length and PNG bytes, or a
			// length of 0 when there is no image.
			ByteStream.PutByte(f,(byte)paper.mode);

			if (paper.b_paper == null)
				{
				ByteStream.PutInt32(f,0);
				}
			else
				{
				// The PNG bytes are obtained through a temporary file, which is deleted
				// afterwards.
				string z=Path.GetTempFileName();

				paper.b_paper.Save(z,ImageFormat.Png);

				FileStream t=new FileStream(
					z,FileMode.Open,FileAccess.Read);

				int l=(int)t.Length;
				byte[] d=new byte[l];

				t.Read(d,0,l);
				t.Close();

				File.Delete(z);

				ByteStream.PutInt32(f,l);
				f.Write(d,0,l);
				}

			ByteStream.PutByte(f,0x09);
			ByteStream.PutByte(f,(byte)m_label);
			ByteStream.PutInt32(f,c_label.ToArgb());

			ByteStream.PutByte(f,0x0A);
			ByteStream.PutByte(f,(byte)m_title);
			ByteStream.PutInt32(f,c_title.ToArgb());

			ByteStream.PutSingle(f,p_title.X);
			ByteStream.PutSingle(f,p_title.Y);

			l_number=title.text.Length;

			// The title line count is stored in one byte.
			ByteStream.PutByte(f,(byte)l_number);

			for (int l_index=0;l_index < l_number;l_index++)
				{
				byte[] work=convert.GetBytes(title.text[l_index]);
				int l_work=work.Length;

				ByteStream.PutInt16(f,(short)l_work);
				f.Write(work,0,l_work);
				}

			ByteStream.PutSingle(f,title.s_text);

			ByteStream.PutByte(f,0x0B);
			ByteStream.PutByte(f,(byte)m_legend);
			ByteStream.PutInt32(f,c_legend.ToArgb());

			ByteStream.PutSingle(f,p_legend.X);
			ByteStream.PutSingle(f,p_legend.Y);

			ByteStream.PutByte(f,0x0C);
			ByteStream.PutInt32(f,c_mask.ToArgb());
			ByteStream.PutByte(f,0x0D);
			ByteStream.PutInt32(f,c_base.ToArgb());
			ByteStream.PutByte(f,0x0E);
			ByteStream.PutInt32(f,c_plate.ToArgb());

			// The description record is always written, with a length of 0 when the description is
			// empty.
			if (describe.Length == 0)
				{
				ByteStream.PutByte(f,0x0F);
				ByteStream.PutInt16(f,0);
				}
			else
				{
				byte[] recordname=convert.GetBytes(describe);

				int length=recordname.Length;

				ByteStream.PutByte(f,0x0F);
				ByteStream.PutInt16(f,(short)length);
				f.Write(recordname,0,length);
				}

			ByteStream.PutByte(f,0x10);
			ByteStream.PutSingle(f,l_scale);

			l_number=l_wedge.Count;

			for (int l_index=0;l_index < l_number;l_index++)
				{
				MyWedge aid=(MyWedge)l_wedge[l_index];

				// Tag 0x11 is one wedge: ID, tag, ARGB colour, option and share, repeated for each
				// wedge.
				ByteStream.PutByte(f,0x11);

				byte[] recordname=convert.GetBytes(aid.ID);

				int length=recordname.Length;

				ByteStream.PutInt16(f,(short)length);
				f.Write(recordname,0,length);

				recordname=convert.GetBytes(aid.tag);

				length=recordname.Length;

				ByteStream.PutInt16(f,(short)length);
				f.Write(recordname,0,length);

				ByteStream.PutInt32(f,aid.c_draw.ToArgb());
				ByteStream.PutInt32(f,aid.option);
				ByteStream.PutDouble(f,aid.data);
				}

			// The records from 0x12 to 0x14 hold the name, render mode and aspect ratio; 0x15 and
			// 0x16 appear only when a custom bitmap or chart is set.
			ByteStream.PutByte(f,0x12);

			if (name.Length == 0)
				{
				ByteStream.PutInt16(f,0);
				}
			else
				{
				byte[] recordname=convert.GetBytes(name);

				int length=recordname.Length;

				ByteStream.PutInt16(f,(short)length);
				f.Write(recordname,0,length);
				}

			ByteStream.PutByte(f,0x13);
			ByteStream.PutByte(f,(byte)m_render);

			ByteStream.PutByte(f,0x14);
			ByteStream.PutSingle(f,my_ratio);

			if (custom_bitmap != null)
				{
				ByteStream.PutByte(f,0x15);

				string z=Path.GetTempFileName();

				custom_bitmap.Save(z,ImageFormat.Png);

				FileStream t=new FileStream(
					z,FileMode.Open,FileAccess.Read);

				int l=(int)t.Length;

				byte[] d=new byte[l];

				t.Read(d,0,l);
				t.Close();

				File.Delete(z);

				ByteStream.PutInt32(f,l);
				f.Write(d,0,l);
				}

			if (custom_chart != null)
				{
				ByteStream.PutByte(f,0x16);

				// The custom chart is stored as UTF-8 of its XML document with a 32-bit length.
				byte[] c=convert.GetBytes(
					custom_chart.DocumentOut().OuterXml);

				int l=c.Length;

				ByteStream.PutInt32(f,l);
				f.Write(c,0,l);
				}

			ByteStream.PutByte(f,0x17);
			ByteStream.PutByte(f,(byte)l_node);

			// A zero tag ends the record list.
			ByteStream.PutByte(f,0x00);
			f.Close();
			}

		public void
		TextIn(string text)
			{
			byte[] data=Convert.FromBase64String(text);
			DataIn(data);
			}

		public void
		DataIn(byte[] data)
			{
			// Writes the bytes to a temporary file so FileIn can parse them, then deletes it.
			string fname=Path.GetTempFileName();

			RawFile.Write(fname,data);
			FileIn(fname);

			File.Delete(fname);
			}

		public void
		FileIn(string fname)
			{
			int index;
			int l_work;
			byte[] work;
			bool loop;

			// The graph is reset before the file is checked, so a missing file or a failure
			// partway through leaves defaults plus whatever was already loaded.
			Reset();

			if (File.Exists(fname))
				{
				UTF8Encoding	convert=new UTF8Encoding();

				FileStream f=new FileStream(
					fname,FileMode.Open,FileAccess.Read);

				try
					{

				GraphHead head=new GraphHead();

				// Header check before any record is read.
				head.Test(f);

				loop=true;

				// Reads one tag byte per record until the 0x00 terminator. Records go through the
				// public methods, so duplicate IDs, invalid modes and bad ranges throw just as
				// they do for callers.
				do	{
					switch (ByteStream.GetByte(f))          // type
						{
						case 0x00:
							loop=false;
							break;

						case 0x01:
							{
							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							string text=convert.GetString(work,0,l_work);

							int clo=ByteStream.GetInt16(f);
							int chi=ByteStream.GetInt16(f);

							Color color=Color.FromArgb(ByteStream.GetInt32(f));

							int aid_type=ByteStream.GetByte(f);
							int aid_option=ByteStream.GetInt32(f);

							// Confirms the file still holds 8 bytes per value before DataAdd
							// allocates the series; the product is taken as long so large ranges
							// cannot overflow. A series over 0..9 needs 80 bytes.
							if (chi >= clo)
								CheckLength(f,(long)(chi-clo+1)*8);

							// DataAdd enforces the Stack rules again, which relies on series
							// coming back in their saved order.
							DataAdd(text,clo,chi,
								color,aid_type,aid_option);

							for (index=clo;index <= chi;index++)
								{
								double data=ByteStream.GetDouble(f);
								SetValue(text,index,data);
								}
							break;
							}

						case 0x02:
							{
							int  index_val=ByteStream.GetInt16(f);

							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							string text=convert.GetString(work,0,l_work);

							// ColumnAdd measures the label again and drops duplicate indices.
							ColumnAdd(index_val,text);
							break;
							}

						case 0x03:
							{
							double index_val=ByteStream.GetDouble(f);

							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							string text=convert.GetString(work,0,l_work);

							RowAdd(index_val,text);
							break;
							}

						case 0x04:
							{
							int opt=ByteStream.GetByte(f);
							int clo=ByteStream.GetInt16(f);
							int chi=ByteStream.GetInt16(f);

							switch (opt)
								{
								case 0:
									ClippingOff();
									break;
								case 1:
									ClippingOn(clo,chi);
									break;
								default:
									throw new Exception(
										"Library.Graph - Invalid "+
										"clipping mode");
								}
							break;
							}

						case 0x05:
							{
							ViewX=ByteStream.GetSingle(f);
							ViewY=ByteStream.GetSingle(f);
							break;
							}

						case 0x06:
							{
							LightX=ByteStream.GetSingle(f);
							LightY=ByteStream.GetSingle(f);
							break;
							}

						case 0x07:
							{
							int opt=ByteStream.GetByte(f);
							Color c_from=
								Color.FromArgb(ByteStream.GetInt32(f));
							Color c_to=
								Color.FromArgb(ByteStream.GetInt32(f));

							switch (opt)
								{
								case 0:
									break;
								case 1:
									BackdropSolid(c_from);
									break;
								case 2:
									BackdropFade(c_from,c_to);
									break;
								default:
								throw new Exception(
									"Library.Graph - Invalid "+
									"backdrop mode");
								}
							break;
							}

						case 0x08:
							{
							int aid_type=ByteStream.GetByte(f);
							Bitmap paper=null;

							int l=ByteStream.GetInt32(f);
							// Checks the declared length against the bytes left before allocating
							// the buffer.
							CheckLength(f,l);

							if (l > 0)
								{
								byte[] d=new byte[l];
								f.Read(d,0,l);

								string z=Path.GetTempFileName();

								FileStream t=new FileStream(
									z,FileMode.Create,FileAccess.Write);

								t.Write(d,0,l);
								t.Close();

								paper=Picture.SafeLoad(z);
								File.Delete(z);
								}

							// A wallpaper mode of 1 to 3 with no stored image installs a null
							// bitmap, which MyPaper.Paint then skips.
							switch (aid_type)
								{
								case 0:
									WallpaperOff();
									break;
								case 1:
								case 2:
								case 3:
									WallpaperOn(aid_type,paper);
									break;
								default:
								throw new Exception(
									"Library.Graph - Invalid "+
									"wallpaper mode");
								}
							break;
							}

						case 0x09:
							{
							// Mode bytes go through the validating setters, so an out-of-range
							// byte aborts the load.
							ModeLabel=ByteStream.GetByte(f);

							Color color=
								Color.FromArgb(ByteStream.GetInt32(f));

							ColorOfLabel=color;
							break;
							}

						case 0x0A:
							{
							ModeTitle=ByteStream.GetByte(f);

							Color color=
								Color.FromArgb(ByteStream.GetInt32(f));

							ColorOfTitle=color;

							// Title position and line size are clamped by TitleX, TitleY and
							// TitleText, just as when set directly.
							TitleX=ByteStream.GetSingle(f);
							TitleY=ByteStream.GetSingle(f);

							int num=ByteStream.GetByte(f);
							string[] text=new string[num];

							for (index=0;index < num;index++)
								{
								int l=ByteStream.GetInt16(f);
								work=new byte[l];

								f.Read(work,0,l);

								text[index]=convert.GetString(work,0,l);
								}

							float s_text=ByteStream.GetSingle(f);
							TitleText(text,s_text);
							break;
							}

						case 0x0B:
							{
							ModeLegend=ByteStream.GetByte(f);

							Color color=
								Color.FromArgb(ByteStream.GetInt32(f));

							ColorOfLegend=color;

							LegendX=ByteStream.GetSingle(f);
							LegendY=ByteStream.GetSingle(f);
							break;
							}

						case 0x0C:
							{
							ColorOfMask=
								Color.FromArgb(ByteStream.GetInt32(f));

							break;
							}

						case 0x0D:
							{
							ColorOfBase=
								Color.FromArgb(ByteStream.GetInt32(f));

							break;
							}

						case 0x0E:
							{
							ColorOfPlate=
								Color.FromArgb(ByteStream.GetInt32(f));

							break;
							}

						case 0x0F:
							{
							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							Description=convert.GetString(work,0,l_work);
							break;
							}

						case 0x10:
							{
							// The line scale and node mode are assigned directly, bypassing the
							// clamp and validation in their properties.
							l_scale=ByteStream.GetSingle(f);
							break;
							}

						case 0x11:
							{
							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							string wedge_ID=convert.GetString(work,0,l_work);

							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							string wedge_tag=convert.GetString(work,0,l_work);

							Color wedge_color=
								Color.FromArgb(ByteStream.GetInt32(f));

							int wedge_option=ByteStream.GetInt32(f);
							double wedge_data=ByteStream.GetDouble(f);

							// The wedge must be added before its share and tag can be set, because
							// both look it up by ID.
							WedgeAdd(wedge_ID,wedge_color,wedge_option);
							SetShare(wedge_ID,wedge_data);
							SetTag(wedge_ID,wedge_tag);
							break;
							}

						case 0x12:
							{
							l_work=ByteStream.GetInt16(f);
							work=new byte[l_work];
							f.Read(work,0,l_work);

							Name=convert.GetString(work,0,l_work);
							break;
							}

						case 0x13:
							{
							ModeRender=ByteStream.GetByte(f);
							break;
							}

						case 0x14:
							{
							// A loaded ratio replaces the one given to the constructor and is used
							// by the next render.
							my_ratio=ByteStream.GetSingle(f);
							break;
							}

						case 0x15:
							{
							int l=ByteStream.GetInt32(f);
							CheckLength(f,l);

							if (l > 0)
								{
								byte[] d=new byte[l];
								f.Read(d,0,l);

								string z=Path.GetTempFileName();

								FileStream t=new FileStream(
									z,FileMode.Create,FileAccess.Write);

								t.Write(d,0,l);
								t.Close();

								// Must not be DrawImage locked

								CustomBitmap=Picture.SafeLoad(z);
								File.Delete(z);
								}

							break;
							}

						case 0x16:
							{
							int l=ByteStream.GetInt32(f);
							CheckLength(f,l);

							if (l > 0)
								{
								byte[] d=new byte[l];
								f.Read(d,0,l);

								// The custom chart is rebuilt from the stored XML text.
								CustomChart=new ChartList(
									convert.GetString(d,0,l));
								}

							break;
							}

						case 0x17:
							{
							l_node=ByteStream.GetByte(f);
							break;
							}

						// Any unknown tag aborts the load; the finally block still closes the
						// stream.
						default:
							throw new Exception(
								"Library.Graph - Unknown record type "+
								"in file \""+fname+"\"");
						}
					}
					while (loop);
					}
				finally
					{
					f.Close();
					}

				return;
				}

			throw new Exception(
				"Library.Graph - File \""+fname+"\" not found");
			}

		/// <summary>
		/// Degree-based trigonometry helpers for the 3-D engine, which takes angles in degrees;
		/// Atan returns degrees for the line cylinders.
		/// </summary>
		private float Degree_Radian(float a)
			{
			return (float)(a*(Math.PI/180.0));
			}

		private float Radian_Degree(float a)
			{
			return (float)((a/Math.PI)*180.0);
			}

		private float Sin(float a)
			{
			return (float)Math.Sin(Degree_Radian(a));
			}

		private float Cos(float a)
			{
			return (float)Math.Cos(Degree_Radian(a));
			}

		private float Tan(float a)
			{
			return (float)Math.Tan(Degree_Radian(a));
			}

		private float Asin(float d)
			{
			return Radian_Degree((float)Math.Asin(d));
			}

		private float Acos(float d)
			{
			return Radian_Degree((float)Math.Acos(d));
			}

		private float Atan(float d)
			{
			return Radian_Degree((float)Math.Atan(d));
			}

		/// <summary>
		/// Ensures at least l bytes remain after the current position before a length-prefixed
		/// block is read.
		/// </summary>
		private static void
		CheckLength(FileStream f,long l)
			{
			if (l > f.Length-f.Position)
				throw new Exception(
					"Library.Graph - Invalid record length");
			}

		/// <summary>
		/// Packs a colour into an integer with red in the low byte, then green, then blue, dropping
		/// alpha; colour (128,255,128) becomes 0x80FF80.
		/// </summary>
		private int
		ConvertColor(Color color)
			{
			return (color.R) | (color.G << 8) | (color.B << 16);
			}

		/// <summary>
		/// Measures text with a throwaway 1x1 bitmap and typographic format, truncating to whole
		/// pixels; empty text gives Size.Empty.
		/// </summary>
		private Size
		TextSize(string text,Font font)
			{
			Size bounds=Size.Empty;

			if (text.Length > 0)
				{
				Bitmap     empty=new Bitmap(1,1);
				Graphics   graph=Graphics.FromImage(empty);
				SizeF      space=graph.MeasureString(text,font,0,
					StringFormat.GenericTypographic);

				bounds.Width=(int)space.Width;
				bounds.Height=(int)space.Height;

				graph.Dispose();
				empty.Dispose();
				}

			return bounds;
			}

		private void
		PaintTitle(Graphics g_draw,bool plate)
			{
			int l_count=title.text.Length;
			if (l_count == 0) return;

			int x_draw=(int)g_draw.VisibleClipBounds.Width;
			int y_draw=(int)g_draw.VisibleClipBounds.Height;

			// Line height is the drawing height times s_text, and the bold font is five sixths of
			// that; 600 pixels at 0.10 gives 60-pixel lines in a 50-pixel font.
			int sizeY=(int)(y_draw*title.s_text);

			Font font=new Font("Arial",sizeY*5/6,
				FontStyle.Bold,GraphicsUnit.Pixel);

			int width_m=0;
			int height_m=0;
			int[] width_s=new int[l_count];

			for (int l_index=0;l_index < l_count;l_index++)
				{
				if (title.text[l_index].Length == 0)
					width_s[l_index]=0;
				else
					{
					SizeF space=g_draw.MeasureString(title.text[l_index],
						font,0,StringFormat.GenericTypographic);

					width_s[l_index]=(int)space.Width;
					}

				if (width_m < width_s[l_index])
					width_m=width_s[l_index];

				height_m=height_m+sizeY;
				}

			// If every line is empty, no box is sized and nothing is drawn.
			if (width_m == 0 || height_m == 0)
				{
				font.Dispose();
				return;
				}

			width_m=width_m+4;
			height_m=height_m+4;

			// The box is the widest line plus 4 pixels, by the line count times line height plus
			// 4, centred on p_title's fractions of the surface.
			int x=(int)(x_draw*p_title.X-width_m/2);
			int y=(int)(y_draw*p_title.Y-height_m/2);

			if (plate)
				{
				// A non-black plate also gets a half-transparent shadow offset 4 pixels and a
				// one-pixel black border under the plate fill.
				if (c_plate.R != 0 || c_plate.G != 0 || c_plate.B != 0)
					{
					int p=4;

					Brush brush1=new SolidBrush(Color.FromArgb(128,0,0,0));
					g_draw.FillRectangle(brush1,
						x+p,y+p,width_m,height_m);
					brush1.Dispose();

					Brush brush4=Brushes.Black;
					g_draw.FillRectangle(brush4,
						x-1,y-1,width_m+2,height_m+2);
					}

				Brush brush2=new SolidBrush(c_plate);
				g_draw.FillRectangle(brush2,x,y,width_m,height_m);
				brush2.Dispose();
				}

			int h=2;

			for (int l_index=0;l_index < l_count;l_index++)
				{
				int w=(width_m-width_s[l_index])/2;

				// A non-black title colour gets a half-transparent black shadow offset by 10
				// percent of the font size.
				if (c_title.R != 0 || c_title.G != 0 || c_title.B != 0)
					{
					int b=(int)(font.Size*0.10F);

					Brush k=new SolidBrush(Color.FromArgb(
						128,0,0,0));

					g_draw.DrawString(title.text[l_index],font,k,
						x+w+b,y+h+b,StringFormat.GenericTypographic);

					k.Dispose();
					}

				Brush brush3=new SolidBrush(c_title);

				g_draw.DrawString(title.text[l_index],font,brush3,
					x+w,y+h,StringFormat.GenericTypographic);

				brush3.Dispose();

				h=h+sizeY;
				}

			font.Dispose();
			}

		private void
		PaintLegend(Graphics g_draw,bool plate)
			{
			// Lists the wedges when there are any, otherwise the series, in their list order.
			ArrayList objects=new ArrayList();

			int wedge_number=l_wedge.Count;

			if (wedge_number != 0)
				{
				for (int l_index=0;l_index < wedge_number;l_index++)
					{
					MyWedge aid=(MyWedge)l_wedge[l_index];

					objects.Add(
						new GraphLegend(aid.ID,aid.c_draw));
					}
				}
			else
				{
				int data_number=l_data.Count;

				if (data_number != 0)
					{
					for (int l_index=0;l_index < data_number;l_index++)
						{
						MyData aid=(MyData)l_data[l_index];

						objects.Add(
							new GraphLegend(aid.ID,aid.c_draw));
						}
					}
				}

			int l_count=objects.Count;

			if (l_count > 0)
				{
				int x_draw=(int)g_draw.VisibleClipBounds.Width;
				int y_draw=(int)g_draw.VisibleClipBounds.Height;

				// The swatch size is one twenty-sixth of the height, and the font five sixths of
				// it; a height of 600 gives 23-pixel rows and a 19-pixel font.
				int    boxSize=y_draw/26;

				Font   font=new Font("Arial",boxSize*5/6,
					GraphicsUnit.Pixel);

				int width_m=0;
				int height_m=0;

				for (int l_index=0;l_index < l_count;l_index++)
					{
					GraphLegend aid=(GraphLegend)objects[l_index];

					Size space=g_draw.MeasureString(aid.ID,
						font,0,StringFormat.GenericTypographic).ToSize();

					if (width_m < space.Width)width_m=space.Width;

					height_m=height_m+boxSize;
					}

				if (width_m > 0 && height_m > 0)
					{
					// The box is as wide as the longest label plus one swatch plus 4 pixels.
					width_m=width_m+4+boxSize;
					height_m=height_m+4;

					int x=(int)(x_draw*p_legend.X-width_m/2);
					int y=(int)(y_draw*p_legend.Y-height_m/2);

					if (plate)
						{
						if (c_plate.R != 0 || c_plate.G != 0 || c_plate.B != 0)
							{
							int p=4;

							Brush brush1=new SolidBrush(Color.FromArgb(128,0,0,0));
							g_draw.FillRectangle(brush1,
								x+p,y+p,width_m,height_m);
							brush1.Dispose();

							Brush brush2=Brushes.Black;
							g_draw.FillRectangle(brush2,
								x-1,y-1,width_m+2,height_m+2);
							}

						Brush brush3=new SolidBrush(c_plate);
						g_draw.FillRectangle(brush3,x,y,width_m,height_m);
						brush3.Dispose();
						}

					int h=2;

					for (int l_index=0;l_index < l_count;l_index++)
						{
						int w=2;
						GraphLegend aid=(GraphLegend)objects[l_index];

						// Each swatch is a black shadow and black frame under a colour square 6
						// pixels smaller than the row.
						g_draw.FillRectangle(Brushes.Black,
							x+w+4,y+h+4,boxSize-6,boxSize-6);
						g_draw.FillRectangle(Brushes.Black,
							x+w+1,y+h+1,boxSize-4,boxSize-4);

						Brush brush5=new SolidBrush(aid.c_draw);
						g_draw.FillRectangle(
							brush5,x+w+2,y+h+2,
							boxSize-6,boxSize-6);
						brush5.Dispose();

						w=w+boxSize;

						if (c_legend.R != 0 || c_legend.G != 0 ||
							c_legend.B != 0)
							{
							int b=(int)(font.Size*0.10F);

							Brush n=new SolidBrush(Color.FromArgb(
								128,0,0,0));

							g_draw.DrawString(aid.ID,font,n,
								x+w+b,y+h+b,StringFormat.GenericTypographic);

							n.Dispose();
							}

						Brush brush4=new SolidBrush(c_legend);

						g_draw.DrawString(aid.ID,font,brush4,
							x+w,y+h,StringFormat.GenericTypographic);

						brush4.Dispose();

						h=h+boxSize;
						}
					}

				font.Dispose();
				}
			}

		/// <summary>
		/// Picks column ticks: it tries steps 1, 2, 5, 10, 20, 50 and 100, keeping both ends and
		/// every multiple of the step, and moves to the next step once the list reaches max_label.
		/// The 0 entry falls back to the two ends only. With ratio 2, max_label is 24.
		/// </summary>
		private ArrayList
		MakeColumn(int index_min,int index_max)
			{
			ArrayList list=new ArrayList();

			int index;
			int number;
			int index_rank=0;

			int[] index_unit={1,2,5,10,20,50,100,0};

			int max_label=(int)((0.6F*my_ratio)*20);

			while (true)
				{
				list.Clear();

				if (index_unit[index_rank] == 0)
					{
					list.Add(index_min);
					list.Add(index_max);
					break;
					}

				bool too_many=false;

				for (index=index_min;index <= index_max;index++)
					{
					if (index == index_min || index == index_max ||
						((index % index_unit[index_rank]) == 0))
						{
						// When the last index lands within half a step of the previous tick, that
						// tick is dropped. For 0..21 in steps of 5, 20 is removed, giving 0, 5,
						// 10, 15, 21.
						if (index == index_max && list.Count != 0)
							{
							number=list.Count-1;

							if ((index-(int)list[number])
								  < (index_unit[index_rank]>>1))
								{
								list.RemoveAt(number);
								}
							}

						// Reaching max_label before adding another tick rejects this step size.
						if (list.Count == max_label)
							{
							too_many=true;
							break;
							}

						list.Add(index);
						}
					}

				if (!too_many) break;

				index_rank=index_rank+1;
				}

			return list;
			}

		/// <summary>
		/// Picks row ticks at multiples of the first step that yields at most 10 values. The first
		/// tick is 0 when data_min is 0, and otherwise the multiple below data_min. Ticks stop at
		/// the first one reaching data_max, so the top tick can exceed it.
		/// </summary>
		private ArrayList
		MakeRow(double data_min,double data_max)
			{
			ArrayList list=new ArrayList();

			int index_rank=0;
			double check;

			double[] index_unit={0.125,0.25,0.5,1,5,10,25,50,100,250,
				500,1000,2500,5000,10000,25000,50000,100000,
				250000,500000,1000000,2500000,5000000,10000000,0};

			int max_label=10;

			while (true)
				{
				list.Clear();

				if (index_unit[index_rank] == 0)
					{
					// Fallback when even the largest step gives too many ticks: the minimum, zero
					// if the range spans it, and the maximum.
					list.Add(data_min);

					if (data_min < 0.0 && data_max > 0.0)
						list.Add(0.0);

					list.Add(data_max);
					break;
					}

				bool too_many=false;

				if (data_min == 0.0)
					check=0.0;
				else
					{
					// The 0.01 nudge makes a minimum that is already a multiple start one step
					// lower; -12 with step 5 starts at -15. For 0..37 with step 5 this yields 0 to
					// 40 in 9 ticks.
					check=Math.Floor((data_min-0.01)/
						index_unit[index_rank]);

					check=check*index_unit[index_rank];
					}

				do	{
					if (list.Count == max_label)
						{
						too_many=true;
						break;
						}

					list.Add(check);

					if (check >= data_max)
						break;

					check=check+index_unit[index_rank];
					}
					while (true);

				if (!too_many) break;

				index_rank=index_rank+1;
				}

			return list;
			}

		#endregion
		}
	}
