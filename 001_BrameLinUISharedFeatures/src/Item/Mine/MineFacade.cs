/*
 * Serves the items and tags of the signed-in user from a local Entity Framework database, and
 * refreshes that database from the internal API when the device is online. GetPage first merges
 * the server's page into the local tables, where server values replace only rows marked Synced. It
 * then builds the response from local rows, whether or not the refresh ran or failed. The create,
 * update and delete methods change only the local database, marking rows New, Updated or Deleted
 * instead of calling the API. Each method opens and disposes its own context from the factory, so
 * no tracked entities are shared between calls.
 */
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Item.Mine.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using System.Text.Json;

namespace BrameLin.UI.Shared.Features.Item.Mine;

public class MineFacade : InternalApiBaseService
{
    private readonly IConnectivityService _connectivityService;
    private readonly AuthFacade _authFacade;
    /// <summary>
    /// Used to create a fresh, short-lived context for each operation, disposed by the await using
    /// in each method.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    /// <summary>
    /// This prefix and the endpoint name form the relative request path, for example
    /// "V1/Features/Item/Mine/GetPage" for the refresh.
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Item/Mine";

    public MineFacade(
        IInternalApiHttpClient internalApiHttpService,
        IConnectivityService connectivityService,
        AuthFacade authFacade,
        IDbContextFactory<AppDbContext> dbContextFactory)
        : base(internalApiHttpService)
    {
        _connectivityService = connectivityService;
        _authFacade = authFacade;
        _dbContextFactory = dbContextFactory;
    }

    public async Task<MinePageResponse> GetPage()
    {
        // When offline, the page comes only from what earlier refreshes and local edits stored.
        // When online, the refresh finishes before the read, and any exception inside it is caught
        // there so the read still runs.
        if (_connectivityService.IsOnline)
        {
            await UpdateLocalDatabaseFromApi();
        }
        
        return await GetPageFromLocalDatabase();
    }

    public async Task<Guid> CreateItem(CreateItemCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        // With nobody signed in, the method throws before opening a context, so nothing is
        // written.
        var userId = await _authFacade.GetSignedInUserId()
            ?? throw new InvalidOperationException("User must be signed in to create an item.");

        await using var appDbContext = await _dbContextFactory.CreateDbContextAsync();

        // The id is made locally as a version 7 Guid, so the row can exist before the server knows
        // it. The New status also keeps the API refresh from overwriting it, because that refresh
        // only updates rows marked Synced.
        var item = new Persistence.Entities.Item
        {
            Id = Guid.CreateVersion7(),
            Name = command.Name,
            IsPrivate = command.IsPrivate,
            AllowMultiplePurchases = command.AllowMultiplePurchases,
            SyncStatus = SyncStatus.New,
            RowVersion = [],
            UserId = userId
        };

        await appDbContext.AddAsync(item);
        await appDbContext.SaveChangesAsync();
        // The id is returned only after SaveChangesAsync has stored the row.
        return item.Id;
    }

    public async Task<Guid> CreateTag(CreateTagCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        var userId = await _authFacade.GetSignedInUserId()
            ?? throw new InvalidOperationException("User must be signed in to create a tag.");

        await using var appDbContext = await _dbContextFactory.CreateDbContextAsync();

        // Built like a new item: a local version 7 id, an empty row version, New status and the
        // signed-in user's id.
        var tag = new ItemTag
        {
            Id = Guid.CreateVersion7(),
            Name = command.Name,
            SyncStatus = SyncStatus.New,
            RowVersion = [],
            UserId = userId
        };

        await appDbContext.AddAsync(tag);
        await appDbContext.SaveChangesAsync();
        return tag.Id;
    }

    public async Task UpdateTag(Guid id, UpdateTagCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        await using var appDbContext = await _dbContextFactory.CreateDbContextAsync();

        // FirstAsync throws InvalidOperationException when no row matches, so an unknown id or a
        // tag already marked Deleted fails here instead of being renamed.
        var tag = await appDbContext.ItemTags.FirstAsync(x => x.Id == id && x.SyncStatus != Persistence.Entities.SyncStatus.Deleted);
        // A tag still marked New stays New, so a tag created offline and then renamed is still
        // New, with the new name. Only a Synced or Updated tag becomes Updated.
        if (tag.SyncStatus != SyncStatus.New)
        {
            tag.SyncStatus = SyncStatus.Updated;
        }
        tag.Name = command.Name;

        await appDbContext.SaveChangesAsync();
        Console.WriteLine($"Tag updated with ID: {id}");
    }

