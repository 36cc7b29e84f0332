namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration
{
    /// <summary>
    /// Profile status, stored as a byte. Numbers are explicit and follow the clearing flow, but for
    /// the two last Passed members, which take the next free numbers; do not renumber them. A "Sent"
    /// status is set before the CBS call, so a failed call can be resent.
    /// </summary>
    public enum TALLATORCbsProviderProxyEntityStatus
    {
        OutwardFt = 1,
        OutwardFtPassed = 2,
        OutwardFtAuthorizationSent = 3,
        OutwardFtAuthorizationPassed = 4,
        OutwardCollectionSent = 5,
        OutwardCollectionPassed = 6,
        OutwardCollectionAuthorizationSent = 7,
        OutwardCollectionAuthorizationPassed = 11,

        InwardFt = 8,
        InwardFtPassed = 9,
        InwardAuthorizationSent = 10,
        InwardAuthorizationPassed = 12
    }
}
