/*
 * Abstract base for the drawable items on a Canvas page. Each derived class passes its type code
 * to the constructor and supplies a CRC-32 and an MD5 fingerprint of its own fields. It calls
 * WriteTo first, so the page number always leads the bytes it hashes. CopyTo moves only the shared
 * page field, and a derived Clone copies the rest. The finalizer runs the virtual Free, so a
 * subclass holding a bitmap releases it.
 */
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected abstract class MyContent
        {
            /// <summary>
            /// Kind code fixed by each subclass constructor: 1 for images, 2 for polygons, 3 for
            /// lines and 4 for words.
            /// </summary>
            public int type;
            public int page;

            //==========================================================================================
            // CRC
            //==========================================================================================
            public abstract long MyCRC
            {
                get;
            }

            //==========================================================================================
            // MD5ハッシュ
            //==========================================================================================
            public abstract byte[] MyMD5Hash
            {
                get;
            }

            //--------------------------------
            // 構築と消滅
            //--------------------------------
            public MyContent(int type)
            {
                this.type = type;
                this.page = 0;
            }
            ~MyContent()
            {
                Free();
            }

            public virtual void Free()
            {
            }

            //--------------------------------
            // 複製

            protected void CopyTo(MyContent that)
            {
                that.page = this.page;
            }

            //--------------------------------
            // CRC

            protected void WriteTo(byte[] data, ref int dpos)
            {
                // Always the first 4 bytes of every derived fingerprint buffer.
                ByteStream.PutInt32(data, ref dpos, page);
            }
        }
    }
}
