/*
 * Keeps local User rows and the server's user data in step through the internal API, using a fresh
 * AppDbContext from the factory for each call. DownloadChangesAsync sends every local Id and
 * RowVersion, applies the server's deletions, copies all profile fields onto known users, adds
 * unknown ones and saves once. UploadChangesAsync acts only on rows whose SyncStatus is Updated:
 * it checks the required fields, sends a PATCH through UploadUpdatedUserAsync and marks the row
 * Synced. Unlike the tag strategy, an upload failure is rethrown, which stops the loop and skips
 * the save.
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

public class UserSyncStrategy : ISyncStrategy<User>
{
    private readonly IInternalApiHttpClient _httpClient;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public UserSyncStrategy(IInternalApiHttpClient httpClient, IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading User changes from server...");

        // The context is disposed in the finally block even when the server call or the save
        // throws.
        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Get current local users
            var localUsers = await context.Users.ToListAsync(cancellationToken);
            // Only the Id and RowVersion of each local user are sent; the response lists users to
            // upsert and ids to delete.
            var request = new BrameLin.Shared.Features.Sync.Contracts.User.Requests.SyncRequest
            {
                LocalUsers = localUsers.Select(u => new BrameLin.Shared.Features.Sync.Contracts.User.Requests.SyncRequest.LocalUserDto
                {
                    Id = u.Id,
                    RowVersion = u.RowVersion
                }).ToList()
            };

            // A null response throws before any local change is made.
            var syncResponse = await _httpClient.PostAsync<BrameLin.Shared.Features.Sync.Contracts.User.Responses.SyncResponse, BrameLin.Shared.Features.Sync.Contracts.User.Requests.SyncRequest>(
                "V1/Features/Sync/User/Sync",
                request,
                cancellationToken: cancellationToken)
                ?? throw new InvalidOperationException("Failed to download users from server");

            // Lookup by Id for the loops below; ToDictionary throws if two local users share an
            // Id.
            var localUsersDict = localUsers.ToDictionary(u => u.Id);
            var updatedCount = 0;
            var addedCount = 0;
            var deletedCount = 0;

            // Server-deleted ids are removed only when present locally; other ids are ignored.
            foreach (var deletedUserId in syncResponse.DeletedUserIds)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (localUsersDict.ContainsKey(deletedUserId))
                {
                    var userToDelete = await context.Users.FirstOrDefaultAsync(u => u.Id == deletedUserId, cancellationToken);
                    if (userToDelete != null)
                    {
                        context.Users.Remove(userToDelete);
                        deletedCount++;
                        Console.WriteLine($"Deleted user {deletedUserId} from local database");
                    }
                }
            }

            // For a user already stored locally, every field below is taken from the server and
            // SyncStatus becomes Synced. A pending local profile edit on that user is therefore
            // replaced rather than uploaded. Users not yet stored are added as new Synced
            // entities.
            foreach (var serverUser in syncResponse.Users)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (localUsersDict.ContainsKey(serverUser.Id))
                {
                    var localUser = await context.Users.FirstOrDefaultAsync(u => u.Id == serverUser.Id, cancellationToken);

                    if (localUser != null)
                    {
                        localUser.RowVersion = serverUser.RowVersion;
                        localUser.SyncStatus = SyncStatus.Synced;
                        localUser.UserName = serverUser.UserName;
                        localUser.Email = serverUser.Email;
                        localUser.FirstName = serverUser.FirstName;
                        localUser.LastName = serverUser.LastName;
                        localUser.Created = serverUser.Created;
                        localUser.LastActive = serverUser.LastActive;
                        localUser.Archived = serverUser.Archived;
                        localUser.ArchivedSince = serverUser.ArchivedSince;
                        localUser.Birthday = serverUser.Birthday;
                        localUser.Address = serverUser.Address;
                        localUser.PhoneNumber = serverUser.PhoneNumber;
                        localUser.AllowPublicLink = serverUser.AllowPublicLink;
                        localUser.ApproveFollowers = serverUser.ApproveFollowers;
                        localUser.HideFromSearch = serverUser.HideFromSearch;
                        localUser.HideItemUpdates = serverUser.HideItemUpdates;
                        localUser.HidePurchasedItems = serverUser.HidePurchasedItems;
                        localUser.HideAge = serverUser.HideAge;
                        localUser.ReceiveEmailNotifications = serverUser.ReceiveEmailNotifications;
                        localUser.AgreeToMarketingCommunications = serverUser.AgreeToMarketingCommunications;
                        localUser.AgreeToTermsOfUseAndPrivacyPolicy = serverUser.AgreeToTermsOfUseAndPrivacyPolicy;
                        localUser.ProfilePictureUrl = serverUser.ProfilePictureUrl;
                        localUser.AdditionalInformation = serverUser.AdditionalInformation;
                        localUser.StockingFillers = serverUser.StockingFillers;
                        updatedCount++;
                    }
                }
                else
                {
                    var newUser = ToEntity(serverUser);
                    await context.Users.AddAsync(newUser, cancellationToken);
                    addedCount++;
                }
            }

            Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");
            // One save commits the whole download. A cancellation or exception earlier discards
            // everything, and the log line above may report counts that were never stored.
            await context.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    public async Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Uploading User profile changes to server...");

        var context = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        try
        {
            // Selects every row not marked Synced, but the switch handles only Updated. Rows with
            // any other pending status are loaded on every upload and left unchanged.
            var pendingChanges = await context.Users
                .Where(u => u.SyncStatus != SyncStatus.Synced)
                .ToListAsync(cancellationToken);

            var createdCount = 0;
            var updatedCount = 0;
            var deletedCount = 0;

            foreach (var user in pendingChanges)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Any failure is logged and rethrown, which ends the loop. SaveChangesAsync is
                // then skipped and the context disposed, so Synced flags already set on users
                // uploaded earlier in this run are lost and those users are sent again next time.
                try
                {
                    switch (user.SyncStatus)
                    {
                        // The checks ensure the .Value reads in UploadUpdatedUserAsync succeed. A
                        // null UserName, Email or checked flag raises ArgumentNullException named
                        // after the property before any request is sent.
                        case SyncStatus.Updated:
                            // Validate required fields for update
                            ArgumentNullException.ThrowIfNull(user.UserName, nameof(user.UserName));
                            ArgumentNullException.ThrowIfNull(user.Email, nameof(user.Email));
                            ArgumentNullException.ThrowIfNull(user.AllowPublicLink, nameof(user.AllowPublicLink));
                            ArgumentNullException.ThrowIfNull(user.ApproveFollowers, nameof(user.ApproveFollowers));
                            ArgumentNullException.ThrowIfNull(user.HideFromSearch, nameof(user.HideFromSearch));
                            ArgumentNullException.ThrowIfNull(user.HideItemUpdates, nameof(user.HideItemUpdates));
                            ArgumentNullException.ThrowIfNull(user.HidePurchasedItems, nameof(user.HidePurchasedItems));
                            ArgumentNullException.ThrowIfNull(user.HideAge, nameof(user.HideAge));
                            ArgumentNullException.ThrowIfNull(user.ReceiveEmailNotifications, nameof(user.ReceiveEmailNotifications));
                            ArgumentNullException.ThrowIfNull(user.AgreeToMarketingCommunications, nameof(user.AgreeToMarketingCommunications));
                            await UploadUpdatedUserAsync(user);
                            updatedCount++;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to upload user profile: {ex.Message}");
                    throw;
                }
            }

            // Persists the Synced status that each successful PATCH set on its tracked user.
            await context.SaveChangesAsync(cancellationToken);

            Console.WriteLine($"Upload complete: {createdCount} created, {updatedCount} updated, {deletedCount} deleted");
        }
        finally
        {
            await context.DisposeAsync();
        }
    }

    /// <summary>
    /// Builds the PATCH body from the local profile and addresses the user by Id in the route;
    /// Created, LastActive, ArchivedSince and AgreeToTermsOfUseAndPrivacyPolicy are not sent. It
    /// depends on the caller's null checks, since .Value on a null flag throws
    /// InvalidOperationException. The change to Synced reaches the database only when the caller
    /// saves.
    /// </summary>
    private async Task UploadUpdatedUserAsync(User user)
    {
        var request = new BrameLin.Shared.Features.Sync.Contracts.User.Requests.UpdateRequest
        {
            UserName = user.UserName,
            Email = user.Email,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Birthday = user.Birthday,
            Address = user.Address,
            PhoneNumber = user.PhoneNumber,
            AllowPublicLink = user.AllowPublicLink!.Value,
            ApproveFollowers = user.ApproveFollowers!.Value,
            HideFromSearch = user.HideFromSearch!.Value,
            HideItemUpdates = user.HideItemUpdates!.Value,
            HidePurchasedItems = user.HidePurchasedItems!.Value,
            HideAge = user.HideAge!.Value,
            ReceiveEmailNotifications = user.ReceiveEmailNotifications!.Value,
            AgreeToMarketingCommunications = user.AgreeToMarketingCommunications!.Value,
            Archived = user.Archived,
            ProfilePictureUrl = user.ProfilePictureUrl,
            AdditionalInformation = user.AdditionalInformation,
            StockingFillers = user.StockingFillers
        };

        // The PATCH is not given the cancellation token, so cancellation is checked only between
        // users.
        await _httpClient.PatchAsync<object, BrameLin.Shared.Features.Sync.Contracts.User.Requests.UpdateRequest>(
            $"V1/Features/Sync/User/Update/{user.Id}",
            request);

        user.SyncStatus = SyncStatus.Synced;
        Console.WriteLine($"Updated user profile on server: {user.Id}");
    }

    /// <summary>
    /// Builds an entity from a server DTO with SyncStatus Synced, so the next upload does not treat
    /// it as pending; DownloadChangesAsync uses it for users not yet stored locally.
    /// </summary>
    internal static User ToEntity(BrameLin.Shared.Features.Sync.Contracts.User.Responses.SyncResponse.UserDto dto)
    {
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
            ProfilePictureUrl = dto.ProfilePictureUrl,
            AdditionalInformation = dto.AdditionalInformation,
            StockingFillers = dto.StockingFillers
        };
    }
}
