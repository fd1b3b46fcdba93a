/*
 * Lets the Entity Framework Core design-time tools, such as migrations, create the context without
 * the application's dependency injection setup. It builds SQL Server options for a local database
 * and supplies a mediator that does nothing, which satisfies the context's non-null check.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;

namespace Ixdalin.KeyValueStore.Infrastructure
{
    [ExcludeFromCodeCoverage]    
    public class KeyValueStoreContextDesignFactory : IDesignTimeDbContextFactory<KeyValueStoreContext>
    {
        public KeyValueStoreContext CreateDbContext(string[] args)
        {
            // ConnectRetryCount=0 makes a failed connection fail at once instead of retrying.
            return new KeyValueStoreContext(
                new DbContextOptionsBuilder<KeyValueStoreContext>()
                    .UseSqlServer("Server=(localdb)\\mssqllocaldb;Database=Ixdalin.KeyValueDb;Trusted_Connection=True;ConnectRetryCount=0").Options, new NullMediator());
        }

        /// <summary>
        /// Every member completes at once: both Publish overloads do nothing, the generic Send
        /// yields default, and the object Send returns the request itself as its result.
        /// </summary>
        private class NullMediator : IMediator
        {
            public Task Publish(object notification, CancellationToken cancellationToken = default)
            {
                return Task.CompletedTask;
            }

            public Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default(CancellationToken)) where TNotification : INotification
            {
                return Task.CompletedTask;
            }

            public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default(CancellationToken))
            {
                return Task.FromResult<TResponse>(default);
            }

            public Task<object> Send(object request, CancellationToken cancellationToken = default(CancellationToken))
            {
                return Task.FromResult(request);
            }
        }
    }
}
