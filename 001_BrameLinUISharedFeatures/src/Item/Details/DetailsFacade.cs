/*
 * Serves an item's details page from a local EF Core store that is refreshed from the server API
 * when online, and records local edits and deletions as SyncStatus values instead of calling the
 * server. GetPage first merges the server's page into the local tables with a single save, then
 * reads the answer back from the local database, so online and offline reads produce the same
 * shape. UpdateItem and DeleteItem only stage local changes for a later upload, while unpurchasing
 * and image upload go to the server directly and then run a full sync through the coordinator.
 * Each operation creates and disposes its own context from the factory.
 */
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Item.Details.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared; 
using BrameLin.UI.Shared.Features.Sync; 
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Item.Details;

/// <summary>
/// Extends the internal API base service, which supplies _internalApiHttpService; every route below
/// is built from BaseUrlPrefix.
/// </summary>
public class DetailsFacade : Base.UI.Services.InternalApiBaseService.InternalApiBaseService
{
    private readonly Base.Shared.Services.IConnectivityService _connectivityService;
    private readonly AuthFacade _authFacade;
    private readonly SyncCoordinator _syncCoordinator;
    /// <summary>
    /// Each method creates a short-lived context from this factory, so tracked entities are never
    /// shared between calls.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory; 

    /// <summary>
    /// Routes are joined to this prefix, e.g. GetPage for an item becomes
    /// V1/Features/Item/Details/GetPage/{itemId}.
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Item/Details";

    public DetailsFacade(Base.UI.Clients.InternalApiHttpClient.IInternalApiHttpClient internalApiHttpService, Base.Shared.Services.IConnectivityService connectivityService, AuthFacade authFacade, SyncCoordinator syncCoordinator, IDbContextFactory<AppDbContext> dbContextFactory) : base(internalApiHttpService) 
    {
        _connectivityService = connectivityService;
        _authFacade = authFacade;
        _syncCoordinator = syncCoordinator;
        _dbContextFactory = dbContextFactory;
    }

