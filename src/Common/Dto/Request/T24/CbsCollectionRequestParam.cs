using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Type;

namespace Allavo.Bacps.CbsMiddleware.Common.Dto.Request.T24
{
    /// <summary>
    /// Names the cheque collection record and the collection result to post for it.
    /// </summary>
    public class CbsCollectionRequestParam
    {
        public string T24CbsTransactionIdentifier { get; set; }
        public T24CbsCollectionStaus CbsCollectionStaus { get; set; }
        public string InternalBranchCode { get; set; }
    }
}
