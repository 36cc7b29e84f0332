using System;
using System.Collections.Generic;
using System.Linq;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR;
using Xunit;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Tests
{
    /// <summary>
    /// Accounts of the stand-in's cbs-data.txt, and reads of what a job left in the proxy database.
    /// </summary>
    public abstract class ProxyTestBase
    {
        /// <summary>
        /// The 15-digit accounts follow the prefix scheme. The customer account is "01" plus the 13
        /// digits "0012345678901".
        /// </summary>
        protected const string CustomerAccount = "010012345678901";
        protected const string OutwardClearingAccount = "990000000000001";
        protected const string InwardClearingAccount = "990000000000002";
        protected const string Branch = "0001";

        protected static string NewTraceId()
        {
            // The "N" format gives 32 hex digits with no hyphens, so an id never starts with the
            // "UNSAVED" prefix that the trigger test relies on.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The amount defaults to 1500, which the balance test adds. The routing number matches the
        /// fixture's AccountMapper row.
        /// </summary>
        protected static TallatorCbsFtRequest FtRequest(string traceId, string debitAccount, string creditAccount, double amount = 1500)
        {
            return new TallatorCbsFtRequest
            {
                CallerTraceIdId = traceId,
                InternalBranchCode = Branch,
                CurrencyName = CurrencyName.BDT,
                DebitAccount = debitAccount,
                CreditAccount = creditAccount,
                Amount = amount,
                SettlementDateTime = DateTime.Today,
                ChequeNo = "4711001",
                IssuingOrPresentingBankName = "Sonali Bank",
                AccountTransactionCode = "CHQ",
                InstrumentRoutingNumber = "125150000",
                ClearingSession = ClearingSession.Regular
            };
        }

        /// <summary>
        /// An outward item debits the outward clearing account and credits the customer account.
        /// </summary>
        protected static TallatorCbsFtRequest OutwardRequest(string traceId, double amount = 1500)
        {
            return FtRequest(traceId, OutwardClearingAccount, CustomerAccount, amount);
        }

        /// <summary>
        /// Sends the outward FT and authorizes it, through one proxy that the caller goes on with.
        /// </summary>
        protected static TALLATORCbsProviderProxy AuthorizedOutward(string traceId)
        {
            // The same instance is returned so that the caller carries on with the proxy that ran
            // both steps.
            var proxy = new TALLATORCbsProviderProxy();
            proxy.SendOutwardFundTransferRequest(OutwardRequest(traceId));
            proxy.SendOutwardAuthorizationRequest(traceId, Branch);
            return proxy;
        }

        /// <summary>
        /// Tests treat a null result as meaning no profile was saved for the trace id.
        /// </summary>
        protected static T24CbsTraceIdWiseTransactionProfile Profile(string traceId)
        {
            using (var store = new RepoStore())
            {
                return store.T24TransactionProfileRepository.GetTransactionProfile(traceId);
            }
        }

        protected static List<T24CbsRequestEvent> Events(string traceId)
        {
            using (var store = new RepoStore())
            {
                // Events are ordered by RequestId, and AssertLastEvent takes the last one as the
                // latest.
                return store.T24RequestEventRepository.Get(e => e.TraceId == traceId, q => q.OrderBy(e => e.RequestId)).ToList();
            }
        }

        protected static void AssertLastEvent(string traceId, T24CbsRequestType requestType, bool isSuccessful, string args)
        {
            // Last throws when the trace id has no events, so this also fails a job that recorded
            // nothing.
            T24CbsRequestEvent lastEvent = Events(traceId).Last();
            // The request type and status are stored as bytes, so the enum values are cast before
            // comparing.
            Assert.Equal((byte)requestType, lastEvent.RequestType);
            Assert.Equal(isSuccessful, lastEvent.IsSucessful);
            Assert.Equal(args, lastEvent.Args);
        }

        protected static void AssertStatus(TALLATORCbsProviderProxyEntityStatus status, T24CbsTraceIdWiseTransactionProfile profile)
        {
            Assert.Equal((byte)status, profile.Status);
        }
    }
}
