/*
 * Serves item pages offline-first: when online, the page is fetched from the internal API and
 * merged into the local database, and the page is then always built from local rows. Each database
 * operation opens its own context from the factory, so no tracked state is shared between calls.
 * Purchase, unpurchase and question or answer changes need a connection: they call the API and
 * then run a full sync so local rows catch up. Failures while fetching are swallowed, so cached
 * data is still shown. Reading throws when the item is absent locally or marked deleted.
 */
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Public.Item.Contracts.Requests;
using BrameLin.Shared.Features.Public.Item.Contracts.Responses;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrameLin.UI.Shared.Features.Public.Item;

/// <summary>
/// Service for item operations
/// </summary>
public class ItemFacade(IInternalApiHttpClient internalApiHttpService, IConnectivityService connectivityService, SyncCoordinator syncCoordinator, IDbContextFactory<AppDbContext> dbContextFactory) : InternalApiBaseService(internalApiHttpService)
{
    private readonly IConnectivityService _connectivityService = connectivityService;
    private readonly SyncCoordinator _syncCoordinator = syncCoordinator;
    /// <summary>
    /// Contexts are created per operation from this factory and disposed when that operation ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory = dbContextFactory;

    /// <inheritdoc />
    protected override string BaseUrlPrefix => "Public/Item";

    /// <summary>
    /// The update must finish before the read so the read sees fresh rows; if the item was never
    /// cached and the fetch failed or the device is offline, the local read throws
    /// InvalidOperationException.
    /// </summary>
    public async Task<ItemPageResponse?> GetPage(Guid itemId)
    {
        // If online, try to fetch fresh data from API and update local DB
        if (_connectivityService.IsOnline)
        {
            await TryGetPageFromApiAndUpdateLocal(itemId);
        }

        // Always read from local DB (either updated from API or pre-existing local data)
        return await GetPageFromLocalDb(itemId);
    }

    private async Task TryGetPageFromApiAndUpdateLocal(Guid itemId)
    {
        // Any exception is swallowed here, including a null response and database errors; since
        // changes are only written by the final SaveChangesAsync, a failure before that point
        // leaves the local data unchanged.
        try
        {
            // A null response is turned into an exception so it takes the same silent path as a
            // network failure.
            var response = await _internalApiHttpService.GetAsync<ItemPageResponse>($"{BaseUrlPrefix}/Page/{itemId}")
                ?? throw new InvalidOperationException($"Failed to retrieve item page for item {itemId}.");

            await UpdateLocalFromApiResponse(itemId, response);
        }
        catch
        {
            // API call failed, but we can still return local data if available
        }
    }

    /// <summary>
    /// Merges user, item, questions and purchases into one context and writes them with a single
    /// SaveChangesAsync at the end. For rows that already exist, only the fields assigned below are
    /// overwritten; their SyncStatus and other columns keep their stored values.
    /// </summary>
    private async Task UpdateLocalFromApiResponse(Guid itemId, ItemPageResponse response)
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();
        
        // Update or create the User
        var existingUser = await context.Users.FirstOrDefaultAsync(u => u.Id == response.User.Id);
        
        // A new user is stored as Synced with an empty RowVersion, as are the other rows created
        // from the response.
        if (existingUser == null)
        {
            var user = new User
            {
                Id = response.User.Id,
                FirstName = response.User.FirstName,
                LastName = response.User.LastName,
                SyncStatus = SyncStatus.Synced, // Data from server is already synced
                RowVersion = []
            };
            
            context.Users.Add(user);
        }
        else
        {
            // Update existing user data
            existingUser.FirstName = response.User.FirstName;
            // The existing user's SyncStatus is not touched, so a locally deleted user stays
            // deleted.
            existingUser.LastName = response.User.LastName;
        }

        // Update or create the Item
        var existingItem = await context.Items.FirstOrDefaultAsync(i => i.Id == itemId);
        
