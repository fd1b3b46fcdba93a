/*
 * Maps KeyValue to the KeyValues table in the context's default schema, leaving out the domain
 * event list.
 */
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Ixdalin.KeyValueStore.Infrastructure.EntityConfigurations
{
    public class KeyValueEntityTypeConfiguration : IEntityTypeConfiguration<KeyValue>
    {
        public void Configure(EntityTypeBuilder<KeyValue> builder)
        {
            builder.ToTable("KeyValues", KeyValueStoreContext.DefaultSchema);
            builder.Ignore(e => e.DomainEvents);
            // Makes RowVersion a database-generated concurrency token; SQL Server gives it the
            // rowversion column type.
            builder.Property(e => e.RowVersion).IsRowVersion();
        }
    }
}
