using Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24;

namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Response
{
    /// <summary>
    /// Reply to an outward FT authorization, with the cheque collection record it created.
    /// </summary>
    public class CbsOutwardAuthorizationResponse : T24CbsResponse
    {
        public string OutwardCcNo { get; set; }
    }
}
