using System;
using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    public class ShareOfPreferenceMethod : SimulationMethodDefault
    {
        public string Name
        {
            get { return "Share of Preference"; }
        }

        /// <summary>
        /// Computing the shares of preference for individual respondents. Utilities
        /// have already been calculated for all of the product scenarios. The steps to
        /// exponentiate and normalize utilities vary per simulation method.
        /// </summary>
        /// <param name="iNumProducts">Number of products to be analyzed.</param>
        /// <param name="dNoneWeight">None Option weight.</param>
        /// <param name="adShares">Array of shares of preference.</param>
        /// <param name="dCaseWeight">Person's weight.</param>
        public new void CaseLoopProcessing(int iNumProducts, double dNoneWeight, double[] adShares, double dCaseWeight)
        {
            // When the None option is on, it occupies slot iNumProducts, so adShares needs at
            // least iNumProducts + 1 entries.
            int iNumRunProducts = (iNumProducts + (NoneOption ? 1 : 0));

            double dShareSum = 0;

            // Overwrites the utilities in place, first with exp(utility) and then with shares. For
            // example, utilities 0 and ln 3 give 1 and 3, which normalise to 0.25 and 0.75.
            for (int iProduct = 0; iProduct < iNumRunProducts; iProduct++)
            {
                // Compute share of preference
                adShares[iProduct] = Math.Exp(adShares[iProduct]);
                // Exp underflows to 0 for very negative utilities, overflows to infinity for very
                // large ones, and a NaN utility stays NaN. Any of these halts the run.
                if (adShares[iProduct] == 0 || Double.IsNaN(adShares[iProduct]) || Double.IsInfinity(adShares[iProduct]))
                {
                    throw new Exception("An error has occurred in computing the shares.  The absolute magnitude of the product utilities is outside the capability of this simulator.  This may have been caused by an extreme 'Exponent' setting, or by part worths or linear terms with unexpectedly large scaling.  The computation for this scenario will be halted.  Please contact Bluefield Labs for more information.");
                }

                if (NoneOption && iProduct == iNumProducts)
                {
                    // The weight scales the None option only after exponentiation.
                    adShares[iProduct] *= dNoneWeight;
                }

                dShareSum += adShares[iProduct];
            }

            // A NaN can still arise here from a NaN None weight.
            if (Double.IsNaN(dShareSum))
            {
                throw new Exception("An error has occurred in computing the shares.  The absolute magnitude of the product utilities is outside the capability of this simulator.  This may have been caused by an extreme 'Exponent' setting, or by part worths or linear terms with unexpectedly large scaling.  The computation for this scenario will be halted.  Please contact Bluefield Labs for more information.");
            }

            // If the sum is not positive, for example when there are no products, the shares are
            // left unnormalised.
            if (dShareSum > 0)
            {
                // Normalize shares
                for (int iIdx = 0; iIdx < iNumRunProducts; iIdx++)
                {
                    adShares[iIdx] = (adShares[iIdx] / dShareSum);
                }
            }
        }
    }
}
