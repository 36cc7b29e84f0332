namespace Allavo.Bacps.CbsMiddleware.Common.Dto.Response.T24
{
    /// <summary>
    /// The balance is kept as the text the CBS sent.
    /// </summary>
    public class T24CbsBalanceEnquiryResponse
    {
        public CbsResponseBase CbsResponseBase { get; set; }
        public string AccountBalance { get; set; }
        public string AccountHolderName { get; set; }
    }
}
