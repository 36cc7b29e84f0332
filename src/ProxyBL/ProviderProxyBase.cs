/*
 * Base for CBS proxy classes: it lazily creates a RepoStore, records each CBS request outcome as a
 * T24CbsRequestEvent through that store, and commits pending changes with logging. The store is
 * created by the first read of RepoStore, which AddCbsTransactionEvent also does. SaveChanges uses
 * the field directly, so the store must already exist when it runs. DropStore disposes the store
 * and clears the field, so the next access builds a fresh one.
 */
using System.Linq;
using System.Reflection;
using System;
using System.Text;
using System.Data.Entity.Validation;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

using log4net;

using CLUtils.Extensions;

using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository;
using Allavo.Bacps.CbsMiddleware.Common.Dto;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL
{
    public class ProviderProxyBase
    {
        private RepoStore _repoStore;
        public RepoStore RepoStore
        {
            get
            {
                // Created on first access and reused until DropStore clears the field.
                return _repoStore ?? (_repoStore = new RepoStore());
            }
        }

        /// <summary>
        /// Every failure is rethrown; validation, update and other failures are logged first.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                _repoStore.Save();
            }
            catch (OptimisticConcurrencyException)
            {
                // Caught first so that the general Exception handler below does not log
                // concurrency conflicts.
                throw;
            }
            catch (DbEntityValidationException ex)
            {
                StringBuilder msgBuilder = new StringBuilder();
                foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
                {
                    // Only failing entries are reported: each adds its entity type, then one
                    // "property:message" pair per error.
                    if (!result.IsValid)
                    {
                        msgBuilder.AppendFormat("Table:{0}\n", result.Entry.Entity.GetType());
                        msgBuilder.AppendLine(string.Join("\t\n",
                        result.ValidationErrors.Select(ve => string.Format("{0}:{1}", ve.PropertyName, ve.ErrorMessage))));
                    }
                }

                ProxyLogger.Debug(msgBuilder.ToString(), ex);

                // A bare throw rethrows the original exception and keeps its stack trace.
                throw;
            }
            catch (DbUpdateException ex)
            { 
                // Only the inner exception is written to the log, not the update exception that
                // wraps it.
                ProxyLogger.Debug(ex.InnerException);
                throw;
            }
            catch (Exception ex)
            {
                ProxyLogger.Debug(ex);
                throw;
            }
        }

        public void AddCbsTransactionEvent(CbsResponseBase responseBase, string traceid, T24CbsRequestType requestType, string cbsTxNo)
        {
            // RequestDate uses local time from DateTime.Now.
            var cbsTransactionAddEvent = new T24CbsRequestEvent
            {
                TraceId = traceid,
                RequestDate = DateTime.Now,
                RequestType = (byte)requestType
            };
            // On error, IsSucessful stays false and Args gets the code and message; for example,
            // code "E1" with message "Timeout" gives "E1|Timeout". The message is first shortened
            // by Truncate with a limit of 100.
            if (responseBase.IsError)
            {
                cbsTransactionAddEvent.Args = string.Format("{0}|{1}", responseBase.ErrorCode, responseBase.ErrorMessage.Truncate(100, null));
            }
            else
            {
                cbsTransactionAddEvent.IsSucessful = true;
                cbsTransactionAddEvent.Args = cbsTxNo;
            }

            // Reading RepoStore here creates the store if none exists yet.
            RepoStore.T24RequestEventRepository.AddRequestEvent(cbsTransactionAddEvent);
        }

        /// <summary>
        /// Static, so every subclass instance shares this one logger, which is named after
        /// ProviderProxyBase.
        /// </summary>
        protected static readonly ILog ProxyLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void DropStore()
        {
            // Once the field is cleared, further calls do nothing until RepoStore creates a new
            // store.
            if (_repoStore != null)
            {
                _repoStore.Dispose();
                _repoStore = null;
            }
        }

    }
}
