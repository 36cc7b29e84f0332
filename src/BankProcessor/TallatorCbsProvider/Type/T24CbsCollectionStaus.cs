namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider.Type
{
    /// <summary>
    /// Sent to the CBS by name.
    /// </summary>
    public enum T24CbsCollectionStaus
    {
        Paid,
        Unpaid
    }
}
