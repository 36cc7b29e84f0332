/*
 * Lists T24 request kinds; only the first value is numbered, so the rest follow implicitly.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration
{
    public enum T24CbsRequestType
    {
        /// <summary>
        /// The implicit values run on from 1, so OutwardFtDeletRequest is 9.
        /// </summary>
        OutwardFtRequest = 1,
        OutwardAuthorizatinRequest,
        OutwardCollectonRequest,
        OutwardCollectionAuthorizationRequest,

        InwardFtRequest,
        InwardAuthorizationRequest,

        OutwardFtEditRequest,
        OutwardFtValidateRequest,
        OutwardFtDeletRequest
    }
}
