namespace Allavo.Bacps.CbsMiddleware.BankProcessor.TallatorCbsProvider
{
    /// <summary>
    /// Where and how the communicator reaches the CBS web service. A template may name any of
    /// these properties as a {Name} placeholder, such as the inputter's or the authorizer's
    /// sign-on.
    /// </summary>
    public class TallatorCbsIntegratorSettings
    {
        public string WebServiceUrl { get; set; }
        public string CbsInputStringTemplateDir { get; set; }
        public string CbsMiddlewareApiMethodName { get; set; }
        public string CbsMiddlewareApiPassword { get; set; }
        public string CbsMiddlewareApiRefNo { get; set; }
        public string CbsMiddlewareApiUserId { get; set; }
        /// <summary>
        /// Milliseconds to wait for the CBS reply.
        /// </summary>
        public int ApiRequestTimeout { get; set; }
        public string CbsInputterUserid { get; set; }
        public string CbsInputterPassword { get; set; }
        public string CbsAuthorizerUserId { get; set; }
        public string CbsdAuthorizerPassword { get; set; }
    }
}
