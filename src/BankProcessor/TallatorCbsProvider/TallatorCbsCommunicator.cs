using Allavo.Bacps.CbsMiddleware.Common;
using Allavo.Bacps.CbsMiddleware.Common.Interface.T24;

namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider
{
    /// <summary>
    /// Talks to the Tallator CBS web service. Every request kind goes through the same processor,
    /// which differs only in the input string template it reads.
    /// </summary>
    public class TallatorCbsCommunicator : IT24CbsProvider<TallatorCbsIntegratorSettings>, IT24RequestProcessorFactory
    {
        private readonly TallatorCbsIntegratorSettings _settings;

        public TallatorCbsCommunicator(TallatorCbsIntegratorSettings settings)
        {
            _settings = settings;
        }

        public IT24RequestProcessorFactory Factory
        {
            get { return this; }
        }

        public IT24RequestProcessor<TRequest, TResponse> GetT24RequestProcessor<TRequest, TResponse>(T24RequestProcessor requestProcessor)
            where TResponse : new()
        {
            return new TallatorRequestProcessor<TRequest, TResponse>(_settings, requestProcessor);
        }
    }
}
