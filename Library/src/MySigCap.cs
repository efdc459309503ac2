/*
 * Describes a signature field on a page: its place and size, a name, system, certify and signed
 * flags, an ink colour and an optional owned bitmap. MyCRC and MyMD5Hash pack these into fixed
 * buffers, replacing the variable-length name and the bitmap with their own CRC or MD5 so the
 * buffer size never changes. Clone makes a deep copy that includes a new bitmap. ObjectSigCap and
 * ObjectSigTag hand out separate objects, and ObjectSigCap shares the bitmap itself. Area turns
 * the field's pixel rectangle into fractions of the page size.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MySigCap
        {
            /// <summary>
            /// Own page number, since this class does not derive from MyContent.
            /// </summary>
            public int page;
            public Point pdraw;
            public Size sdraw;
            public string name;
            public bool system;
            public bool certify;
            public Color c_ink;
            public bool signed;

            /// <summary>
            /// Owned bitmap; replacing it through bshow, calling Free or finalisation disposes it.
            /// </summary>
            Bitmap bdraw;

            public MySigCap()
            {
                page = 0;
                pdraw = Point.Empty;
                sdraw = Size.Empty;
                name = string.Empty;
                system = false;
                certify = false;
                c_ink = Color.Empty;
                signed = false;

                bdraw = null;
            }
            ~MySigCap()
            {
                Free();
            }

            //==========================================================================================
            // ビットマップ
            //==========================================================================================
            public Bitmap bshow
            {
                get
                {
                    return bdraw;
                }
                set
                {
                    // The previous bitmap is disposed first, which also invalidates any
                    // CanvasSigCap that received it from ObjectSigCap.
                    if (bdraw != null)
                    {
                        bdraw.Dispose();
                        bdraw = null;
                    }
                    this.bdraw = value;
                }
            }

            //==========================================================================================
            // CRC
            //==========================================================================================
            public long MyCRC
            {
                get
                {
                    // 格納するデータサイズは43バイトに固定する。
                    int size = 43;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The buffer holds five 4-byte integers, an 8-byte name CRC, two 1-byte flags,
                    // the 4-byte ink, one more flag and an 8-byte bitmap CRC: 20 + 8 + 2 + 4 + 1 +
                    // 8 = 43.
                    int dpos = 0;
                    ByteStream.PutInt32(data, ref dpos, page);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutInt64(data, ref dpos, TextUtility.CRC32(name));
                    ByteStream.PutBoolean(data, ref dpos, system);
                    ByteStream.PutBoolean(data, ref dpos, certify);
                    ByteStream.PutInt32(data, ref dpos, c_ink.ToArgb());
                    ByteStream.PutBoolean(data, ref dpos, signed);
                    // 0 when no bitmap is set.
                    long data2 = 0; if (bdraw != null) data2 = Imaging.CRC32(bdraw);
                    ByteStream.PutInt64(data, ref dpos, data2);

                    // CRC-32 を求めて返す。
                    CRC32 crc32 = new CRC32();
                    crc32.Start();
                    crc32.DoData(data, size);
                    crc32.Stop();
                    return crc32.CRC;
                }
            }

            //==========================================================================================
            // MD5ハッシュ
            //==========================================================================================
            public byte[] MyMD5Hash
            {
                get
                {
                    // 格納するデータサイズは59バイトに固定する。
                    int size = 59;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // As in MyCRC, but each CRC slot becomes a 16-byte MD5: 20 + 16 + 2 + 4 + 1 +
                    // 16 = 59.
                    int dpos = 0;
                    ByteStream.PutInt32(data, ref dpos, page);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutFile(data, ref dpos, 16, TextUtility.MD5Hash(name));
                    ByteStream.PutBoolean(data, ref dpos, system);
                    ByteStream.PutBoolean(data, ref dpos, certify);
                    ByteStream.PutInt32(data, ref dpos, c_ink.ToArgb());
                    ByteStream.PutBoolean(data, ref dpos, signed);
                    // Stays 16 zero bytes without a bitmap.
                    byte[] data2 = new byte[16];
                    if (bdraw != null) data2 = Imaging.MD5Hash(bdraw);
                    ByteStream.PutFile(data, ref dpos, 16, data2);

                    // MD5 を求めて返す。
                    using (MD5 md5 = new MD5CryptoServiceProvider())
                    {
                        Byte[] hash = md5.ComputeHash(data);
                        return hash;
                    }
                }
            }

            public void Free()
            {
                if (bdraw != null) bdraw.Dispose();
                bdraw = null;
            }

            //==========================================================================================
            // メンバ操作
            //==========================================================================================

            // 複製
            //--------------------------------
            public MySigCap Clone()
            {
                MySigCap mt = new MySigCap();

                mt.page = this.page;
                mt.pdraw.X = this.pdraw.X;
                mt.pdraw.Y = this.pdraw.Y;
                mt.sdraw.Width = this.sdraw.Width;
                mt.sdraw.Height = this.sdraw.Height;
                mt.name = string.Copy(this.name);
                mt.system = this.system;
                mt.certify = this.certify;
                mt.c_ink = this.c_ink;
                mt.signed = this.signed;
                // A new Bitmap, so disposing the clone leaves the original intact; without a
                // bitmap the clone's stays null.
                if (this.bdraw != null) mt.bdraw = new Bitmap(this.bdraw);

                return mt;
            }

            // 署名捺印欄
            //--------------------------------
            public CanvasSigCap ObjectSigCap()
            {
                CanvasSigCap sc = new CanvasSigCap();
                sc.signed = this.signed;
                // Passes the same Bitmap instance, not a copy, so it stays usable only while this
                // object keeps it.
                sc.bitmap = this.bdraw;
                return sc;
            }

            // 署名捺印タグ
            //--------------------------------
            public CanvasSigTag ObjectSigTag()
            {
                CanvasSigTag st = new CanvasSigTag();
                st.page = this.page;
                st.pos = this.pdraw;
                st.size = this.sdraw;
                st.name = this.name;
                st.system = this.system;
                st.certify = this.certify;
                st.color = this.c_ink;
                return st;
            }

            // 署名捺印欄位置（ページに対して相対値）
            //--------------------------------
            public RectangleF Area(Size spage)
            {
                // Each coordinate is divided by the matching page dimension. For example, pdraw
                // (100, 200) and sdraw (300, 50) on a 1000 x 2000 page give (0.1, 0.1, 0.3,
                // 0.025). Because this is float division, a zero page dimension yields infinity or
                // NaN rather than an exception.
                RectangleF draw = new RectangleF(
                    (float)this.pdraw.X / (float)spage.Width,
                    (float)this.pdraw.Y / (float)spage.Height,
                    (float)this.sdraw.Width / (float)spage.Width,
                    (float)this.sdraw.Height / (float)spage.Height);

                return draw;
            }
        }
    }
}
