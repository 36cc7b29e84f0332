/*
 * Entity holding a string key and value, exposed as CbsProxySettings in
 * T24CbsProviderProxyEntities.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    public class CbsProxySetting
    {
        public string LookupKey { get; set; }

        public string Value { get; set; }
    }
}
