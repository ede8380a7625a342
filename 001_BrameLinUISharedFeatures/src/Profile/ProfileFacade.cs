/*
 * Builds the signed-in user's profile offline-first. When the device reports it is online, the
 * profile is fetched from the internal API and merged into the local database, and the response is
 * always read back from that local database. The merge upserts the user row by the payload's Id
 * and reconciles the user's item events by a key of item id, creation time and event type,
 * removing local events the payload lacks. A failed fetch or merge is logged and swallowed, so
 * callers get whatever the cache already holds. GetPage and GetProfile run the same steps and
 * differ only in whether the public link is prefixed by a configured front-end URL or left as a
 * relative path.
 */
using BrameLin.Shared.Features.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Features.Profile;
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Persistence.Entities;




using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;


namespace BrameLin.UI.Shared.Features.Profile;

// Without this alias a bare Item here would name the BrameLin.UI.Shared.Features.Item namespace.
using Item = BrameLin.UI.Shared.Persistence.Entities.Item;



/// <summary>
/// Each public call opens its own short-lived database contexts from the factory, so the facade
/// keeps no per-call state in its fields between calls.
/// </summary>
public class ProfileFacade : InternalApiBaseService
{
    /// <summary>
    /// Only its IsOnline value is read, once per call, to decide whether the API is contacted at
    /// all.
    /// </summary>
    private readonly IConnectivityService _connectivityService;
    /// <summary>
    /// Supplies the signed-in user's id; a call without one throws before any network or database
    /// work.
    /// </summary>
    private readonly AuthFacade _authFacade;
    /// <summary>
    /// Gives the sync step and the cache read separate contexts, each disposed when its step ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
    /// <summary>
    /// Read only for the AppSettings:FrontEndAppUrl key when GetPage builds its public link.
    /// </summary>
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Both public methods send their GET to this path with no further segments, so they fetch the
    /// same payload.
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Profile";

    /// <summary>
    /// The HTTP client is handed to the base class, which exposes it here as
    /// _internalApiHttpService.
    /// </summary>
    public ProfileFacade(IInternalApiHttpClient internalApiHttpService, IConnectivityService connectivityService, AuthFacade authFacade, IDbContextFactory<AppDbContext> dbContextFactory, IConfiguration configuration)
        : base(internalApiHttpService)
    {
        _connectivityService = connectivityService;
        _authFacade = authFacade;
        _dbContextFactory = dbContextFactory;
        _configuration = configuration;
    }
    /// <summary>
    /// Sync runs before the cache read, so when the fetch and save succeed, the freshly saved data
    /// is what gets returned.
    /// </summary>
    public async Task<ProfilePageResponse> GetPage()
    {
        Guid? userId = await _authFacade.GetSignedInUserId();
        if (!userId.HasValue)
            throw new InvalidOperationException("User must be signed in to view profile.");

        // When offline, the cache is the only source, so a user who was never synced makes the
        // cache read throw.
        if (_connectivityService.IsOnline)
        {
            await SyncProfileFromApi();
        }

        return await GetFromLocalCacheAsync(userId.Value);

        // Local function closing over userId; the outer check means userId has a value here.
        async Task SyncProfileFromApi()
        {
            try
            {
                // A null body is turned into an exception so that it reaches the same catch as
                // transport errors.
                ProfilePageResponse? liveData = await _internalApiHttpService.GetAsync<ProfilePageResponse?>(BaseUrlPrefix);
                if (liveData == null) throw new InvalidOperationException("Failed to retrieve profile.");

                // Own context, disposed when this block ends, so its tracked changes never carry
                // into the later cache read.
                await using AppDbContext context = await _dbContextFactory.CreateDbContextAsync();

                await SyncUserAsync(context, liveData);
                await SyncItemEventsAsync(context, liveData.ItemEvents, userId.Value);
                // One save commits the user upsert and all event changes together; if anything
                // above throws, nothing from this sync is written because the tracked changes are
                // dropped with the context.
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Every exception is swallowed after logging only its message; control returns to
                // GetPage, which then serves possibly stale cached data.
                Console.WriteLine($"[ProfileFacade] Sync failed, check cache. Exception thrown: {ex.Message}");
            }
        }

        // Upserts by the payload's Id rather than the signed-in id; an existing row is overwritten
        // field by field and marked Synced, so any local values in those fields are replaced.
        static async Task SyncUserAsync(AppDbContext context, ProfilePageResponse liveData)
        {
            User? localUser = await context.Users.FirstOrDefaultAsync(u => u.Id == liveData.Id);
            if (localUser != null)
            {
                localUser.UserName = liveData.UserName;
                localUser.FirstName = liveData.FirstName;
                localUser.LastName = liveData.LastName;
                localUser.Email = liveData.EmailAddress;
                localUser.PhoneNumber = liveData.PhoneNumber;
                localUser.Birthday = liveData.Birthday;
                localUser.Address = liveData.Address;
                localUser.ProfilePictureUrl = liveData.ProfilePictureUrl;
                localUser.AdditionalInformation = liveData.AdditionalInformation;
                localUser.StockingFillers = liveData.StockingFillers;
                localUser.SyncStatus = SyncStatus.Synced;
            }
            else
            {
                User newUser = new()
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
                    RowVersion = []
                };
                await context.AddAsync(newUser);
            }
        }

