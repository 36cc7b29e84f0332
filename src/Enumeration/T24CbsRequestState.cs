/*
 * Lists the states of a T24 request: four waiting stages, success (5), then six rejected outcomes.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration
{
    public enum T24CbsRequestState
    {
        WaitingForOutwardAuthorization = 1,
        WaitingForOutwardCollectionRequest = 2,
        WaitingForOutwardCollectionAuthorization = 3,
        WaitingForInwardAuthorization = 4,
        ProcessSuccessful = 5,

        //====Rejected Status====
        OutwardFtRequestRejected = 6,
        /// <summary>
        /// Each outward or inward request has its own rejected value, numbered 6 to 11.
        /// </summary>
        OutwardAuthorizationRequestRejected = 7,

        OutwardCollectionRequestRejected = 8,
        OutwardCollectionAuthorizationRequestRejected = 9,

        InwardFtRequestRejected = 10,
        InwardAuthorizationRequestRejected = 11

    };
}
