/*
 * Commit point that repositories expose to save their pending changes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.KeyValueStore.Domain.Common
{
    public interface IUnitOfWork
    {
        Task SaveEntitiesAsync(CancellationToken cancellationToken = default);
    }
}