        // Reconciles events only for the user's items not marked Deleted; events belonging to
        // other items are neither read nor changed.
        static async Task SyncItemEventsAsync(AppDbContext context, List<ProfilePageResponse.ItemEvent> liveEvents, Guid currentUserId)
        {
            List<Guid> userItemIds = await context.Items
                .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
                .Select(i => i.Id)
                .ToListAsync();

            // No status filter here, so a local event marked Deleted that the payload still
            // contains is matched below and set back to Synced.
            List<ItemEvent> existingEvents = await context.ItemEvents
                .Where(e => userItemIds.Contains(e.ItemId))
                .ToListAsync();

            // Remove any local events that are no longer in the API payload
            foreach (ItemEvent? evt in existingEvents)
            {
                // Identity is the triple of ItemId, Created and EventType, compared for exact
                // equality; a differing Created value makes a local and a payload event count as
                // two separate events.
                ProfilePageResponse.ItemEvent? liveEvent = liveEvents.FirstOrDefault(e =>
                    e.ItemId == evt.ItemId && e.Created == evt.Created && e.EventType == evt.EventType);
                if (liveEvent == null)
                {
                    // Remove only marks the entity; the row is deleted at the single
                    // SaveChangesAsync in the caller.
                    context.ItemEvents.Remove(evt);
                }
            }

            // Add or update events from the API payload
            foreach (ProfilePageResponse.ItemEvent? liveEvent in liveEvents)
            {
                // Linear search for each payload event, so the cost grows with payload size times
                // local event count.
                ItemEvent? localEvent = existingEvents.FirstOrDefault(e =>
                    e.ItemId == liveEvent.ItemId && e.Created == liveEvent.Created && e.EventType == liveEvent.EventType);

                // Title and details are refreshed from the payload, while the key fields stay as
                // they are.
                if (localEvent != null)
                {
                    localEvent.Title = liveEvent.EventTitle;
                    localEvent.Details = liveEvent.EventDetails;
                    localEvent.SyncStatus = SyncStatus.Synced;
                }
                else if (userItemIds.Contains(liveEvent.ItemId))
                {
                    // The local Id is a fresh time-ordered version 7 Guid and plays no part in
                    // matching.
                    ItemEvent newEvent = new()
                    {
                        Id = Guid.CreateVersion7(),
                        ItemId = liveEvent.ItemId,
                        Created = liveEvent.Created,
                        EventType = liveEvent.EventType,
                        Title = liveEvent.EventTitle,
                        Details = liveEvent.EventDetails,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    };
                    await context.AddAsync(newEvent);
                }
            }
        }

        // Builds the response solely from the local database with a fresh context, so it reflects
        // whatever the sync just saved or, after a skipped or failed sync, older data.
        async Task<ProfilePageResponse> GetFromLocalCacheAsync(Guid currentUserId)
        {
            await using AppDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Throws when the user was never cached, for example on first use while offline or
            // after a failed first sync.
            User user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == currentUserId)
                ?? throw new InvalidOperationException("User not found in local database.");

            // Items marked Deleted are excluded from TotalItems and from the ids used to find
            // purchases and events.
            List<Item> userItems = await dbContext.Items
                .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
                .ToListAsync();

            List<Guid> itemIds = [.. userItems.Select(i => i.Id)];

            // Counts items, not purchases: for items A, B and C with non-deleted purchases on A, A
            // and C, Distinct yields A and C, giving 2.
            List<Guid> purchasedItemIds = await dbContext.ItemPurchases
                .Where(p => itemIds.Contains(p.ItemId) && p.SyncStatus != SyncStatus.Deleted)
                .Select(p => p.ItemId)
                .Distinct()
                .ToListAsync();

