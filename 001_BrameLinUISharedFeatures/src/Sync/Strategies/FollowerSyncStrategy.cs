/*
 * Copies the server's follower relationships into the local database. It sends the Id and
 * RowVersion of every local Follower to the sync endpoint. It then applies the returned deletions,
 * updates and inserts, and upserts any User records in the response. Every change goes through one
 * context created for the call and is written by a single SaveChangesAsync at the end, so an
 * exception or cancellation before that point persists nothing. Upload does nothing, and the
 * static mapping methods build entities already marked Synced for the insert paths.
 */
using Base.UI.Clients.InternalApiHttpClient;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts.Follower.Requests;
using BrameLin.Shared.Features.Sync.Contracts.Follower.Responses;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

/// <summary>
/// Sync strategy for Follower entities (download only).
/// Also syncs related User entities automatically.
/// </summary>
public class FollowerSyncStrategy : ISyncStrategy<Follower>
{
    private readonly IInternalApiHttpClient _httpClient;
    /// <summary>
    /// A factory rather than a shared context, so each download gets its own context, which is
    /// disposed when the call ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public FollowerSyncStrategy(
        IInternalApiHttpClient httpClient,
        IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading Follower changes from server...");

        await using var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all local follower IDs and their RowVersions
        var localFollowers = await context.Followers
            .ToListAsync(cancellationToken);

        // All local rows are reported, whatever their SyncStatus, but only by Id and RowVersion.
        var syncRequest = new SyncRequest
        {
            LocalFollowers = localFollowers.Select(f => new SyncRequest.LocalFollowerDto
            {
                Id = f.Id,
                RowVersion = f.RowVersion
            }).ToList()
        };

        // Call the sync endpoint
        var syncResponse = await _httpClient.PostAsync<SyncResponse, SyncRequest>(
            "V1/Features/Sync/Follower/Sync",
            syncRequest,
            cancellationToken: cancellationToken
        ) ?? throw new InvalidOperationException("Failed to download followers from server");

        // A snapshot taken before any change and used only to choose between update and insert and
        // to decide whether a deletion applies; ToDictionary throws if two local rows share an Id.
        // Example: local A and B, with DeletedFollowerIds [B, C] and Followers [A, D], remove B,
        // ignore C, update A and add D, logging 1 added, 1 updated, 1 deleted.
        var localFollowersDict = localFollowers.ToDictionary(f => f.Id);
        int updatedCount = 0, addedCount = 0, deletedCount = 0;

        // 1. Delete follower entities
        foreach (var deletedFollowerId in syncResponse.DeletedFollowerIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Ids that are not in the local snapshot are skipped, so deletions of rows this client
            // never held are not applied or counted.
            if (localFollowersDict.ContainsKey(deletedFollowerId))
            {
                var entityToDelete = await context.Followers
                    .FirstOrDefaultAsync(f => f.Id == deletedFollowerId, cancellationToken);

                // If the row is no longer found, nothing is removed or counted.
                if (entityToDelete != null)
                {
                    context.Followers.Remove(entityToDelete);
                    deletedCount++;
                    Console.WriteLine($"Deleted follower {deletedFollowerId} from local database");
                }
            }
        }

