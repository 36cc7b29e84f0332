/*
 * Lists the two clearing sessions, stored as 0 and 1.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration
{
    public enum ClearingSession
    {
        Regular = 0,
        HighValue = 1
    };
}
