// Stand-in for the BrameLin back-end server, which this code does not hold: the 17 sync endpoints.
using System.Security.Claims;
using BrameLin.Shared.Features._Shared;
using Microsoft.EntityFrameworkCore;
using EventSync = BrameLin.Shared.Features.Sync.Contracts.ItemEvent;
using FollowerSync = BrameLin.Shared.Features.Sync.Contracts.Follower;
using ItemSync = BrameLin.Shared.Features.Sync.Contracts.Item;
using JunctionSync = BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction;
using PurchaseSync = BrameLin.Shared.Features.Sync.Contracts.ItemPurchase;
using QuestionSync = BrameLin.Shared.Features.Sync.Contracts.ItemQuestion;
using TagSync = BrameLin.Shared.Features.Sync.Contracts.ItemTag;
using UserSync = BrameLin.Shared.Features.Sync.Contracts.User;

namespace BrameLinApi;

/// <summary>What a user may see and change, shared by the areas.</summary>
public static class Scope
{
    /// <summary>The users whose approval the caller has (their private items and "about me" are visible).</summary>
    public static Task<List<Guid>> Followed(Db db, Guid me) =>
        db.Followers.Where(f => f.FollowerUserId == me && f.IsApproved).Select(f => f.BeingFollowedUserId).ToListAsync();

    /// <summary>Own items, the items of users followed with approval, and the items the caller purchased.</summary>
    public static IQueryable<Item> Items(Db db, Guid me, List<Guid> followed) =>
        db.Items.Where(i => i.UserId == me || followed.Contains(i.UserId) || db.ItemPurchases.Any(p => p.ItemId == i.Id && p.UserId == me));

    public static async Task<Item> OwnItem(Db db, Guid id, Guid me)
    {
        var item = await db.Items.FindAsync(id) ?? throw new KeyNotFoundException("Item not found.");
        return item.UserId == me ? item : throw new UnauthorizedAccessException();
    }

    /// <summary>Another user's birthday with HideAge keeps day and month only (year 1).</summary>
    public static DateOnly? Birthday(User user, Guid me) =>
        user.HideAge && user.Id != me && user.Birthday is { } birthday ? birthday.AddYears(1 - birthday.Year) : user.Birthday;

    public static void AddEvent(Db db, Item item, ItemEventType type, string details = "") => db.ItemEvents.Add(new ItemEvent
    {
        Id = Guid.CreateVersion7(), ItemId = item.Id, Created = DateTime.UtcNow, EventType = type, Title = item.Name, Details = details,
    });

    /// <summary>Deletes an item with its junctions, purchases, questions and events, leaving a tombstone.</summary>
    public static void RemoveItem(Db db, Item item)
    {
        db.ItemTagJunctions.RemoveRange(db.ItemTagJunctions.Where(j => j.ItemId == item.Id));
        db.ItemPurchases.RemoveRange(db.ItemPurchases.Where(p => p.ItemId == item.Id));
        db.ItemQuestions.RemoveRange(db.ItemQuestions.Where(q => q.ItemId == item.Id));
        db.ItemEvents.RemoveRange(db.ItemEvents.Where(e => e.ItemId == item.Id));
        db.Items.Remove(item);
        db.Tombstones.Add(new Tombstone { Id = item.Id });
    }

    public static void RemoveTag(Db db, ItemTag tag)
    {
        db.ItemTagJunctions.RemoveRange(db.ItemTagJunctions.Where(j => j.TagId == tag.Id));
        db.ItemTags.Remove(tag);
        db.Tombstones.Add(new Tombstone { Id = tag.Id });
    }

    public static Task<List<Guid>> Tombstoned(Db db, IEnumerable<Guid> sent)
    {
        var ids = sent.ToList();
        return db.Tombstones.Where(t => ids.Contains(t.Id)).Select(t => t.Id).ToListAsync();
    }

