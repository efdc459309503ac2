/*
 * Holds items placed at explicit locations on a page of a stated size. Put wraps each item with
 * its location and alignment in a ThumbWord and appends it. Draw aligns the whole page inside Area
 * and then draws the words in the order they were added. The page size is whatever the
 * constructor, Clear or the Size attribute gave, not something derived from the items. ElementOut
 * and ElementIn save and restore the size and each word.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using Library;

namespace DataNetModule {
    public class ThumbPage : ThumbItem {
        private ArrayList the_list;
        private Size the_size;
        public ThumbPage() {
            // The list must exist before Clear runs, because Clear empties it.
            this.the_list = new ArrayList();
            this.Clear(Size.Empty);
        }
        public ThumbPage(Size size) {
            this.the_list = new ArrayList();
            this.Clear(size);
        }
        // Тип описания
        public static string Name { get { return "Page"; } }
        // Размер
        public override Size Size { get { return the_size; } }
        // Сброс
        public void Clear(Size size) {
            this.the_list.Clear();
            this.the_size = size;
        }
        // Положить
        public void Put(ThumbItem Item, Point Location) {
            Put(Item, Location, ThumbXAlign.Left, ThumbYAlign.Top);
        }
        public void Put(ThumbItem Item, Point Location,
            ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            ThumbWord word = new ThumbWord(Item, Location, XAlign, YAlign);
            this.the_list.Add(word);
        }
        public void Put(ThumbItem Item, int XLocation, int YLocation) {
            Put(Item, XLocation, YLocation, ThumbXAlign.Left, ThumbYAlign.Top);
        }
        public void Put(ThumbItem Item, int XLocation, int YLocation,
            ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            Put(Item, new Point(XLocation, YLocation), XAlign, YAlign);
        }
        // Нарисовать
        public override void Draw(ModuleDraw MyDraw,
        Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            Size sze = Size;
            Point pos = GetPosition(sze, Area, XAlign, YAlign);
            for (int count = this.the_list.Count, index = 0;
            index < count; index++
            ) {
                ThumbWord word = (ThumbWord)this.the_list[index];
                // Left and Top are passed here, while each word's own alignment travels inside the
                // ThumbWord. GetArea receives the page's aligned corner pos.
                word.Item.Draw(MyDraw, word.GetArea(pos),
                    ThumbXAlign.Left, ThumbYAlign.Top
                );
            }
        }
        // Выдать в элемент
        public override XmlElement ElementOut(XmlDocument Doc) {
            XmlElement result = Doc.CreateElement(Name);
            // Size is always written, even when it is empty.
            result.SetAttribute("Size", MyDrawing.ToString(Size));
            for (int count = this.the_list.Count, index = 0;
            index < count; index++
            ) {
                ThumbWord word = (ThumbWord)this.the_list[index];
                XmlElement elem = word.ElementOut(Doc);
                result.AppendChild(elem);
            }
            return result;
        }
        // Войти в элемент
        public override void ElementIn(XmlElement elem) {
            this.Clear(Size.Empty);
            if (elem.HasAttribute("Size")) {
                Size size = MyDrawing.ToSize(elem.GetAttribute("Size"));
                // Clear runs again with the stored size, so the page takes that size while the
                // item list stays empty.
                this.Clear(size);
            }
            for (int count = elem.ChildNodes.Count, index = 0;
            index < count; index++
            ) {
                XmlNode node = elem.ChildNodes[index];
                if (node.NodeType == XmlNodeType.Element) {
                    XmlElement child = (XmlElement)node;
                    ThumbItem item = ThumbItem.FromElement(child);
                    if (item != null) {
                        // A child without Location is placed at (0, 0). Children that FromElement
                        // cannot turn into an item are dropped.
                        Point point = Point.Empty;
                        if (child.HasAttribute("Location")) {
                            point = MyDrawing.ToPoint(child.GetAttribute("Location"));
                        }
                        ThumbXAlign XAlign = ThumbItem.GetXAlign(child);
                        ThumbYAlign YAlign = ThumbItem.GetYAlign(child);
                        this.Put(item, point, XAlign, YAlign);
                    }
                }
            }
        }
    }
}
