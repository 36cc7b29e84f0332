/*
 * Entity Framework context bound to the T24CbsProviderProxyEntities connection string, exposing
 * request events, proxy settings and per-trace-id transaction profiles; ProviderProxyBase records
 * request events that end up in the first of these sets.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class T24CbsProviderProxyEntities : DbContext
    {
        public T24CbsProviderProxyEntities()
            : base("name=T24CbsProviderProxyEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing blocks code-first model building; the model must come from the mapping the
            // connection string refers to.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<T24CbsRequestEvent> T24CbsRequestEvent { get; set; }
        public virtual DbSet<CbsProxySetting> CbsProxySettings { get; set; }
        public virtual DbSet<T24CbsTraceIdWiseTransactionProfile> T24CbsTraceIdWiseTransactionProfile { get; set; }
    }
}
