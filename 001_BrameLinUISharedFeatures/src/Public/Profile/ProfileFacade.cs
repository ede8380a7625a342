/*
 * Serves a user's public profile page offline-first. When the device is online, it fetches the
 * profile from the internal API and merges the result into the local EF Core database; the page it
 * returns is then built from the local database either way. GetPage resolves the signed-in user id
 * once and passes it to both the pull and the local read, so follow and approval state are worked
 * out for that viewer. Follow and unfollow need a connection: they post to the server and then run
 * a full sync. Each database step opens its own short-lived context from the factory.
 */
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Base.Shared.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Components;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features.Sync;
using System.Net.Http.Json;
using BrameLin.UI.Shared.Features.Auth._Shared;
using System.Net.Http;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Public.Profile;

public class ProfileFacade : InternalApiBaseService
{
    private readonly IConnectivityService _connectivityService;
    private readonly AuthFacade _authFacade;
    private readonly SyncCoordinator _syncCoordinator;
    /// <summary>
    /// Contexts are created per operation and disposed at its end, so the pull and the read never
    /// share tracked entities.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    /// <summary>
    /// Relative route prefix joined with action names, giving for example
    /// "V1/Features/Public/Profile/Page?UserName=..." for the page fetch.
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Public/Profile";

    public ProfileFacade(
        IInternalApiHttpClient internalApiHttpService,
        IConnectivityService connectivityService,
        AuthFacade authFacade,
        SyncCoordinator syncCoordinator,
        IDbContextFactory<AppDbContext> dbContextFactory)
        : base(internalApiHttpService)
    {
        _connectivityService = connectivityService;
        _authFacade = authFacade;
        _syncCoordinator = syncCoordinator;
        _dbContextFactory = dbContextFactory;
    }

    public async Task<BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse> GetPage(string userName)
    {
        // A null, empty or whitespace name throws here, before any network or database work,
        // instead of falling back to local data.
        ArgumentException.ThrowIfNullOrWhiteSpace(userName);

        // The id is nullable; a null id skips all follower bookkeeping in both the pull and the
        // local read.
        var userId = await _authFacade.GetSignedInUserId();

        // Offline, the page comes only from what earlier pulls stored; a user never pulled makes
        // the local read throw.
        if (_connectivityService.IsOnline)
        {
            await PullFromServerAndUpsertLocalAsync(userName, userId);
        }

        // The pull swallows its own exceptions, so a failed fetch still ends here and returns the
        // last stored copy.
        return await GetPageFromLocalDbAsync(userName, userId);
    }

    public async Task FollowUser(string userName)
    {
        // Checked before the request, so an offline call fails at once with a message the caller
        // can show rather than being queued.
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        // The name is URL-escaped; this endpoint's query key is userName, while the page fetch
        // uses UserName.
        await _internalApiHttpService.PostAsync<object>($"{BaseUrlPrefix}/FollowUser?userName={Uri.EscapeDataString(userName)}");
        // The sync brings the server's new follow state into the local database; an online GetPage
        // would also reconcile it through the pull.
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task UnfollowUser(string userName)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        await _internalApiHttpService.PostAsync<object>($"{BaseUrlPrefix}/UnfollowUser?userName={Uri.EscapeDataString(userName)}");
        await _syncCoordinator.SyncAllAsync();
    }

