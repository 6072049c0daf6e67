/*
 * Entity Framework Core context for secure objects, their video complexes of two kinds, complex
 * types, per-kind state snapshots and complex logs. The caller supplies the options, and the model
 * is built from configuration classes found in this assembly.
 */
using Microsoft.EntityFrameworkCore;
using ElmeRex.Context.Models;

namespace ElmeRex.Context
{
    public class ElmeRexContext : DbContext
    {
        public ElmeRexContext(DbContextOptions opts) : base(opts) { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Picks up every IEntityTypeConfiguration in this assembly, so table and key mappings
            // are defined there rather than here.
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(ElmeRexContext).Assembly);
        }

        public DbSet<SecureObjectModel> SecureObjects { get; set; }
        public DbSet<VideoComplexModel> VideoComplexes { get; set; }
        public DbSet<PiranVideoComplexModel> PiranVideoComplexes { get; set; }
        public DbSet<BspVideoComplexModel> BspVideoComplexes { get; set; }
        public DbSet<VideoComplexTypeModel> VideoComplexTypes { get; set; }
        public DbSet<PiranComplexStateModel> PiranComplexStates { get; set; }
        public DbSet<BspComplexStateModel> BspComplexStates { get; set; }
        public DbSet<VideoComplexLogModel> VideoComplexLogs { get; set; }
    }
}
