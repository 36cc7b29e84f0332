namespace Allavo.Bacps.CbsMiddleware.Common.Dto.Request.T24
{
    /// <summary>
    /// Names the CBS record to authorize or delete.
    /// </summary>
    public class CbsAuthorizationRequestParam
    {
        public string T24CbsTransactionIdentifier { get; set; }
        public string InternalBranchCode { get; set; }
    }
}
