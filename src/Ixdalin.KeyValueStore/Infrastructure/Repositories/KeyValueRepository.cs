/*
 * Reads and stages changes to KeyValue rows on the shared context. No method here saves, so
 * callers commit through UnitOfWork, which is that same context. Updates and deletes set the
 * caller's row version as RowVersion's original value before the save runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;
using Ixdalin.KeyValueStore.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.KeyValueStore.Infrastructure.Repositories
{
    [ExcludeFromCodeCoverage]
    public class KeyValueRepository : IKeyValueRepository
    {
        private readonly KeyValueStoreContext _context;
        public IUnitOfWork UnitOfWork => _context;

        public KeyValueRepository(KeyValueStoreContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));

        }

        public async Task<KeyValue> AddAsync(KeyValue entity)
        {
            return (await _context.KeyValues.AddAsync(entity)).Entity;
        }

        public Task UpdateAsync(KeyValue entry, byte[] rowVersion)
        {
            // Setting the state to Modified attaches the entity if it is untracked and flags every
            // property for update, not only the changed ones.
            _context.Entry(entry).State = EntityState.Modified;
            _context.Entry(entry).OriginalValues["RowVersion"] = rowVersion;
            return Task.CompletedTask;
        }

        public async Task DeleteAsync(int configId, byte[] rowVersion)
        {
            // A missing id is ignored, so deleting an absent row completes without error.
            var config = await _context.KeyValues.SingleOrDefaultAsync(e => e.Id == configId);

            if (config != null)
            {
                _context.Entry(config).OriginalValues["RowVersion"] = rowVersion;
                _context.KeyValues.Remove(config);
            }
        }

        public Task<KeyValue> GetAsync(string key, string userId, string appId, string wsId, bool tracking = true)
        {
            // SingleOrDefaultAsync yields null when no row matches all four values and throws when
            // more than one row does.
            return (tracking ? _context.KeyValues.AsTracking() : _context.KeyValues.AsNoTracking())
                    .Where(x => x.Key == key)
                    .Where(x => x.AppId == appId)
                    .Where(x => x.UserId == userId)
                    .Where(x => x.WorkstationId == wsId).SingleOrDefaultAsync();
        }
    }
}
