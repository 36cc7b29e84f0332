namespace Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24
{
    /// <summary>
    /// CbsTransactionNo is the record id that the CBS reply starts with.
    /// </summary>
    public class T24CbsResponse
    {
        public CbsResponseBase CbsResponseBase { get; set; }
        public string CbsTransactionNo { get; set; }
    }
}
