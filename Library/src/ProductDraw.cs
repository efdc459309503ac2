/*
 * Pairs a product index with age and state failure flags, and reports the draw as valid only when
 * both flags are clear.
 */
namespace Library
{
    public class ProductDraw
    {
        public string ProdIndex;
        public bool FailAge;
        public bool FailState;

        public ProductDraw(string p_index, bool fail_age, bool fail_state)
        {
            ProdIndex = p_index;
            FailAge = fail_age;
            FailState = fail_state;
        }

        public bool IsValid
        {
            get
            {
                // Starts as invalid; for example, FailAge false with FailState true returns false.
                bool d = false;
                if (FailAge == false && FailState == false)
                {
                    d = true;
                }
                return d;
            }
        }
    }
}
