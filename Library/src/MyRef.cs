/*
 * Marks a span of a word's text that holds a key, and Resolve replaces that span with the value a
 * MyDef gives for it.
 */
using System;
using System.Security.Cryptography;

namespace Library
{
    public partial class Canvas
    {
        protected class MyRef
        {
            public string key;
            public MyWord word;
            public int index;
            public int length;

            //==========================================================================================
            // 動作
            //==========================================================================================

            //--------------------------------
            // 構築と消滅

            public MyRef()
            {
                key = string.Empty;
                word = null;
                index = 0;
                length = 0;
            }

            //==========================================================================================
            // 解決
            //==========================================================================================
            public void Resolve(MyDef def)
            {
                // index and length must lie inside word.text, and word must be set.
                string source = word.text.Substring(index, length);
                string destin = def.Resolve(source);
                // Underscores in the resolved value, including the default text, become spaces;
                // "Jo_Ann" is written as "Jo Ann".
                destin = destin.Replace('_', ' ');

                // The text can grow or shrink here. Spans of other references in the same word
                // that lie after this one shift, so resolving from the last span backwards keeps
                // them in place. For example, "Hi KEY!" with index 3 and length 3 becomes "Hi Jo
                // Ann!".
                word.text = word.text.Substring(0, index) + destin + word.text.Substring(index + length);
            }
        }
    }
}
