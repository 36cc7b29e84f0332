namespace Allavo.Bacps.CbsMiddleware.Common.Dto
{
    /// <summary>
    /// Outcome of one CBS call. On an error the code and message come from the CBS reply, or
    /// describe the failed call when no reply arrived.
    /// </summary>
    public class CbsResponseBase
    {
        public bool IsError { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
