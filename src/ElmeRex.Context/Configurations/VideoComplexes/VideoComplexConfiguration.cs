/*
 * Maps the whole video complex hierarchy to one VideoComplex table. VideoComplexTypeId is the
 * discriminator that selects the Piran or BSP subtype, and each row is linked to its secure object
 * and to its type record.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.VideoComplexes
{
    public class VideoComplexConfiguration : IEntityTypeConfiguration<VideoComplexModel>
    {
        public void Configure(EntityTypeBuilder<VideoComplexModel> builder)
        {
            builder.ToTable("VideoComplex");

            builder.HasKey(item => item.Id);

            // TypeEnum gets no column and is not read from or written to the database.
            builder.Ignore(item => item.TypeEnum);

            // The database supplies true when an insert leaves this column out.
            builder.Property(item => item.ReloadAutomatically)
                .HasDefaultValue(true);

            // Rows with VideoComplexTypeId 1 load as Piran and rows with 2 load as Bsp. The same
            // column is also the foreign key to VideoComplexType below, so the type rows must use
            // these ids.
            builder.
                HasDiscriminator(item => item.VideoComplexTypeId)
                .HasValue<PiranVideoComplexModel>((int)VideoComplexTypeEnum.Piran)
                .HasValue<BspVideoComplexModel>((int)VideoComplexTypeEnum.Bsp);

            builder.HasOne(item => item.SecureObject)
                .WithMany(item => item.VideoComplexes)
                .HasForeignKey(item => item.SecureObjectId);

            builder.HasOne(item => item.VideoComplexType)
                .WithMany()
                .HasForeignKey(item => item.VideoComplexTypeId);
        }
    }
}
