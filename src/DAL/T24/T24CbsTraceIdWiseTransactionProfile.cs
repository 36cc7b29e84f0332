/*
 * Entity keyed by a trace id that holds the CBS transaction numbers for funds transfer,
 * authorization and outward collection steps, plus a status byte, the last error code and message,
 * and insert and last-process timestamps; it is exposed as a set of T24CbsProviderProxyEntities.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    using System;
    
    public class T24CbsTraceIdWiseTransactionProfile
    {
        public string TraceId { get; set; }
        public string CbsFtTxNo { get; set; }
        public string CbsAuthorizationTxNo { get; set; }
        public string CbsOutwardCollectionTxNo { get; set; }
        public string CbsOutwardCollectionAuthorizationTxNo { get; set; }
        public byte Status { get; set; }
        public string LastErrorCode { get; set; }
        public string LastErrorMessage { get; set; }
        public System.DateTime InsertDate { get; set; }
        public System.DateTime LastProcessDate { get; set; }
        public string CbsOutwardCCNo { get; set; }
    }
}
