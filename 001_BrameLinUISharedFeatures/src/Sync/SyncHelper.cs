using Base.Shared.Services;

namespace BrameLin.UI.Shared.Features.Sync;

/// <summary>
/// Helper class for syncing when entering query forms/pages.
/// </summary>
public class SyncHelper : ISyncHelper
{
    private readonly SyncCoordinator _syncCoordinator;
    private readonly IConnectivityService _connectivityService;

    public SyncHelper(SyncCoordinator syncCoordinator, IConnectivityService connectivityService)
    {
        _syncCoordinator = syncCoordinator;
        _connectivityService = connectivityService;
    }

    /// <summary>
    /// Checks connectivity and performs sync if online before loading data.
    /// This ensures the user sees the most up-to-date data that was updated from the server to the local database.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    public async Task EnsureSyncedAsync(CancellationToken cancellationToken = default)
    {
        // Check if online
        if (!_connectivityService.IsOnline)
        {
            Console.WriteLine("Device is offline - loading from local database only");
            return;
        }

        // Any exception from the sync is caught here, so callers always go on to load local data.
        // An offline device or a failed sync never stops the page from loading.
        try
        {
            Console.WriteLine("Device is online - syncing data before loading");
            var syncResult = await _syncCoordinator.SyncAllAsync(cancellationToken);

            // A failed result is not passed to the caller as an error; the page falls back to
            // whatever the local database already holds.
            if (!syncResult.Success)
            {
                Console.WriteLine($"Sync failed: {syncResult.Message}. Will use locally cached data.");
                return;
            }

            Console.WriteLine($"Sync completed successfully at {syncResult.LastSyncTime}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error during sync: {ex.Message}. Will use locally cached data.");
            // Don't throw - we want to gracefully degrade to offline mode
        }
    }
}
