/*
 * Assigns a fixed TaxOut or TaxIn amount chosen by StateCode and, for some states, by Type.
 */
using System;

namespace EIACalc
{
    public partial class EIACalc : Library.ProdCalc
    {
        private void SetStateTax()
        {
            // Unlisted states match no case, so TaxIn and TaxOut keep whatever values they held
            // before the call.
            switch (StateCode)
            {
                case "CA":
                    if (Type == 0)
                        TaxOut = 2.00M;
                    else
                        TaxOut = 0.50M;
                    break;
                case "NV":
                    // For NV with a nonzero Type nothing is assigned, unlike CA, which falls back
                    // to 0.50.
                    if (Type == 0)
                        TaxOut = 3.50M;
                    break;
                case "PR":
                    // PR, WV and VI set their amount whatever Type is.
                    TaxIn = 1.00M;
                    break;
                case "SD":
                    if (Type == 0)
                        TaxIn = 1.25M;
                    break;
                case "WV":
                    TaxOut = 1.00M;
                    break;
                case "WY":
                    if (Type == 0)
                        TaxIn = 1.00M;
                    break;
                case "VI":
                    TaxIn = 5.00M;
                    break;
            }
        }
    }
}