    /// <summary>
    /// Throws on an empty id. When online, the server page is merged into the local tables first;
    /// either way the result comes from the local database, so an item that was never cached cannot
    /// be read offline.
    /// </summary>
    public async Task<DetailsPageResponse> GetPage(Guid itemId)
    {
        if (itemId == Guid.Empty)
        {
            throw new ArgumentException("Item ID cannot be empty.", nameof(itemId));
        }

        if (_connectivityService.IsOnline)
        {
            // Any exception from the API call or the merge propagates out of GetPage, so the local
            // read is skipped rather than falling back to cached data.
            await SyncFromNetwork();
        }

        return await GetFromLocalDatabase();

        async Task SyncFromNetwork()
        {
            // A null body throws here, before anything is staged or saved.
            var response = await _internalApiHttpService.GetAsync<DetailsPageResponse>(
                $"{BaseUrlPrefix}/GetPage/{itemId}")
                ?? throw new InvalidOperationException("API response was null.");

            // With no signed-in user the fetched response is discarded and nothing is written;
            // GetPage still returns whatever is cached.
            var currentUserId = await _authFacade.GetSignedInUserId();

            if (currentUserId is null)
            {
                return;
            }

            await using var context = await _dbContextFactory.CreateDbContextAsync();

            // This lookup ignores SyncStatus, so it also matches rows marked New, Updated or
            // Deleted. Only a Synced row takes the server values; a pending local change (an
            // edit or a deletion) is kept for the next sync to carry.
            var item = await context.Items.FirstOrDefaultAsync(x => x.Id == itemId);
            if (item is not null && item.SyncStatus == SyncStatus.Synced)
            {
                item.Name = response.Item.Name;
                item.Details = response.Item.Details;
                // An empty server list is stored as null rather than as an empty wrapper;
                // GetFromLocalDatabase turns null back into an empty list.
                item.Images = response.Item.Images.Count > 0 ? new Persistence.Entities.Item.ItemImages
                {
                    Urls = [.. response.Item.Images]
                } : null;
                item.Links = response.Item.Links.Count > 0 ? new Persistence.Entities.Item.ItemLinks
                {
                    Urls = [.. response.Item.Links]
                } : null;
                item.IsPrivate = response.Item.IsPrivate;
                item.AllowMultiplePurchases = response.Item.AllowMultiplePurchases;
                item.SyncStatus = SyncStatus.Synced;
            }
            else if (item is null)
            {
                // A row absent locally is inserted as Synced with the owner id from the response;
                // UserId is set only on insert, never on the update path above.
                var newItem = new Persistence.Entities.Item
                {
                    Id = itemId,
                    Name = response.Item.Name,
                    Details = response.Item.Details,
                    Images = response.Item.Images.Count > 0 ? new Persistence.Entities.Item.ItemImages
                    {
                        Urls = [.. response.Item.Images]
                    } : null,
                    Links = response.Item.Links.Count > 0 ? new Persistence.Entities.Item.ItemLinks
                    {
                        Urls = [.. response.Item.Links]
                    } : null,
                    IsPrivate = response.Item.IsPrivate,
                    AllowMultiplePurchases = response.Item.AllowMultiplePurchases,
                    UserId = response.Item.User.Id,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };

                await context.AddAsync(newItem);
            }

            // Loaded including Deleted rows, so existingTagIds also covers soft-deleted links, and
            // a tag that was only soft-deleted is revived below rather than getting a second
            // junction.
            var existingJunctions = await context.ItemTagJunctions
                .Where(x => x.ItemId == itemId)
                .ToListAsync();

            var existingTagIds = existingJunctions.Select(x => x.TagId).ToList();

            var apiTagIds = response.Item.Tags.ToHashSet();

            foreach (var junction in existingJunctions)
            {
                // Junctions missing from the server are soft-deleted rather than removed. A
                // junction that reappears is flipped back to Synced unless the item holds a
                // pending edit (its removal), and one in the New or Updated state is left as it is.
                if (!apiTagIds.Contains(junction.TagId) && junction.SyncStatus is not (SyncStatus.New or SyncStatus.Updated))
                {
                    junction.SyncStatus = SyncStatus.Deleted;
                }
                else if (junction.SyncStatus == SyncStatus.Deleted && item?.SyncStatus is null or SyncStatus.Synced)
                {
                    junction.SyncStatus = SyncStatus.Synced;
                }
            }

            // Example: local junctions A (Synced) and B (Deleted), server tags {B, C}: A becomes
            // Deleted, B returns to Synced if the item has no pending edit, and only C gets a new
            // junction.
            var missingTagIds = apiTagIds.Where(x => !existingTagIds.Contains(x));
            foreach (var tagId in missingTagIds)
            {
                var newJunction = new ItemTagJunction 
                {
                    Id = Guid.CreateVersion7(),
                    ItemId = itemId, 
                    TagId = tagId,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };

                await context.AddAsync(newJunction);
            }

            // response.Tags can include tags not attached to this item; every one of them is
            // upserted with the item owner as UserId.
            foreach (var apiTag in response.Tags)
            {
                var existingTag = await context.ItemTags
                    .FirstOrDefaultAsync(x => x.Id == apiTag.Id);

                // A tag renamed or deleted here and not yet uploaded keeps its local change.
                if (existingTag is not null && existingTag.SyncStatus == SyncStatus.Synced)
                {
                    existingTag.Name = apiTag.Name;
                    existingTag.SyncStatus = SyncStatus.Synced;

                }
                else if (existingTag is null)
                {
                    var newTag = new ItemTag
                    {
                        Id = apiTag.Id,
                        Name = apiTag.Name,
                        UserId = response.Item.User.Id,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    };

                    await context.AddAsync(newTag);
                }
            }

            var existingPurchases = await context.ItemPurchases
                .Where(x => x.ItemId == itemId)
                .ToListAsync();

            var apiPurchaseUserIds = response.Item.PurchasedByUserIds.ToHashSet();
            var existingPurchaseUserIds = existingPurchases.Select(x => x.UserId).ToHashSet();

            foreach (var purchase in existingPurchases)
            {
                // Unlike tag junctions, a purchase missing from the server is marked Deleted
                // whatever its local state, and one the server lists is revived from Deleted
                // without checking the item's state.
                if (!apiPurchaseUserIds.Contains(purchase.UserId))
                {
                    purchase.SyncStatus = SyncStatus.Deleted;
                }
                else if (purchase.SyncStatus == SyncStatus.Deleted)
                {
                    purchase.SyncStatus = SyncStatus.Synced;
                }
            }

            // Only server users with no local purchase row of any status get a new row, so revived
            // rows are not duplicated.
            foreach (var userId in apiPurchaseUserIds.Where(x => !existingPurchaseUserIds.Contains(x)))
            {
                var newPurchase = new Persistence.Entities.ItemPurchase
                {
                    Id = Guid.CreateVersion7(),
                    ItemId = itemId,
                    UserId = userId,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };
                await context.AddAsync(newPurchase);
            }

            // 1. Fetch all existing questions for this item (including deleted ones)
            var existingQuestions = await context.ItemQuestions
                .Where(q => q.ItemId == itemId)
                .ToListAsync();

            // 2. Delete local questions that are missing from the API response
            var apiQuestionIds = response.Item.Questions.Select(q => q.Id).ToHashSet();

            // Any local question whose id the server does not list is deleted from the table on
            // save, whatever its SyncStatus; questions are not soft-deleted.
            foreach (var q in existingQuestions)
            {
                if (!apiQuestionIds.Contains(q.Id))
                {
                    context.ItemQuestions.Remove(q);
                }
            }

            // 3. Upsert questions arriving from the API
            foreach (var apiQuestion in response.Item.Questions)
            {
                // Looked up in the list loaded in step 1, so no query runs per question; rows
                // removed in step 2 cannot match because their ids are absent from the response.
                var existingQuestion = existingQuestions.FirstOrDefault(q => q.Id == apiQuestion.Id);

                if (existingQuestion is not null)
                {
                    // Existing questions take the server's text, dates and answer and are reset to
                    // Synced, replacing any pending local change.
                    existingQuestion.QuestionText = apiQuestion.Text;
                    existingQuestion.Created = apiQuestion.Created;
                    existingQuestion.Answer = apiQuestion.Answer is null ? null : new Persistence.Entities.ItemQuestion.QuestionAnswer
                    {
                        Answer = apiQuestion.Answer.Text,
                        Created = apiQuestion.Answer.Created
                    };
                    existingQuestion.SyncStatus = SyncStatus.Synced;
                    // No AddAsync needed! EF Core's Change Tracker automatically tracks loaded entities and pushes UPDATE statements on SaveChanges
                }
                else
                {
                    var newQuestion = new Persistence.Entities.ItemQuestion
                    {
                        Id = apiQuestion.Id,
                        ItemId = itemId,
                        UserId = Guid.Empty,
                        QuestionText = apiQuestion.Text,
                        Created = apiQuestion.Created,
                        Answer = apiQuestion.Answer is null ? null : new Persistence.Entities.ItemQuestion.QuestionAnswer
                        {
                            Answer = apiQuestion.Answer.Text,
                            Created = apiQuestion.Answer.Created
                        },
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    };

                    await context.AddAsync(newQuestion);
                }
            }


// Sync the user info from the API response
            var localUser = await context.Users.FirstOrDefaultAsync(u => u.Id == response.Item.User.Id);

            // The owner's row is overwritten and set to Synced whether or not it holds a pending
            // local change.
            if (localUser is not null)
            {

                localUser.FirstName = response.Item.User.FirstName;
                localUser.LastName = response.Item.User.LastName;
                localUser.HideItemUpdates = response.Item.User.HideItemUpdates;

                localUser.SyncStatus = SyncStatus.Synced;
            }
            else
            {
                var newUser = new Persistence.Entities.User
                {
                    Id = response.Item.User.Id,
                    FirstName = response.Item.User.FirstName,
                    LastName = response.Item.User.LastName,
                    HideItemUpdates = response.Item.User.HideItemUpdates,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };

                await context.AddAsync(newUser);
            }

            // One save writes everything staged above together; if SyncFromNetwork returned early
            // or threw, none of it is written.
            await context.SaveChangesAsync();

        }

        // Every query skips rows marked Deleted, so soft-deletes from DeleteItem or UpdateItem are
        // hidden before they are uploaded.
        async Task<DetailsPageResponse> GetFromLocalDatabase()
        {
            await using var context = await _dbContextFactory.CreateDbContextAsync();

            // FirstAsync throws InvalidOperationException when the item is missing or
            // soft-deleted.
            var item = await context.Items
                .FirstAsync(x => x.Id == itemId && x.SyncStatus != SyncStatus.Deleted);

            var tags = await context.ItemTagJunctions
                .Where(x => x.ItemId == itemId && x.SyncStatus != SyncStatus.Deleted)
                .Select(x => x.TagId)
                .ToListAsync();

            var purchases = await context.ItemPurchases
                .Where(x => x.ItemId == itemId && x.SyncStatus != SyncStatus.Deleted)
                .ToListAsync();

            // Questions come back oldest first by Created.
            var questions = await context.ItemQuestions
                .Where(x => x.ItemId == itemId && x.SyncStatus != SyncStatus.Deleted)
                .OrderBy(x => x.Created)
                .ToListAsync();

            // The owner may not be cached; names then fall back to empty strings and
            // HideItemUpdates to false.
            var itemUser = await context.Users.FirstOrDefaultAsync(u => u.Id == item.UserId);

            // The page's tag list holds every live tag of the owner, sorted by name, not only the
            // attached ones; Item.Tags carries the attached ids.
            var tagEntities = await context.ItemTags
                .Where(x => x.UserId == item.UserId && x.SyncStatus != SyncStatus.Deleted)
                .OrderBy(x => x.Name)
                .ToListAsync();

            var tagsResponse = tagEntities.Select(t => new DetailsPageResponse.Tag
            {
                Id = t.Id,
                Name = t.Name
            }).ToList();

            // Every question and answer gets the same bundled placeholder picture path.
            var questionsResponse = questions.Select(q => new DetailsPageResponse.ItemDto.Question
            {
                Id = q.Id,
                Created = q.Created,
                Text = q.QuestionText,
                UserProfilePictureUrl = "_content/BrameLin.UI.Shared/custom/images/blank_profile_picture.png", 
                Answer = q.Answer is null ? null : new DetailsPageResponse.ItemDto.Question.AnswerDto
                {
                    Created = q.Answer.Created,
                    Text = q.Answer.Answer,
                    UserProfilePictureUrl = "_content/BrameLin.UI.Shared/custom/images/blank_profile_picture.png" 
                }
            }).ToList();

            return new DetailsPageResponse
            {
                Item = new DetailsPageResponse.ItemDto
                {
                    Name = item.Name,
                    Details = item.Details,
                    Images = item.Images?.Urls ?? [],
                    Links = item.Links?.Urls ?? [],
                    Tags = tags,
                    IsPrivate = item.IsPrivate,
                    AllowMultiplePurchases = item.AllowMultiplePurchases,
                    PurchasedByUserIds = [.. purchases.Select(p => p.UserId)],
                    User = new DetailsPageResponse.ItemDto.UserDto
                    {
                        Id = item.UserId,
                        FirstName = itemUser?.FirstName ?? string.Empty,
                        LastName = itemUser?.LastName ?? string.Empty,
                        HideItemUpdates = itemUser?.HideItemUpdates == true
                    },
                    Questions = questionsResponse
                },
                Tags = tagsResponse
            };
        }
    }