            // Newest first, and this order is kept in the response list.
            List<ItemEvent> itemEvents = await dbContext.ItemEvents
                .Where(e => itemIds.Contains(e.ItemId) && e.SyncStatus != SyncStatus.Deleted)
                .OrderByDescending(e => e.Created)
                .ToListAsync();

            // A null AllowPublicLink throws ArgumentNullException, and it does so before the
            // UserName and Email checks run.
            ArgumentNullException.ThrowIfNull(user.AllowPublicLink);
            // If the config key is absent, the interpolation inserts nothing, leaving a link that
            // starts with /Public/.
            string? publicLink = user.AllowPublicLink.Value
                ? $"{_configuration["AppSettings:FrontEndAppUrl"]}/Public/{user.UserName}"
                : null;

            // Throws here rather than return a response with these fields null.
            ArgumentNullException.ThrowIfNull(user.UserName);
            ArgumentNullException.ThrowIfNull(user.Email);

            return new ProfilePageResponse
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
                ItemEvents = [.. itemEvents.Select(e =>
                {
                    // The title returned is the item's current Name, not the Title stored on the
                    // event during sync.
                    Item? item = userItems.FirstOrDefault(i => i.Id == e.ItemId);
                    return new ProfilePageResponse.ItemEvent
                    {
                        Created = e.Created,
                        EventType = e.EventType,
                        ItemId = e.ItemId,
                        EventTitle = item?.Name ?? "Unknown Item",
                        EventDetails = e.Details
                    };
                })],
                AdditionalInformation = user.AdditionalInformation,
                StockingFillers = user.StockingFillers,
            };
        }
    }

    /// <summary>
    /// Same flow as GetPage; only the public link differs, being a relative path that needs no
    /// configuration.
    /// </summary>
    public async Task<ProfilePageResponse> GetProfile()
    {
        Guid? userId = await _authFacade.GetSignedInUserId();
        if (!userId.HasValue)
            throw new InvalidOperationException("User must be signed in to view profile.");

        // As in GetPage, going offline skips the fetch, and a never-cached user then makes the
        // cache read throw.
        if (_connectivityService.IsOnline)
        {
            await SyncProfileFromApi();
        }

        return await GetFromLocalCacheAsync(userId.Value);

        async Task SyncProfileFromApi()
        {
            try
            {
                // Same endpoint and payload as GetPage; a null body is raised so the catch below
                // handles it.
                ProfilePageResponse? liveData = await _internalApiHttpService.GetAsync<ProfilePageResponse?>(BaseUrlPrefix);
                if (liveData == null) throw new InvalidOperationException("Failed to retrieve profile.");

                await using AppDbContext context = await _dbContextFactory.CreateDbContextAsync();

                await SyncUserAsync(context, liveData);
                await SyncItemEventsAsync(context, liveData.ItemEvents, userId.Value);
                // A single save commits the user and event changes together, or nothing if an
                // earlier step threw.
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here too, so GetProfile falls back to the
                // cache.
                Console.WriteLine($"[ProfileFacade] Sync failed, check cache. Exception thrown: {ex.Message}");
            }
        }

        // Same upsert keyed by the payload's Id as in GetPage, overwriting local fields and
        // marking the row Synced.
        static async Task SyncUserAsync(AppDbContext context, ProfilePageResponse liveData)
        {
            User? localUser = await context.Users.FirstOrDefaultAsync(u => u.Id == liveData.Id);
            if (localUser != null)
            {
                localUser.UserName = liveData.UserName;
                localUser.FirstName = liveData.FirstName;
                localUser.LastName = liveData.LastName;
                localUser.Email = liveData.EmailAddress;
                localUser.PhoneNumber = liveData.PhoneNumber;
                localUser.Birthday = liveData.Birthday;
                localUser.Address = liveData.Address;
                localUser.ProfilePictureUrl = liveData.ProfilePictureUrl;
                localUser.AdditionalInformation = liveData.AdditionalInformation;
                localUser.StockingFillers = liveData.StockingFillers;
                localUser.SyncStatus = SyncStatus.Synced;
            }
            else
            {
                User newUser = new()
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
                    RowVersion = []
                };
                await context.AddAsync(newUser);
            }
        }

        // Same triple-key reconciliation as in GetPage, limited to the user's items not marked
        // Deleted.
        static async Task SyncItemEventsAsync(AppDbContext context, List<ProfilePageResponse.ItemEvent> liveEvents, Guid currentUserId)
        {
            List<Guid> userItemIds = await context.Items
                .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
                .Select(i => i.Id)
                .ToListAsync();

            // Unfiltered by status, so an event marked Deleted that reappears in the payload is
            // restored to Synced.
            List<ItemEvent> existingEvents = await context.ItemEvents
                .Where(e => userItemIds.Contains(e.ItemId))
                .ToListAsync();

            // Remove any local events that are no longer in the API payload
            foreach (ItemEvent? evt in existingEvents)
            {
                ProfilePageResponse.ItemEvent? liveEvent = liveEvents.FirstOrDefault(e =>
                    e.ItemId == evt.ItemId && e.Created == evt.Created && e.EventType == evt.EventType);
                if (liveEvent == null)
                {
                    // Only marked for deletion until the caller saves.
                    context.ItemEvents.Remove(evt);
                }
            }

            // Add or update events from the API payload
            foreach (ProfilePageResponse.ItemEvent? liveEvent in liveEvents)
            {
                ItemEvent? localEvent = existingEvents.FirstOrDefault(e =>
                    e.ItemId == liveEvent.ItemId && e.Created == liveEvent.Created && e.EventType == liveEvent.EventType);

                if (localEvent != null)
                {
                    localEvent.Title = liveEvent.EventTitle;
                    localEvent.Details = liveEvent.EventDetails;
                    localEvent.SyncStatus = SyncStatus.Synced;
                }
                else if (userItemIds.Contains(liveEvent.ItemId))
                {
                    ItemEvent newEvent = new()
                    {
                        Id = Guid.CreateVersion7(),
                        ItemId = liveEvent.ItemId,
                        Created = liveEvent.Created,
                        EventType = liveEvent.EventType,
                        Title = liveEvent.EventTitle,
                        Details = liveEvent.EventDetails,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    };
                    await context.AddAsync(newEvent);
                }
            }
        }

        // Same cache read as in GetPage, with its own disposed context and the same exceptions for
        // a missing user or null fields.
        async Task<ProfilePageResponse> GetFromLocalCacheAsync(Guid currentUserId)
        {
            await using AppDbContext dbContext = await _dbContextFactory.CreateDbContextAsync();

            User user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == currentUserId)
                ?? throw new InvalidOperationException("User not found in local database.");

            List<Item> userItems = await dbContext.Items
                .Where(i => i.UserId == currentUserId && i.SyncStatus != SyncStatus.Deleted)
                .ToListAsync();

            List<Guid> itemIds = [.. userItems.Select(i => i.Id)];

            // Counts distinct items with at least one non-deleted purchase, not the number of
            // purchases.
            List<Guid> purchasedItemIds = await dbContext.ItemPurchases
                .Where(p => itemIds.Contains(p.ItemId) && p.SyncStatus != SyncStatus.Deleted)
                .Select(p => p.ItemId)
                .Distinct()
                .ToListAsync();

            List<ItemEvent> itemEvents = await dbContext.ItemEvents
                .Where(e => itemIds.Contains(e.ItemId) && e.SyncStatus != SyncStatus.Deleted)
                .OrderByDescending(e => e.Created)
                .ToListAsync();

            ArgumentNullException.ThrowIfNull(user.AllowPublicLink);
            // No host part, unlike GetPage: for user name user1 the link is /Public/user1.
            string? publicLink = user.AllowPublicLink.Value
                ? $"/Public/{user.UserName}"
                : null;

            ArgumentNullException.ThrowIfNull(user.UserName);
            ArgumentNullException.ThrowIfNull(user.Email);

            return new ProfilePageResponse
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
                ItemEvents = [.. itemEvents.Select(e =>
                {
                    // Title again comes from the item's Name rather than the stored event Title.
                    Item? item = userItems.FirstOrDefault(i => i.Id == e.ItemId);
                    return new ProfilePageResponse.ItemEvent
                    {
                        Created = e.Created,
                        EventType = e.EventType,
                        ItemId = e.ItemId,
                        EventTitle = item?.Name ?? "Unknown Item",
                        EventDetails = e.Details
                    };
                })],
                AdditionalInformation = user.AdditionalInformation,
                StockingFillers = user.StockingFillers,
            };
        }
    }
}