    private async Task PullFromServerAndUpsertLocalAsync(string userName, Guid? userId)
    {
        // Everything here, including the save, sits inside a try whose catch drops every
        // exception. SaveChangesAsync is the only save, so a failure at any earlier step commits
        // nothing and leaves the local store as it was.
        try
        {
            var response = await _internalApiHttpService.GetAsync<BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse>($"{BaseUrlPrefix}/Page?UserName={Uri.EscapeDataString(userName)}");
            // A null body becomes an exception, which the catch below swallows, so it behaves like
            // a network failure.
            if (response == null) throw new InvalidOperationException("Failed to retrieve public profile data.");

            await using var context = await _dbContextFactory.CreateDbContextAsync();

            // Matched by user name and not by id, and without a SyncStatus filter. A row created
            // here takes the server's UserId, so its local and server ids agree; a row marked
            // Deleted is updated in place but stays hidden from the local read.
            var targetUser = await context.Users.FirstOrDefaultAsync(u => u.UserName == userName);
            if (targetUser == null)
            {
                targetUser = new BrameLin.UI.Shared.Persistence.Entities.User
                {
                    Id = response.UserId,
                    UserName = userName,
                    FirstName = response.FirstName,
                    LastName = response.LastName,
                    ProfilePictureUrl = response.ProfilePictureUrl,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };
                // Rows built from server data are marked Synced, as is every other row this method
                // inserts.
                context.Users.Add(targetUser);
            }
            else
            {
                targetUser.FirstName = response.FirstName;
                targetUser.LastName = response.LastName;
                targetUser.ProfilePictureUrl = response.ProfilePictureUrl;
            }
            // Set for both new and existing rows; the local read uses it to decide whether
            // approval is needed.
            targetUser.ApproveFollowers = response.ApproveFollowers;

            // When AboutMe is absent, the stored details are kept rather than cleared; the local
            // read alone decides whether to show them, based on approval.
            if (response.AboutMe != null)
            {
                targetUser.Birthday = response.AboutMe.Birthday;
                targetUser.Address = response.AboutMe.Address;
                targetUser.PhoneNumber = response.AboutMe.PhoneNumber;
                targetUser.AdditionalInformation = response.AboutMe.AdditionalInformation;
                targetUser.StockingFillers = response.AboutMe.StockingFillers;
            }

            // Items are upserted by id with one query each. Stored items missing from the response
            // are left in place.
            if (response.Items?.Any() is true)
            {
                foreach (var item in response.Items)
                {
                    // Looked up by id alone, so an existing item keeps its stored UserId and only
                    // its editable fields change.
                    var existingItem = await context.Items.FirstOrDefaultAsync(i => i.Id == item.Id);
                    if (existingItem == null)
                    {
                        context.Items.Add(new BrameLin.UI.Shared.Persistence.Entities.Item
                        { 
                            Id = item.Id, 
                            UserId = targetUser.Id, 
                            Name = item.Name,
                            Details = item.Details,
                            IsPrivate = item.IsPrivate,
                            AllowMultiplePurchases = item.AllowMultiplePurchases,
                            SyncStatus = SyncStatus.Synced,
                            RowVersion = []
                        });
                    }
                    else
                    {
                        existingItem.Name = item.Name;
                        existingItem.Details = item.Details;
                        existingItem.IsPrivate = item.IsPrivate;
                        existingItem.AllowMultiplePurchases = item.AllowMultiplePurchases;
                    }
                }
            }

            if (response.Tags?.Any() is true)
            {
                // Populate local tag references
                foreach (var tag in response.Tags)
                {
                    // Tags are upserted by id; new ones are owned by the profile's user, and
                    // existing ones only get their name refreshed.
                    var existingTag = await context.ItemTags.FirstOrDefaultAsync(t => t.Id == tag.Id);
                    if (existingTag == null)
                    {
                        context.ItemTags.Add(new BrameLin.UI.Shared.Persistence.Entities.ItemTag
                        {
                            Id = tag.Id,
                            UserId = targetUser.Id,
                            Name = tag.Name,
                            SyncStatus = SyncStatus.Synced,
                            RowVersion = []
                        });
                    }
                    else
                    {
                        existingTag.Name = tag.Name;
                    }
                }
            }

            // Populate local ItemTagJunctions
            if (response.Items?.Any() is true)
            {
                // A second pass after items and tags are tracked. Junction links are only added
                // here, while purchases are reconciled for every item, including those with no
                // tags.
                foreach (var item in response.Items)
                {
                    if (item.Tags?.Any() is true)
                    {
                        var existingLinks = await context.ItemTagJunctions
                            .Where(itj => itj.ItemId == item.Id)
                            .ToListAsync();
                        // Only links already saved are compared. For example, stored tags {A, B}
                        // against response tags {B, C} add just C, and A remains.
                        var existingTagIds = existingLinks.Select(itj => itj.TagId).ToHashSet();

                        // Add missing links
                        foreach (var tagId in item.Tags.Where(t => !existingTagIds.Contains(t)))
                        {
                            // Each new link gets a fresh version-7 GUID made locally, so junction
                            // ids are not taken from the server.
                            context.ItemTagJunctions.Add(new ItemTagJunction
                            {
                                Id = Guid.CreateVersion7(),
                                ItemId = item.Id,
                                TagId = tagId,
                                SyncStatus = SyncStatus.Synced,
                                RowVersion = []
                            });
                        }
                    }

                    // Populate local ItemPurchases
                    await UpsertPurchasesAsync(context, item.Id, item.PurchasedByUserIds ?? []);
                }
            }

            // Populate local Follower
            if (userId != null && response.IsFollowing)
            {
                // Found regardless of SyncStatus; an existing row only has its approval flag
                // refreshed, so no duplicate row is added for the same pair.
                var follower = await context.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == userId.Value && f.BeingFollowedUserId == targetUser.Id);
                if (follower == null)
                {
                    context.Followers.Add(new Follower
                    {
                        Id = Guid.CreateVersion7(),
                        FollowerUserId = userId.Value,
                        BeingFollowedUserId = targetUser.Id,
                        IsApproved = response.IsApproved,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    });
                }
                else
                {
                    // When the server reports no follow, only a signed-in viewer's rows are
                    // removed; a null userId leaves follower rows untouched.
                    follower.IsApproved = response.IsApproved;
                }
            }
            else if (userId != null)
            {
                // The server no longer has this follow, for example after an unfollow elsewhere.
                context.Followers.RemoveRange(context.Followers.Where(f => f.FollowerUserId == userId.Value && f.BeingFollowedUserId == targetUser.Id));
            }

            // One save commits users, items, tags, links, purchases and followers together; a
            // failure here is swallowed as well.
            await context.SaveChangesAsync();
        }
        catch (Exception)
        {
            // Ignore network errors and proceed to read from local DB
        }
    }

    private async Task<BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse> GetPageFromLocalDbAsync(string userName, Guid? userId)
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        // Deleted users are filtered out; the exception for a missing user is not caught and
        // propagates out of GetPage.
        var targetUser = await context.Users
            .Where(u => u.SyncStatus != SyncStatus.Deleted)
            .FirstOrDefaultAsync(u => u.UserName == userName) 
            ?? throw new InvalidOperationException($"User '{userName}' not found in local database.");

        bool isFollowing = false;
        bool isApproved = false;

        // Viewing one's own profile skips the lookup, so isFollowing stays false for the owner.
        if (userId.HasValue && targetUser.Id != userId.Value)
        {
            var follower = await context.Followers
                .Where(f => f.SyncStatus != SyncStatus.Deleted)
                .FirstOrDefaultAsync(f => f.FollowerUserId == userId.Value && f.BeingFollowedUserId == targetUser.Id);
            
            isFollowing = follower != null;
            isApproved = follower?.IsApproved ?? false;
        }

        // If target does not approve followers, grant access automatically
        if (targetUser.ApproveFollowers != true)
        {
            // A null ApproveFollowers counts as not requiring approval, since only an explicit
            // true reaches the other branches.
            isApproved = true;
        }
        else if (userId.HasValue && targetUser.Id == userId.Value)
        {
            // The owner always sees their own private items and AboutMe.
            isApproved = true;
        }
        else if (userId.HasValue && !isApproved)
        {
            // Double check isApproved dynamically
            var approvedFollower = await context.Followers
                .Where(f => f.SyncStatus != SyncStatus.Deleted)
                .FirstOrDefaultAsync(f => f.FollowerUserId == userId.Value && f.BeingFollowedUserId == targetUser.Id && f.IsApproved);
                
            // Matches only when the first query's FirstOrDefault picked an unapproved row while an
            // approved, non-deleted row exists for the same pair.
            if (approvedFollower != null)
            {
                isApproved = true;
            }
        }

        // Items are loaded with their purchases, excluding Deleted rows; visibility filtering then
        // happens in memory.
        var itemsQuery = await context.Items
            .Include(x => x.ItemPurchases)
            .Where(i => i.UserId == targetUser.Id && i.SyncStatus != SyncStatus.Deleted)
            .ToListAsync();

        // A null IsPrivate counts as public. For an unapproved viewer, items with IsPrivate true,
        // false and null leave only the false and null ones.
        var visibleItems = itemsQuery.Where(item => isApproved || item.IsPrivate != true).ToList();
        var visibleItemIds = visibleItems.Select(i => i.Id).ToList();

        var itemTagJunctions = await context.ItemTagJunctions
            .Where(itj => visibleItemIds.Contains(itj.ItemId) && itj.SyncStatus != SyncStatus.Deleted)
            .ToListAsync();

        // Only tags linked to visible items are listed, sorted by name. A tag on two visible items
        // and one hidden private item gets ItemCount 2, and a tag used only on hidden items is
        // left out.
        var tagIds = itemTagJunctions.Select(itj => itj.TagId).Distinct().ToList();
        var tags = (await context.ItemTags
            .Where(t => tagIds.Contains(t.Id) && t.SyncStatus != SyncStatus.Deleted)
            .ToDictionaryAsync(t => t.Id)).Values
            .Select(tag => new BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse.Tag
            {
                Id = tag.Id,
                Name = tag.Name,
                ItemCount = itemTagJunctions.Count(itj => itj.TagId == tag.Id && visibleItemIds.Contains(itj.ItemId))
            })
            .OrderBy(t => t.Name)
            .ToList();

        // Purchases marked Deleted are dropped; each item's tag ids come from the same visible,
        // non-deleted links used for the counts.
        var items = visibleItems.Select(item => new BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse.Item
        {
            Id = item.Id,
            UserId = item.UserId,
            Name = item.Name,
            Details = item.Details,
            PurchasedByUserIds = item.ItemPurchases?.Where(x => x.SyncStatus != SyncStatus.Deleted).Select(x => x.UserId).ToList() ?? [],
            Tags = itemTagJunctions.Where(itj => itj.ItemId == item.Id).Select(itj => itj.TagId).ToList(),
            IsPrivate = item.IsPrivate,
            AllowMultiplePurchases = item.AllowMultiplePurchases
        }).ToList();

        // AboutMe is null unless the viewer is approved, and a null ApproveFollowers is reported
        // as false.
        return new BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse
        {
            UserId = targetUser.Id,
            FirstName = targetUser.FirstName,
            LastName = targetUser.LastName,
            ProfilePictureUrl = targetUser.ProfilePictureUrl,
            IsFollowing = isFollowing,
            ApproveFollowers = targetUser.ApproveFollowers ?? false,
            IsApproved = isApproved,
            AboutMe = isApproved ? new BrameLin.Shared.Features.Public.Profile.Contracts.Responses.ProfilePageResponse.AboutMeNested
            {
                Birthday = targetUser.Birthday,
                Address = targetUser.Address,
                PhoneNumber = targetUser.PhoneNumber,
                AdditionalInformation = targetUser.AdditionalInformation,
                StockingFillers = targetUser.StockingFillers
            } : null,
            Items = items,
            Tags = tags
        };
    }

    /// <summary>
    /// Makes one item's local purchases match the given purchaser list: unlisted rows are removed,
    /// listed rows marked Deleted are revived, and missing ones are added. For example, stored {U1,
    /// U2 Deleted} against {U2, U3} removes U1, sets U2 to Synced and adds U3. An empty list
    /// removes every purchase, and duplicate ids collapse through the hash set.
    /// </summary>
    private static async Task UpsertPurchasesAsync(AppDbContext context, Guid itemId, List<Guid> purchaserUserIds)
    {
        // Existing rows are read without a SyncStatus filter, so Deleted rows can be revived
        // rather than duplicated.
        var existingPurchases = await context.ItemPurchases
            .Where(ip => ip.ItemId == itemId)
            .ToListAsync();

        var desiredPurchaserSet = purchaserUserIds.ToHashSet();
        var existingPurchaserIds = existingPurchases.Select(p => p.UserId).ToHashSet();

        foreach (var purchase in existingPurchases)
        {
            if (!desiredPurchaserSet.Contains(purchase.UserId))
            {
                context.ItemPurchases.Remove(purchase);
            }
            else if (purchase.SyncStatus == SyncStatus.Deleted)
            {
                purchase.SyncStatus = SyncStatus.Synced;
            }
        }

        foreach (var userId in desiredPurchaserSet.Where(id => !existingPurchaserIds.Contains(id)))
        {
            // Only tracked here; the caller's single SaveChangesAsync writes these rows along with
            // the rest of the pull.
            await context.AddAsync(new ItemPurchase
            {
                Id = Guid.CreateVersion7(),
                ItemId = itemId,
                UserId = userId,
                SyncStatus = SyncStatus.Synced,
                RowVersion = []
            });
        }
    }
}
