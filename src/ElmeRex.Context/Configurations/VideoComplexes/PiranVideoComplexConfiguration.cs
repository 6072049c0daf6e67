/*
 * Declares PiranVideoComplexModel as a derived type of VideoComplexModel, so it shares the base
 * entity's key and mapping instead of getting its own table configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexes
{
    public class PiranVideoComplexConfiguration : IEntityTypeConfiguration<PiranVideoComplexModel>
    {
        public void Configure(EntityTypeBuilder<PiranVideoComplexModel> builder)
        {
            // Stored in the VideoComplex table, told apart by VideoComplexTypeId 1.
            builder.HasBaseType<VideoComplexModel>();
        }
    }
}
