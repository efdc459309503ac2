/*
 * Lays child items out in a grid where each column has one width and each row one height, with
 * Spacing pixels between them. Set grows the grid through GridSize, stores the item and its
 * alignment in a ThumbCell, then has GridMetric remeasure only the touched column and row. Each
 * column and row keeps a CellMetric whose nonzero fixed value overrides the measured one, and Size
 * and Draw read those Display values. ElementOut writes the spacing, the fixed sizes and every
 * occupied cell with its Position, and ElementIn rebuilds the grid by replaying FixedWidth,
 * FixedHeight and Set.
 */
using System;
using System.Drawing;
using System.Xml;
using Library;

namespace DataNetModule {
    public class ThumbGrid : ThumbItem {
        /// <summary>
        /// Width counts columns and Height counts rows. grid_width and grid_height hold one
        /// CellMetric per column and per row, grid_cell is indexed [column, row], and empty
        /// positions hold null.
        /// </summary>
        private Size grid_size;
        private object[] grid_width;
        private object[] grid_height;
        private object[,] grid_cell;
        public int Spacing;
        // Конструктор
        public ThumbGrid() {
            // Clear runs first so the arrays exist before any Set or Size call, and Spacing then
            // gets its default of 2.
            this.Clear();
            this.Spacing = 2;
        }
        // Тип описания
        public static string Name { get { return "Grid"; } }
        // Размер
        public override Size Size {
            get {
                Size result = Size.Empty;
                // Spacing is added only between neighbours: columns 30 and 50 wide with Spacing 2
                // give 30 + 2 + 50 = 82. An empty grid yields Size.Empty.
                for (int index = 0; index < this.grid_size.Width; index++) {
                    int dlt = (index == 0) ? 0 : this.Spacing;
                    int wdt = ((CellMetric)this.grid_width[index]).Display;
                    result.Width += (dlt + wdt);
                }
                for (int index = 0; index < this.grid_size.Height; index++) {
                    int dlt = (index == 0) ? 0 : this.Spacing;
                    int wdt = ((CellMetric)this.grid_height[index]).Display;
                    result.Height += (dlt + wdt);
                }
                return result;
            }
        }
        // Сброс
        public void Clear() {
            this.grid_size = Size.Empty;
            this.grid_width = new object[0];
            this.grid_height = new object[0];
            this.grid_cell = new object[0, 0];
        }
        // Установить элемент
        public void Set(ThumbItem Item, Point Position) {
            Set(Item, Position, ThumbXAlign.Left, ThumbYAlign.Top);
        }
        public void Set(ThumbItem Item, Point Position,
            ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            Set(Item, Position.X, Position.Y, XAlign, YAlign);
        }
        public void Set(ThumbItem Item, int XPosition, int YPosition) {
            Set(Item, XPosition, YPosition, ThumbXAlign.Left, ThumbYAlign.Top);
        }
        public void Set(ThumbItem Item, int XPosition, int YPosition,
            ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            // The grid is grown before the assignment so the index exists. A negative position is
            // never grown for, so the array access throws. An existing cell at that position is
            // replaced.
            ThumbCell cell = new ThumbCell(Item, XAlign, YAlign);
            this.GridSize(XPosition, YPosition);
            this.grid_cell[XPosition, YPosition] = cell;
            // Remeasuring after the store lets the new item count toward its column width and row
            // height. Other columns and rows keep their earlier measurements.
            this.GridMetric(XPosition, YPosition);
        }
        // Фиксированные ширина и высота
        public void FixedWidth(int XPosition, int Width) {
            // Passing -1 for the row grows only the column count, since -1 + 1 = 0 never exceeds
            // the height. A Width of 0 means not fixed, so Display falls back to the measured
            // width, while any nonzero value wins even if the content is wider.
            this.GridSize(XPosition, -1);
            ((CellMetric)this.grid_width[XPosition]).Fixed = Width;
        }
        public void FixedHeight(int YPosition, int Height) {
            this.GridSize(-1, YPosition);
            ((CellMetric)this.grid_height[YPosition]).Fixed = Height;
        }
        // Нарисовать
        public override void Draw(ModuleDraw MyDraw,
        Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            // The whole grid is aligned inside Area by its total Size, and cells are then placed
            // from that corner, row by row.
            Point point = GetPosition(Size, Area, XAlign, YAlign);
            Point cell_pt = Point.Empty;
            cell_pt.Y = point.Y;
            for (int dimy = 0; dimy < this.grid_size.Height; dimy++) {
                cell_pt.X = point.X;
                int hgt = ((CellMetric)this.grid_height[dimy]).Display;
                for (int dimx = 0; dimx < this.grid_size.Width; dimx++) {
                    int wdt = ((CellMetric)this.grid_width[dimx]).Display;
                    ThumbCell cell = (ThumbCell)this.grid_cell[dimx, dimy];
                    if (cell != null) {
                        // Each cell gets the full column width and row height, and the item is
                        // aligned within that rectangle by its own alignment.
                        Rectangle cell_sze = new
                            Rectangle(cell_pt.X, cell_pt.Y, wdt, hgt);
                        cell.Item.Draw(MyDraw, cell_sze, cell.XAlign, cell.YAlign);
                    }
                    // The step happens for empty cells too, so an unset position still takes up
                    // its column's width.
                    cell_pt.X += wdt + this.Spacing;
                }
                cell_pt.Y += hgt + this.Spacing;
            }
        }
        // Выдать в элемент
        public override XmlElement ElementOut(XmlDocument Doc) {
            XmlElement result = Doc.CreateElement(Name);
            result.SetAttribute("Spacing", MyConvert.ToString(this.Spacing));
            result.SetAttribute("Span", MyDrawing.ToString(this.grid_size));
            if (this.grid_size.Width > 0) {
                // Only the Fixed values are written, separated by commas, with 0 for a column that
                // has none, for example "0,40,0". Measured widths are not stored because Set
                // recomputes them on load.
                string attr = string.Empty;
                for (int index = 0; index < this.grid_size.Width; index++) {
                    attr += ((index == 0) ? string.Empty : ",")
                        + MyConvert.ToString(
                            ((CellMetric)this.grid_width[index]).Fixed
                        );
                }
                result.SetAttribute("Width", attr);
            }
            if (this.grid_size.Height > 0) {
                string attr = string.Empty;
                for (int index = 0; index < this.grid_size.Height; index++) {
                    attr += ((index == 0) ? string.Empty : ",")
                        + MyConvert.ToString(
                            ((CellMetric)this.grid_height[index]).Fixed
                        );
                }
                result.SetAttribute("Height", attr);
            }
            for (int dimy = 0; dimy < this.grid_size.Height; dimy++) {
                for (int dimx = 0; dimx < this.grid_size.Width; dimx++) {
                    ThumbCell cell = (ThumbCell)this.grid_cell[dimx, dimy];
                    if (cell != null) {
                        XmlElement elem = cell.ElementOut(Doc);
                        // Position stores the column and row index, not pixel coordinates, so
                        // ElementIn can pass it straight back to Set.
                        elem.SetAttribute("Position",
                            MyDrawing.ToString(new Point(dimx, dimy))
                        );
                        result.AppendChild(elem);
                    }
                }
            }
            return result;
        }
        // Войти в элемент
        public override void ElementIn(XmlElement elem) {
            // Clear resets cells and metrics but not Spacing, so Spacing goes back to 2 before the
            // attribute can override it.
            this.Clear();
            this.Spacing = 2;
            if (elem.HasAttribute("Spacing")) {
                this.Spacing = MyConvert.ToInt32(elem.GetAttribute("Spacing"));
            }
            if (elem.HasAttribute("Width")) {
                string attr = elem.GetAttribute("Width");
                if (attr.Length > 0) {
                    string[] numbers = attr.Split(',');
                    for (int index = 0; index < numbers.Length; index++) {
                        int val = MyConvert.ToInt32(numbers[index]);
                        // Zero entries add no column of their own, but a later nonzero entry still
                        // grows the grid to cover its index.
                        if (val != 0) { this.FixedWidth(index, val); }
                    }
                }
            }
            if (elem.HasAttribute("Height")) {
                string attr = elem.GetAttribute("Height");
                if (attr.Length > 0) {
                    string[] numbers = attr.Split(',');
                    for (int index = 0; index < numbers.Length; index++) {
                        int val = MyConvert.ToInt32(numbers[index]);
                        if (val != 0) { this.FixedHeight(index, val); }
                    }
                }
            }
            // Children that FromElement does not turn into an item are skipped. A child without
            // Position lands at (0, 0), so several such children overwrite one another and the
            // last one stays.
            for (int count = elem.ChildNodes.Count, index = 0;
            index < count; index++
            ) {
                XmlNode node = elem.ChildNodes[index];
                if (node.NodeType == XmlNodeType.Element) {
                    XmlElement child = (XmlElement)node;
                    ThumbItem item = ThumbItem.FromElement(child);
                    if (item != null) {
                        ThumbXAlign XAlign = ThumbItem.GetXAlign(child);
                        ThumbYAlign YAlign = ThumbItem.GetYAlign(child);
                        Point point = Point.Empty;
                        if (child.HasAttribute("Position")) {
                            point = MyDrawing.ToPoint(child.GetAttribute("Position"));
                        }
                        this.Set(item, point, XAlign, YAlign);
                    }
                }
            }
        }
        // Размер таблицы
        protected void GridSize(int x_pos, int y_pos) {
            // The grid only grows: a dimension expands to the position plus one when the position
            // reaches past it. For example, a 2 by 1 grid asked for (3, 0) becomes 4 by 1.
            if (x_pos >= this.grid_size.Width || y_pos >= this.grid_size.Height) {
                Size grd_sze = Size.Empty;
                grd_sze.Width = Math.Max(this.grid_size.Width, x_pos + 1);
                grd_sze.Height = Math.Max(this.grid_size.Height, y_pos + 1);
                object[] grd_wdt = new object[grd_sze.Width];
                for (int dimx = 0; dimx < grd_sze.Width; dimx++) {
                    if (dimx < this.grid_size.Width) {
                        // Existing CellMetric objects are carried over as they are, so old columns
                        // keep their fixed and measured values. New columns start at zero.
                        grd_wdt[dimx] = this.grid_width[dimx];
                    }
                    else {
                        grd_wdt[dimx] = new CellMetric();
                    }
                }
                object[] grd_hgt = new object[grd_sze.Height];
                for (int dimy = 0; dimy < grd_sze.Height; dimy++) {
                    if (dimy < this.grid_size.Height) {
                        grd_hgt[dimy] = this.grid_height[dimy];
                    }
                    else {
                        grd_hgt[dimy] = new CellMetric();
                    }
                }
                object[,] tabl = new object[grd_sze.Width, grd_sze.Height];
                for (int dimy = 0; dimy < grd_sze.Height; dimy++) {
                    if (dimy < this.grid_size.Height) {
                        for (int dimx = 0; dimx < grd_sze.Width; dimx++) {
                            if (dimx < this.grid_size.Width) {
                                tabl[dimx, dimy] = this.grid_cell[dimx, dimy];
                            }
                        }
                    }
                }
                this.grid_size = grd_sze;
                this.grid_width = grd_wdt;
                this.grid_height = grd_hgt;
                this.grid_cell = tabl;
            }
        }
        // Пересчитать размеры ячейки
        protected void GridMetric(int x_pos, int y_pos) {
            // Sets row y_pos to the height of its tallest item and column x_pos to the width of
            // its widest item. For example, items 40 and 60 wide in column 1 give that column a
            // measured width of 60. Because every cell is rescanned, replacing an item with a
            // smaller one also shrinks the measurement.
            int measX = 0;
            int measY = 0;
            for (int dimx = 0; dimx < this.grid_size.Width; dimx++) {
                ThumbCell cell = (ThumbCell)this.grid_cell[dimx, y_pos];
                if (cell != null) {
                    measY = Math.Max(measY, cell.Item.Size.Height);
                }
            }
            for (int dimy = 0; dimy < this.grid_size.Height; dimy++) {
                ThumbCell cell = (ThumbCell)this.grid_cell[x_pos, dimy];
                if (cell != null) {
                    measX = Math.Max(measX, cell.Item.Size.Width);
                }
            }
            ((CellMetric)this.grid_width[x_pos]).Measured = measX;
            ((CellMetric)this.grid_height[y_pos]).Measured = measY;
        }
        protected class CellMetric {
            public int Measured;
            public int Fixed;
            // Конструктор
            public CellMetric() {
                this.Measured = 0;
                this.Fixed = 0;
            }
            // Вычислить размер
            public int Display {
                get {
                    if (this.Fixed != 0) { return this.Fixed; }
                    return this.Measured;
                }
            }
        }
    }
}
