/*
 * Entity class with three string properties, exposed as the AccountMappers set of
 * MBLCBSAccountEntities.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    public class AccountMapper
    {
        public string RoutingNumber { get; set; }
        public string ChequeAccount { get; set; }
        public string CbsAccount { get; set; }
    }
}
