/*
 * Maps video complex log entries to the VideoComplexLog table, keyed by Id. Each entry is linked
 * to one video complex and one message by foreign keys, and LogType is kept out of the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexLogs
{
    public class VideoComplexLogConfiguration : IEntityTypeConfiguration<VideoComplexLogModel>
    {
        public void Configure(EntityTypeBuilder<VideoComplexLogModel> builder)
        {
            builder.ToTable("VideoComplexLog");

            builder.HasKey(item => item.Id);

            // LogType gets no column, so EF Core neither saves nor loads its value.
            builder.Ignore(item => item.LogType);

            // WithMany() has no argument, so the video complex has no collection of its logs.
            builder.HasOne(item => item.VideoComplex)
                .WithMany()
                .HasForeignKey(item => item.VideoComplexId);

            builder.HasOne(item => item.Message)
                .WithMany()
                .HasForeignKey(item => item.MessageId);
        }
    }
}
