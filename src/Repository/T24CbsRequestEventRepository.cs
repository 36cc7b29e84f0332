/*
 * Keeps the events of CBS requests; AddRequestEvent passes the event unchanged to the inherited
 * Insert.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository
{
    public class T24CbsRequestEventRepository : GenericRepository<DAL.T24.T24CbsRequestEvent>
    {
        public T24CbsRequestEventRepository(DAL.T24.T24CbsProviderProxyEntities context) : base(context)
        {
        }

        public void AddRequestEvent(DAL.T24.T24CbsRequestEvent transactionEvent)
        {
            Insert(transactionEvent);
        }
    }
}
