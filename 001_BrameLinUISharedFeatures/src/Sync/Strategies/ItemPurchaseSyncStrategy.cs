/*
 * Pulls the server's state of item purchases into the local database and never pushes local
 * purchases back. The download loads every local purchase and sends each Id and RowVersion to the
 * server's sync endpoint. It then applies the returned deletions, then the returned purchases, and
 * saves all of it once at the end, all through one context created for that call. Upload returns
 * at once, and MapFromDto builds local entities for the add path.
 */
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts.ItemPurchase.Requests;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Base.UI.Clients.InternalApiHttpClient;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

/// <summary>
/// Sync strategy implementation for ItemPurchase (Last-Write-Wins approach).
/// Purchases are created/deleted through API endpoints, not via sync upload.
/// Sync download brings server state to local database.
/// </summary>
public class ItemPurchaseSyncStrategy : ISyncStrategy<ItemPurchase>
{
    private readonly IInternalApiHttpClient _httpClient;
    /// <summary>
    /// A factory rather than a shared context, so each download gets its own context, which is
    /// disposed when the call ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemPurchaseSyncStrategy(
        IInternalApiHttpClient httpClient,
        IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    #region Download Method (Server → Client) - Last-Write-Wins

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading ItemPurchase changes from server...");

        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        var localItemPurchases = await context.ItemPurchases.ToListAsync(cancellationToken);

        // Every local row is listed with its Id and RowVersion, so the server can answer with
        // deletions and changed rows; an empty local table sends an empty list.
        var syncRequest = new SyncRequest
        {
            LocalItemPurchases = localItemPurchases.Select(p => new SyncRequest.LocalItemPurchaseDto
            {
                Id = p.Id,
                RowVersion = p.RowVersion
            }).ToList()
        };

        // A null response throws before any local change is tracked, so the local table stays as
        // it was.
        var syncResponse = await _httpClient.PostAsync<
            BrameLin.Shared.Features.Sync.Contracts.ItemPurchase.Responses.SyncResponse,
            SyncRequest>(
            "V1/Features/Sync/ItemPurchase/Sync",
            syncRequest,
            null,
            cancellationToken)
            ?? throw new InvalidOperationException("Failed to download item purchases from server");

        // Process server changes
        var localItemPurchasesDict = localItemPurchases.ToDictionary(p => p.Id);
        int updatedCount = 0, addedCount = 0, deletedCount = 0;

        // Process server deletions
        foreach (var deletedPurchaseId in syncResponse.DeletedItemPurchaseIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Ids unknown locally are skipped. The reload returns the instance already tracked
            // from the earlier full load, so Remove acts on that tracked entity.
            if (localItemPurchasesDict.ContainsKey(deletedPurchaseId))
            {
                var localPurchase = await context.ItemPurchases
                    .FirstOrDefaultAsync(p => p.Id == deletedPurchaseId, cancellationToken);

                if (localPurchase != null)
                {
                    context.ItemPurchases.Remove(localPurchase);
                    deletedCount++;
                    Console.WriteLine($"Deleted item purchase {deletedPurchaseId} from local database");
                }
            }
        }

        // Process server updates including additions
        foreach (var serverItemPurchase in syncResponse.ItemPurchases)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // No RowVersion comparison is made here: for a known Id the server copy always
            // overwrites the local fields. For example, a local RowVersion of 3 is replaced by the
            // server's 5, and the row is marked Synced.
            if (localItemPurchasesDict.ContainsKey(serverItemPurchase.Id))
            {
                // Update existing with server state
                var localPurchase = await context.ItemPurchases
                    .FirstOrDefaultAsync(p => p.Id == serverItemPurchase.Id, cancellationToken);

                if (localPurchase is not null)
                {
                    localPurchase.RowVersion = serverItemPurchase.RowVersion;
                    localPurchase.SyncStatus = SyncStatus.Synced;
                    localPurchase.UserId = serverItemPurchase.UserId;
                    localPurchase.ItemId = serverItemPurchase.ItemId;
                    updatedCount++;
                }
            }
            else
            {
                // Add new from server
                var newPurchase = MapFromDto(serverItemPurchase);
                // AddAsync only tracks the new entity; the insert happens in the SaveChangesAsync
                // below.
                await context.ItemPurchases.AddAsync(newPurchase, cancellationToken);
                addedCount++;
            }
        }

        // The counts are printed before saving, so they show even when the save then fails.
        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        // This single save writes the deletions, updates and additions together. Cancellation or
        // an error earlier in the method leaves the database unchanged.
        await context.SaveChangesAsync(cancellationToken);
    }

    #endregion

    #region Upload Method (No-op for managed purchases)

    public Task UploadChangesAsync(
        CancellationToken cancellationToken = default)
    {
        // Purchases are managed through API endpoints (mark-purchased, unmark-purchased)
        // so we don't upload them via SyncRequest
        Console.WriteLine("ItemPurchase upload skipped - purchases are managed through dedicated endpoints");
        // Finishes synchronously, with no network call and no database access.
        return Task.CompletedTask;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Sets SyncStatus to Synced because the row comes straight from the server's state.
    /// </summary>
    internal static ItemPurchase MapFromDto(
        BrameLin.Shared.Features.Sync.Contracts.ItemPurchase.Responses.SyncResponse.ItemPurchaseDto dto)
    {
        return new ItemPurchase
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,
            UserId = dto.UserId,
            ItemId = dto.ItemId
        };
    }

    #endregion
}
