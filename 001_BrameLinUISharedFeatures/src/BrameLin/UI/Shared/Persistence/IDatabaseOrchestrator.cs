/*
 * Contract to initialize, download and save the local database persistently.
 */
namespace BrameLin.UI.Shared.Persistence;

public interface IDatabaseOrchestrator
{
    Task EnsureInitializedAsync();
    Task DownloadDatabaseAsync();
    Task SyncDatabaseToPersistentStorageAsync();
}
