/*
 * Pairs a font name with an f_ref flag that starts false.
 */
namespace Library
{
    public partial class Canvas
    {
        protected class PDF_Font
        {
            public string f_name;
            public bool f_ref;

            //--------------------------------
            // 構築
            //--------------------------------
            public PDF_Font(string n)
            {
                f_name = n;
                f_ref = false;
            }
        }
    }
}
