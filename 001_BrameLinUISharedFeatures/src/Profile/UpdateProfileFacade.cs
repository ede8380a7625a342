/*
 * Serves the profile-editing page from a local EF Core database and refreshes that database from
 * the internal API when the device is online. GetPage resolves the signed-in user id and, if
 * online, pulls the live page response and merges the user row and item events into the local
 * store. It then builds the response from local data only, so the page is produced the same way
 * online or offline. UpdateProfile edits only the local user row and flags it by sync status,
 * while UploadProfilePicture requires a connection and posts the file directly. Every operation
 * opens its own short-lived context from the factory.
 */
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Profile.Contracts.Requests;
using BrameLin.Shared.Features.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Profile;

public class UpdateProfileFacade : InternalApiBaseService
{
    private readonly AuthFacade _authFacade;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
    private readonly SyncCoordinator _syncCoordinator;

    private IConnectivityService ConnectivityService { get; }

    /// <summary>
    /// Endpoint paths are this prefix plus a suffix; for example, the page fetch calls
    /// "V1/Features/Profile/Update/GetPage".
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Profile/Update";

    public UpdateProfileFacade(
        IInternalApiHttpClient internalApiHttpClient,
        AuthFacade authFacade,
        IConnectivityService connectivityService,
        IDbContextFactory<AppDbContext> dbContextFactory,
        SyncCoordinator syncCoordinator) : base(internalApiHttpClient)
    {
        _authFacade = authFacade;
        ConnectivityService = connectivityService;
        _dbContextFactory = dbContextFactory;
        _syncCoordinator = syncCoordinator;
    }

    /// <summary>
    /// Retrieves all data on this page for the signed-in user.
    /// </summary>
    public async Task<UpdateProfilePageResponse> GetPage()
    {
        // A null id stops the call before any network or database work.
        var currentUserId = await _authFacade.GetSignedInUserId();
        if (currentUserId is null)
        {
            throw new InvalidOperationException("User must be signed in to view profile.");
        }

        // Sync is attempted only when online, and TrySyncFromLiveApi swallows its own failures, so
        // the local build below runs in every case that gets past the sign-in check.
        if (ConnectivityService.IsOnline)
        {
            await TrySyncFromLiveApi(currentUserId.Value);
        }

        return await BuildUpdateProfilePageResponse(currentUserId.Value);
    }

