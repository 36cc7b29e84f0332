namespace Allavo.Bacps.CbsMiddleware.Common.Interface.T24
{
    /// <summary>
    /// A CBS communicator configured with TSettings.
    /// </summary>
    public interface IT24CbsProvider<TSettings>
    {
        IT24RequestProcessorFactory Factory { get; }
    }
}
