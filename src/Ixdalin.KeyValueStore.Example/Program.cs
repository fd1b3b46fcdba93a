// Example caller of the library: SQLite in memory stands in for SQL Server, which does not run here.
using System;
using System.Threading.Tasks;
using Ixdalin.KeyValueStore.Domain.AggregatesModel.ConfigurationAggregate;
using Ixdalin.KeyValueStore.Infrastructure;
using Ixdalin.KeyValueStore.Infrastructure.Repositories;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Ixdalin.KeyValueStore.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // An in-memory SQLite database lives only as long as its connection is open, so it is
            // opened here and kept for the whole run.
            using var connection = new SqliteConnection("DataSource=:memory:");
            connection.Open();
            // The factory answers each lookup with an empty array of the requested type's first
            // generic argument, so events published on save reach no handlers.
            using var context = new KeyValueStoreContext(new DbContextOptionsBuilder<KeyValueStoreContext>().UseSqlite(connection).Options,
                new Mediator(type => Array.CreateInstance(type.GetGenericArguments()[0], 0)));
            context.Database.EnsureCreated();
            var repository = new KeyValueRepository(context);
            // Reads without tracking and prints "not found" when GetAsync returns null.
            async Task<string> Read() => (await repository.GetAsync("theme", "alice", "editor", "ws1", tracking: false))?.Value ?? "not found";

            var setting = await repository.AddAsync(new KeyValue { Key = "theme", Value = "dark", UserId = "alice", AppId = "editor", WorkstationId = "ws1" });
            await repository.UnitOfWork.SaveEntitiesAsync();
            Console.WriteLine("Stored: " + await Read());

            setting.Value = "light";
            // The entity's own RowVersion is passed as the version the save checks; the tests show
            // that a mismatch makes SaveEntitiesAsync throw DbUpdateConcurrencyException.
            await repository.UpdateAsync(setting, setting.RowVersion);
            await repository.UnitOfWork.SaveEntitiesAsync();
            Console.WriteLine("Updated: " + await Read());

            await repository.DeleteAsync(setting.Id, setting.RowVersion);
            await repository.UnitOfWork.SaveEntitiesAsync();
            Console.WriteLine("Deleted: " + await Read());
        }
    }
}