    /// <summary>
    /// Updates the user's profile with the provided changes.
    /// </summary>
    public async Task UpdateProfile(UpdateProfileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var userId = await _authFacade.GetSignedInUserId();
        if (userId is null)
        {
            throw new InvalidOperationException("User must be signed in to update profile.");
        }

        // The context is disposed when the method returns, so the loaded user row is tracked only
        // for this one save.
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        // FirstAsync throws if no row exists for the user or the row is marked Deleted.
        var user = await context.Users
            .FirstAsync(u => u.Id == userId.Value && u.SyncStatus != SyncStatus.Deleted);

        // A row still marked New keeps that status so it stays flagged as not yet created
        // remotely. Any other status, including Synced, becomes Updated.
        if (user.SyncStatus != SyncStatus.New)
        {
            user.SyncStatus = SyncStatus.Updated;
        }

        user.UserName = request.UserName;
        user.FirstName = request.FirstName;
        user.LastName = request.LastName;
        user.PhoneNumber = request.PhoneNumber;
        user.Birthday = request.Birthday;
        user.Address = request.Address;
        // ToDictionary throws if two entries share the same Item, and only Item and Details are
        // kept from each entry.
        user.AdditionalInformation = request.AdditionalInformation.ToDictionary(x => x.Item, x => x.Details);
        user.StockingFillers = request.StockingFillers.Select(x => x.Item).ToList();

        // The edit is only saved locally here; this method sends nothing to the API.
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Uploads a large image file directly to the Internal API and returns the internal image URL.
    /// </summary>
    /// <param name="userId">Whose profile picture does this image belong to.</param>
    /// <param name="localImageUri">The local file URI from the image picker.</param>
    /// <returns>The internal image URL returned by the API.</returns>
    public async Task<string> UploadProfilePicture(Guid userId, string localImageUri)
    {
        // The check happens before the request is built, so nothing is posted when offline.
        if (!ConnectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        var queryParameters = new Dictionary<string, string>
        {
            ["userId"] = userId.ToString()
        };

        // A null result from PostFile is turned into an exception, so callers never receive a null
        // URL.
        var imageUrl = await _internalApiHttpService.PostFile<string>(
            localImageUri,
            $"{BaseUrlPrefix}/ProfilePicture",
            queryParameters)
            ?? throw new InvalidOperationException("Failed to upload profile picture.");

        // The full sync runs only after a successful upload and before the URL is returned. If the
        // sync throws, the caller gets the exception instead of the URL.
        await _syncCoordinator.SyncAllAsync();

        return imageUrl;
    }

    // -------------------------------------------------------------------------
    // Private methods
    // -------------------------------------------------------------------------

    private async Task TrySyncFromLiveApi(Guid currentUserId)
    {
        // Every exception, including the null-response case below, is caught and written to the
        // console. This lets GetPage fall back to whatever the local database already holds.
        try
        {
            var liveData = await _internalApiHttpService.GetAsync<UpdateProfilePageResponse>($"{BaseUrlPrefix}/GetPage");
            if (liveData is null)
            {
                throw new InvalidOperationException("Failed to retrieve update profile data.");
            }

            // Both merges stage their changes in this one context, and the single SaveChangesAsync
            // commits them together. If either merge throws, nothing from this refresh is saved.
            await using var context = await _dbContextFactory.CreateDbContextAsync();
            await SyncUserFromLiveApi(context, liveData);
            await SyncItemEventsFromLiveApi(context, liveData.ItemEvents, currentUserId);
            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to fetch update profile data from API, falling back to local database: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads only the local database. The user lookup does not filter on sync status, while items,
    /// purchases and events skip rows marked Deleted.
    /// </summary>
    private async Task<UpdateProfilePageResponse> BuildUpdateProfilePageResponse(Guid currentUserId)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // Get user
        var user = await dbContext.Users
            .FirstOrDefaultAsync(u => u.Id == currentUserId)
            ?? throw new InvalidOperationException("User not found in local database.");

        // Get all user items
        var userItems = await dbContext.Items
            .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
            .ToListAsync();

        // These ids feed the Contains filters of the purchase and event queries, which restrict
        // both to the user's own items.
        var itemIds = userItems.Select(i => i.Id).ToList();

        // Efficiently get total purchased: count distinct items with at least one purchase
        var purchasedItemIds = await dbContext.ItemPurchases
            .Where(p => itemIds.Contains(p.ItemId) && p.SyncStatus != SyncStatus.Deleted)
            .Select(p => p.ItemId)
            .Distinct()
            .ToListAsync();

        // Get recent activity
        var recentEvents = await dbContext.ItemEvents
            .Where(e => itemIds.Contains(e.ItemId) && e.SyncStatus != SyncStatus.Deleted)
            .OrderByDescending(e => e.Created)
            .ToListAsync();

        // Create public link if stats are public
        ArgumentNullException.ThrowIfNull(user.AllowPublicLink);
        // A null AllowPublicLink throws just above. For example, with true and user name "sam" the
        // link is "/Public/sam"; with false it is null.
        string? publicLink = user.AllowPublicLink.Value ? $"/Public/{user.UserName}" : null;
        ArgumentNullException.ThrowIfNull(user.UserName);
        // Event titles are looked up in the in-memory item list, falling back to "Unknown Item".
        // Purchases are counted per distinct item: items A, B and C, where A has three purchases
        // and B has one, give TotalItems 3 and PurchasedItems 2.
        ArgumentNullException.ThrowIfNull(user.Email);
        // Project to response object
        return new UpdateProfilePageResponse
        {
            Id = user.Id,
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            EmailAddress = user.Email,
            PhoneNumber = user.PhoneNumber,
            Birthday = user.Birthday,
            Address = user.Address,
            ProfilePictureUrl = user.ProfilePictureUrl,
            TotalItems = userItems.Count,
            PurchasedItems = purchasedItemIds.Count,
            PublicLink = publicLink,
            ItemEvents = recentEvents.Select(e => new UpdateProfilePageResponse.ItemEvent
            {
                Created = e.Created,
                EventType = e.EventType,
                ItemId = e.ItemId,
                EventTitle = userItems.FirstOrDefault(i => i.Id == e.ItemId)?.Name ?? "Unknown Item",
                EventDetails = e.Details ?? string.Empty
            }).ToList(),
            AdditionalInformation = user.AdditionalInformation,
            StockingFillers = user.StockingFillers
        };
    }

    /// <summary>
    /// Upserts the user by Id. An existing row is overwritten field by field and marked Synced
    /// whatever its current status, so a local Updated edit not yet uploaded is replaced by the
    /// live values.
    /// </summary>
    private static async Task SyncUserFromLiveApi(AppDbContext context, UpdateProfilePageResponse liveData)
    {
        var existing = await context.Users.FirstOrDefaultAsync(u => u.Id == liveData.Id);
        if (existing is not null)
        {
            existing.UserName = liveData.UserName;
            existing.FirstName = liveData.FirstName;
            existing.LastName = liveData.LastName;
            existing.Email = liveData.EmailAddress;
            existing.PhoneNumber = liveData.PhoneNumber;
            existing.Birthday = liveData.Birthday;
            existing.Address = liveData.Address;
            existing.ProfilePictureUrl = liveData.ProfilePictureUrl;
            existing.AdditionalInformation = liveData.AdditionalInformation;
            existing.StockingFillers = liveData.StockingFillers;
            existing.SyncStatus = SyncStatus.Synced;
        }
        else
        {
            var newUser = new User
            {
                Id = liveData.Id,
                UserName = liveData.UserName,
                FirstName = liveData.FirstName,
                LastName = liveData.LastName,
                Email = liveData.EmailAddress,
                PhoneNumber = liveData.PhoneNumber,
                Birthday = liveData.Birthday,
                Address = liveData.Address,
                ProfilePictureUrl = liveData.ProfilePictureUrl,
                AdditionalInformation = liveData.AdditionalInformation,
                StockingFillers = liveData.StockingFillers,
                SyncStatus = SyncStatus.Synced,
                RowVersion = Array.Empty<byte>()
            };
            // AddAsync only stages the insert; the caller's SaveChangesAsync writes it.
            await context.AddAsync(newUser);
        }
    }

    /// <summary>
    /// Live events carry no local Id, so local and live events are matched on the triple ItemId,
    /// Created and EventType. Only events under the user's non-deleted local items are considered.
    /// </summary>
    private static async Task SyncItemEventsFromLiveApi(
        AppDbContext context,
        List<UpdateProfilePageResponse.ItemEvent> liveEvents,
        Guid currentUserId)
    {
        // Get current user's item ids for validation (same as BuildUpdateProfilePageResponse)
        var userItemIds = await context.Items
            .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
            .Select(i => i.Id)
            .ToListAsync();

        // Get local events for these items
        var existingEvents = await context.ItemEvents
            .Where(e => userItemIds.Contains(e.ItemId))
            .ToListAsync();

        // Remove local events that are no longer in live results
        foreach (var evt in existingEvents)
        {
            // The removal check ignores the local event's sync status, so any local event without
            // a live match under these items is deleted.
            var inLive = liveEvents.FirstOrDefault(e =>
                e.ItemId == evt.ItemId &&
                e.Created == evt.Created &&
                e.EventType == evt.EventType);
            if (inLive is null)
            {
                // Remove only marks the row for deletion; the caller's save applies it.
                context.ItemEvents.Remove(evt);
            }
        }

        // Add or update events from live results only if their item belongs to the current user
        foreach (var liveEvent in liveEvents)
        {
            // This uses the same matching key as the removal loop, so any event found here was
            // kept by that loop, never removed.
            var existing = existingEvents.FirstOrDefault(e =>
                e.ItemId == liveEvent.ItemId &&
                e.Created == liveEvent.Created &&
                e.EventType == liveEvent.EventType);

            if (existing is not null)
            {
                existing.Title = liveEvent.EventTitle;
                existing.Details = liveEvent.EventDetails;
                existing.SyncStatus = SyncStatus.Synced;
            }
            else if (userItemIds.Contains(liveEvent.ItemId))
            {
                // A new local id is generated with Guid.CreateVersion7, which is time-ordered. The
                // row is stored as already Synced.
                var newEvent = new ItemEvent
                {
                    Id = Guid.CreateVersion7(),
                    ItemId = liveEvent.ItemId,
                    Created = liveEvent.Created,
                    EventType = liveEvent.EventType,
                    Title = liveEvent.EventTitle,
                    Details = liveEvent.EventDetails,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = Array.Empty<byte>()
                };
                await context.AddAsync(newEvent);
            }
            // If liveEvent.ItemId is not in userItemIds, skip it completely
        }
    }
}