    /// <summary>Client ids that are no live row in scope (for the syncs whose client keeps local cache rows).</summary>
    public static List<Guid> NotIn<T>(IEnumerable<Guid> sent, List<T> live) where T : Row
    {
        var ids = live.Select(r => r.Id).ToHashSet();
        return sent.Where(id => !ids.Contains(id)).Distinct().ToList();
    }
}

public static class SyncEndpoints
{
    public static void Map(RouteGroupBuilder sync)
    {
        sync.MapPost("User/Sync", async (UserSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var followed = await Scope.Followed(db, me);
            var items = Scope.Items(db, me, followed);
            // The caller, and every user the later syncs' rows point at, and the users the client already holds.
            var ids = new HashSet<Guid>(followed) { me };
            ids.UnionWith(request.LocalUsers.Select(u => u.Id));
            ids.UnionWith(await items.Select(i => i.UserId).ToListAsync());
            ids.UnionWith(await db.ItemPurchases.Where(p => items.Any(i => i.Id == p.ItemId)).Select(p => p.UserId).ToListAsync());
            ids.UnionWith(await db.ItemQuestions.Where(q => items.Any(i => i.Id == q.ItemId)).Select(q => q.UserId).ToListAsync());
            foreach (var f in await db.Followers.Where(f => f.FollowerUserId == me || f.BeingFollowedUserId == me).ToListAsync())
            {
                ids.Add(f.FollowerUserId);
                ids.Add(f.BeingFollowedUserId);
            }
            var users = await db.Users.Where(u => ids.Contains(u.Id)).ToListAsync();
            return new UserSync.Responses.SyncResponse
            {
                Users = users.Select(u => ToUserDto(u, me, followed)).ToList(),
                DeletedUserIds = await Scope.Tombstoned(db, request.LocalUsers.Select(u => u.Id)),
            };
        });

        sync.MapPatch("User/Update/{id:guid}", async (Guid id, UserSync.Requests.UpdateRequest request, Db db, ClaimsPrincipal principal) =>
        {
            if (id != principal.Id()) throw new UnauthorizedAccessException();
            var user = await db.Users.FindAsync(id) ?? throw new KeyNotFoundException("This user does not exist.");
            if (await db.Users.AnyAsync(u => u.Id != id && u.UserName == request.UserName))
                throw new Base.API.Exceptions.BusinessException("This user name is already taken.");
            // Email (Settings/ChangeEmailAddress), Archived (Settings/ArchiveAccount) and the picture
            // (Profile/Update/ProfilePicture) have their own endpoints, so the values sent here are not taken.
            user.UserName = request.UserName;
            user.FirstName = request.FirstName;
            user.LastName = request.LastName;
            user.Birthday = request.Birthday;
            user.Address = request.Address;
            user.PhoneNumber = request.PhoneNumber;
            user.AllowPublicLink = request.AllowPublicLink;
            user.ApproveFollowers = request.ApproveFollowers;
            user.HideFromSearch = request.HideFromSearch;
            user.HideItemUpdates = request.HideItemUpdates;
            user.HidePurchasedItems = request.HidePurchasedItems;
            user.HideAge = request.HideAge;
            user.ReceiveEmailNotifications = request.ReceiveEmailNotifications;
            user.AgreeToMarketingCommunications = request.AgreeToMarketingCommunications;
            user.AdditionalInformation = new(request.AdditionalInformation ?? []);
            user.StockingFillers = [.. request.StockingFillers ?? []];
            user.LastActive = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPost("Item/Sync", async (ItemSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var items = await Scope.Items(db, me, await Scope.Followed(db, me)).ToListAsync();
            // Besides deleted items, the client's copies of items it may no longer see (after an unfollow):
            // out of scope and not public. Unknown ids are left alone: they may be items whose Create failed.
            var sent = request.LocalItems.Select(i => i.Id).ToList();
            var hidden = await db.Items.Where(i => sent.Contains(i.Id)
                && (i.IsPrivate || !db.Users.Any(u => u.Id == i.UserId && u.AllowPublicLink && !u.Archived))).Select(i => i.Id).ToListAsync();
            return new ItemSync.Responses.SyncResponse
            {
                Items = items.Select(i => new ItemSync.Responses.SyncResponse.ItemDto
                {
                    Id = i.Id, RowVersion = i.RowVersion, UserId = i.UserId, Name = i.Name, Details = i.Details,
                    IsPrivate = i.IsPrivate, AllowMultiplePurchases = i.AllowMultiplePurchases, Links = i.Links, Images = i.Images,
                }).ToList(),
                DeletedItemIds = [.. await Scope.Tombstoned(db, sent), .. hidden.Where(id => !items.Any(i => i.Id == id))],
            };
        });

        sync.MapPost("Item/Create", async (ItemSync.Requests.CreateRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            // A retried create finds its item already there.
            if (await db.Items.FindAsync(request.Id) is { } existing)
                return existing.UserId == me ? Results.NoContent() : throw new UnauthorizedAccessException();
            var item = new Item
            {
                Id = request.Id, UserId = me, Name = request.Name, Details = request.Details, IsPrivate = request.IsPrivate,
                AllowMultiplePurchases = request.AllowMultiplePurchases, Images = request.Images ?? [], Links = request.Links ?? [],
            };
            db.Items.Add(item);
            Scope.AddEvent(db, item, ItemEventType.Created);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPatch("Item/Update/{id:guid}", async (Guid id, ItemSync.Requests.UpdateRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var item = await Scope.OwnItem(db, id, principal.Id());
            item.Name = request.Name;
            item.Details = request.Details;
            item.IsPrivate = request.IsPrivate;
            item.AllowMultiplePurchases = request.AllowMultiplePurchases;
            item.Images = request.Images ?? [];
            item.Links = request.Links ?? [];
            Scope.AddEvent(db, item, ItemEventType.Updated);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapDelete("Item/Delete/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            if (await db.Items.FindAsync(id) is null) return Results.NoContent();
            Scope.RemoveItem(db, await Scope.OwnItem(db, id, principal.Id()));
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPost("ItemTag/Sync", async (TagSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var followed = await Scope.Followed(db, me);
            var tags = await db.ItemTags.Where(t => t.UserId == me || followed.Contains(t.UserId)).ToListAsync();
            return new TagSync.Responses.SyncResponse
            {
                ItemTags = tags.Select(t => new TagSync.Responses.SyncResponse.ItemTagDto { Id = t.Id, RowVersion = t.RowVersion, UserId = t.UserId, Name = t.Name }).ToList(),
                DeletedItemTagIds = await Scope.Tombstoned(db, request.LocalItemTags.Select(t => t.Id)),
            };
        });

        sync.MapPost("ItemTag/Create", async (TagSync.Requests.CreateTagRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            if (await db.ItemTags.FindAsync(request.Id) is { } existing)
                return existing.UserId == me ? Results.NoContent() : throw new UnauthorizedAccessException();
            db.ItemTags.Add(new ItemTag { Id = request.Id, UserId = me, Name = request.Name });
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPatch("ItemTag/Update/{id:guid}", async (Guid id, TagSync.Requests.UpdateTagRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var tag = await db.ItemTags.FindAsync(id) ?? throw new KeyNotFoundException("Tag not found.");
            if (tag.UserId != principal.Id()) throw new UnauthorizedAccessException();
            tag.Name = request.Name;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapDelete("ItemTag/Delete/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            if (await db.ItemTags.FindAsync(id) is not { } tag) return Results.NoContent();
            if (tag.UserId != principal.Id()) throw new UnauthorizedAccessException();
            Scope.RemoveTag(db, tag);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPost("ItemTagJunction/Sync", async (JunctionSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var items = Scope.Items(db, me, await Scope.Followed(db, me));
            var junctions = await db.ItemTagJunctions.Where(j => items.Any(i => i.Id == j.ItemId)).ToListAsync();
            return new JunctionSync.Responses.SyncResponse
            {
                ItemTagJunctions = junctions.Select(j => new JunctionSync.Responses.SyncResponse.ItemTagJunctionDto { Id = j.Id, RowVersion = j.RowVersion, ItemId = j.ItemId, TagId = j.TagId }).ToList(),
                DeletedItemTagJunctionIds = Scope.NotIn(request.LocalItemTagJunctions.Select(j => j.Id), junctions),
            };
        });

        sync.MapPost("ItemTagJunction/Create", async (JunctionSync.Requests.CreateItemTagJunctionRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            await Scope.OwnItem(db, request.ItemId, me);
            var tag = await db.ItemTags.FindAsync(request.TagId) ?? throw new KeyNotFoundException("Tag not found.");
            if (tag.UserId != me) throw new UnauthorizedAccessException();
            if (!await db.ItemTagJunctions.AnyAsync(j => j.Id == request.Id || (j.ItemId == request.ItemId && j.TagId == request.TagId)))
            {
                db.ItemTagJunctions.Add(new ItemTagJunction { Id = request.Id, ItemId = request.ItemId, TagId = request.TagId });
                await db.SaveChangesAsync();
            }
            return Results.NoContent();
        });

        sync.MapDelete("ItemTagJunction/Delete/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            if (await db.ItemTagJunctions.FindAsync(id) is not { } junction) return Results.NoContent();
            await Scope.OwnItem(db, junction.ItemId, principal.Id());
            db.ItemTagJunctions.Remove(junction);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        sync.MapPost("ItemEvent/Sync", async (EventSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var events = await db.ItemEvents.Where(e => db.Items.Any(i => i.Id == e.ItemId && i.UserId == me)).ToListAsync();
            return new EventSync.Responses.SyncResponse
            {
                ItemEvents = events.Select(e => new EventSync.Responses.SyncResponse.ItemEventDto
                {
                    Id = e.Id, RowVersion = e.RowVersion, ItemId = e.ItemId, Created = e.Created, EventType = e.EventType, Title = e.Title, Details = e.Details,
                }).ToList(),
                DeletedItemEventIds = Scope.NotIn(request.LocalItemEvents.Select(e => e.Id), events),
            };
        });

        sync.MapPost("ItemPurchase/Sync", async (PurchaseSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var items = Scope.Items(db, me, await Scope.Followed(db, me));
            var purchases = await db.ItemPurchases.Where(p => items.Any(i => i.Id == p.ItemId)).ToListAsync();
            return new PurchaseSync.Responses.SyncResponse
            {
                ItemPurchases = purchases.Select(p => new PurchaseSync.Responses.SyncResponse.ItemPurchaseDto { Id = p.Id, RowVersion = p.RowVersion, UserId = p.UserId, ItemId = p.ItemId }).ToList(),
                DeletedItemPurchaseIds = Scope.NotIn(request.LocalItemPurchases.Select(p => p.Id), purchases),
            };
        });

        sync.MapPost("ItemQuestion/Sync", async (QuestionSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var items = Scope.Items(db, me, await Scope.Followed(db, me));
            var questions = await db.ItemQuestions.Where(q => items.Any(i => i.Id == q.ItemId)).ToListAsync();
            return new QuestionSync.Responses.SyncResponse
            {
                ItemQuestions = questions.Select(q => new QuestionSync.Responses.SyncResponse.ItemQuestionDto
                {
                    Id = q.Id, RowVersion = q.RowVersion, UserId = q.UserId, ItemId = q.ItemId, QuestionText = q.QuestionText, Created = q.Created,
                    Answer = q.Answer is null ? null : new() { Answer = q.Answer, Created = q.AnswerCreated!.Value },
                }).ToList(),
                DeletedItemQuestionIds = Scope.NotIn(request.LocalItemQuestions.Select(q => q.Id), questions),
            };
        });

        sync.MapPost("Follower/Sync", async (FollowerSync.Requests.SyncRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var followed = await Scope.Followed(db, me);
            var rows = await db.Followers.Where(f => f.FollowerUserId == me || f.BeingFollowedUserId == me).ToListAsync();
            var others = rows.Select(f => f.FollowerUserId == me ? f.BeingFollowedUserId : f.FollowerUserId).ToHashSet();
            var users = await db.Users.Where(u => others.Contains(u.Id)).ToListAsync();
            return new FollowerSync.Responses.SyncResponse
            {
                Followers = rows.Select(f => new FollowerSync.Responses.SyncResponse.FollowerDto
                {
                    Id = f.Id, RowVersion = f.RowVersion, BeingFollowedUserId = f.BeingFollowedUserId, FollowerUserId = f.FollowerUserId, IsApproved = f.IsApproved,
                }).ToList(),
                DeletedFollowerIds = Scope.NotIn(request.LocalFollowers.Select(f => f.Id), rows),
                // Only the other party of each row: the caller's own row comes from the User sync alone.
                Users = users.Select(u => ToFollowerUserDto(ToUserDto(u, me, followed))).ToList(),
            };
        });
    }

    /// <summary>The caller gets everything; others no e-mail, and personal details only for users who approved the caller.</summary>
    private static UserSync.Responses.SyncResponse.UserDto ToUserDto(User u, Guid me, List<Guid> followed)
    {
        var personal = u.Id == me || followed.Contains(u.Id);
        return new()
        {
            Id = u.Id, RowVersion = u.RowVersion, UserName = u.UserName, Email = u.Id == me ? u.Email : null,
            FirstName = u.FirstName, LastName = u.LastName, Created = u.Created, LastActive = u.LastActive,
            Archived = u.Archived, ArchivedSince = u.ArchivedSince,
            Birthday = personal ? Scope.Birthday(u, me) : null, Address = personal ? u.Address : null, PhoneNumber = personal ? u.PhoneNumber : null,
            AllowPublicLink = u.AllowPublicLink, ApproveFollowers = u.ApproveFollowers, HideFromSearch = u.HideFromSearch,
            HideItemUpdates = u.HideItemUpdates, HidePurchasedItems = u.HidePurchasedItems, HideAge = u.HideAge,
            ReceiveEmailNotifications = u.ReceiveEmailNotifications, AgreeToMarketingCommunications = u.AgreeToMarketingCommunications,
            AgreeToTermsOfUseAndPrivacyPolicy = u.AgreeToTermsOfUseAndPrivacyPolicy, ProfilePictureUrl = u.ProfilePictureUrl,
            AdditionalInformation = personal ? u.AdditionalInformation : [], StockingFillers = personal ? u.StockingFillers : [],
        };
    }

    private static FollowerSync.Responses.SyncResponse.UserDto ToFollowerUserDto(UserSync.Responses.SyncResponse.UserDto u) => new()
    {
        Id = u.Id, RowVersion = u.RowVersion, UserName = u.UserName!, Email = u.Email!, FirstName = u.FirstName, LastName = u.LastName,
        Created = u.Created!.Value, LastActive = u.LastActive!.Value, Archived = u.Archived!.Value, ArchivedSince = u.ArchivedSince,
        Birthday = u.Birthday, Address = u.Address, PhoneNumber = u.PhoneNumber,
        AllowPublicLink = u.AllowPublicLink!.Value, ApproveFollowers = u.ApproveFollowers!.Value, HideFromSearch = u.HideFromSearch!.Value,
        HideItemUpdates = u.HideItemUpdates!.Value, HidePurchasedItems = u.HidePurchasedItems!.Value, HideAge = u.HideAge!.Value,
        ReceiveEmailNotifications = u.ReceiveEmailNotifications!.Value, AgreeToMarketingCommunications = u.AgreeToMarketingCommunications!.Value,
        AgreeToTermsOfUseAndPrivacyPolicy = u.AgreeToTermsOfUseAndPrivacyPolicy!.Value, ProfilePictureUrl = u.ProfilePictureUrl,
        AdditionalInformation = u.AdditionalInformation!, StockingFillers = u.StockingFillers!,
    };
}
