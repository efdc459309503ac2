/*
 * Keeps a dictionary from strings to integer codes. Init seeds one code per single character 0 to
 * 255 and reserves the next two codes, 256 and 257, for the control codes CC and EOI. Add then
 * hands out codes from 258 upward, and Find returns -1 for a string not yet added.
 */
using System.Collections;

namespace Library
{
    public partial class Canvas
    {
        protected class PDF_Table
        {
            private Hashtable hash;

            public int snum;	// 現在の符号の番号
            public int c_cc;	// 制御符号「CC」
            public int c_eoi;	// 制御符号「EOI」

            //------------------------------------
            // 構築と初期化
            //------------------------------------
            public PDF_Table()
            {
                hash = new Hashtable();
                Init();
            }

            public void Init()
            {
                // Clearing first lets Init restart the numbering from scratch on a reused table.
                hash.Clear();

                int pnum = 0x100;

                // 最初の２５６個のコードをテーブルに登録する。
                for (int i = 0; i < pnum; i++)
                {
                    string txt = new string(((char)i), 1);
                    hash[txt] = i;
                }

                // 制御符号「CC」と「EOI」の分を加算して、２５８を得る。
                snum = pnum;
                this.c_cc = snum++;
                this.c_eoi = snum++;
            }

            public void Add(string s)
            {
                // A string already present is rebound to the new code, and snum advances either
                // way.
                hash[s] = snum;
                snum += 1;
            }

            public int Find(string s)
            {
                object x = hash[s];
                // Hashtable gives null for a missing key, and that null becomes -1 here.
                if (x == null) x = -1;
                return (int)x;
            }
        }
    }
}
