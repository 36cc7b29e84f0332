/*
 * Finds or adds transaction profiles keyed by trace id. New profiles are only added to the shared
 * context and are written when the owning store saves.
 */
using System;
using System.Linq;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository
{
    public class T24CbsTransactionProfileRepository : GenericRepository<DAL.T24.T24CbsTraceIdWiseTransactionProfile>
    {
        public T24CbsTransactionProfileRepository(DAL.T24.T24CbsProviderProxyEntities context) : base(context)
        {
        }

        public DAL.T24.T24CbsTraceIdWiseTransactionProfile GetTransactionProfile(string traceId)
        {
            // Returns null when no profile has this trace id.
            return Get(tp => tp.TraceId == traceId).FirstOrDefault();
        }

        /// <summary>
        /// The lookup queries the database, so a profile added here but not yet saved is not found
        /// by a second call; that call adds another profile.
        /// </summary>
        public DAL.T24.T24CbsTraceIdWiseTransactionProfile GetOrCreateNew(string traceId)
        {
            var tpObj = GetTransactionProfile(traceId);
            if (tpObj == null)
            {
                tpObj = new DAL.T24.T24CbsTraceIdWiseTransactionProfile
                {
                    TraceId = traceId,
                    InsertDate = DateTime.Now
                };
                AddTransactionProfile(tpObj);
            }
            return tpObj;
        }

        public void AddTransactionProfile(DAL.T24.T24CbsTraceIdWiseTransactionProfile cbsTraceIdWiseTransactionProfile)
        {
            Insert(cbsTraceIdWiseTransactionProfile);
        }
    }
}
