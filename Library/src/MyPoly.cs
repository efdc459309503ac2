/*
 * Represents a polygon with any number of points, a line width, flags for drawing the outline and
 * filling the interior, and a colour for each, under type code 2. Both fingerprint properties size
 * their buffer from the point count. Each writes the page through WriteTo, then every point and
 * the remaining fields, and digests the whole buffer with CRC-32 or MD5. Clone copies each point
 * into a new array, so the copy and the original never share a points array.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyPoly : MyContent
        {
            /// <summary>図形再現のための座標点の配列。</summary>
            public Point[] points;
            /// <summary>線の太さ。</summary>
            public int wide;
            /// <summary>内側に線を引くか？</summary>
            public bool d_line;
            /// <summary>内側を塗りつぶすか？</summary>
            public bool d_fill;
            /// <summary>線の色。</summary>
            public Color c_line;
            /// <summary>塗りつぶす色。</summary>
            public Color c_fill;

            //==========================================================================================
            // 動作
            //==========================================================================================

            //--------------------------------
            // 構築と消滅

            public MyPoly()
                : base(2)
            {
                // Starts as an empty array rather than null, so the fingerprints and Clone work on
                // a fresh polygon.
                points = new Point[0];
                wide = 0;
                d_line = false;
                d_fill = false;
                c_line = Color.Black;
                c_fill = Color.White;
            }

            //--------------------------------
            // CRC
            public override long MyCRC
            {
                get
                {
                    // 格納するデータサイズを調べる。
                    int size = 4 + points.Length * 8 + 4 + 1 + 1 + 4 + 4;

                    // データを用意する。
                    byte[] data = new byte[size];
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    // Points are written in order, so the same points in a different order give a
                    // different fingerprint.
                    foreach (Point p in points)
                    {
                        ByteStream.PutInt32(data, ref dpos, p.X);
                        ByteStream.PutInt32(data, ref dpos, p.Y);
                    }
                    ByteStream.PutInt32(data, ref dpos, wide);
                    ByteStream.PutBoolean(data, ref dpos, d_line);
                    ByteStream.PutBoolean(data, ref dpos, d_fill);
                    ByteStream.PutInt32(data, ref dpos, c_line.ToArgb());
                    ByteStream.PutInt32(data, ref dpos, c_fill.ToArgb());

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
                    // 格納するデータサイズを調べる。
                    int size = 4 + points.Length * 8 + 4 + 1 + 1 + 4 + 4;

                    // データを用意する。
                    byte[] data = new byte[size];
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    // Same layout and order as MyCRC, so both fingerprints cover identical bytes.
                    foreach (Point p in points)
                    {
                        ByteStream.PutInt32(data, ref dpos, p.X);
                        ByteStream.PutInt32(data, ref dpos, p.Y);
                    }
                    ByteStream.PutInt32(data, ref dpos, wide);
                    ByteStream.PutBoolean(data, ref dpos, d_line);
                    ByteStream.PutBoolean(data, ref dpos, d_fill);
                    ByteStream.PutInt32(data, ref dpos, c_line.ToArgb());
                    ByteStream.PutInt32(data, ref dpos, c_fill.ToArgb());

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

            public MyPoly Clone()
            {
                MyPoly mp = new MyPoly();
                CopyTo(mp);

                int pnum = points.Length;
                // With no points the clone keeps the empty array from its constructor.
                if (pnum > 0)
                {
                    mp.points = new Point[pnum];
                    for (int i = 0; i < pnum; i++)
                    {
                        mp.points[i].X = this.points[i].X;
                        mp.points[i].Y = this.points[i].Y;
                    }
                }
                mp.wide = this.wide;
                mp.d_line = this.d_line;
                mp.d_fill = this.d_fill;
                mp.c_line = this.c_line;
                mp.c_fill = this.c_fill;

                return mp;
            }
        }
    }
}
