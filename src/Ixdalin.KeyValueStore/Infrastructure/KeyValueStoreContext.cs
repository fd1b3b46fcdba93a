/*
 * Stores KeyValue entities through Entity Framework Core and acts as the unit of work that
 * dispatches domain events. SaveEntitiesAsync gathers the pending events from tracked entities and
 * saves. It then passes the gathered events to the mediator, and it clears the events from the
 * entities whether or not the save succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;
using Ixdalin.KeyValueStore.Domain.Common;
using Ixdalin.KeyValueStore.Infrastructure.EntityConfigurations;
using Microsoft.EntityFrameworkCore;
using MediatR;
using Ixdalin.KeyValueStore.Infrastructure.Extensions;

namespace Ixdalin.KeyValueStore.Infrastructure
{
    public class KeyValueStoreContext : DbContext, IUnitOfWork
    {
        public DbSet<KeyValue> KeyValues { get; set; }

        internal const string DefaultSchema = "kvStore";
        private readonly IMediator _mediator;

        public KeyValueStoreContext(DbContextOptions<KeyValueStoreContext> options, IMediator mediator) : base(options)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new KeyValueEntityTypeConfiguration());
        }
        public async Task SaveEntitiesAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Events are gathered before saving because entities deleted by the save are
                // detached afterwards, and the change tracker would no longer find them.
                var domainEvents = CollectDomainEvents(this);

                await SaveChangesAsync(true, cancellationToken);

                // Events are published only after a successful save; if SaveChangesAsync throws,
                // they are never sent.
                await _mediator.PublishAsync(domainEvents);
            }
            finally
            {
                // Clearing inside finally means a failed save also discards the events, so
                // retrying with the same entities publishes none of them.
                ClearDomainEvents(this);
            }

        }

        private static IEnumerable<INotification> CollectDomainEvents(DbContext context)
        {
            return context.ChangeTracker.Entries<Entity>()
            .Where(e => e.Entity.DomainEvents?.Any() == true)
                .SelectMany(x => x.Entity.DomainEvents)
                .ToList();
        }

        private static void ClearDomainEvents(DbContext context)
        {
            context
            .ChangeTracker
            .Entries<Entity>()
            .Where(e => e.Entity.DomainEvents?.Count > 0)
            .ToList()
            .ForEach(entity => entity.Entity.ClearDomainEvents());
        }
    }
}