    /// <summary>
    /// Applies an edit to the cached item and its tag links without calling the server; the changed
    /// rows carry SyncStatus for a later upload. Throws without a signed-in user or when no live
    /// item has the id.
    /// </summary>
    public async Task UpdateItem(Guid id, UpdateItemCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);

        var userId = await _authFacade.GetSignedInUserId();
        if (!userId.HasValue)
        {
            throw new InvalidOperationException("User must be signed in to update an item.");
        }

        await using var context = await _dbContextFactory.CreateDbContextAsync();
        var item = await context.Items.FirstAsync(x => x.Id == id && x.SyncStatus != SyncStatus.Deleted);

        // Update Name and basic fields on the existing tracked entity
        if (item.SyncStatus != SyncStatus.New)
        {
            // A row still New stays New so it is uploaded as an insert; a Synced or already
            // Updated row becomes Updated.
            item.SyncStatus = SyncStatus.Updated;
        }
        // A null Name keeps the current one, while Details and both flags are always overwritten.
        item.Name = command.Name ?? item.Name;
        item.Details = command.Details;
        item.IsPrivate = command.IsPrivate;
        item.AllowMultiplePurchases = command.AllowMultiplePurchases;
        // Empty link or image lists clear the field to null; a null Link inside a list becomes an
        // empty string, so the entry count is kept.
        item.Links = command.Links.Count > 0 ? new Persistence.Entities.Item.ItemLinks
        {
            Urls = [.. command.Links.Select(l => l.Link ?? string.Empty)]
        } : null;
        item.Images = command.Images.Count > 0 ? new Persistence.Entities.Item.ItemImages
        {
            Urls = [.. command.Images.Select(i => i.Link ?? string.Empty)]
        } : null;

