/*
 * Holds the fields of one fund transfer. When this is the request, a template placeholder such as
 * {Amount} is filled from the property of that name: dates as yyyyMMdd, numbers in the invariant
 * culture (1500.0 becomes "1500"), and enums by name.
 */
using System;
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Type;

namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Request
{
    /// <summary>
    /// One fund transfer. CbsTransactionNumber names the CBS record to amend and stays empty for
    /// a new transfer.
    /// </summary>
    public class CbsFtRequestParam
    {
        public string CbsTransactionNumber { get; set; }
        public string CreditAccountNo { get; set; }
        public string DebitAccountNo { get; set; }
        public string InstrumentRoutingNumber { get; set; }
        public string ChequeSequence { get; set; }
        public DateTime IssueDate { get; set; }
        public string CpsTraceId { get; set; }
        public string PaymentDetails { get; set; }
        public bool IsChargeApplicable { get; set; }
        public double Amount { get; set; }
        public CbsClearingType CbsClearingType { get; set; }
        public T24CbsCurrencyName CbsCurrencyName { get; set; }
        public CbsCurrencyType CbsCurrencyType { get; set; }
        public double ChargeAmount { get; set; }
        public string InternalBranchCode { get; set; }
        public DateTime SettlementDate { get; set; }
        public string TranCode { get; set; }
    }
}
