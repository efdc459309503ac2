/*
 * Defines option enums for plot layout and chart rendering, and a PlotData record that holds one
 * value range (From to To) together with its drawing path, label, offset, rectangle and option
 * bits. Every constructor gives each instance its own new GraphicsPath, and Clone keeps that
 * ownership by copying the path instead of sharing it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Library
{
    public enum PlotJustify
    {
        Left,
        Right
    }

    public enum PlotSide
    {
        Left,
        Right
    }

    public enum ChartRender
    {
        Fill,
        Draw,
        FillPath,
        Both
    }

    public enum ChartXAlign
    {
        Left,
        Center,
        Right,
        Cursor
    }

    public enum ChartYAlign
    {
        Top,
        Center,
        Bottom,
        Over
    }

    public enum PlotNode
    {
        None,
        Circle,
        Square,
        Diamond,
        Triangle,
        Square80,
        Circle80,
        Star80
    }

    public class PlotData
    {
        /// <summary>
        /// These are single-bit values meant to be OR-ed into Option, so several can be set at
        /// once, e.g. 0x0010 | 0x0020 = 0x0030.
        /// </summary>
        public static int OptBreakout = 0x0001;
        public static int OptFlatUpper = 0x0010;
        public static int OptFlatLower = 0x0020;

        public object Tag;

        public float From;
        public float To;

        public GraphicsPath Path;

        public string Label;
        public PointF Offset;
        public RectangleF Rect;

        public int Option;

        /// <summary>
        /// Each instance owns a fresh, empty GraphicsPath, so paths are never shared between
        /// records.
        /// </summary>
        public PlotData() {
            Tag = null;

            From = 0;
            To = 0;

            Path = new GraphicsPath();

            Label = string.Empty;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        /// <summary>
        /// The range starts at zero, so PlotData(5) gives From 0, To 5 and Span 5.
        /// </summary>
        public PlotData(float Data) {
            Tag = null;

            From = 0;
            To = Data;

            Path = new GraphicsPath();

            Label = string.Empty;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        public PlotData(float Data, string Label) {
            Tag = null;

            From = 0;
            To = Data;

            Path = new GraphicsPath();
            this.Label = Label;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        /// <summary>
        /// The order is not checked, so To below From is kept as given and gives a negative Span.
        /// </summary>
        public PlotData(float From, float To) {
            Tag = null;

            this.From = From;
            this.To = To;

            Path = new GraphicsPath();
            Label = string.Empty;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        public PlotData(float From, float To, string Label) {
            Tag = null;

            this.From = From;
            this.To = To;

            Path = new GraphicsPath();
            this.Label = Label;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        public PlotData(string Label) {
            Tag = null;

            From = 0;
            To = 0;

            Path = new GraphicsPath();
            this.Label = Label;
            Offset = PointF.Empty;
            Rect = RectangleF.Empty;

            Option = 0;
        }

        /// <summary>
        /// The result is signed: From 2 and To 7 give 5, while From 7 and To 2 give -5.
        /// </summary>
        public float Span { get { return To - From; } }

        public PlotData Clone() {
            PlotData plotData = new PlotData();

            // Tag is copied by reference, so the clone and the source point to the same object.
            plotData.Tag = Tag;

            plotData.From = From;
            plotData.To = To;

            // Disposes the path made by the default constructor before it is replaced, so that
            // GDI+ object is not left undisposed.
            plotData.Path.Dispose();
            plotData.Path = (GraphicsPath)Path.Clone();
            // Label must not be null here, because string.Copy throws on null.
            plotData.Label = string.Copy(Label);
            plotData.Offset = new PointF(Offset.X, Offset.Y);
            plotData.Rect = new RectangleF(Rect.X, Rect.Y, Rect.Width, Rect.Height);

            plotData.Option = Option;

            return plotData;
        }
    }
}
