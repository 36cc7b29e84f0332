namespace Allavo.Bacps.CbsMiddleware.Common.Interface.T24
{
    /// <summary>
    /// Sends one request to the CBS. A failed call comes back as a response whose
    /// CbsResponseBase has IsError set; it is not thrown.
    /// </summary>
    public interface IT24RequestProcessor<TRequest, TResponse>
    {
        TResponse ProcessRequest(TRequest request);
    }
}
