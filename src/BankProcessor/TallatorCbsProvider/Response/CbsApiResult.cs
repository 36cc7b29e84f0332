using Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24;

namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Response
{
    /// <summary>
    /// Reply to a fund transfer input, with the remarks the CBS adds.
    /// </summary>
    public class CbsApiResult : T24CbsResponse
    {
        public string CbsRemarks { get; set; }
    }
}
