/*
 * Holds a named definition: a default text plus a table of alternative values. Resolve picks the
 * value for a given key and falls back to the default text when the key is missing.
 */
using System.Collections;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyDef
        {
            public string key;
            public string text;
            public Hashtable table;

            //==========================================================================================
            // 動作
            //==========================================================================================

            //--------------------------------
            // 構築と消滅

            public MyDef()
            {
                key = string.Empty;
                text = string.Empty;
                table = new Hashtable();
            }
            /// <summary>
            /// Keeps the given table by reference, so later changes to it show up in Resolve.
            /// </summary>
            public MyDef(string key, string text, Hashtable table)
            {
                this.key = key;
                this.text = text;
                this.table = table;
            }

            //==========================================================================================
            // 解決
            //==========================================================================================
            public string Resolve(string d)
            {
                // Starts from the default so an unknown key returns text unchanged. For example,
                // with text "none" and table {"a": 5}, Resolve("a") gives "5" through
                // MyConvert.ToString, and Resolve("b") gives "none".
                string destin = this.text;
                if (table.ContainsKey(d)) destin = MyConvert.ToString(table[d]);
                return destin;
            }
        }
    }
}
