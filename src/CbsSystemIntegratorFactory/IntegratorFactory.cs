/*
 * Builds the Tallator communicator behind the provider interface, so callers reach its request
 * processors through Factory without naming the concrete type.
 */
using Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider;
using Allavo.Bacps.CbsMiddleware.Common.Interface.T24;

namespace Allavo.Bacps.CbsMiddleware.CbsSystemIntegratorFactory
{
    public static class IntegratorFactory
    {
        public static IT24CbsProvider<TallatorCbsIntegratorSettings> CreateCbsCommunicator(TallatorCbsIntegratorSettings settings)
        {
            return new TallatorCbsCommunicator(settings);
        }
    }
}
