/*
 * Pairs a display name with a product index, matches indexes without regard to case, and uses the
 * name as its text.
 */
namespace Library
{
    public class ProductItem
    {
        public string ProdName;
        public string ProdIndex;

        public ProductItem(string p_name, string p_index)
        {
            ProdName = p_name;
            ProdIndex = p_index;
        }

        public bool IsEqual(string p_index)
        {
            bool d = false;
            // Because case is ignored, "ab" matches "AB"; two null indexes also compare equal.
            if (string.Compare(ProdIndex, p_index, true) == 0)
            {
                d = true;
            }
            return d;
        }

        public override string ToString()
        {
            return ProdName;
        }
    }
}
