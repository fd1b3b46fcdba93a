/*
 * Tests the repository and context against in-memory SQLite. xUnit builds a new class instance for
 * each test, so each test starts with an empty database. The class is also the only Saved handler:
 * the mediator's factory returns this instance for any lookup, so each publish increments
 * _published. The helpers fix one key, user, app and workstation tuple, so Stored looks up the
 * same entry that Store wrote. The last test never connects to a database; it builds the SQL
 * Server design-time context and inspects only its generated create script.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;
using Ixdalin.KeyValueStore.Infrastructure;
using Ixdalin.KeyValueStore.Infrastructure.Repositories;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Ixdalin.KeyValueStore.Tests
{
    public class KeyValueStoreTests : INotificationHandler<KeyValueStoreTests.Saved>
    {
        /// <summary>
        /// Marker notification used only to count how often saving publishes events.
        /// </summary>
        public record Saved : INotification;

        private readonly KeyValueStoreContext _context;
        private readonly KeyValueRepository _repository;
        private int _published;

        public KeyValueStoreTests()
        {
            var connection = new SqliteConnection("DataSource=:memory:");
            connection.Open();
            // The factory ignores the requested type and always answers with this instance as the
            // handler.
            _context = new KeyValueStoreContext(new DbContextOptionsBuilder<KeyValueStoreContext>().UseSqlite(connection).Options,
                new Mediator(type => new INotificationHandler<Saved>[] { this }));
            _context.Database.EnsureCreated();
            _repository = new KeyValueRepository(_context);
        }

        [Fact]
        public async Task StoredEntryIsFoundByItsOwnKeyUserAppAndWorkstationOnly()
        {
            await Store(Entry());

            // Each null lookup below changes exactly one of the four fields from the stored entry.
            Assert.Equal("dark", (await _repository.GetAsync("theme", "u", "a", "w")).Value);
            Assert.Null(await _repository.GetAsync("font", "u", "a", "w"));
            Assert.Null(await _repository.GetAsync("theme", "v", "a", "w"));
            Assert.Null(await _repository.GetAsync("theme", "u", "b", "w"));
            Assert.Null(await _repository.GetAsync("theme", "u", "a", "x"));
            // A no-tracking read returns an instance the context does not track.
            Assert.Equal(EntityState.Detached, _context.Entry(await Stored()).State);
        }

        [Fact]
        public async Task UpdateSavesWithTheStoredRowVersionOnly()
        {
            var entry = await Store(Entry());

            entry.Value = "light";
            await _repository.UpdateAsync(entry, entry.RowVersion);
            await Save();
            Assert.Equal("light", (await Stored()).Value);

            entry.Value = "blue";
            // UpdateAsync accepts a version other than the stored one; the conflict only surfaces
            // when saving.
            await _repository.UpdateAsync(entry, new byte[] { 9 });
            await Assert.ThrowsAsync<DbUpdateConcurrencyException>(Save);
        }

        [Fact]
        public async Task DeleteRemovesTheEntryWithTheStoredRowVersionOnly()
        {
            var entry = await Store(Entry());

            // No row has this Id, so the save succeeds and changes nothing.
            await _repository.DeleteAsync(entry.Id + 1, entry.RowVersion);
            await Save();
            Assert.NotNull(await Stored());

            await _repository.DeleteAsync(entry.Id, new byte[] { 9 });
            await Assert.ThrowsAsync<DbUpdateConcurrencyException>(Save);

            await _repository.DeleteAsync(entry.Id, entry.RowVersion);
            await Save();
            Assert.Null(await Stored());
        }

        [Fact]
        public async Task SavedEntityEventsArePublishedOnceAndCleared()
        {
            var entry = Entry();
            // The event is added before the first save, so it is published inside
            // SaveEntitiesAsync, once, and the list is emptied afterwards.
            entry.AddDomainEvent(new Saved());

            await Store(entry);

            Assert.Equal(1, _published);
            Assert.Empty(entry.DomainEvents);
        }

        [Fact]
        public void DesignFactoryGivesASqlServerContextWithTheRowVersionTable()
        {
            var script = new KeyValueStoreContextDesignFactory().CreateDbContext(new string[0]).Database.GenerateCreateScript();

            // The schema name comes from KeyValueStoreContext.DefaultSchema through the entity
            // configuration.
            Assert.Contains("CREATE TABLE [kvStore].[KeyValues]", script);
            Assert.Contains("[RowVersion] rowversion", script);
        }

        private static KeyValue Entry() => new KeyValue { Key = "theme", Value = "dark", UserId = "u", AppId = "a", WorkstationId = "w" };

        private Task Save() => _repository.UnitOfWork.SaveEntitiesAsync();

        private Task<KeyValue> Stored() => _repository.GetAsync("theme", "u", "a", "w", tracking: false);

        private async Task<KeyValue> Store(KeyValue entry)
        {
            await _repository.AddAsync(entry);
            await Save();
            return entry;
        }

        Task INotificationHandler<Saved>.Handle(Saved notification, CancellationToken cancellationToken)
        {
            _published++;
            return Task.CompletedTask;
        }
    }
}
