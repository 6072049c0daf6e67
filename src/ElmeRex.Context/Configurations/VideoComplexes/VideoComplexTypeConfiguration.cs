/*
 * Maps the video complex type lookup to its own table keyed by Id and seeds the two known types,
 * one row per VideoComplexTypeEnum member.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexes
{
    public class VideoComplexTypeConfiguration : IEntityTypeConfiguration<VideoComplexTypeModel>
    {
        public void Configure(EntityTypeBuilder<VideoComplexTypeModel> builder)
        {
            builder.ToTable("VideoComplexType");

            // HasData needs explicit key values, so the seeded Ids come from enum casts rather
            // than from the database.
            builder.HasKey(item => item.Id);

            // Ids must match VideoComplexTypeEnum: 1 Piran, 2 Bsp.
            builder.HasData(new VideoComplexTypeModel { Id = (int)VideoComplexTypeEnum.Piran, Name = "УСВК-0-220" },
                new VideoComplexTypeModel { Id = (int)VideoComplexTypeEnum.Bsp, Name = "УПВК-0-220" });            
        }
    }
}
