/*
 * Reads a setting by key through the store's settings repository and converts its stored value to
 * the requested type.
 */
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository;
using System.Data.Entity;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Util
{
    public class ProxySettings
    {
        public static T LoadSetting<T>(RepoStore repoStore, string settingkey)
        {
            var settings = repoStore.CbsProxySettingsRepository.GetSettings(settingkey);
            if (settings != null)
            {
                // The stored Value is handed to GracefulParse, which turns it into T.
                return CLUtils.Parsing.GracefulParse<T>(settings.Value);
            }
            // A missing key gives the type default, for example 0 for int or null for string.
            return default(T);
        }
    }
}
