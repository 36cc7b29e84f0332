/*
 * Carries an account number, holder name and balance, all kept as strings.
 */
using System;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR
{
    public class TallatorBalanceQueryResponse
    {
        public String T24AccountNumber;
        public String AccountHolderName;
        public String AccountBalance;
    };
}