        // 2. Insert or update follower entities
        foreach (var serverFollower in syncResponse.Followers)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (localFollowersDict.ContainsKey(serverFollower.Id))
            {
                // UPDATE - entity exists locally
                var localEntity = await context.Followers
                    .FirstOrDefaultAsync(f => f.Id == serverFollower.Id, cancellationToken);

                // Changes are only tracked here and are written by the final SaveChangesAsync.
                if (localEntity != null)
                {
                    // Update properties from server
                    localEntity.RowVersion = serverFollower.RowVersion;
                    // The server's RowVersion is stored so that the next request reports it.
                    // SyncStatus is set to Synced whatever its local value was.
                    localEntity.SyncStatus = SyncStatus.Synced;
                    localEntity.BeingFollowedUserId = serverFollower.BeingFollowedUserId;
                    localEntity.FollowerUserId = serverFollower.FollowerUserId;
                    localEntity.IsApproved = serverFollower.IsApproved;

                    updatedCount++;
                }
            }
            else
            {
                // INSERT - new entity from server
                var newEntity = MapToEntity(serverFollower);
                // AddAsync only starts tracking the new entity; it is inserted at save time.
                await context.Followers.AddAsync(newEntity, cancellationToken);
                addedCount++;
            }
        }

        // These counts cover followers only; users processed below are not counted.
        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        // 3. Sync related User entities (or create if missing)
        if (syncResponse.Users != null && syncResponse.Users.Any())
        {
            // A null or empty Users list skips this whole block, and no user is touched.
            Console.WriteLine($"Processing {syncResponse.Users.Count} related users...");

            foreach (var userDto in syncResponse.Users)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Unlike followers, users are not checked against a snapshot; each user in the
                // response is looked up directly and is then either updated or inserted.
                var localUser = await context.Users
                    .FirstOrDefaultAsync(u => u.Id == userDto.Id, cancellationToken);

                if (localUser != null)
                {
                    // UPDATE - User exists locally
                    localUser.RowVersion = userDto.RowVersion;
                    localUser.SyncStatus = SyncStatus.Synced;
                    localUser.UserName = userDto.UserName;
                    localUser.Email = userDto.Email;
                    localUser.FirstName = userDto.FirstName;
                    localUser.LastName = userDto.LastName;
                    // Every field, Created included, is overwritten with the server's value.
                    localUser.Created = userDto.Created;
                    localUser.LastActive = userDto.LastActive;
                    localUser.Archived = userDto.Archived;
                    localUser.ArchivedSince = userDto.ArchivedSince;
                    localUser.Birthday = userDto.Birthday;
                    localUser.Address = userDto.Address;
                    localUser.PhoneNumber = userDto.PhoneNumber;
                    localUser.AllowPublicLink = userDto.AllowPublicLink;
                    localUser.ApproveFollowers = userDto.ApproveFollowers;
                    localUser.HideFromSearch = userDto.HideFromSearch;
                    localUser.HideItemUpdates = userDto.HideItemUpdates;
                    localUser.HidePurchasedItems = userDto.HidePurchasedItems;
                    localUser.HideAge = userDto.HideAge;
                    localUser.ReceiveEmailNotifications = userDto.ReceiveEmailNotifications;
                    localUser.AgreeToMarketingCommunications = userDto.AgreeToMarketingCommunications;
                    localUser.AgreeToTermsOfUseAndPrivacyPolicy = userDto.AgreeToTermsOfUseAndPrivacyPolicy;
                    localUser.ProfilePictureUrl = userDto.ProfilePictureUrl;
                }
                else
                {
                    // INSERT - New User from server
                    var newUser = MapToUserEntity(userDto);
                    await context.Users.AddAsync(newUser, cancellationToken);
                }
            }

            Console.WriteLine("Related users processed");
        }

        // The one save for all follower and user changes made above.
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Returns an already completed task without sending anything, so callers can treat both
    /// directions alike.
    /// </summary>
    public Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        // Followers are centrally managed by the server.
        // Use the dedicated Follower endpoints to request/cancel follower relationships.
        Console.WriteLine("Follower upload skipped - followers are managed through dedicated endpoints");
        return Task.CompletedTask;
    }

    // Mapping methods
    internal static Follower MapToEntity(SyncResponse.FollowerDto dto)
    {
        // Used only for inserts; the entity starts as Synced with the server's RowVersion.
        return new Follower
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,

            BeingFollowedUserId = dto.BeingFollowedUserId,
            FollowerUserId = dto.FollowerUserId,
            IsApproved = dto.IsApproved
        };
    }

    internal static User MapToUserEntity(SyncResponse.UserDto dto)
    {
        // Copies the same fields that the update branch in DownloadChangesAsync assigns, so
        // inserted and updated users end up alike.
        return new User
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,

            UserName = dto.UserName,
            Email = dto.Email,
            FirstName = dto.FirstName,
            LastName = dto.LastName,
            Created = dto.Created,
            LastActive = dto.LastActive,
            Archived = dto.Archived,
            ArchivedSince = dto.ArchivedSince,
            Birthday = dto.Birthday,
            Address = dto.Address,
            PhoneNumber = dto.PhoneNumber,
            AllowPublicLink = dto.AllowPublicLink,
            ApproveFollowers = dto.ApproveFollowers,
            HideFromSearch = dto.HideFromSearch,
            HideItemUpdates = dto.HideItemUpdates,
            HidePurchasedItems = dto.HidePurchasedItems,
            HideAge = dto.HideAge,
            ReceiveEmailNotifications = dto.ReceiveEmailNotifications,
            AgreeToMarketingCommunications = dto.AgreeToMarketingCommunications,
            AgreeToTermsOfUseAndPrivacyPolicy = dto.AgreeToTermsOfUseAndPrivacyPolicy,
            ProfilePictureUrl = dto.ProfilePictureUrl
        };
    }


}
