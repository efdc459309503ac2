/*
 * Arranges items one after another in a single column or row, depending on Orient, with Spacing
 * pixels between neighbours. Add wraps each item and its alignment in a ThumbCell and appends it,
 * so list order is layout order. Size and Draw walk the list the same way: along the main axis the
 * lengths add up, and across it the largest item sets the extent. ElementOut and ElementIn save
 * and restore the orientation, the spacing and each cell.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using Library;

namespace DataNetModule {
    public class ThumbStack : ThumbItem {
        private ArrayList the_list;
        public ThumbOrient Orient;
        public int Spacing;
        public ThumbStack() {
            this.the_list = new ArrayList();
            this.Orient = ThumbOrient.Vertical;
            // Spacing defaults to 2 and Orient to Vertical, the same values ElementIn falls back
            // to.
            this.Spacing = 2;
        }
        public ThumbStack(ThumbOrient Orient) {
            this.the_list = new ArrayList();
            this.Orient = Orient;
            this.Spacing = 2;
        }
        // Тип описания
        public static string Name { get { return "Stack"; } }
        // Размер
        public override Size Size {
            get {
                Size result = Size.Empty;
                for (int count = this.the_list.Count, index = 0;
                index < count; index++
                ) {
                    ThumbCell cell = (ThumbCell)this.the_list[index];
                    Size size = cell.Item.Size;
                    // Spacing goes only between items. Vertical heights 10, 20 and 30 with Spacing
                    // 2 give 10 + 2 + 20 + 2 + 30 = 64, and the width is that of the widest item.
                    // An Orient matching neither case adds nothing, leaving Size.Empty.
                    int dlt = (index == 0) ? 0 : this.Spacing;
                    switch (this.Orient) {
                        case ThumbOrient.Vertical:
                            result.Width = Math.Max(result.Width, size.Width);
                            result.Height += dlt + size.Height;
                            break;
                        case ThumbOrient.Horizontal:
                            result.Width += dlt + size.Width;
                            result.Height = Math.Max(result.Height, size.Height);
                            break;
                    }
                }
                return result;
            }
        }
        // Число списков
        public int Count { get { return this.the_list.Count; } }
        // Сброс
        public void Clear() { this.the_list.Clear(); }
        // Добавить
        public void Add(ThumbItem Item) { Add(Item, ThumbXAlign.Left, ThumbYAlign.Top); }
        // Добавить
        public void Add(ThumbItem Item, ThumbXAlign XAlign, ThumbYAlign YAlign) {
            ThumbCell cell = new ThumbCell(Item, XAlign, YAlign);
            this.the_list.Add(cell);
        }
        // Нарисовать
        public override void Draw(ModuleDraw MyDraw,
        Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            Size size = Size;
            Point point = GetPosition(size, Area, XAlign, YAlign);
            for (int count = this.the_list.Count, index = 0;
            index < count; index++
            ) {
                ThumbCell cell = (ThumbCell)this.the_list[index];
                Size sze = cell.Item.Size;
                // Each item is stretched across the stack while keeping its own length along it;
                // in a vertical stack every item gets the full stack width. Its alignment then
                // works within that rectangle.
                switch (this.Orient) {
                    case ThumbOrient.Vertical:
                        sze.Width = size.Width;
                        break;
                    case ThumbOrient.Horizontal:
                        sze.Height = size.Height;
                        break;
                }
                cell.Item.Draw(MyDraw, new Rectangle(point, sze),
                    cell.XAlign, cell.YAlign
                );
                // The next item starts after this one's length plus Spacing, matching the sum in
                // Size.
                switch (this.Orient) {
                    case ThumbOrient.Vertical:
                        point.Y += sze.Height + this.Spacing;
                        break;
                    case ThumbOrient.Horizontal:
                        point.X += sze.Width + this.Spacing;
                        break;
                }
            }
        }
        // Выдать в элемент
        public override XmlElement ElementOut(XmlDocument Doc) {
            XmlElement result = Doc.CreateElement(Name);
            result.SetAttribute("Count", MyConvert.ToString(this.Count));
            result.SetAttribute("Orient", MyConvert.ToString((int)this.Orient));
            result.SetAttribute("Spacing", MyConvert.ToString(this.Spacing));
            for (int count = this.the_list.Count, index = 0;
            index < count; index++
            ) {
                ThumbCell cell = (ThumbCell)this.the_list[index];
                XmlElement elem = cell.ElementOut(Doc);
                result.AppendChild(elem);
            }
            return result;
        }
        // Войти в элемент
        public override void ElementIn(XmlElement elem) {
            // Clear empties only the list, so Orient and Spacing are reset to their defaults
            // before the attributes are applied.
            this.Clear();
            this.Orient = ThumbOrient.Vertical;
            this.Spacing = 2;
            // Orient is accepted only when it equals Vertical or Horizontal; any other number
            // keeps Vertical.
            if (elem.HasAttribute("Orient")) {
                int orient = MyConvert.ToInt32(elem.GetAttribute("Orient"));
                switch (orient) {
                    case (int)ThumbOrient.Vertical:
                    case (int)ThumbOrient.Horizontal:
                        this.Orient = (ThumbOrient)orient;
                        break;
                }
            }
            if (elem.HasAttribute("Spacing")) {
                this.Spacing = MyConvert.ToInt32(elem.GetAttribute("Spacing"));
            }
            for (int count = elem.ChildNodes.Count, index = 0;
            index < count; index++
            ) {
                XmlNode node = elem.ChildNodes[index];
                if (node.NodeType == XmlNodeType.Element) {
                    XmlElement child = (XmlElement)node;
                    // Child elements are appended in document order, which keeps the saved order.
                    // Those that FromElement cannot read are skipped.
                    ThumbItem item = ThumbItem.FromElement(child);
                    if (item != null) {
                        ThumbXAlign XAlign = ThumbItem.GetXAlign(child);
                        ThumbYAlign YAlign = ThumbItem.GetYAlign(child);
                        this.Add(item, XAlign, YAlign);
                    }
                }
            }
        }
    }
}