        // Update tags
        await UpdateTagsForItem(context, id, command.Tags);

        // One SaveChanges call saves everything
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Stages tag-link changes on the caller's context without saving them. Example: live links {A,
    /// B}, soft-deleted {C}, request [B, C, D]: A is removed or marked Deleted, C is revived as
    /// Updated, D gets a New junction, and the log reports 2 to add/reactivate and 1 to remove.
    /// </summary>
    private static async Task UpdateTagsForItem(
        AppDbContext context, 
        Guid itemId, 
        List<Guid> requestedTagIds)
    {
        // Query for all junctions including deleted ones, and track them
        var junctions = await context.ItemTagJunctions
            .Where(itj => itj.ItemId == itemId)
            .AsTracking()
            .ToListAsync();

        // Holds only the junctions not marked Deleted.
        var allJunctions = junctions
            .Where(itj => itj.SyncStatus != SyncStatus.Deleted)
            .ToList();

        // ToDictionary throws ArgumentException if two soft-deleted junctions share a tag id.
        var deletedJunctionsByTagId = junctions
            .Where(itj => itj.SyncStatus == SyncStatus.Deleted)
            .ToDictionary(itj => itj.TagId);

        var activeTagIds = allJunctions.Select(itj => itj.TagId).ToHashSet();
        var requestedTagIdsSet = requestedTagIds.ToHashSet();

        // Find tags to remove: active junctions that are NOT in requested set
        var junctionsToRemove = allJunctions
            .Where(itj => !requestedTagIdsSet.Contains(itj.TagId))
            .ToList();

        // Find tags to add: requested tags that don't have an active junction
        var tagIdsToAdd = requestedTagIds
            .Where(tagId => !activeTagIds.Contains(tagId))
            .ToList();

        // Mark junctions for removal (either remove them from context if New, or set to Deleted)
        foreach (var junction in junctionsToRemove)
        {
            if (junction.SyncStatus == SyncStatus.New)
            {
                // A New junction was never uploaded, so it is removed outright instead of leaving
                // a Deleted row for the sync to carry.
                context.ItemTagJunctions.Remove(junction);
            }
            else
            {
                junction.SyncStatus = SyncStatus.Deleted;
            }
        }

        // Add or Reactivate junctions
        foreach (var tagId in tagIdsToAdd)
        {
            if (deletedJunctionsByTagId.TryGetValue(tagId, out var existingJunction))
            {
                // Reactivate existing deleted junction
                if (existingJunction.SyncStatus == SyncStatus.Deleted)
                {
                    // Revived as Updated rather than Synced so the next sync uploads the restored
                    // link; the status check makes a repeat of the same tag id in the request a
                    // no-op.
                    existingJunction.SyncStatus = SyncStatus.Updated;
                    Console.WriteLine($"Reactivated deleted junction for tag {tagId} on item {itemId}");
                }
            }
            else
            {
                // Create a completely new junction
                var newJunction = new ItemTagJunction
                {
                    Id = Guid.CreateVersion7(),
                    ItemId = itemId,
                    TagId = tagId,
                    SyncStatus = SyncStatus.New,
                    RowVersion = []
                };
                context.ItemTagJunctions.Add(newJunction);
                Console.WriteLine($"Created new junction for tag {tagId} on item {itemId}");
            }
        }

        Console.WriteLine($"Prepared tag updates for item {itemId}: {tagIdsToAdd.Count} to add/reactivate, {junctionsToRemove.Count} to remove");
    }

