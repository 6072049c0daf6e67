/*
 * Maps the secure-object entity to the SecureObject table, keyed by Id, with a one-to-many link to
 * video complexes through their SecureObjectId foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using ElmeRex.Context.Models;

namespace ElmeRex.Context.Configurations.SecureObjects
{
    public class SecureObjectConfiguration : IEntityTypeConfiguration<SecureObjectModel>
    {
        public void Configure(EntityTypeBuilder<SecureObjectModel> builder)
        {
            builder.ToTable("SecureObject");

            builder.HasKey(item => item.Id);

            // VideoComplexConfiguration declares this same relationship from the other end, so any
            // change to its navigations or key must be made in both places.
            builder.HasMany(item => item.VideoComplexes)
                .WithOne(item => item.SecureObject)
                .HasForeignKey(item => item.SecureObjectId);
        }
    }
}
