/*
 * One stored setting, found by Key together with UserId, AppId and WorkstationId; the entity
 * mapping makes RowVersion its concurrency token.
 */
using Ixdalin.KeyValueStore.Domain.Common;

namespace Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate
{
    public class KeyValue : Entity
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string UserId { get; set; }
        public string AppId { get; set; }
        public string WorkstationId { get; set; }
        public byte[] RowVersion { get; set; }
    }
}
