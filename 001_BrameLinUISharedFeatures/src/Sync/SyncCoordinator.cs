/*
 * Runs push-then-download synchronisation of locally stored entities, either for every entity type
 * (SyncAllAsync) or for one type (SyncEntityAsync). Each upload and download is handed to an
 * ISyncStrategy<TEntity> resolved from the service provider. A full run first asks AuthFacade
 * whether a user is signed in; if not, it deletes and recreates the local database instead of
 * syncing. InitializeAsync must be called before going online triggers automatic full syncs, and
 * DisposeAsync removes that subscription. Callers that overlap an in-flight sync await the same
 * TaskCompletionSource, so they all receive the identical SyncResult instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync.Strategies;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync;

// Without this alias a bare Item here would name the BrameLin.UI.Shared.Features.Item namespace.
using Item = BrameLin.UI.Shared.Persistence.Entities.Item;

/// <summary>
/// Holds the in-progress state for both sync paths. None of these fields are guarded by locks, so
/// the duplicate-run checks below rely on callers reaching them one at a time, as on a single UI
/// thread.
/// </summary>
public class SyncCoordinator : IAsyncDisposable
{
    private readonly IConnectivityService _connectivityService;
    /// <summary>
    /// Used as a service locator: strategies and the DbContext factory are resolved on each call,
    /// not at construction.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly AuthFacade _authFacade;
    private bool _disposed;

    // Global sync state
    private TaskCompletionSource<SyncResult>? _currentSyncTask;

    // Per-entity sync state
    private readonly Dictionary<Type, TaskCompletionSource<SyncResult>> _entitySyncTasks = new();

    /// <summary>
    /// Set only when a full sync finishes without an exception, including the signed-out database
    /// wipe. A failed or cancelled run leaves the previous value in place, and per-entity syncs
    /// never change it.
    /// </summary>
    public DateTime? LastSyncTime { get; private set; }
    /// <summary>
    /// Acts as the guard against starting a second full sync. It is cleared in the finally block
    /// before waiters are released.
    /// </summary>
    public bool IsSyncing { get; private set; }

    /// <summary>
    /// Raised from SyncAllAsync's finally block for every run that got past the in-progress and
    /// offline checks, whether that run succeeded, failed or was cancelled.
    /// </summary>
    public event EventHandler<SyncCompletedEventArgs>? SyncCompleted;

    public SyncCoordinator(IConnectivityService connectivityService, IServiceProvider serviceProvider,
        AuthFacade authFacade)
    {
        _connectivityService = connectivityService;
        _serviceProvider = serviceProvider;
        _authFacade = authFacade;
    }

    /// <summary>
    /// Only subscribes to connectivity events, so calling it twice would attach the handler twice
    /// and start two syncs per reconnect. The second would simply join the first through the
    /// IsSyncing check.
    /// </summary>
    public Task InitializeAsync()
    {
        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
        Console.WriteLine("SyncCoordinator initialized and listening for connectivity changes");
        return Task.CompletedTask;
    }

    private async void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // Only the transition to online does work. A sync already running when the connection
        // drops is not cancelled here.
        if (e.IsOnline)
        {
            Console.WriteLine("Connection restored - triggering automatic sync");
            // SyncAllAsync turns failures into a SyncResult rather than throwing, so this
            // fire-and-forget await normally completes without an exception.
            await SyncAllAsync();
        }
        else
        {
            Console.WriteLine("Connection lost - sync will resume when connection is restored");
        }
    }

    public async Task<SyncResult> SyncAllAsync(CancellationToken cancellationToken = default)
    {
        // If sync is already in progress, wait for it to complete and return its result
        if (IsSyncing)
        {
            Console.WriteLine("Sync already in progress - waiting for completion");
            if (_currentSyncTask != null)
            {
                // Joins the running sync. For example, two overlapping calls both get the
                // SyncResult object created by the first call, including its Success and Message.
                return await _currentSyncTask.Task;
            }

            // This shouldn't happen, but handle gracefully
            return new SyncResult { Success = false, Message = "Sync already in progress" };
        }

        // The offline check comes after the in-progress check, so a caller still joins a running
        // sync even if connectivity has since dropped.
        if (!_connectivityService.IsOnline)
        {
            Console.WriteLine("Device is offline - skipping sync");
            return new SyncResult { Success = false, Message = "Device is offline" };
        }

        // IsSyncing and the new TaskCompletionSource are set together, before the first await, so
        // later callers see both.
        IsSyncing = true;
        _currentSyncTask = new TaskCompletionSource<SyncResult>();
        // The result starts as successful and is only flipped to failure by the catch blocks.
        var result = new SyncResult { Success = true };

        try
        {
            Console.WriteLine("Starting full sync (push-wipe-download)...");

            // Check if user is signed in - if not, wipe DB and skip sync
            var isSignedIn = await _authFacade.IsUserSignedIn();

            if (!isSignedIn)
            {
                Console.WriteLine("User is not signed in - wiping local database...");
                // When signed out, the run wipes local data and skips uploading, so changes that
                // were never pushed are discarded.
                await ResetLocalDatabaseAsync(cancellationToken);
            }
            else
            {
                // Step 1: Upload all pending changes
                Console.WriteLine("Uploading all pending changes...");
                // Uploading happens before downloading so pending local changes reach the server
                // before the download step runs.
                await UploadAllEntitiesAsync(cancellationToken);

                // Step 2: Download full dataset from server
                Console.WriteLine("Downloading full dataset...");
                await DownloadAllEntitiesAsync(cancellationToken);
            }

            // Only reached when every step completes. An exception from any strategy skips it and
            // goes to the catch blocks.
            LastSyncTime = DateTime.UtcNow;
            result.LastSyncTime = LastSyncTime;
            result.Message = "Sync completed successfully";
            Console.WriteLine($"Sync completed at {LastSyncTime}");
        }
        catch (OperationCanceledException ex)
        {
            Console.WriteLine($"Sync was cancelled: {ex.Message}");
            result.Success = false;
            result.Message = $"Sync was cancelled: {ex.Message}";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Sync failed: {ex.Message}");
            result.Success = false;
            result.Message = $"Sync failed: {ex.Message}";
        }
        finally
        {
            IsSyncing = false;

            // Complete the waiting task with the result. It is taken off first: a waiter resuming
            // inline may start the next run, whose task must not be cleared here.
            var currentSyncTask = _currentSyncTask;
            _currentSyncTask = null;
            currentSyncTask?.SetResult(result);

            // Raised after waiters have been released, so handlers run after any joined callers
            // have received the result.
            SyncCompleted?.Invoke(this, new SyncCompletedEventArgs(result));
        }

        return result;
    }

    /// <summary>
    /// Syncs only a specific entity type using push-wipe-download pattern
    /// </summary>
    public async Task<SyncResult> SyncEntityAsync<TEntity>(CancellationToken cancellationToken = default)
        where TEntity : class, ISyncableEntity
    {
        // The CLR type is the key, so each entity type can have at most one per-entity sync
        // running at a time. Different types can run side by side.
        var entityType = typeof(TEntity);

        // If sync for this entity is already in progress, wait for it to complete and return its result
        if (_entitySyncTasks.TryGetValue(entityType, out var existingTask))
        {
            Console.WriteLine($"{entityType.Name} sync already in progress - waiting for completion");
            return await existingTask.Task;
        }

        // Unlike SyncAllAsync, this path checks neither the full-sync flag nor sign-in before
        // uploading.
        if (!_connectivityService.IsOnline)
        {
            Console.WriteLine("Device is offline - skipping sync");
            return new SyncResult { Success = false, Message = "Device is offline" };
        }

        // Create task completion source for this entity
        var entitySyncTask = new TaskCompletionSource<SyncResult>();
        // The task is registered before the first await, so a second call for the same type that
        // arrives while this one is suspended finds it and waits on it.
        _entitySyncTasks[entityType] = entitySyncTask;

        var result = new SyncResult { Success = true };

        try
        {
            Console.WriteLine($"Starting {entityType.Name} sync (push-wipe-download)...");

            // Step 1: Upload pending changes
            Console.WriteLine($"Step 1: Uploading {entityType.Name} pending changes...");
            await UploadEntityAsync<TEntity>(cancellationToken);

            // Step 2: Download full dataset
            Console.WriteLine($"Step 2: Downloading {entityType.Name} data...");
            await DownloadEntityAsync<TEntity>(cancellationToken);

            result.LastSyncTime = DateTime.UtcNow;
            result.Message = $"{entityType.Name} sync completed successfully";
            Console.WriteLine($"{entityType.Name} sync completed at {result.LastSyncTime}");
        }
        catch (OperationCanceledException ex)
        {
            Console.WriteLine($"{entityType.Name} sync was cancelled: {ex.Message}");
            result.Success = false;
            result.Message = $"{entityType.Name} sync was cancelled: {ex.Message}";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"{entityType.Name} sync failed: {ex.Message}");
            result.Success = false;
            result.Message = $"{entityType.Name} sync failed: {ex.Message}";
        }
        finally
        {
            // Remove the task and complete it with the result
            _entitySyncTasks.Remove(entityType);
            // The entry is removed before SetResult, so a waiter that resumes inline and starts a
            // new sync for the same type can register a fresh task.
            entitySyncTask.SetResult(result);
        }

        return result;
    }

    /// <summary>
    /// Types are processed one at a time in a fixed order, and the download list uses the same
    /// order. If one strategy throws, the remaining types are skipped and the exception goes to
    /// SyncAllAsync's catch.
    /// </summary>
    private async Task UploadAllEntitiesAsync(CancellationToken cancellationToken)
    {
        await UploadEntityAsync<User>(cancellationToken);
        await UploadEntityAsync<Item>(cancellationToken);

        await UploadEntityAsync<ItemTag>(cancellationToken);
        await UploadEntityAsync<ItemTagJunction>(cancellationToken);

        await UploadEntityAsync<ItemEvent>(cancellationToken);
        await UploadEntityAsync<ItemPurchase>(cancellationToken);

        await UploadEntityAsync<ItemQuestion>(cancellationToken);
        await UploadEntityAsync<Follower>(cancellationToken);
    }

    private async Task DownloadAllEntitiesAsync(CancellationToken cancellationToken)
    {
        // The context is created and disposed within this method. It is separate from any context
        // the strategies create themselves.
        await using var context = await _serviceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>()
            .CreateDbContextAsync(cancellationToken);

        try
        {
            // Disable foreign keys for the entire sync session
            await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = OFF;", cancellationToken);

            await DownloadEntityAsync<User>(cancellationToken);
            await DownloadEntityAsync<Item>(cancellationToken);

            await DownloadEntityAsync<ItemTag>(cancellationToken);
            await DownloadEntityAsync<ItemTagJunction>(cancellationToken);

            await DownloadEntityAsync<ItemEvent>(cancellationToken);
            await DownloadEntityAsync<ItemPurchase>(cancellationToken);

            await DownloadEntityAsync<ItemQuestion>(cancellationToken);
            await DownloadEntityAsync<Follower>(cancellationToken);
        }
        finally
        {
            // Re-enable foreign keys after the sync session
            await context.Database.ExecuteSqlRawAsync("PRAGMA foreign_keys = ON;", cancellationToken);
        }
    }

    /// <summary>
    /// GetRequiredService throws if no strategy is registered for TEntity, and the callers report
    /// that as a failed sync.
    /// </summary>
    private async Task UploadEntityAsync<TEntity>(CancellationToken cancellationToken)
        where TEntity : class, ISyncableEntity
    {
        var syncStrategy = _serviceProvider.GetRequiredService<ISyncStrategy<TEntity>>();
        await syncStrategy.UploadChangesAsync(cancellationToken);
        Console.WriteLine($"{typeof(TEntity).Name} upload complete");
    }

    private async Task DownloadEntityAsync<TEntity>(CancellationToken cancellationToken)
        where TEntity : class, ISyncableEntity
    {
        var syncStrategy = _serviceProvider.GetRequiredService<ISyncStrategy<TEntity>>();
        await syncStrategy.DownloadChangesAsync(cancellationToken);
        Console.WriteLine($"{typeof(TEntity).Name} download complete");
    }

    /// <summary>
    /// Used only on the signed-out path. EnsureDeletedAsync drops the database and
    /// EnsureCreatedAsync rebuilds the schema from the current EF model, leaving every table empty.
    /// </summary>
    private async Task ResetLocalDatabaseAsync(CancellationToken cancellationToken)
    {
        await using var context = await _serviceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>()
            .CreateDbContextAsync(cancellationToken);

        // Delete and recreate the database to clear all local data
        await context.Database.EnsureDeletedAsync(cancellationToken);
        // EnsureCreatedAsync creates tables straight from the model, without migrations.
        await context.Database.EnsureCreatedAsync(cancellationToken);

        Console.WriteLine("Local database reset completed");
    }

    /// <summary>
    /// Releases only the connectivity subscription. A sync that is already running continues, and
    /// the _disposed flag makes repeated calls do nothing.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;

        _connectivityService.ConnectivityChanged -= OnConnectivityChanged;

        _disposed = true;
        GC.SuppressFinalize(this);
        await Task.CompletedTask;
    }
}

/// <summary>
/// Every result built in SyncCoordinator assigns Message, which is why the null-forgiving
/// initialiser below is never left in place.
/// </summary>
public class SyncResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = null!;
    /// <summary>
    /// Set only on successful runs and left null otherwise.
    /// </summary>
    public DateTime? LastSyncTime { get; set; }
}

public class SyncCompletedEventArgs : EventArgs
{
    public SyncResult Result { get; }

    public SyncCompletedEventArgs(SyncResult result)
    {
        Result = result;
    }
}
