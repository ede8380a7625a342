/*
 * Keeps the local Items table and the server in step in two separate passes, each using its own
 * short-lived database context. DownloadChangesAsync sends the Id and RowVersion of every local
 * item, removes the ids the server reports as deleted, then updates or inserts the items it
 * returns, overwriting local values. UploadChangesAsync sends each non-Synced item to the create,
 * update or delete endpoint that matches its SyncStatus. After a successful call it marks the item
 * Synced or removes it. Both passes stage all their changes and commit them with one
 * SaveChangesAsync at the end.
 */
using Base.UI.Clients.InternalApiHttpClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts.Item.Requests;
using BrameLin.Shared.Features.Sync.Contracts.Item.Responses;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

// Without this alias a bare Item here would name the BrameLin.UI.Shared.Features.Item namespace.
using Item = BrameLin.UI.Shared.Persistence.Entities.Item;

/// <summary>
/// Sync strategy for Item entity with bidirectional sync support.
/// </summary>
public class ItemSyncStrategy : ISyncStrategy<Item>
{
    private readonly IInternalApiHttpClient _httpClient;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemSyncStrategy(
        IInternalApiHttpClient httpClient,
        IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Download changes from server and update local database.
    /// Server values overwrite the local copies.
    /// </summary>
    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading Item changes from server...");

        // The context is disposed when the method returns, so nothing it tracks carries over into
        // other sync calls.
        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all local Items
        var localItems = await context.Items.ToListAsync(cancellationToken);

        // Call download endpoint
        var request = new SyncRequest
        {
            LocalItems = localItems.Select(i => new SyncRequest.LocalItemDto
            {
                Id = i.Id,
                RowVersion = i.RowVersion,
            }).ToList()
        };

        // A null response throws here, before any local row is touched, so a failed download
        // leaves the database unchanged.
        var syncResponse = await _httpClient.PostAsync<SyncResponse, SyncRequest>(
            "V1/Features/Sync/Item/Sync",
            request,
            cancellationToken: cancellationToken)
            ?? throw new InvalidOperationException("Failed to download items from server");

        // Build lookup dictionary for local items
        var localItemsDict = localItems.ToDictionary(i => i.Id);

        // Track changes
        var updatedCount = 0;
        var addedCount = 0;
        var deletedCount = 0;

        // Process deletions first
        foreach (var deletedItemId in syncResponse.DeletedItemIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The check is against the snapshot taken before the request, so ids the server
            // deletes but that never existed locally are skipped silently.
            if (localItemsDict.ContainsKey(deletedItemId))
            {
                // Delete from local database
                var itemToDelete = await context.Items
                    .FirstOrDefaultAsync(i => i.Id == deletedItemId, cancellationToken);

                if (itemToDelete != null)
                {
                    context.Items.Remove(itemToDelete);
                    deletedCount++;
                    Console.WriteLine($"Deleted item {deletedItemId} from local database");
                }
            }
        }

        // Process server changes (INSERT or UPDATE)
        foreach (var serverItem in syncResponse.Items)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Ids found in the snapshot are updated in place. Any other id is treated as new and
            // built by ToItem.
            if (localItemsDict.ContainsKey(serverItem.Id))
            {
                // Item exists locally
                var localItem = await context.Items
                    .FirstOrDefaultAsync(i => i.Id == serverItem.Id, cancellationToken);

                if (localItem != null)
                {
                    // Update with server values
                    localItem.RowVersion = serverItem.RowVersion;
                    // Marking the row Synced takes it out of the set that UploadChangesAsync
                    // queries, so any local edit still pending on this row is no longer uploaded.
                    localItem.SyncStatus = SyncStatus.Synced;
                    localItem.UserId = serverItem.UserId;
                    localItem.Name = serverItem.Name;
                    localItem.Details = serverItem.Details;
                    localItem.IsPrivate = serverItem.IsPrivate;
                    localItem.AllowMultiplePurchases = serverItem.AllowMultiplePurchases;
                    // Null and empty server lists both become null locally, and non-empty lists
                    // are copied with ToList. For example, Links ["a"] gives Urls ["a"], and Links
                    // [] gives null. The upload methods turn null back into an empty list.
                    localItem.Links = serverItem.Links != null && serverItem.Links.Count > 0
                        ? new Item.ItemLinks { Urls = serverItem.Links.ToList() }
                        : null;
                    localItem.Images = serverItem.Images != null && serverItem.Images.Count > 0
                        ? new Item.ItemImages { Urls = serverItem.Images.ToList() }
                        : null;

                    updatedCount++;
                }
            }
            else
            {
                // New item from server - insert into local database
                var newItem = ToItem(serverItem);

                await context.Items.AddAsync(newItem, cancellationToken);
                addedCount++;
            }
        }

