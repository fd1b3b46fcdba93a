/*
 * Base class for stored entities, holding an int Id with a protected setter and a list of pending
 * MediatR notifications.
 */
using System.Collections.Generic;
using MediatR;

namespace Ixdalin.KeyValueStore.Domain.Common
{
    public abstract class Entity
    {
        private List<INotification> _domainEvents;

        public int Id { get; protected set; }

        /// <summary>
        /// Returns null, not an empty collection, until the first AddDomainEvent call creates the
        /// list; ClearDomainEvents empties it but keeps it non-null.
        /// </summary>
        public IReadOnlyCollection<INotification> DomainEvents => _domainEvents?.AsReadOnly();

        public void AddDomainEvent(INotification eventItem)
        {
            _domainEvents ??= new List<INotification>();
            _domainEvents.Add(eventItem);
        }

        public void ClearDomainEvents()
        {
            _domainEvents?.Clear();
        }
    }
}
