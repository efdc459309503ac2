/*
 * Represents a bitmap placed on a page: its position, drawn size, a refer value, a stored crc, a
 * cache flag and an owned Bitmap reached through bshow. MyCRC and MyMD5Hash pack the page and
 * these fields into fixed-size buffers and fold the bitmap in through its own CRC or MD5. Equal
 * images at equal places therefore give equal fingerprints. The stored crc field is separate from
 * MyCRC and drives CacheValid and CacheFile. Clone copies the bitmap only when refer is -1.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyImage : MyContent
        {
            public Point pdraw;
            public Size sdraw;
            /// <summary>
            /// Defaults to -1. Clone duplicates the bitmap only for that value, so a clone of an
            /// image with any other refer has no bitmap.
            /// </summary>
            public int refer;
            public long crc;
            public bool cache;

            /// <summary>
            /// Owned bitmap: replacing it through bshow or calling Free disposes it.
            /// </summary>
            private Bitmap bdraw;

            //==========================================================================================
            // 動作
            //==========================================================================================

            //--------------------------------
            // 構築と消滅

            public MyImage()
                : base(1)
            {
                pdraw = Point.Empty;
                sdraw = Size.Empty;
                refer = -1;
                crc = 0;
                cache = false;

                bdraw = null;
            }

            public Bitmap bshow
            {
                get
                {
                    return bdraw;
                }
                set
                {
                    // The previous bitmap is disposed before the new one is stored, so a caller
                    // must not keep using a bitmap it handed over once another is assigned.
                    if (bdraw != null)
                    {
                        bdraw.Dispose();
                        bdraw = null;
                    }
                    this.bdraw = value;
                }
            }

            //--------------------------------
            // CRC
            public override long MyCRC
            {
                get
                {
                    // 格納するデータサイズは 32 バイトに固定する。
                    int size = 32;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The buffer holds 4 bytes of page from WriteTo, five 4-byte integers and an
                    // 8-byte bitmap CRC, which add up to the 32 bytes above.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutInt32(data, ref dpos, refer);
                    // With no bitmap the slot holds 0, so an empty image is fingerprinted by its
                    // geometry alone.
                    long c = 0;
                    if (bdraw != null) c = Imaging.CRC32(bdraw);
                    ByteStream.PutInt64(data, ref dpos, c);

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
                    // 格納するデータサイズは 40 バイトに固定する。
                    int size = 40;

                    // データを用意する。
                    byte[] data = new byte[size];
                    // The layout matches MyCRC except for the last slot, which holds the bitmap's
                    // 16-byte MD5: 4 + 20 + 16 = 40.
                    int dpos = 0;
                    WriteTo(data, ref dpos);
                    ByteStream.PutInt32(data, ref dpos, pdraw.X);
                    ByteStream.PutInt32(data, ref dpos, pdraw.Y);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Width);
                    ByteStream.PutInt32(data, ref dpos, sdraw.Height);
                    ByteStream.PutInt32(data, ref dpos, refer);
                    // Stays 16 zero bytes when there is no bitmap.
                    byte[] c = new byte[16];
                    if (bdraw != null) c = Imaging.MD5Hash(bdraw);
                    ByteStream.PutFile(data, ref dpos, 16, c);

                    // MD5 を求めて返す。
                    using (MD5 md5 = new MD5CryptoServiceProvider())
                    {
                        Byte[] hash = md5.ComputeHash(data);
                        return hash;
                    }
                }
            }

            public override void Free()
            {
                if (bdraw != null) bdraw.Dispose();
                bdraw = null;
            }

            //==========================================================================================
            // メンバ操作
            //==========================================================================================

            //--------------------------------
            // 複製

            public MyImage Clone()
            {
                MyImage mi = new MyImage();
                CopyTo(mi);

                mi.pdraw.X = pdraw.X;
                mi.pdraw.Y = pdraw.Y;
                mi.sdraw.Width = sdraw.Width;
                mi.sdraw.Height = sdraw.Height;
                mi.refer = refer;
                mi.crc = crc;
                mi.cache = cache;

                // When the bitmap is copied, the new Bitmap is independent, so disposing either
                // image leaves the other's intact.
                if (mi.refer == -1 && bdraw != null)
                {
                    mi.bdraw = new System.Drawing.Bitmap(bdraw);
                }

                return mi;
            }

            //--------------------------------
            // キャッシュ

            public bool CacheValid
            {
                get
                {
                    // Valid only when the flag is set and a crc has been stored; a zero crc always
                    // counts as invalid.
                    bool cache_valid = this.cache;
                    if (cache_valid && crc == 0) cache_valid = false;
                    return cache_valid;
                }
            }
            public string CacheFile(string type)
            {
                // The hex crc is padded to at least 8 digits. For example, crc 0x1A2B and type
                // "png" give CanvasImage_00001A2B_png.Cache.
                return "CanvasImage_" + crc.ToString("X").PadLeft(8, '0') + "_" + type + ".Cache";
            }
        }
    }
}
