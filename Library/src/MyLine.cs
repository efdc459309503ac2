/*
 * Represents a straight line segment on a page with two end points, a width and a colour, under
 * type code 3. MyCRC and MyMD5Hash serialise the page number and these fields into the same
 * 28-byte buffer and return its CRC-32 or MD5. Two lines with equal fields therefore give equal
 * fingerprints. Clone builds a fresh MyLine, copies the page through CopyTo and then copies the
 * line fields.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyLine : MyContent
        {
            public Point a;
            public Point b;
            public int wide;
            public Color c_line;

            public MyLine()
                : base(3)
            {
                a = Point.Empty;
                b = Point.Empty;
                wide = 0;
                c_line = Color.Black;
            }

            //==========================================================================================
            // CRC
            //==========================================================================================
            public override long MyCRC
            {
                get
                {
                    // 格納するデータサイズは 28 バイトに固定する。
                    int size = 28;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // 4 bytes of page from WriteTo plus six 4-byte values (four coordinates, the
                    // width and the ARGB colour) fill exactly 28 bytes.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, a.X);
                    ByteStream.PutInt32(data, ref dpos, a.Y);
                    ByteStream.PutInt32(data, ref dpos, b.X);
                    ByteStream.PutInt32(data, ref dpos, b.Y);
                    ByteStream.PutInt32(data, ref dpos, wide);
                    // The colour enters as its 32-bit ARGB value, so a named colour and an unnamed
                    // one with the same ARGB hash alike.
                    ByteStream.PutInt32(data, ref dpos, c_line.ToArgb());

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
            public override byte[] MyMD5Hash
            {
                get
                {
                    // 格納するデータサイズは 28 バイトに固定する。
                    int size = 28;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // Same 28-byte layout as MyCRC; only the digest differs.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, a.X);
                    ByteStream.PutInt32(data, ref dpos, a.Y);
                    ByteStream.PutInt32(data, ref dpos, b.X);
                    ByteStream.PutInt32(data, ref dpos, b.Y);
                    ByteStream.PutInt32(data, ref dpos, wide);
                    ByteStream.PutInt32(data, ref dpos, c_line.ToArgb());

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

            public MyLine Clone()
            {
                MyLine ml = new MyLine();
                // Copies the page; type is already 3 from the constructor.
                CopyTo(ml);

                ml.a.X = a.X;
                ml.a.Y = a.Y;
                ml.b.X = b.X;
                ml.b.Y = b.Y;
                ml.wide = wide;
                ml.c_line = c_line;

                return ml;
            }
        }
    }
}
