/*
 * Names the account and the branch for a balance enquiry.
 */
namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Request
{
    public class TallatorBalanceEnquiryRequest
    {
        public string AccountNumber { get; set; }
        public string InternalBranchCode { get; set; }
    }
}
