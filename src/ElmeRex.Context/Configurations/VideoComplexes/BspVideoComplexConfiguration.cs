/*
 * Registers the BSP complex as a subtype of the video complex, so it shares the VideoComplex table
 * and is told apart by the discriminator set there.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexes
{
    public class BspVideoComplexConfiguration : IEntityTypeConfiguration<BspVideoComplexModel>
    {
        public void Configure(EntityTypeBuilder<BspVideoComplexModel> builder)
        {
            builder.HasBaseType<VideoComplexModel>();
        }
    }
}
