/*
 * Carries one fund transfer for the core banking system: trace id, branch, accounts, amounts,
 * charge flag, cheque and routing details, currency and clearing session.
 */
using System;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR
{
    public class TallatorCbsFtRequest
    {
        public string CallerTraceIdId;
        public string InternalBranchCode;

        public bool IsForeginCurrencyItem;
        /// <summary>
        /// Set together with IsForeginCurrencyItem for items not in the default currency.
        /// </summary>
        public Enumeration.CurrencyName CurrencyName;

        public string DebitAccount;
        public string CreditAccount;
        public double Amount;
        public double ChargeAmount;
        public DateTime SettlementDateTime;
        public bool IsChargeApplicable;
        public string ChequeNo;
        public string IssuingOrPresentingBankName;

        public string AccountTransactionCode;
        public string InstrumentRoutingNumber;
        public Enumeration.ClearingSession ClearingSession;

        /// <summary>
        /// Nullable, so a transfer may carry no issue date.
        /// </summary>
        public DateTime? IssueDate;
    }
}
