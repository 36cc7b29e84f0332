/*
 * Returns the core system's transaction number and remarks for a transfer.
 */
using System;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR
{
    public class TallatorCbsFtResponse
    {
        public String CbsFtNo { get; set; }
        public String CbsRemarks { get; set; }
    }
}
