/*
 * Maps BSP complex state rows to the BspComplexState table, keyed by request and complex together,
 * with each row pointing at one video complex.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexStates
{
    public class BspComplexStateConfiguration : IEntityTypeConfiguration<BspComplexStateModel>
    {
        public void Configure(EntityTypeBuilder<BspComplexStateModel> builder)
        {
            builder.ToTable("BspComplexState");

            // With this composite key a complex has at most one state row per request, and a
            // second row with the same RequestId and ComplexId is a duplicate key.
            builder.HasKey(item => new { item.RequestId, item.ComplexId });

            // No delete behaviour is set here; the required relationship gets EF's default,
            // Cascade.
            builder.HasOne(item => item.Complex)
                .WithMany()
                .HasForeignKey(item => item.ComplexId);
        }
    }
}
