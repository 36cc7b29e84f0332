/*
 * Entity Framework context bound to the MBLCBSAccountEntities connection string, giving access to
 * AccountMapper rows.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.DAL.T24
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class MBLCBSAccountEntities : DbContext
    {
        public MBLCBSAccountEntities()
            : base("name=MBLCBSAccountEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here blocks code-first model building, so the model must come from the
            // mapping the connection string names.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<AccountMapper> AccountMappers { get; set; }
    }
}
