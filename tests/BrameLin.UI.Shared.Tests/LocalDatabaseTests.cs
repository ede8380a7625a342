/*
 * Builds AppDbContext over an SQLite file opened with a password, writes a user, a tag, an item
 * and their junction, then reads the item back in a new context. Afterwards it checks from raw
 * bytes and from a keyless connection that the file cannot be read without the key. The temporary
 * folder is removed in finally even if an assertion fails.
 */
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BrameLin.UI.Shared.Tests;

public class LocalDatabaseTests
{
    [Fact]
    public async Task EncryptedDatabaseRoundTripsAnItemWithLinksImagesAndTags()
    {
        // A new temporary folder per run, so no earlier database file can affect the result.
        var folder = Directory.CreateTempSubdirectory("bramelin-db-").FullName;
        var dbPath = Path.Combine(folder, "BrameLin.db");
        try
        {
            // Registered the way the program registers it.
            SQLitePCL.Batteries_V2.Init();
            // Microsoft.Data.Sqlite sends the Password value as the encryption key when it opens
            // the connection.
            var connectionString = $"Filename={dbPath};Password=DATABASE_PASSWORD_PLACEHOLDER";
            // A singleton factory; each CreateDbContextAsync returns a fresh context over the same
            // file.
            var services = new ServiceCollection()
                .AddDbContextFactory<AppDbContext>(options => options.UseSqlite(connectionString), ServiceLifetime.Singleton)
                .BuildServiceProvider();
            var factory = services.GetRequiredService<IDbContextFactory<AppDbContext>>();

            var user = new User { Id = Guid.CreateVersion7(), FirstName = "Ann", LastName = "Lee", SyncStatus = SyncStatus.New };
            var tag = new ItemTag { Id = Guid.CreateVersion7(), UserId = user.Id, Name = "Books", SyncStatus = SyncStatus.New };
            var item = new Item
            {
                Id = Guid.CreateVersion7(),
                UserId = user.Id,
                Name = "Atlas",
                SyncStatus = SyncStatus.New,
                Links = new Item.ItemLinks { Urls = ["https://shop.example/atlas", "https://shop.example/atlas2"] },
                Images = new Item.ItemImages { Urls = ["https://img.example/atlas.png"] },
            };
            var junction = new ItemTagJunction { Id = Guid.CreateVersion7(), ItemId = item.Id, TagId = tag.Id, SyncStatus = SyncStatus.New };

            await using (var context = await factory.CreateDbContextAsync())
            {
                // EnsureCreatedAsync builds the schema straight from the model on the empty file.
                await context.Database.EnsureCreatedAsync();
                context.AddRange(user, tag, item, junction);
                await context.SaveChangesAsync();
            }

            // A second context means the reads come from the file, not from entities the first
            // context still tracks.
            await using (var context = await factory.CreateDbContextAsync())
            {
                var stored = await context.Items.Include(i => i.ItemTags).SingleAsync(i => i.Id == item.Id);
                // Both URL lists must come back with the same entries in the same order.
                Assert.Equal(["https://shop.example/atlas", "https://shop.example/atlas2"], stored.Links!.Urls);
                Assert.Equal(["https://img.example/atlas.png"], stored.Images!.Urls);
                Assert.Equal(SyncStatus.New, stored.SyncStatus);
                // RowVersion stays empty on a row inserted locally and never synced.
                Assert.Empty(stored.RowVersion);
                var tagIds = stored.ItemTags.Select(j => j.TagId).ToList();
                Assert.Equal("Books", (await context.ItemTags.SingleAsync(t => tagIds.Contains(t.Id))).Name);
            }

            // The file is encrypted: it has no plain SQLite header and cannot be read without the key.
            SqliteConnection.ClearAllPools();
            // An unencrypted SQLite file begins with the 16-byte string "SQLite format 3" followed
            // by a zero byte, so these bytes are compared with it.
            var header = new byte[16];
            // The pools were cleared just above, so no pooled connection still holds the file
            // open.
            await using (var file = File.OpenRead(dbPath))
                await file.ReadExactlyAsync(header);
            Assert.NotEqual("SQLite format 3\0", System.Text.Encoding.ASCII.GetString(header));
            // Opening without a password succeeds; the failure only appears on the first query.
            await using var withoutKey = new SqliteConnection($"Filename={dbPath}");
            await withoutKey.OpenAsync();
            var command = withoutKey.CreateCommand();
            command.CommandText = "SELECT count(*) FROM Items";
            var error = await Assert.ThrowsAsync<SqliteException>(() => command.ExecuteScalarAsync());
            // SQLite error 26 is SQLITE_NOTADB, meaning the file is not recognized as a database.
            Assert.Equal(26, error.SqliteErrorCode);
        }
        finally
        {
            // Clearing the pools again releases pooled connections so the folder can be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }
}
