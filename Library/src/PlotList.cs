using System;
using System.Collections;
using System.Drawing;

namespace Library
{
	// One series for PlotGraph: its items (PlotData, or null for a gap) in column order, its color
	// and the font of its labels. The values of the items are fractions of the plot's height.
	public class PlotList
	{
		public static int OptLeadIn = 0x0001;	// the curve starts at the plot's left edge
		public static int OptLeadOut = 0x0002;	// the curve runs on to the plot's right edge

		public ArrayList List;	// PlotData
		public Color TheColor;
		public string FName;
		public float FSize;
		public FontStyle FStyle;
		public ChartXAlign XAlign;	// label place about its point; Cursor: right of the point
		public ChartYAlign YAlign;	// Over: level with the point
		public int Option;

		public PlotList()
		{
			List = new ArrayList();
			TheColor = Color.Black;
			FName = "Arial";
			FSize = 0.04f;
			FStyle = FontStyle.Regular;
			XAlign = ChartXAlign.Center;
			YAlign = ChartYAlign.Bottom;
			Option = 0;
		}

		public int Count
		{
			get { return List.Count; }
		}

		public PlotData this[int i]
		{
			get { return (PlotData)List[i]; }
		}

		public int Add(PlotData item)
		{
			return List.Add(item);
		}
	}
}