        // This summary is printed before SaveChangesAsync, so it counts staged changes, not
        // committed ones.
        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        // Removals, updates and inserts are committed together here; a cancellation earlier in the
        // method means none of them are saved.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Upload local changes to server.
    /// </summary>
    public async Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Uploading Item changes to server...");

        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all unsynced items with their tag junctions
        var unsyncedItems = await context.Items
            .Where(i => i.SyncStatus != SyncStatus.Synced)
            .Include(i => i.ItemTags)
            .ToListAsync(cancellationToken);

        var createdCount = 0;
        var updatedCount = 0;
        var deletedCount = 0;

        foreach (var item in unsyncedItems)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A failed upload is only logged and the loop moves on. The item keeps its status, so
            // the next run picks it up again. Cancellation is checked outside the try, so it still
            // stops the loop.
            try
            {
                // The query excludes only Synced rows, so a row whose status has no case here is
                // passed over unchanged.
                switch (item.SyncStatus)
                {
                    case SyncStatus.New:
                        await UploadNewItemAsync(item);
                        createdCount++;
                        break;

                    case SyncStatus.Updated:
                        await UploadUpdatedItemAsync(item);
                        updatedCount++;
                        break;

                    case SyncStatus.Deleted:
                        await UploadDeletedItemAsync(item, context);
                        deletedCount++;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to sync item {item.Id}: {ex.Message}");
            }
        }

        // The Synced marks and removals from successful uploads reach the database only here.
        await context.SaveChangesAsync(cancellationToken);

        Console.WriteLine($"Upload complete: {createdCount} created, {updatedCount} updated, {deletedCount} deleted");
    }

    /// <summary>
    /// Upload a new item to the server.
    /// </summary>
    private async Task UploadNewItemAsync(Item item)
    {
        // Ensure required nullable properties are set
        ArgumentNullException.ThrowIfNull(item.IsPrivate);
        // Both flags are nullable bools. A null one boxes to null and throws
        // ArgumentNullException, which the caller catches, so the item stays New instead of being
        // created with a guessed value.
        ArgumentNullException.ThrowIfNull(item.AllowMultiplePurchases);

        // The client sends its own Id and RowVersion, so the server record keeps the local
        // identity.
        var request = new CreateRequest
        {
            Id = item.Id,
            RowVersion = item.RowVersion,
            Name = item.Name,
            Details = item.Details,
            IsPrivate = item.IsPrivate.Value,
            AllowMultiplePurchases = item.AllowMultiplePurchases.Value,
            Images = item.Images?.Urls ?? new List<string>(),
            Links = item.Links?.Urls ?? new List<string>()
        };

        // Call server create endpoint
        await _httpClient.PostAsync<object, CreateRequest>("V1/Features/Sync/Item/Create", request);

        // Mark as synced
        item.SyncStatus = SyncStatus.Synced;

        Console.WriteLine($"Created item on server: {item.Id}");
    }

    /// <summary>
    /// Upload an updated item to the server.
    /// </summary>
    private async Task UploadUpdatedItemAsync(Item item)
    {
        // Unlike the create path, null flags are sent as false, and the Id travels in the URL
        // rather than in the body.
        var request = new UpdateRequest
        {
            Name = item.Name,
            Details = item.Details,
            IsPrivate = item.IsPrivate ?? false,
            AllowMultiplePurchases = item.AllowMultiplePurchases ?? false,
            Images = item.Images?.Urls ?? new List<string>(),
            Links = item.Links?.Urls ?? new List<string>()
        };

        // Call UPDATE endpoint (PATCH)
        await _httpClient.PatchAsync<object, UpdateRequest>(
            $"V1/Features/Sync/Item/Update/{item.Id}",
            request);

        // Mark as synced
        item.SyncStatus = SyncStatus.Synced;

        Console.WriteLine($"Updated item on server: {item.Id}");
    }

    /// <summary>
    /// Upload a deleted item to the server.
    /// </summary>
    private async Task UploadDeletedItemAsync(Item item, AppDbContext context)
    {
        // Call DELETE endpoint
        await _httpClient.DeleteAsync<object>($"V1/Features/Sync/Item/Delete/{item.Id}");

        // Permanently delete from local database
        context.Items.Remove(item);

        // The Remove is only staged. The row leaves the local database when UploadChangesAsync
        // saves, and only if the DELETE call did not throw.
        Console.WriteLine($"Deleted item on server: {item.Id}");
    }

    /// <summary>
    /// Create a synced local item from a server item.
    /// </summary>
    internal static Item ToItem(SyncResponse.ItemDto dto)
    {
        // Rows built from server data start as Synced, so a freshly downloaded item is never
        // uploaded back as New.
        return new Item
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,
            UserId = dto.UserId,
            Name = dto.Name,
            Details = dto.Details,
            IsPrivate = dto.IsPrivate,
            AllowMultiplePurchases = dto.AllowMultiplePurchases,
            Links = dto.Links != null && dto.Links.Count > 0
                ? new Item.ItemLinks { Urls = dto.Links.ToList() }
                : null,
            Images = dto.Images != null && dto.Images.Count > 0
                ? new Item.ItemImages { Urls = dto.Images.ToList() }
                : null
        };
    }
}
