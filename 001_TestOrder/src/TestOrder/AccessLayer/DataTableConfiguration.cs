/*
 * Configures Entity Framework 6 to use System.Data.SQLite for DataTableEntities under both of the
 * provider's invariant names, and turns off schema initialization.
 */
namespace AccessLayer
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    // Registers the SQLite provider for DataTableEntities; EF finds this class beside the context.
    public class DataTableConfiguration : DbConfiguration
    {
        public DataTableConfiguration()
        {
            var services = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            // A null initializer stops EF from creating or checking the database, so the schema
            // must exist beforehand, as the Country test builds it from DataTable.sql.
            SetDatabaseInitializer<DataTableEntities>(null);
        }
    }
}