    /// <summary>
    /// Soft-deletes locally only: the item row is marked Deleted even if it was New, while its
    /// junctions, purchases and questions are left as they are. FirstAsync throws when no row has
    /// the id; an already deleted item is accepted and stays Deleted.
    /// </summary>
    public async Task DeleteItem(Guid id)
    {
        
        await using var context = await _dbContextFactory.CreateDbContextAsync();
        var item = await context.Items.FirstAsync(e => e.Id == id);
        item.SyncStatus = SyncStatus.Deleted;
        
        await context.SaveChangesAsync();
        
        Console.WriteLine($"Item soft deleted with ID: {id}");
    }
    
    public async Task UnpurchaseItem(Guid id)
    {
        // Unlike the local edits above, this operation needs the server, so it refuses to run
        // offline.
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        // The PATCH result is ignored; the sync below brings the server's purchase state into the
        // local tables.
        await _internalApiHttpService.PatchAsync<object, string>(
            $"{BaseUrlPrefix}/UnpurchaseItem/{id}");

        // Synchronize data locally to reflect the unpurchase
        await _syncCoordinator.SyncAllAsync();
    }

    /// <summary>
    /// Online only: uploads the file with the user and item ids as extra fields and returns the URL
    /// the server sends back.
    /// </summary>
    public async Task<string> ImageUpload(Guid userId, Guid itemId, string filePath)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        Dictionary<string, string> additionalFields = new() 
        {
            { "userId", userId.ToString() } ,
            { "itemId", itemId.ToString() } 
        };
        
        var response = await _internalApiHttpService.PostFile<string>
        (
            filePath, 
            BaseUrlPrefix + "/ImageUpload",
            additionalFields
        );

        // A null response throws here, before any sync runs, so a failed upload leaves local data
        // untouched.
        var imageUrl = response ?? throw new InvalidOperationException("Failed to upload image.");

        // Sync Data locally after image upload to get the new image URL and update local data
        await _syncCoordinator.SyncAllAsync();

        return imageUrl;
    }
}
