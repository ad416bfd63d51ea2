/*
 * An Entity Framework context that exposes queryable sets of countries and customers, connecting
 * through the configured connection string named DataTableEntities.
 */
namespace AccessLayer
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class DataTableEntities : DbContext
    {
        public DataTableEntities()
            : base("name=DataTableEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Code First building the model ends here with an exception, so the mapping must come
            // from the connection's model metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<country> countries { get; set; }
        public DbSet<customer> customers { get; set; }
    }
}
