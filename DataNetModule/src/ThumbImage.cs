/*
 * Wraps a bitmap as a drawable, serializable item. Its size is Display when that is set and
 * otherwise the bitmap's own size. The Bitmap setter disposes the bitmap it replaces, so the item
 * owns the bitmap it holds. ElementOut stores the bitmap as Base64 text inside the element, and
 * ElementIn restores it from the first text child.
 */
using System.Drawing;
using System.Xml;
using Library;

namespace DataNetModule {
    public class ThumbImage : ThumbItem {
        private Bitmap the_bitmap;
        public Size Display;
        public ThumbImage() {
            this.Bitmap = null;
            this.Display = Size.Empty;
        }
        public ThumbImage(Bitmap Bitmap) {
            this.Bitmap = Bitmap;
            this.Display = Size.Empty;
        }
        public ThumbImage(Bitmap Bitmap, Size Display) {
            this.Bitmap = Bitmap;
            this.Display = Display;
        }
        ~ThumbImage() { this.Bitmap = null; }
        // Тип описания
        public static string Name { get { return "Image"; } }
        // Размер
        public override Size Size {
            get {
                Size result = Size.Empty;
                // An empty Display falls back to the bitmap size, and with no bitmap the size is
                // Size.Empty.
                if (!Display.IsEmpty) {
                    result = Display;
                }
                else if (Bitmap != null) {
                    result = Bitmap.Size;
                }
                return result;
            }
        }
        // Картинка
        public Bitmap Bitmap {
            get { return the_bitmap; }
            set {
                // Because the old bitmap is disposed here, a bitmap handed in must not be used
                // elsewhere once it is replaced or once the finalizer runs.
                if (the_bitmap != null) { the_bitmap.Dispose(); }
                the_bitmap = value;
            }
        }
        // Нарисовать
        public override void Draw(ModuleDraw MyDraw,
        Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            if (this.Bitmap != null) {
                Point point = GetPosition(Size, Area, XAlign, YAlign);
                // PutImage receives a copy of the bitmap, drawn into a rectangle of Size that the
                // alignment places inside Area.
                Bitmap img = new Bitmap(this.Bitmap);
                MyDraw.PutImage(img, true, true,
                    new Rectangle(point, this.Size)
                );
            }
        }
        // Выдать в элемент
        public override XmlElement ElementOut(XmlDocument Doc) {
            XmlElement result = Doc.CreateElement(Name);
            if (Bitmap != null) {
                XmlText node = Doc.CreateTextNode(Picture.ToBase64(Bitmap));
                result.AppendChild(node);
            }
            if (!Display.IsEmpty) {
                result.SetAttribute("Display", MyDrawing.ToString(Display));
            }
            return result;
        }
        // Войти в элемент
        public override void ElementIn(XmlElement elem) {
            this.Bitmap = null;
            this.Display = Size.Empty;
            foreach (XmlNode node in elem.ChildNodes) {
                if (node.NodeType == XmlNodeType.Text) {
                    // Only the first text child is tried. If decoding throws, the search stops and
                    // Bitmap stays null.
                    try {
                        this.Bitmap = Picture.FromBase64(node.Value);
                        break;
                    } catch { break; }
                }
            }
            if (elem.HasAttribute("Display")) {
                this.Display = MyDrawing.ToSize(elem.GetAttribute("Display"));
            }
        }
    }
}
