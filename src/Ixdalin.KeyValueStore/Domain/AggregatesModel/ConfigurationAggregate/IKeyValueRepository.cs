/*
 * Contract for storing KeyValue entries: add, update and delete against a row version, look up by
 * key, user, app and workstation, and commit through UnitOfWork.
 */
using System.Threading.Tasks;
using Ixdalin.KeyValueStore.Domain.Common;

namespace Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate
{
    public interface IKeyValueRepository
    {
        IUnitOfWork UnitOfWork { get; }
        Task<KeyValue> AddAsync(KeyValue entity);
        Task UpdateAsync(KeyValue entry, byte[] rowVersion);
        Task DeleteAsync(int configId, byte[] rowVersion);
        Task<KeyValue> GetAsync(string key, string userId, string appId, string wsId, bool tracking = true);
    }
}