    public async Task DeleteTag(Guid id)
    {
        await using var appDbContext = await _dbContextFactory.CreateDbContextAsync();

        // Unlike UpdateTag, this lookup does not exclude Deleted rows, so deleting an already
        // deleted tag succeeds again. An unknown id throws.
        var tag = await appDbContext.ItemTags.FirstOrDefaultAsync(e => e.Id == id)
            ?? throw new InvalidOperationException("Tag not found.");
        // The row stays in the table marked Deleted. GetPageFromLocalDatabase leaves it out, and
        // drops item links to it from the page because the tag is missing from its tag lookup.
        tag.SyncStatus = SyncStatus.Deleted;
        await appDbContext.SaveChangesAsync();
        Console.WriteLine($"Tag soft deleted with ID: {id}");
    }

    #region Local database methods
    private async Task UpdateLocalDatabaseFromApi()
    {
        try
        {
            // A null body becomes an exception, so it ends in the catch block below like any other
            // failure.
            var response = await _internalApiHttpService.GetAsync<MinePageResponse>($"{BaseUrlPrefix}/GetPage")
                           ?? throw new InvalidOperationException("API response was null.");

            var userId = await _authFacade.GetSignedInUserId();
            
            // Without a signed-in user nothing is merged, because every row inserted below needs a
            // UserId.
            if (!userId.HasValue)
            {
                return;
            }
            
            await using var appDbContext = await _dbContextFactory.CreateDbContextAsync();
            
            foreach (var apiItem in response.Items)
            {
                // Server values win here: an existing Synced row takes the server's name and row
                // version. A row with a pending local change keeps it for the next sync to carry.
                var item = await appDbContext.Items.FirstOrDefaultAsync(x => x.Id == apiItem.Id);
                // item is the local row found before merging. For an item inserted below it stays
                // null, and the link loop reads that as having no pending edit.
                if (item != null && item.SyncStatus == Persistence.Entities.SyncStatus.Synced)
                {
                    item.Name = apiItem.Name;
                    item.RowVersion = [.. apiItem.RowVersion];
                    item.SyncStatus = Persistence.Entities.SyncStatus.Synced;
                }
                else if (item == null)
                {
                    var newItem = new Persistence.Entities.Item
                    {
                        Id = apiItem.Id,
                        Name = apiItem.Name,
                        UserId = userId.Value,
                        RowVersion = [.. apiItem.RowVersion],
                        SyncStatus = Persistence.Entities.SyncStatus.Synced
                    };
                    await appDbContext.AddAsync(newItem);
                }
                
                // This brings the item's tag links in line with the server's list. Links the
                // server no longer lists are soft-deleted rather than removed, and links it lists
                // again are revived; a link added or removed locally with the item's pending edit
                // is left as it is.
                var existingJunctions = await appDbContext.ItemTagJunctions
                    .Where(x => x.ItemId == apiItem.Id)
                    .ToListAsync();
                
                // For example, the server lists tags A and B, and the local links are A Synced, B
                // Deleted, C Synced and D New. A stays Synced. B is revived to Synced if the item
                // is Synced or newly inserted. C becomes Deleted. D is kept because it is New.
                var apiTagIds = apiItem.Tags.ToHashSet();
                var existingTagIds = existingJunctions.Select(j => j.TagId).ToHashSet();
                
                foreach (var junction in existingJunctions)
                {
                    // Links already marked Deleted also pass this test and are set to Deleted
                    // again, which changes nothing.
                    if (!apiTagIds.Contains(junction.TagId) && junction.SyncStatus is not (Persistence.Entities.SyncStatus.New or Persistence.Entities.SyncStatus.Updated))
                    {
                        junction.SyncStatus = Persistence.Entities.SyncStatus.Deleted;
                    }
                    else if (junction.SyncStatus == Persistence.Entities.SyncStatus.Deleted && item?.SyncStatus is null or Persistence.Entities.SyncStatus.Synced)
                    {
                        junction.SyncStatus = Persistence.Entities.SyncStatus.Synced;
                    }
                }
                
                // Only tag ids with no local link row at all get a new row. A tag that already has
                // a link row, even a Deleted one, was handled in the loop above.
                foreach (var tagId in apiTagIds.Where(x => !existingTagIds.Contains(x)))
                {
                    // The link gets a locally made id and an empty row version, because the server
                    // gives only tag ids for an item.
                    var junction = new ItemTagJunction
                    {
                        Id = Guid.CreateVersion7(),
                        ItemId = apiItem.Id,
                        TagId = tagId,
                        SyncStatus = Persistence.Entities.SyncStatus.Synced,
                        RowVersion = []
                    };
                    await appDbContext.AddAsync(junction);
                }
            }

            // Links added above may point to tags that are inserted only in this loop. The single
            // save below writes both together.
            foreach (var apiTag in response.Tags)
            {
                var tag = await appDbContext.ItemTags.FirstOrDefaultAsync(x => x.Id == apiTag.Id);
                // A tag renamed or deleted here and not yet uploaded keeps its local change.
                if (tag != null && tag.SyncStatus == Persistence.Entities.SyncStatus.Synced)
                {
                    tag.Name = apiTag.Name;
                    tag.RowVersion = [.. apiTag.RowVersion];
                    tag.SyncStatus = Persistence.Entities.SyncStatus.Synced;
                }
                else if (tag == null)
                {
                    var newTag = new ItemTag
                    {
                         Id = apiTag.Id,
                         Name = apiTag.Name,
                         UserId = userId.Value,
                         RowVersion = [.. apiTag.RowVersion],
                         SyncStatus = Persistence.Entities.SyncStatus.Synced
                    };
                    await appDbContext.AddAsync(newTag);
                }
            }

            // One save writes the whole merge, so an exception before this point leaves the
            // database unchanged.
            await appDbContext.SaveChangesAsync();
        }
        catch (Exception)
        {
           
        }
    }

