/*
 * Describes a date field tied to a signature: position and size on a page, link, name and format
 * strings, the date, its formatted text, a font number and a text colour. Setting dshow stores the
 * date and rewrites text from format, so format must be set first. MyCRC and MyMD5Hash reduce each
 * string to a fixed-size CRC or MD5 and write the date directly, which keeps the buffer length
 * constant. Clone copies every field. ObjectSigDate exports only the placement, strings and date,
 * leaving out text, fnum and c_text.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MySigDate
        {
            public int page;
            public Point pdraw;
            public Size sdraw;
            public string link;
            public string name;
            public string format;
            /// <summary>
            /// Private so it changes only through dshow, which keeps text in step with it.
            /// </summary>
            private DateTime ddraw;
            /// <summary>
            /// Derived from ddraw and format by the dshow setter; assigning it directly leaves it
            /// out of step with the date.
            /// </summary>
            public string text;
            public int fnum;
            public Color c_text;

            //==========================================================================================
            // 構築と消滅
            //==========================================================================================
            public MySigDate()
            {
                page = 0;
                pdraw = Point.Empty;
                sdraw = Size.Empty;
                link = string.Empty;
                name = string.Empty;
                format = string.Empty;
                ddraw = new DateTime();
                text = string.Empty;
                fnum = 0;
                c_text = Color.Black;
            }
            ~MySigDate()
            {
                Free();
            }

            //==========================================================================================
            // 日付
            //==========================================================================================
            public DateTime dshow
            {
                get
                {
                    return ddraw;
                }
                set
                {
                    this.ddraw = value;
                    // A default DateTime has 0 ticks, so assigning new DateTime() clears text
                    // instead of printing the earliest representable date.
                    if (ddraw.Ticks > 0)
                    {
                        // The one-argument ToString formats with the current culture, and an empty
                        // format falls back to the general pattern.
                        this.text = ddraw.ToString(format);
                    }
                    else
                    {
                        this.text = string.Empty;
                    }
                }
            }

            //==========================================================================================
            // CRC
            //==========================================================================================
            public long MyCRC
            {
                get
                {
                    // 格納するデータサイズは68バイトに固定する。
                    int size = 68;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The buffer holds five 4-byte integers, three 8-byte string CRCs, the date,
                    // the 8-byte text CRC and two 4-byte values: 20 + 24 + 8 + 8 + 4 + 4 = 68.
                    int dpos = 0;
                    ByteStream.PutInt32(data, ref dpos, page);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutInt64(data, ref dpos, TextUtility.CRC32(link));
                    ByteStream.PutInt64(data, ref dpos, TextUtility.CRC32(name));
                    ByteStream.PutInt64(data, ref dpos, TextUtility.CRC32(format));
                    ByteStream.PutDateTime(data, ref dpos, ddraw);
                    ByteStream.PutInt64(data, ref dpos, TextUtility.CRC32(text));
                    ByteStream.PutInt32(data, ref dpos, fnum);
                    ByteStream.PutInt32(data, ref dpos, c_text.ToArgb());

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
                    // 格納するデータサイズは100バイトに固定する。
                    int size = 100;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // Each 8-byte string CRC becomes a 16-byte MD5: 20 + 48 + 8 + 16 + 4 + 4 =
                    // 100.
                    int dpos = 0;
                    ByteStream.PutInt32(data, ref dpos, page);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutFile(data, ref dpos, 16, TextUtility.MD5Hash(link));
                    ByteStream.PutFile(data, ref dpos, 16, TextUtility.MD5Hash(name));
                    ByteStream.PutFile(data, ref dpos, 16, TextUtility.MD5Hash(format));
                    ByteStream.PutDateTime(data, ref dpos, ddraw);
                    ByteStream.PutFile(data, ref dpos, 16, TextUtility.MD5Hash(text));
                    ByteStream.PutInt32(data, ref dpos, fnum);
                    ByteStream.PutInt32(data, ref dpos, c_text.ToArgb());

                    // MD5 を求めて返す。
                    using (MD5 md5 = new MD5CryptoServiceProvider())
                    {
                        Byte[] hash = md5.ComputeHash(data);
                        return hash;
                    }
                }
            }

            /// <summary>
            /// Holds no unmanaged resources, so the finalizer's call does nothing.
            /// </summary>
            public void Free()
            {
            }

            //==========================================================================================
            // メンバ操作
            //==========================================================================================
            // 複製
            //--------------------------------
            public MySigDate Clone()
            {
                MySigDate mt = new MySigDate();

                mt.page = this.page;
                mt.pdraw.X = this.pdraw.X;
                mt.pdraw.Y = this.pdraw.Y;
                mt.sdraw.Width = this.sdraw.Width;
                mt.sdraw.Height = this.sdraw.Height;
                mt.link = string.Copy(this.link);
                mt.name = string.Copy(this.name);
                mt.format = string.Copy(this.format);
                // DateTime is a value type, so the clone gets its own date; text is copied as
                // well, so it stays consistent without going through dshow.
                mt.ddraw = this.ddraw;
                mt.text = string.Copy(this.text);
                mt.fnum = this.fnum;
                mt.c_text = this.c_text;

                return mt;
            }

            // 署名捺印日付
            //--------------------------------
            public CanvasSigDate ObjectSigDate()
            {
                CanvasSigDate sd = new CanvasSigDate();
                sd.page = this.page;
                sd.pos = this.pdraw;
                sd.size = this.sdraw;
                sd.link = this.link;
                sd.name = this.name;
                sd.format = this.format;
                sd.date = this.ddraw;
                return sd;
            }
        }
    }
}
