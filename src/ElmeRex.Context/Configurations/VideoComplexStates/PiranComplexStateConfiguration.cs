/*
 * Maps Piran complex state rows to the PiranComplexState table in the same way as the BSP states.
 * The key is RequestId and ComplexId together, and ComplexId is the foreign key to the complex,
 * which has no collection back to these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexStates
{
    public class PiranComplexStateConfiguration : IEntityTypeConfiguration<PiranComplexStateModel>
    {
        public void Configure(EntityTypeBuilder<PiranComplexStateModel> builder)
        {
            builder.ToTable("PiranComplexState");

            builder.HasKey(item => new { item.RequestId, item.ComplexId });

            builder.HasOne(item => item.Complex)
                .WithMany()
                .HasForeignKey(item => item.ComplexId);
        }
    }
}
