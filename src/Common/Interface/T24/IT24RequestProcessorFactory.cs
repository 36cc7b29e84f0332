/*
 * Hands out the processor for one request kind; TResponse needs a parameterless constructor so
 * replies can be built.
 */
namespace Allavo.Bacps.CbsMiddleware.Common.Interface.T24
{
    public interface IT24RequestProcessorFactory
    {
        IT24RequestProcessor<TRequest, TResponse> GetT24RequestProcessor<TRequest, TResponse>(T24RequestProcessor requestProcessor)
            where TResponse : new();
    }
}
