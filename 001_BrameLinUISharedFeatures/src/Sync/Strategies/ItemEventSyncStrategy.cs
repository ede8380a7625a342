/*
 * Copies the server's item events into the local database, with no upload. It sends the Id and
 * RowVersion of every local ItemEvent to the sync endpoint. It then removes the listed deletions
 * that exist locally and updates or inserts each returned event. All changes are tracked on one
 * context created for the call and are saved once at the end, so an exception or cancellation
 * before that point persists nothing.
 */
using Base.UI.Clients.InternalApiHttpClient;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts.ItemEvent.Requests;
using BrameLin.Shared.Features.Sync.Contracts.ItemEvent.Responses;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

/// <summary>
/// Sync strategy for ItemEvent entities (download only).
/// </summary>
public class ItemEventSyncStrategy : ISyncStrategy<ItemEvent>
{
    private readonly IInternalApiHttpClient _httpClient;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemEventSyncStrategy(
        IInternalApiHttpClient httpClient,
        IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading ItemEvent changes from server...");

        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all local item event IDs and their RowVersions
        var localItemEvents = await context.ItemEvents
            .ToListAsync(cancellationToken);

        // Every local event is reported, whatever its SyncStatus.
        var syncRequest = new SyncRequest
        {
            LocalItemEvents = localItemEvents.Select(e => new SyncRequest.LocalItemEventDto
            {
                Id = e.Id,
                RowVersion = e.RowVersion
            }).ToList()
        };

        // Call the sync endpoint
        var syncResponse = await _httpClient.PostAsync<SyncResponse, SyncRequest>(
            "V1/Features/Sync/ItemEvent/Sync",
            syncRequest,
            cancellationToken: cancellationToken
        ) ?? throw new InvalidOperationException("Failed to download item events from server");

        // A snapshot taken before any change and used only to choose the path for each Id;
        // ToDictionary throws on duplicate Ids. Example: local E1 and E2, with DeletedItemEventIds
        // [E2, E9] and ItemEvents [E1, E3], remove E2, skip E9, update E1 and insert E3.
        var localItemEventsDict = localItemEvents.ToDictionary(e => e.Id);
        int updatedCount = 0, addedCount = 0, deletedCount = 0;

        // 1. Delete item event entities
        foreach (var deletedEventId in syncResponse.DeletedItemEventIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Deletions for Ids the client never held are ignored and not counted.
            if (localItemEventsDict.ContainsKey(deletedEventId))
            {
                var entityToDelete = await context.ItemEvents
                    .FirstOrDefaultAsync(e => e.Id == deletedEventId, cancellationToken);

                if (entityToDelete != null)
                {
                    context.ItemEvents.Remove(entityToDelete);
                    deletedCount++;
                    Console.WriteLine($"Deleted item event {deletedEventId} from local database");
                }
            }
        }

        // 2. Insert or update item event entities
        foreach (var serverItemEvent in syncResponse.ItemEvents)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An event whose Id is in the snapshot but is no longer found by the query is neither
            // updated nor inserted.
            if (localItemEventsDict.ContainsKey(serverItemEvent.Id))
            {
                // UPDATE - entity exists locally
                var localEntity = await context.ItemEvents
                    .FirstOrDefaultAsync(e => e.Id == serverItemEvent.Id, cancellationToken);

                if (localEntity != null)
                {
                    // Update properties from server
                    localEntity.RowVersion = serverItemEvent.RowVersion;
                    // SyncStatus is set to Synced and the server's RowVersion replaces the local
                    // one, so the next request reports the server's version.
                    localEntity.SyncStatus = SyncStatus.Synced;
                    localEntity.ItemId = serverItemEvent.ItemId;
                    localEntity.Created = serverItemEvent.Created;
                    localEntity.EventType = serverItemEvent.EventType;
                    localEntity.Title = serverItemEvent.Title;
                    localEntity.Details = serverItemEvent.Details;

                    updatedCount++;
                }
            }
            else
            {
                // INSERT - new entity from server
                var newEntity = MapToEntity(serverItemEvent);
                await context.ItemEvents.AddAsync(newEntity, cancellationToken);
                addedCount++;
            }
        }

        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        // The single point where the removals, updates and inserts above are written.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Returns an already completed task without contacting the server.
    /// </summary>
    public Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        // ItemEvents are read-only and centrally managed by the server.
        // Clients cannot create, update, or delete event records.
        Console.WriteLine("ItemEvent upload skipped - events are read-only for clients");
        return Task.CompletedTask;
    }

    // Mapping methods
    internal static ItemEvent MapToEntity(SyncResponse.ItemEventDto dto)
    {
        // Used only for inserts; the new row starts as Synced with the server's RowVersion.
        return new ItemEvent
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,

            ItemId = dto.ItemId,
            Created = dto.Created,
            EventType = dto.EventType,
            Title = dto.Title,
            Details = dto.Details
        };
    }
}
