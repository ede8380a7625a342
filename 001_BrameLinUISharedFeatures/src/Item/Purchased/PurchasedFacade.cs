/*
 * Serves the purchased-items page offline-first. When the device reports being online, it fetches
 * the page from the internal API and merges the item owners, the items and the signed-in user's
 * purchase records into the local database. Either way, the answer is then built from the local
 * database. The sync step swallows every exception, so a failed fetch or save still falls through
 * to whatever the database already holds.
 */
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Item.Purchased.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;

namespace BrameLin.UI.Shared.Features.Item.Purchased;

public class PurchasedFacade(
    IInternalApiHttpClient internalApiHttpService,
    IConnectivityService connectivityService,
    AuthFacade authFacade,
    IDbContextFactory<AppDbContext> dbContextFactory)    : InternalApiBaseService(internalApiHttpService)
{
    private readonly IConnectivityService _connectivityService = connectivityService;
    private readonly AuthFacade _authFacade = authFacade;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory = dbContextFactory;

    /// <summary>
    /// Relative API prefix, so the sync request goes to "V1/Features/Item/Purchased/GetPage".
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Item/Purchased";

    /// <summary>
    /// The API result is never returned directly, so online and offline callers get the same
    /// filtering and ordering from the database.
    /// </summary>
    public async Task<PurchasedPageResponse> GetPage()
    {
        if (_connectivityService.IsOnline)
        {
            await FetchAndSync();
        }

        return await GetFromDb();
    }
    
    private async Task FetchAndSync()
    {
        try
        {
            // A null response throws here; the catch below swallows it, so nothing is written and
            // the local data stays as it was.
            var response = (await _internalApiHttpService.GetAsync<PurchasedPageResponse>($"{BaseUrlPrefix}/GetPage"))
                           ?? throw new InvalidOperationException("API response was null.");

            // Without a signed-in user nothing is written, not even owners or items, because
            // purchases must be tied to a user id.
            var userId = await _authFacade.GetSignedInUserId();
            if (userId == null)
            {
                return;
            }

            // One context holds every change of this sync, so a single save at the end persists
            // them together.
            await using var db = await _dbContextFactory.CreateDbContextAsync();

            foreach (var apiItem in response.Items)
            {
                // FindAsync also sees an owner added for an earlier item of this response.
                var user = await db.Users.FindAsync(apiItem.User.Id);
                if (user != null)
                {
                    user.UserName = apiItem.User.UserName;
                    user.FirstName = apiItem.User.FirstName;
                    user.LastName = apiItem.User.LastName;
                    user.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    await db.AddAsync(new User
                    {
                        Id = apiItem.User.Id,
                        UserName = apiItem.User.UserName,
                        FirstName = apiItem.User.FirstName,
                        LastName = apiItem.User.LastName,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    });
                }

                // An existing item takes the server's name and row version but keeps its local
                // UserId.
                var item = await db.Items.FirstOrDefaultAsync(x => x.Id == apiItem.Id);
                if (item != null)
                {
                    item.Name = apiItem.Name;
                    item.RowVersion = apiItem.RowVersion.ToArray();
                    item.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    await db.AddAsync(new Persistence.Entities.Item
                    {
                        Id = apiItem.Id,
                        Name = apiItem.Name,
                        UserId = apiItem.User.Id,
                        RowVersion = apiItem.RowVersion.ToArray(),
                        SyncStatus = SyncStatus.Synced
                    });
                }
            }
            
            // Loads all of this user's purchase records, including those marked Deleted, so they
            // can be revived or removed.
            var purchasesFromDb = await db.ItemPurchases
                                         .Where(x => x.UserId == userId)
                                         .ToListAsync();
            // Every item in the response counts as purchased by the signed-in user.
            var remote = response.Items.Select(x => x.Id).ToHashSet();
            var existingPurchasedItemIds = purchasesFromDb.Select(x => x.ItemId).ToHashSet();

            // Bring all local purchase records in sync with the server.
            foreach (var purchase in purchasesFromDb)
            {
                // Example: local purchases of A (Synced) and B (Deleted) with a response of B and
                // C. A is removed, B is set back to Synced, and C is added by the loop below.
                if (!remote.Contains(purchase.ItemId))
                {
                    db.ItemPurchases.Remove(purchase);
                }
                else if (purchase.SyncStatus == SyncStatus.Deleted)
                {
                    purchase.SyncStatus = SyncStatus.Synced;
                }
            }
            // Each remote item without a local purchase record gets a new record with a version 7
            // GUID, which is ordered by creation time.
            foreach (var itemId in remote.Where(x => !existingPurchasedItemIds.Contains(x)))
            {
                await db.AddAsync(new ItemPurchase
                {
                    Id = Guid.CreateVersion7(),
                    UserId = userId.Value,
                    ItemId = itemId,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                });
            }
            
            // If this save throws, the catch leaves nothing of this run persisted.
            await db.SaveChangesAsync();
            
        } catch (Exception)
        {
        }
    }
    
    /// <summary>
    /// Returns an empty list without opening the database when no user is signed in.
    /// </summary>
    private async Task<PurchasedPageResponse> GetFromDb()
    {
        var userId = await _authFacade.GetSignedInUserId();
        if (userId == null)
        {
            return new PurchasedPageResponse
            {
                Items = Array.Empty<PurchasedPageResponse.Item>()
            };
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync();

        // Skips items marked Deleted and items whose purchase by this user is marked Deleted. The
        // owner is included because the mapping below reads it. Sorting by Id after Name gives a
        // stable order when names repeat.
        List<Persistence.Entities.Item> items = await db.Items
                                                     .Include(x => x.User)
                                                     .Where(i => i.SyncStatus != SyncStatus.Deleted
                                                                 && i.ItemPurchases.Any(ip => ip.UserId == userId && ip.SyncStatus != SyncStatus.Deleted))
                                                     .OrderBy(i => i.Name)
                                                     .ThenBy(i => i.Id)
                                                     .ToListAsync();

        // Copies each entity into the API response shape, so callers see the same type online and
        // offline.
        return new PurchasedPageResponse
        {
            Items = items.Select(item => new PurchasedPageResponse.Item
                           {
                               Id = item.Id,
                               Name = item.Name,
                               RowVersion = item.RowVersion,
                               User   = new PurchasedPageResponse.Item.UserDto
                                        {
                                            Id        = item.User.Id,
                                            UserName  = item.User.UserName,
                                            FirstName = item.User.FirstName,
                                            LastName  = item.User.LastName
                                        }
                           })
                         .ToList()
        };
    }
}
