/*
 * Entity recording one CBS request, with its trace id, type byte, outcome flag and argument text.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    using System;
    
    public class T24CbsRequestEvent
    {
        public long RequestId { get; set; }
        public System.DateTime RequestDate { get; set; }
        public byte RequestType { get; set; }
        public string TraceId { get; set; }
        public bool IsSucessful { get; set; }
        /// <summary>
        /// ProviderProxyBase sets this to the CBS transaction number on success, or to
        /// "ErrorCode|ErrorMessage" on error.
        /// </summary>
        public string Args { get; set; }
    }
}