        if (existingItem == null)
        {
            var item = new Persistence.Entities.Item
            {
                Id = itemId,
                UserId = response.User.Id,
                Name = response.Item.Name,
                Details = response.Item.Details,
                SyncStatus = SyncStatus.Synced,
                RowVersion = [],
                Images = response.Item.Images?.Any() == true ? new Persistence.Entities.Item.ItemImages { Urls = [.. response.Item.Images] } : null,
                Links = response.Item.Links?.Any() == true ? new Persistence.Entities.Item.ItemLinks { Urls = [.. response.Item.Links] } : null,
                
            };

            context.Items.Add(item);

          
        }
        else
        {
            // Update existing item data
            existingItem.Name = response.Item.Name;
            // An existing item keeps its stored owner, images and links; only name and details are
            // refreshed.
            existingItem.Details = response.Item.Details;
        }

        // Update or create Questions
        if (response.Item.Questions?.Any() == true)
        {
            // Questions missing from the response are left in the local database; a null or empty
            // list skips this loop entirely.
            foreach (var questionDto in response.Item.Questions)
            {
                // One database query is issued per question in the response.
                var existingQuestion = await context.ItemQuestions.FirstOrDefaultAsync(q => q.Id == questionDto.Id);
                
                if (existingQuestion == null)
                {
                    var question = new ItemQuestion
                    {
                        Id = questionDto.Id,
                        ItemId = itemId,
                        UserId = questionDto.UserId,
                        QuestionText = questionDto.Text,
                        Created = questionDto.Created,
                        Answer = questionDto.Answer != null ? new ItemQuestion.QuestionAnswer
                        {
                            Answer = questionDto.Answer.Text,
                            Created = questionDto.Answer.Created
                        } : null,
                        SyncStatus = SyncStatus.Synced,
                        RowVersion = []
                    };
                    
                    context.ItemQuestions.Add(question);
                }
                else
                {
                    // Update existing question data
                    existingQuestion.QuestionText = questionDto.Text;
                    existingQuestion.Created = questionDto.Created;
                    // The answer is replaced by a new owned value, or cleared when the response
                    // has none.
                    existingQuestion.Answer = questionDto.Answer != null ? new ItemQuestion.QuestionAnswer
                    {
                        Answer = questionDto.Answer.Text,
                        Created = questionDto.Answer.Created
                    } : null;
                }
            }
        }

        // Handle ItemPurchases
        await TriggerItemPurchases(context, itemId, response.Item.PurchasedByUserIds);

        // Purchase changes made by TriggerItemPurchases are part of this same save.
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Reconciles the item's purchase rows with the given user list but does not save; the caller
    /// must call SaveChangesAsync on the same context. Example: existing rows for A and B (B marked
    /// Deleted) with list [B, C] removes A, restores B to Synced and adds C. A null list throws in
    /// ToHashSet.
    /// </summary>
    internal static async Task TriggerItemPurchases(AppDbContext context, Guid itemId, List<Guid> purchaserUserIds)
    {
        var existingPurchases = await context.ItemPurchases.Where(ip => ip.ItemId == itemId).ToListAsync();

        var purchaserIdsSet = purchaserUserIds.ToHashSet();
        var existingPurchaserIds = existingPurchases.Select(p => p.UserId).ToHashSet();

        // Remove purchases that are no longer in the list
        foreach (var existingPurchase in existingPurchases)
        {
            // Rows not in the list are removed outright rather than being marked Deleted.
            if (!purchaserIdsSet.Contains(existingPurchase.UserId))
            {
                context.ItemPurchases.Remove(existingPurchase);
            }
            else if (existingPurchase.SyncStatus == SyncStatus.Deleted)
            {
                // Restore if it was marked deleted but is now in the list
                existingPurchase.SyncStatus = SyncStatus.Synced;
            }
        }

        // Add purchases for users not yet in the list
        foreach (var purchaserId in purchaserIdsSet.Where(id => !existingPurchaserIds.Contains(id)))
        {
            // Version 7 GUIDs are time-ordered, so new purchase ids sort by creation time.
            await context.AddAsync(new ItemPurchase
            {
                Id = Guid.CreateVersion7(),
                ItemId = itemId,
                UserId = purchaserId,
                SyncStatus = SyncStatus.Synced,
                RowVersion = []
            });
        }
    }

