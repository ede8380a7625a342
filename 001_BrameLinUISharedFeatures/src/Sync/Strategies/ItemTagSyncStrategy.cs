/*
 * Keeps local ItemTag rows and the server's tags in step through the internal API, using a fresh
 * AppDbContext from the factory for each call. DownloadChangesAsync sends every local Id and
 * RowVersion, then applies the server's deletions, updates and additions and saves once.
 * UploadChangesAsync pushes each row whose SyncStatus is not Synced as a create, update or delete
 * request, then marks the row Synced or removes it. A download overwrites the fields of every
 * returned tag and resets its status to Synced, so pending local edits to those tags are uploaded
 * only if UploadChangesAsync runs first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base.UI.Clients.InternalApiHttpClient;
using Microsoft.EntityFrameworkCore;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

public class ItemTagSyncStrategy : ISyncStrategy<ItemTag>
{
    private readonly IInternalApiHttpClient _httpClient;
    /// <summary>
    /// Each public method creates its own context and disposes it in a finally block, so no tracked
    /// entities carry over between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemTagSyncStrategy(IInternalApiHttpClient httpClient, IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading ItemTag changes from server...");

        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Get current local tags
            var localTags = await context.ItemTags.ToListAsync(cancellationToken);
            // Only the Id and RowVersion of each local tag go to the server; with no local tags
            // the list is empty.
            var request = new BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.SyncRequest
            {
                LocalItemTags = localTags.Select(t => new BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.SyncRequest.LocalItemTagDto
                {
                    Id = t.Id,
                    RowVersion = t.RowVersion
                }).ToList()
            };

            // A null response becomes an InvalidOperationException, which leaves the method before
            // anything changes locally.
            var syncResponse = await _httpClient.PostAsync<BrameLin.Shared.Features.Sync.Contracts.ItemTag.Responses.SyncResponse, BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.SyncRequest>(
                "V1/Features/Sync/ItemTag/Sync",
                request,
                cancellationToken: cancellationToken)
                ?? throw new InvalidOperationException("Failed to download item tags from server");

            // Keyed by Id for the membership tests below; ToDictionary throws if two local rows
            // share an Id.
            var localTagsDict = localTags.ToDictionary(t => t.Id);
            var updatedCount = 0;
            var addedCount = 0;
            var deletedCount = 0;

            // Ids the server reports as deleted are removed only when they exist locally; unknown
            // ids are skipped without error.
            foreach (var deletedTagId in syncResponse.DeletedItemTagIds)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (localTagsDict.ContainsKey(deletedTagId))
                {
                    var tagToDelete = await context.ItemTags.FirstOrDefaultAsync(t => t.Id == deletedTagId, cancellationToken);
                    if (tagToDelete != null)
                    {
                        context.ItemTags.Remove(tagToDelete);
                        deletedCount++;
                        Console.WriteLine($"Deleted tag {deletedTagId} from local database");
                    }
                }
            }

            // A tag already known locally gets the server's RowVersion, UserId and Name and is set
            // to Synced, whatever its status was. An unknown tag is added through ToEntity.
            foreach (var serverTag in syncResponse.ItemTags)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (localTagsDict.ContainsKey(serverTag.Id))
                {
                    var localTag = await context.ItemTags.FirstOrDefaultAsync(t => t.Id == serverTag.Id, cancellationToken);

                    if (localTag != null)
                    {
                        localTag.RowVersion = serverTag.RowVersion;
                        localTag.SyncStatus = SyncStatus.Synced;
                        localTag.UserId = serverTag.UserId;
                        localTag.Name = serverTag.Name;
                        updatedCount++;
                    }
                }
                else
                {
                    var newTag = ToEntity(serverTag);
                    await context.ItemTags.AddAsync(newTag, cancellationToken);
                    addedCount++;
                }
            }

            Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");
            // This single save commits every deletion, update and addition. If cancellation or an
            // exception happens earlier in the loop, the context is disposed unsaved and nothing
            // from this download is kept. The log line above runs before the save.
            await context.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Uploading ItemTag changes to server...");

        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Any status other than Synced counts as pending; the switch below acts only on New,
            // Updated and Deleted.
            var pendingChanges = await context.ItemTags
                .Where(t => t.SyncStatus != SyncStatus.Synced)
                .ToListAsync(cancellationToken);

            var createdCount = 0;
            var updatedCount = 0;
            var deletedCount = 0;

            foreach (var itemTag in pendingChanges)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A failure on one tag is logged and the loop goes on. That tag keeps its status,
                // because the helpers change it only after the HTTP call returns, so the next
                // upload tries it again.
                try
                {
                    switch (itemTag.SyncStatus)
                    {
                        case SyncStatus.New:
                            await UploadNewItemTagAsync(itemTag);
                            createdCount++;
                            break;

                        case SyncStatus.Updated:
                            await UploadUpdatedItemTagAsync(itemTag);
                            updatedCount++;
                            break;
                            
                        case SyncStatus.Deleted:
                            await UploadDeletedItemTagAsync(itemTag, context);
                            deletedCount++;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to sync item tag {itemTag.Id}: {ex.Message}");
                }
            }

            // Persists the Synced statuses and removals made by the helpers. If this throws, the
            // server already holds the changes but the local rows stay pending and are sent again.
            await context.SaveChangesAsync(cancellationToken);

            Console.WriteLine($"Upload complete: {createdCount} created, {updatedCount} updated, {deletedCount} deleted");
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Posts the local Id, RowVersion and Name, then marks the tracked entity Synced; the new
    /// status reaches the database only at the caller's SaveChangesAsync.
    /// </summary>
    private async Task UploadNewItemTagAsync(ItemTag itemTag)
    {
        var request = new BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.CreateTagRequest
        {
            Id = itemTag.Id,
            RowVersion = itemTag.RowVersion,
            Name = itemTag.Name
        };

        await _httpClient.PostAsync<object, BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.CreateTagRequest>(
            "V1/Features/Sync/ItemTag/Create",
            request);

        itemTag.SyncStatus = SyncStatus.Synced;
        Console.WriteLine($"Created item tag on server: {itemTag.Id}");
    }

    /// <summary>
    /// Only Name goes in the body; the tag is addressed by Id in the route, and UserId and
    /// RowVersion are not sent.
    /// </summary>
    private async Task UploadUpdatedItemTagAsync(ItemTag itemTag)
    {
        var request = new BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.UpdateTagRequest
        {
            Name = itemTag.Name
        };

        await _httpClient.PatchAsync<object, BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests.UpdateTagRequest>(
            $"V1/Features/Sync/ItemTag/Update/{itemTag.Id}",
            request);

        itemTag.SyncStatus = SyncStatus.Synced;
        Console.WriteLine($"Updated item tag on server: {itemTag.Id}");
    }

    /// <summary>
    /// The local row is removed only after the server delete returns, so a failed call leaves it
    /// marked Deleted for the next upload; the caller's save commits the removal.
    /// </summary>
    private async Task UploadDeletedItemTagAsync(ItemTag itemTag, AppDbContext context)
    {
        await _httpClient.DeleteAsync<object>(
            $"V1/Features/Sync/ItemTag/Delete/{itemTag.Id}");

        context.ItemTags.Remove(itemTag);
        Console.WriteLine($"Deleted item tag on server: {itemTag.Id}");
    }

    /// <summary>
    /// Marks the new entity Synced, so UploadChangesAsync does not pick it up as pending.
    /// </summary>
    internal static ItemTag ToEntity(BrameLin.Shared.Features.Sync.Contracts.ItemTag.Responses.SyncResponse.ItemTagDto dto)
    {
        return new ItemTag
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,
            UserId = dto.UserId,
            Name = dto.Name
        };
    }
}
