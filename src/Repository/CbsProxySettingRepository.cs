/*
 * Looks up a stored proxy setting row by its lookup key, using the shared context.
 */
using System.Data.Entity;
using System.Linq;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository
{
    public class CbsProxySettingRepository : GenericRepository<DAL.T24.CbsProxySetting>
    {
        public CbsProxySettingRepository(DAL.T24.T24CbsProviderProxyEntities context) : base(context)
        {
        }

        public DAL.T24.CbsProxySetting GetSettings(string key)
        {
            // Returns null when no row has this key; if several match, the first row the query
            // returns is used.
            return Get(s => s.LookupKey == key).FirstOrDefault();
        }
    }
}
