/*
 * Describes a text style and builds a System.Drawing Font for it in pixel units, caching that Font
 * until the requested resolution changes. Make scales the size by the resolution, shrinks
 * superscript and subscript text, and disposes the previous Font before replacing it. Free and the
 * finalizer dispose the cached one. Clone copies only the style fields, so each copy builds and
 * owns its own Font.
 */
using System.Drawing;

namespace Library
{
    public partial class Canvas
    {
        protected class MyFont
        {
            public string name;
            public int size;
            public bool bold;
            public bool under;
            public bool italic;
            public bool super;
            public bool sub;

            /// <summary>
            /// Scale factor of the last build. It starts at 0, which Make treats as already
            /// matching when r is 0.
            /// </summary>
            private decimal scale;
            private Font font;

            //==========================================================================================
            // 構築と消滅
            //==========================================================================================
            public MyFont()
            {
                name = string.Empty;
                size = 0;
                bold = false;
                under = false;
                italic = false;
                super = false;
                sub = false;

                scale = 0;
                font = null;
            }
            ~MyFont()
            {
                Free();
            }
            public void Free()
            {
                if (font != null)
                {
                    font.Dispose();
                    font = null;
                }
            }

            //==========================================================================================
            // フォントの作成
            //==========================================================================================
            public Font Make(int r)
            {
                // Pixels per size unit are r * 20 / 1440. For example, r = 96 gives 1.3333…, so
                // size 12 becomes a 16-pixel font. On a fresh object, r = 0 matches the initial
                // scale and returns null.
                decimal s1 = (r * 20.0M) / 1440;
                // Only the resolution is compared. Style fields changed after a build are not
                // picked up until Make is called with a different r.
                if (this.scale != s1)
                {
                    this.scale = s1;

                    FontStyle style = FontStyle.Regular;
                    if (bold) style |= FontStyle.Bold;
                    if (under) style |= FontStyle.Underline;
                    if (italic) style |= FontStyle.Italic;
                    // Applied after scale is stored, so the cache key stays the unreduced factor.
                    // Size 12 at r = 96 becomes 9.6 pixels for superscript or subscript.
                    if (super || sub) s1 *= 0.6M;

                    // Callers receive the same cached instance, and this object owns it, so the
                    // old one is disposed only at replacement.
                    if (font != null) font.Dispose();
                    font = new System.Drawing.Font(name, (float)(s1 * size), style, GraphicsUnit.Pixel, 0);
                }

                return font;
            }

            //==========================================================================================
            // 複製
            //==========================================================================================
            public MyFont Clone()
            {
                MyFont mf = new MyFont();
                mf.name = name;
                mf.size = size;
                mf.bold = bold;
                mf.under = under;
                mf.italic = italic;
                mf.super = super;
                mf.sub = sub;

                return mf;
            }
        }
    }
}
