using Base.UI.Clients.InternalApiHttpClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Requests;
using BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Responses;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

/// <summary>
/// Sync strategy for ItemTagJunction entity with bidirectional sync support.
/// </summary>
/// <remarks>
/// <para>
/// ItemTagJunction represents the many-to-many relationship between Items and Tags.
/// It is a junction/link entity that references foreign keys to both Item and Tag entities.
/// </para>
/// </remarks>
public class ItemTagJunctionSyncStrategy : ISyncStrategy<ItemTagJunction>
{
    private readonly IInternalApiHttpClient _httpClient;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemTagJunctionSyncStrategy(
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
        Console.WriteLine("Downloading ItemTagJunction changes from server...");

        // Each call gets a fresh context, and nothing is written until the save at the end. An
        // earlier throw or cancellation therefore leaves the local store unchanged.
        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all local ItemTagJunctions
        var localJunctions = await context.ItemTagJunctions.ToListAsync(cancellationToken);

        // Call download endpoint
        var request = new SyncRequest
        {
            LocalItemTagJunctions = localJunctions.Select(j => new SyncRequest.LocalItemTagJunctionDto
            {
                Id = j.Id,
                RowVersion = j.RowVersion,
            }).ToList()
        };

        // Sends the Id and RowVersion of every local junction. A null reply throws before any
        // local change is staged.
        var syncResponse = await _httpClient.PostAsync<SyncResponse, SyncRequest>(
            "V1/Features/Sync/ItemTagJunction/Sync",
            request,
            cancellationToken: cancellationToken)
            ?? throw new InvalidOperationException("Failed to download item tag junctions from server");

        // Build lookup dictionary for local junctions
        var localJunctionsDict = localJunctions.ToDictionary(j => j.Id);

        // Track changes
        var updatedCount = 0;
        var addedCount = 0;
        var deletedCount = 0;

        // Process deletions first
        foreach (var deletedJunctionId in syncResponse.DeletedItemTagJunctionIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Server deletions for junctions never held locally are ignored.
            if (localJunctionsDict.ContainsKey(deletedJunctionId))
            {
                // Delete from local database
                var junctionToDelete = await context.ItemTagJunctions
                    .FirstOrDefaultAsync(j => j.Id == deletedJunctionId, cancellationToken);

                // Null when the row disappeared after the snapshot; it is skipped and not counted.
                if (junctionToDelete != null)
                {
                    context.ItemTagJunctions.Remove(junctionToDelete);
                    deletedCount++;
                    Console.WriteLine($"Deleted junction {deletedJunctionId} from local database");
                }
            }
        }

        // Process server changes (INSERT or UPDATE)
        foreach (var serverJunction in syncResponse.ItemTagJunctions)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (localJunctionsDict.ContainsKey(serverJunction.Id))
            {
                // Junction exists locally
                var localJunction = await context.ItemTagJunctions
                    .FirstOrDefaultAsync(j => j.Id == serverJunction.Id, cancellationToken);

                if (localJunction != null)
                {
                    // Update with server values
                    localJunction.RowVersion = serverJunction.RowVersion;
                    // This replaces any pending local status, and the server may repoint the link
                    // to a different item or tag.
                    localJunction.SyncStatus = SyncStatus.Synced;
                    localJunction.ItemId = serverJunction.ItemId;
                    localJunction.TagId = serverJunction.TagId;

                    updatedCount++;
                }
            }
            else
            {
                // New junction from server - insert into local database
                var newJunction = ToItemTagJunction(serverJunction);

                await context.ItemTagJunctions.AddAsync(newJunction, cancellationToken);
                addedCount++;
            }
        }

        // The counts describe staged changes and are logged before the save, so they show even if
        // the save fails.
        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Upload local changes to server.
    /// </summary>
    /// <remarks>
    /// Note: only New and Deleted junctions are uploaded; Updated junctions are skipped.
    /// </remarks>
    public async Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Uploading ItemTagJunction changes to server...");

        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all unsynced junctions
        var unsyncedJunctions = await context.ItemTagJunctions
            .Where(j => j.SyncStatus != SyncStatus.Synced)
            .ToListAsync(cancellationToken);

        var createdCount = 0;
        var updatedCount = 0;
        var deletedCount = 0;

        foreach (var junction in unsyncedJunctions)
        {
            // Checked outside the try, so cancellation ends the loop and skips the save. Junctions
            // already sent then keep their unsynced status locally.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Junctions with Updated or any other status match no case. They keep their status
                // and are selected again on every run.
                switch (junction.SyncStatus)
                {
                    case SyncStatus.New:
                        await UploadNewJunctionAsync(junction);
                        createdCount++;
                        break;

                    case SyncStatus.Deleted:
                        // Passing the context lets the removal be written by the same save as the
                        // status changes.
                        await UploadDeletedJunctionAsync(junction, context);
                        deletedCount++;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The status changes only after a successful call, so a failed junction stays
                // unsynced and is retried on a later run.
                Console.WriteLine($"Failed to sync item tag junction {junction.Id}: {ex.Message}");
            }
        }

        await context.SaveChangesAsync(cancellationToken);

        // updatedCount is never incremented in this method, so this log always reports 0 updated.
        Console.WriteLine($"Upload complete: {createdCount} created, {updatedCount} updated, {deletedCount} deleted");
    }

    /// <summary>
    /// Upload a new junction to the server.
    /// </summary>
    private async Task UploadNewJunctionAsync(ItemTagJunction junction)
    {
        // The local Id is sent so the server and the device refer to the junction by the same Id.
        var request = new CreateItemTagJunctionRequest
        {
            Id = junction.Id,
            RowVersion = junction.RowVersion,
            ItemId = junction.ItemId,
            TagId = junction.TagId
        };

        // Call server create endpoint
        await _httpClient.PostAsync<object, CreateItemTagJunctionRequest>(
            "V1/Features/Sync/ItemTagJunction/Create", request);

        // Mark as synced
        junction.SyncStatus = SyncStatus.Synced;

        Console.WriteLine($"Created item tag junction on server: {junction.Id}");
    }

    /// <summary>
    /// Upload a deleted junction to the server.
    /// </summary>
    /// <remarks>
    /// After successful deletion on the server, the junction is permanently removed from the local database.
    /// </remarks>
    private async Task UploadDeletedJunctionAsync(ItemTagJunction junction, AppDbContext context)
    {
        // Call DELETE endpoint
        await _httpClient.DeleteAsync<object>($"V1/Features/Sync/ItemTagJunction/Delete/{junction.Id}");

        // Permanently delete from local database
        context.ItemTagJunctions.Remove(junction);

        // The local row is removed only after the delete call returns; a failed call leaves it
        // marked Deleted.
        Console.WriteLine($"Deleted item tag junction on server: {junction.Id}");
    }

    /// <summary>
    /// Create a synced local junction from a server junction.
    /// </summary>
    internal static ItemTagJunction ToItemTagJunction(SyncResponse.ItemTagJunctionDto dto)
    {
        // The junction is marked Synced so the next upload does not send it back to the server.
        return new ItemTagJunction
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,
            ItemId = dto.ItemId,
            TagId = dto.TagId
        };
    }
}
