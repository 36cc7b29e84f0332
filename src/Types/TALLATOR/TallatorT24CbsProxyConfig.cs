/*
 * Holds connection settings for the T24 service: endpoint, separate inputter, authorizer and
 * middleware credentials, API method and reference, template directory, request timeout, account
 * prefix list and an account mapper switch.
 */
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR
{
    public class TallatorT24CbsProxyConfig
    {
        public string CbsWebServiceUrl;
        public string InputterUserId;
        public string InputterPassword;
        public string AuthorizerUserId;
        public string AuthorizerPassword;
        public string CbsApiMiddlewareUserId;
        public string CbsApiMiddlewarePassword;
        public string CbsApiMethod;
        public string CbsApiRefno;

        public string CbsInputStringTemplateDir;
        /// <summary>
        /// No unit is set here; it is whatever the code that uses it expects.
        /// </summary>
        public int ApiRequestTimeout;
        public string CommaSeparatedAccountIdPrefix;
        public bool ShouldUseAccountMapperDb;
    }
}
