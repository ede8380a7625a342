using BrameLin.UI.Shared.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace BrameLin.UI.Native.Persistence;

/// <summary>
/// Looks after the local encrypted SQLite file that MauiProgram configures. It is a singleton
/// resolved from the root provider, so it uses only the context factory.
/// </summary>
public class DatabaseOrchestrator : IDatabaseOrchestrator
{
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public DatabaseOrchestrator(IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Creates the database file and its tables when they do not exist yet. It runs while the UI
    /// thread waits for it, so it must not dispatch to that thread.
    /// </summary>
    public async Task EnsureInitializedAsync()
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();
        await context.Database.EnsureCreatedAsync();
    }

    /// <summary>
    /// Writes a consistent copy of the database (encrypted with the same key) to the cache folder
    /// and hands it to the platform's share sheet.
    /// </summary>
    public async Task DownloadDatabaseAsync()
    {
        var exportPath = Path.Combine(FileSystem.CacheDirectory, "BrameLin.db");
        // VACUUM INTO refuses to overwrite a file.
        File.Delete(exportPath);

        await using (var context = await _dbContextFactory.CreateDbContextAsync())
        {
            await context.Database.ExecuteSqlAsync($"VACUUM INTO {exportPath}");
        }

        await Share.Default.RequestAsync(new ShareFileRequest("BrameLin.db", new ShareFile(exportPath)));
    }

    /// <summary>
    /// Runs after every save. On a device the SQLite file already is the persistent storage, so
    /// there is nothing to copy.
    /// </summary>
    public Task SyncDatabaseToPersistentStorageAsync() => Task.CompletedTask;
}
