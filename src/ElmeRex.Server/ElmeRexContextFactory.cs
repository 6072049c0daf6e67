/*
 * Builds an ElmeRexContext on the SQLite file database.db for design-time tooling such as
 * migrations, without reading the configuration the running host uses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using ElmeRex.Context;

namespace ElmeRex.Server
{
    public class ElmeRexContextFactory : IDesignTimeDbContextFactory<ElmeRexContext>
    {
        public ElmeRexContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ElmeRexContext>();
            optionsBuilder.UseSqlite("Data Source=database.db");
            return new ElmeRexContext(optionsBuilder.Options);
        }
    }
}
