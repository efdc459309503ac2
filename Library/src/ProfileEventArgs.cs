/*
 * Declares a product-index callback delegate and four overlay operation kinds.
 */
using System;

namespace Library
{
    public delegate bool EventProfileLoadProdIndex(string Index);

    public enum OverlayType
    {
        Set = 0,
        Add = 1,
        DropEntry = 2,
        DropRecord = 3
    }
}