    /// <summary>
    /// Builds the response only from local rows, skipping anything whose SyncStatus is Deleted.
    /// </summary>
    private async Task<ItemPageResponse?> GetPageFromLocalDb(Guid itemId)
    {
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        // Purchases are loaded with the item so PurchasedByUserIds can be filled without another
        // query.
        var localItem = await context.Items
            .Include(i =>i.ItemPurchases)
            .Where(i => i.SyncStatus != SyncStatus.Deleted)
            .FirstOrDefaultAsync(i => i.Id == itemId) 
            ?? throw new InvalidOperationException($"Item {itemId} not found in local database.");

        // A missing or deleted owner still yields a page, with Guid.Empty and "N/A" names.
        var user = await context.Users
            .Where(u => u.SyncStatus != SyncStatus.Deleted)
            .FirstOrDefaultAsync(u => u.Id == localItem.UserId);

        var userDto = new ItemPageResponse.UserDto
        {
            Id = user?.Id ?? Guid.Empty,
            FirstName = user?.FirstName ?? "N/A",
            LastName = user?.LastName ?? "N/A"
        };

        var questions = await context.ItemQuestions
            .Where(q => q.ItemId == itemId && q.SyncStatus != SyncStatus.Deleted)
            .ToListAsync();

        // Sorting happens in memory after loading, oldest question first; profile picture URLs are
        // not stored locally, so they are always null here.
        var questionDtos = questions
            .Select(q => new ItemPageResponse.QuestionDto
            {
                Id = q.Id,
                UserId = q.UserId,
                Created = q.Created,
                Text = q.QuestionText,
                UserProfilePictureUrl = null,
                Answer = q.Answer != null ? new ItemPageResponse.QuestionDto.AnswerDto
                {
                    Created= q.Answer.Created,
                    Text = q.Answer.Answer,
                    UserProfilePictureUrl = null,
                } : null
            })
            .OrderBy(q => q.Created)
            .ToList();

        var itemDto = new ItemPageResponse.ItemDto
        {
            Name = localItem.Name,
            Details = localItem.Details,
            PurchasedByUserIds = [.. localItem.ItemPurchases.Where(x => x.SyncStatus != SyncStatus.Deleted).Select(x => x.UserId)],
            Images = localItem.Images?.Urls ?? [],
            Links = localItem.Links?.Urls ?? [],
            Questions = questionDtos
        };

        return new()
        {
            User = userDto,
            Item = itemDto
        };
    }

    public async Task Unpurchase(Guid id)
    {
        // The connectivity check comes before any API call; an exception from the API call also
        // propagates and skips the sync.
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        // The id is sent in the path with a null body.
        await _internalApiHttpService.PatchAsync<object?, string>($"{BaseUrlPrefix}/Unpurchase/{id}", null);

        // Sync all after operation
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task Purchase(Guid id)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }

        // Same flow as Unpurchase: the server changes the purchase, and the sync then brings the
        // local rows up to date.
        await _internalApiHttpService.PatchAsync<object?, string>($"{BaseUrlPrefix}/Purchase/{id}", null);

        // Sync all after operation
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task CreateItemQuestion(CreateQuestionRequest request)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }
        // No local row is written here; the new question only reaches the local database through
        // the sync that follows.
        await _internalApiHttpService.PostAsync<object?, CreateQuestionRequest>($"{BaseUrlPrefix}/Question", request);

        // Sync all after operation
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task DeleteItemQuestion(Guid id)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }
        // The local question row stays until the sync that follows brings the deletion down from
        // the server.
        await _internalApiHttpService.DeleteAsync<object?>($"{BaseUrlPrefix}/Question/{id}");

        // Sync all after operation
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task CreateItemQuestionAnswer(CreateQuestionAnswerRequest request)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("This operation requires an internet connection.");
        }
        // As with questions, the answer appears locally only after SyncAllAsync completes.
        await _internalApiHttpService.PostAsync<object?, CreateQuestionAnswerRequest>($"{BaseUrlPrefix}/Question/Answer", request);

        // Sync all after operation
        await _syncCoordinator.SyncAllAsync();
    }
}
