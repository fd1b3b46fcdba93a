/*
 * Publishes notifications one at a time, awaiting each, so one notification's handlers finish
 * before the next starts; an exception stops the remaining ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MediatR;

namespace Ixdalin.KeyValueStore.Infrastructure.Extensions
{
    public static class MediatorExtensions
    {
        public static async Task PublishAsync(this IMediator mediator, IEnumerable<INotification> notifications)
        {
            foreach (var notification in notifications)
            {
                await mediator.Publish(notification);
            }
        }
    }
}
