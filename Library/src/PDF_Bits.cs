/*
 * Packs values of a given bit width one after another into a growing byte array, most significant
 * bit first. Get returns just the bytes the bits occupy. Init resets the state. b_size counts the
 * bits written, while b_data can hold spare capacity beyond them.
 */
using System;

namespace Library
{
    public partial class Canvas
    {
        protected class PDF_Bits
        {
            public int b_size;
            public byte[] b_data;

            //------------------------------------
            // 構築と初期化
            //------------------------------------
            public PDF_Bits()
            {
                Init();
            }

            public void Init()
            {
                b_size = 0;
                b_data = new byte[0];
            }

            // デー殿の追加
            public void Data(int q_size, int q_data)
            {
                if (q_size > 0)
                {
                    // Splits the bit count into a byte index and an offset within that byte.
                    int d_pos = b_size >> 3;
                    int d_bit = b_size & 0x07;
                    b_size += q_size;
                    q_size += d_bit;

                    // Each value is placed in a 24-bit window starting at the current byte. q_size
                    // plus the bit offset must therefore be at most 24, and q_data must have no
                    // bits above q_size, since every byte is ORed over bits already written.
                    int sh = 24 - q_size;
                    // Example: with 5 bits already used, Data(9, 0x1FF) gives d_bit 5, a 14-bit
                    // window and a shift of 10. It ORs 0x07 into byte 0 and 0xFC into byte 1.
                    q_data <<= sh;

                    int source_size = b_data.Length;

                    int n_word = ((q_size - 1) >> 3) + 1;
                    for (int i = 0; i < n_word; i += 1)
                    {
                        // Capacity doubles when writing reaches the end. New bytes start at zero,
                        // which the OR below relies on.
                        if (d_pos == source_size)
                        {
                            if (source_size == 0)
                                source_size = 1;
                            else
                                source_size *= 2;

                            byte[] chg_t = new byte[source_size];
                            b_data.CopyTo(chg_t, 0);
                            b_data = chg_t;
                        }
                        b_data[d_pos++] |= (byte)((q_data >> ((2 - i) * 8)) & 0xFF);
                    }
                }
            }

            // 得たデー殿をバイト配列に直して渡す
            public byte[] Get()
            {
                // Rounds the bit count up to whole bytes, so 14 bits give 2. With no bits, -1
                // shifted right stays -1, and the result is an empty array.
                int d_size = ((b_size - 1) >> 3) + 1;
                byte[] chg = new byte[d_size];
                Array.Copy(b_data, chg, d_size);
                return chg;
            }
        }
    }
}
