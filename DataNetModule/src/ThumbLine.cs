/*
 * Describes a straight line from PointA to PointB with a width, a cap at each end and a Gamma
 * value, and draws it through MyDraw.PutLine. The caps are kept as ThumbLineCap values and
 * translated to LineCap only when drawing. ElementOut writes the points, caps and gamma as
 * attributes. ElementIn first resets every field to its default, so absent attributes cannot leave
 * earlier values behind.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Library;

namespace DataNetModule {
    public class ThumbLine : ThumbVector {
        public ThumbLineCap CapA;
        public ThumbLineCap CapB;
        public float Gamma;
        public ThumbLine() {
            this.CapA = ThumbLineCap.Flat;
            this.CapB = ThumbLineCap.Flat;
            // Every constructor that does not receive them sets both ends to Flat and Gamma to
            // 1.0.
            this.Gamma = 1.0f;
        }
        public ThumbLine(Point PointA, Point PointB, int LineSize) {
            this.PointA = PointA;
            this.PointB = PointB;
            this.LineSize = LineSize;
            this.CapA = ThumbLineCap.Flat;
            this.CapB = ThumbLineCap.Flat;
            this.Gamma = 1.0f;
        }
        public ThumbLine(Point PointA, Point PointB, int LineSize,
            ThumbLineCap CapA, ThumbLineCap CapB
        ) {
            this.PointA = PointA;
            this.PointB = PointB;
            this.LineSize = LineSize;
            this.CapA = CapA;
            this.CapB = CapB;
            this.Gamma = 1.0f;
        }
        public ThumbLine(Point PointA, Point PointB, int LineSize,
            ThumbLineCap CapA, ThumbLineCap CapB, float Gamma
        ) {
            this.PointA = PointA;
            this.PointB = PointB;
            this.LineSize = LineSize;
            this.CapA = CapA;
            this.CapB = CapB;
            this.Gamma = Gamma;
        }
        // Тип описания
        public static string Name { get { return "Line"; } }
        // Вывести
        public override void Draw(ModuleDraw MyDraw,
        Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign
        ) {
            Size size = Size;
            GetPosition(size, Area, XAlign, YAlign);
            LineCap CA = ToLineCap(CapA);
            LineCap CB = ToLineCap(CapB);
            // The endpoints go to PutLine as stored, with no offset taken from Area.
            MyDraw.PutLine(PointA, PointB, LineSize, CA, CB, Gamma);
        }
        public override XmlElement ElementOut(XmlDocument Doc) {
            XmlElement result = Doc.CreateElement(Name);
            result.SetAttribute("PointA", MyDrawing.ToString(PointA));
            result.SetAttribute("PointB", MyDrawing.ToString(PointB));
            // LineSize is written only when positive. ElementIn reads a missing value as 0, so a
            // zero or negative size loads back as 0.
            if (LineSize > 0) {
                result.SetAttribute("LineSize", MyConvert.ToString(LineSize));
            }
            // Caps are written as the integer values of the enum, and GetLineCap checks them on
            // the way back in.
            result.SetAttribute("CapA", MyConvert.ToString((int)CapA));
            result.SetAttribute("CapB", MyConvert.ToString((int)CapB));
            result.SetAttribute("Gamma", MyConvert.ToString(Gamma));
            return result;
        }
        public override void ElementIn(XmlElement elem) {
            PointA = Point.Empty;
            PointB = Point.Empty;
            LineSize = 0;
            CapA = ThumbLineCap.Flat;
            CapB = ThumbLineCap.Flat;
            Gamma = 1.0f;
            if (elem.HasAttribute("PointA")) {
                PointA = MyDrawing.ToPoint(elem.GetAttribute("PointA"));
            }
            if (elem.HasAttribute("PointB")) {
                PointB = MyDrawing.ToPoint(elem.GetAttribute("PointB"));
            }
            if (elem.HasAttribute("LineSize")) {
                LineSize = MyConvert.ToInt32(elem.GetAttribute("LineSize"));
            }
            // Caps are read even without an attribute, because GetLineCap supplies Flat for a
            // missing one.
            CapA = GetLineCap(elem, "A");
            CapB = GetLineCap(elem, "B");
            if (elem.HasAttribute("Gamma")) {
                Gamma = MyConvert.ToSingle(elem.GetAttribute("Gamma"));
            }
        }
        private ThumbLineCap GetLineCap(XmlElement elem, string suffix) {
            // Builds the attribute name CapA or CapB from the suffix. It accepts only integers
            // equal to one of the four listed caps, and any other number falls back to Flat.
            ThumbLineCap result = ThumbLineCap.Flat;
            if (elem.HasAttribute("Cap" + suffix)) {
                int the_val = MyConvert.ToInt32(elem.GetAttribute("Cap" + suffix));
                switch (the_val) {
                    case (int)ThumbLineCap.Flat:
                    case (int)ThumbLineCap.Round:
                    case (int)ThumbLineCap.Dot:
                    case (int)ThumbLineCap.Arrow:
                        result = (ThumbLineCap)the_val;
                        break;
                }
            }
            return result;
        }
        private LineCap ToLineCap(ThumbLineCap the_cap) {
            // Dot is drawn as a round anchor and Arrow as an arrow anchor, and an unlisted value
            // gives Flat.
            LineCap result = LineCap.Flat;
            switch (the_cap) {
                case ThumbLineCap.Flat:
                    result = LineCap.Flat;
                    break;
                case ThumbLineCap.Round:
                    result = LineCap.Round;
                    break;
                case ThumbLineCap.Dot:
                    result = LineCap.RoundAnchor;
                    break;
                case ThumbLineCap.Arrow:
                    result = LineCap.ArrowAnchor;
                    break;
            }
            return result;
        }
    }
}
