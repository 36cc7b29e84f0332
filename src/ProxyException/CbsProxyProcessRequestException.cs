/*
 * Exception type that carries only a message, with no inner exception or extra data.
 */
using System;
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyException
{
    public class CbsProxyProcessRequestException : Exception
    {
        public CbsProxyProcessRequestException(string message)
            : base(message)
        {

        }
    }
}