    /// <summary>
    /// Rows marked New or Updated are shown, so local edits appear before they reach the server.
    /// Rows marked Deleted are hidden.
    /// </summary>
    private async Task<MinePageResponse> GetPageFromLocalDatabase()
    {
        var userId = await _authFacade.GetSignedInUserId();
        // A signed-out user gets an empty page instead of an exception.
        if (!userId.HasValue)
        {
            return new MinePageResponse
            {
                Items = [],
                Tags = []
            };
        }

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // Sorting by Name and then Id keeps the order stable when two items share a name.
        var items = await dbContext.Items
            .Where(x => x.UserId == userId && x.SyncStatus != Persistence.Entities.SyncStatus.Deleted)
            .OrderBy(x => x.Name)
            .ThenBy(x => x.Id)
            .ToListAsync();

        var itemIds = items.Select(x => x.Id).ToList();

        // Only links of the items just loaded are read, by sending their id list as part of the
        // query.
        var itemTagJunctions = await dbContext.ItemTagJunctions
            .Where(x => itemIds.Contains(x.ItemId) && x.SyncStatus != Persistence.Entities.SyncStatus.Deleted)
            .ToListAsync();

        var tags = await dbContext.ItemTags
            .Where(x => x.UserId == userId && x.SyncStatus != Persistence.Entities.SyncStatus.Deleted)
            .OrderBy(x => x.Name)
            .ToListAsync();

        var tagsDict = tags.ToDictionary(t => t.Id);
            
        var junctionsByItemId = itemTagJunctions
            .GroupBy(x => x.ItemId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // An item counts as purchased when it has at least one purchase row not marked Deleted.
        // Distinct and the hash set make several purchases of one item count once.
        var purchasedItemIds = await dbContext.ItemPurchases
            .Where(x => itemIds.Contains(x.ItemId) && x.SyncStatus != Persistence.Entities.SyncStatus.Deleted)
            .Select(x => x.ItemId)
            .Distinct()
            .ToHashSetAsync();

        var mappedItems = items.Select(item =>
        {
            // An item with no links keeps this empty list.
            var itemTags = new List<Guid>();
            
            if (junctionsByItemId.TryGetValue(item.Id, out var junctions))
            {
                // A link is dropped when its tag is missing from tagsDict, for example a Deleted
                // tag or one with another UserId. So an item never lists a tag id that is absent
                // from the returned tags.
                itemTags = junctions
                    .Where(x => tagsDict.ContainsKey(x.TagId))
                    .Select(x => x.TagId)
                    .ToList();
            }

            return new MinePageResponse.Item
            {
                Id = item.Id,
                Name = item.Name,
                HasBeenPurchased = purchasedItemIds.Contains(item.Id),
                Tags = itemTags,
                RowVersion = item.RowVersion
            };
        }).ToList();

        var mappedTags = tags.Select(x => new MinePageResponse.Tag
        {
            Id = x.Id,
            Name = x.Name,
            RowVersion = x.RowVersion
        }).ToList();

        return new MinePageResponse
        {
            Items = mappedItems,
            Tags = mappedTags
        };
    }
    #endregion
}
