namespace Allavo.Bacps.CbsMiddleware.Common
{
    /// <summary>
    /// One member per request kind sent to the CBS. The communicator reads the input string
    /// template named after the member, such as OutwardFundTransferRequest.txt.
    /// </summary>
    public enum T24RequestProcessor
    {
        OutwardFundTransferRequest,
        OutwardFtEditRequest,
        OutwardFtValidateRequest,
        OutwardFtDeleteRequest,
        OutwardAuthorizationRequest,
        OutwardCollectionRequest,
        OutwardCollectionAuthorizationRequest,
        InwardFundTransferRequest,
        InwardAuthorizationRequest,
        TallatorBalanceEnquiryRequest
    }
}
