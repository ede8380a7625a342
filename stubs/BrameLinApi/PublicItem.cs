// Stand-in for the BrameLin back-end server, which this code does not hold: the public item page, purchases, questions.
using System.Security.Claims;
using Base.API.Exceptions;
using BrameLin.Shared.Features._Shared;
using BrameLin.Shared.Features.Public.Item.Contracts.Requests;
using BrameLin.Shared.Features.Public.Item.Contracts.Responses;
using BrameLin.Shared.Resources;
using Microsoft.EntityFrameworkCore;

namespace BrameLinApi;

public static class PublicItemEndpoints
{
    public static void Map(RouteGroupBuilder publicItem)
    {
        // Signed-out visitors may open a public item.
        publicItem.MapGet("Page/{itemId:guid}", async (Guid itemId, Db db, ClaimsPrincipal principal) =>
        {
            var (item, owner) = await Visible(db, itemId, principal.IdOrNull());
            var questions = await db.ItemQuestions.Where(q => q.ItemId == itemId).OrderBy(q => q.Created)
                .Join(db.Users, q => q.UserId, u => u.Id, (q, u) => new { Question = q, Asker = u }).ToListAsync();
            return new ItemPageResponse
            {
                User = new() { Id = owner.Id, FirstName = owner.FirstName, LastName = owner.LastName },
                Item = new()
                {
                    Name = item.Name, Details = item.Details, Images = item.Images, Links = item.Links,
                    PurchasedByUserIds = await db.ItemPurchases.Where(p => p.ItemId == itemId).Select(p => p.UserId).ToListAsync(),
                    Questions = questions.Select(x => new ItemPageResponse.QuestionDto
                    {
                        Id = x.Question.Id, UserId = x.Question.UserId, Created = x.Question.Created, Text = x.Question.QuestionText,
                        UserProfilePictureUrl = x.Asker.ProfilePictureUrl,
                        Answer = x.Question.Answer is null ? null
                            : new() { Created = x.Question.AnswerCreated!.Value, Text = x.Question.Answer, UserProfilePictureUrl = owner.ProfilePictureUrl },
                    }).ToList(),
                },
            };
        }).AllowAnonymous();

        var signedIn = publicItem.MapGroup("").RequireAuthorization(Constants.STANDARD_POLICY);

        signedIn.MapPatch("Purchase/{id:guid}", async (Guid id, Db db, Mailer mailer, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var (item, owner) = await Visible(db, id, me);
            if (owner.Id == me) throw new BusinessException("You cannot purchase an item on your own list.");
            var purchasers = await db.ItemPurchases.Where(p => p.ItemId == id).Select(p => p.UserId).ToListAsync();
            if (purchasers.Contains(me)) return Results.NoContent();
            if (purchasers.Count > 0 && !item.AllowMultiplePurchases)
                throw new BusinessException("Somebody has already indicated that they have purchased this!");
            db.ItemPurchases.Add(new ItemPurchase { Id = Guid.CreateVersion7(), UserId = me, ItemId = id });
            Scope.AddEvent(db, item, ItemEventType.Purchased);
            await db.SaveChangesAsync();
            if (owner.ReceiveEmailNotifications)
            {
                mailer.Send(owner.Email, "Somebody has purchased an item on your list",
                    $"Hello {owner.FirstName},\n\nsomebody has indicated that they have purchased \"{item.Name}\" from your list.\n" +
                    mailer.Link($"ItemDetails/{item.Id}"));
            }
            return Results.NoContent();
        });

        signedIn.MapPatch("Unpurchase/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var item = await db.Items.FindAsync(id) ?? throw new KeyNotFoundException("Item not found.");
            // The purchaser withdraws their own purchase; the owner clears them all; nobody else may.
            var purchases = await db.ItemPurchases.Where(p => p.ItemId == id && (p.UserId == me || item.UserId == me)).ToListAsync();
            if (purchases.Count == 0 && item.UserId != me) throw new UnauthorizedAccessException();
            db.ItemPurchases.RemoveRange(purchases);
            Scope.AddEvent(db, item, ItemEventType.Unpurchased);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        signedIn.MapPost("Question", async (CreateQuestionRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var (item, owner) = await Visible(db, request.ItemId, me);
            if (owner.Id == me) throw new UnauthorizedAccessException();
            db.ItemQuestions.Add(new ItemQuestion { Id = Guid.CreateVersion7(), UserId = me, ItemId = item.Id, QuestionText = request.QuestionText, Created = DateTime.UtcNow });
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        signedIn.MapDelete("Question/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            if (await db.ItemQuestions.FindAsync(id) is not { } question) return Results.NoContent();
            if (question.UserId != me && !await db.Items.AnyAsync(i => i.Id == question.ItemId && i.UserId == me)) throw new UnauthorizedAccessException();
            db.ItemQuestions.Remove(question);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        signedIn.MapPost("Question/Answer", async (CreateQuestionAnswerRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var question = await db.ItemQuestions.FirstOrDefaultAsync(q => q.Id == request.QuestionId && q.ItemId == request.ItemId)
                ?? throw new KeyNotFoundException("Question not found.");
            await Scope.OwnItem(db, question.ItemId, principal.Id());
            question.Answer = request.AnswerText;
            question.AnswerCreated = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// The item and its owner, if the caller may see it: their own, an approved follower's view, one they
    /// purchased, or a public item of a user with a public link.
    /// </summary>
    private static async Task<(Item Item, User Owner)> Visible(Db db, Guid itemId, Guid? me)
    {
        var item = await db.Items.FindAsync(itemId) ?? throw new KeyNotFoundException("Item not found.");
        var owner = (await db.Users.FindAsync(item.UserId))!;
        var visible = owner.Id == me
            || (!owner.Archived && owner.AllowPublicLink && !item.IsPrivate)
            || await db.Followers.AnyAsync(f => f.FollowerUserId == me && f.BeingFollowedUserId == owner.Id && f.IsApproved)
            || await db.ItemPurchases.AnyAsync(p => p.ItemId == itemId && p.UserId == me);
        return visible ? (item, owner) : throw new KeyNotFoundException("Item not found.");
    }
}
