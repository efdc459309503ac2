/*
 * Represents a run of text placed on a page with position, size, the text, a font number and a
 * colour, under type code 4. MyCRC and MyMD5Hash write the page through WriteTo and the placement
 * fields. They first reduce the text to its own CRC or MD5, so texts of any length fit one
 * fixed-size buffer. Clone builds a fresh MyWord, copies the page through CopyTo and then the
 * remaining fields. MyRef.Resolve rewrites text in place, which changes both fingerprints.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyWord : MyContent
        {
            public Point pdraw;
            public Size sdraw;
            /// <summary>
            /// Read and rewritten by MyRef.Resolve through index and length spans.
            /// </summary>
            public string text;
            public int fnum;
            public Color c_text;

            //==========================================================================================
            // 動作
            //==========================================================================================

            //--------------------------------
            // 構築と消滅

            public MyWord()
                : base(4)
            {
                pdraw = Point.Empty;
                sdraw = Size.Empty;
                text = string.Empty;
                fnum = 0;
                c_text = Color.Black;
            }

            //--------------------------------
            // CRC
            public override long MyCRC
            {
                get
                {
                    // 格納するデータサイズは 36 バイトに固定する。
                    int size = 36;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The buffer holds 4 bytes of page, four 4-byte placement values, the 8-byte
                    // text CRC and two 4-byte values: 4 + 16 + 8 + 4 + 4 = 36.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    // The text enters only through its CRC, so its length never changes the buffer
                    // size.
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
            //--------------------------------
            // MD5ハッシュ
            public override byte[] MyMD5Hash
            {
                get
                {
                    // 格納するデータサイズは 44 バイトに固定する。
                    int size = 44;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The 8-byte CRC slot becomes a 16-byte MD5: 36 - 8 + 16 = 44.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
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

            //==========================================================================================
            // メンバ操作
            //==========================================================================================

            //--------------------------------
            // 複製

            public MyWord Clone()
            {
                MyWord mw = new MyWord();
                // Page comes through CopyTo; type is already 4 from the constructor.
                CopyTo(mw);

                mw.pdraw.X = this.pdraw.X;
                mw.pdraw.Y = this.pdraw.Y;
                mw.sdraw.Width = this.sdraw.Width;
                mw.sdraw.Height = this.sdraw.Height;
                mw.text = string.Copy(this.text);
                mw.fnum = this.fnum;
                mw.c_text = this.c_text;

                return mw;
            }
        }
    }
}
