// Stand-in for the BrameLin back-end server, which this code does not hold: the Mine, Purchased and Details pages, uploads.
using System.Security.Claims;
using BrameLin.Shared.Features._Shared;
using BrameLin.Shared.Features.Item.Details.Contracts.Responses;
using BrameLin.Shared.Features.Item.Mine.Contracts.Responses;
using BrameLin.Shared.Features.Item.Purchased.Contracts.Responses;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;

namespace BrameLinApi;

/// <summary>Uploaded files, kept in the data folder and served anonymously at /files/{name}.</summary>
public class Files(string folder)
{
    public async Task<string> Save(HttpRequest request, IFormFile file)
    {
        var name = $"{Guid.CreateVersion7()}{Path.GetExtension(file.FileName)}";
        await using (var stream = File.Create(Path.Combine(folder, name)))
        {
            await file.CopyToAsync(stream);
        }
        return $"{request.Scheme}://{request.Host}{request.PathBase}/files/{name}";
    }

    /// <summary>The client sends the ids of an upload as request headers.</summary>
    public static Guid Header(HttpRequest request, string name) => Guid.TryParse(request.Headers[name], out var id)
        ? id : throw new Base.API.Exceptions.BusinessException($"The {name} header is missing.");

    /// <summary>The userId header, which must name the signed-in user.</summary>
    public static Guid UploaderId(HttpRequest request, ClaimsPrincipal principal) =>
        Header(request, "userId") == principal.Id() ? principal.Id() : throw new UnauthorizedAccessException();

    public IResult Serve(string name)
    {
        var path = Path.Combine(folder, Path.GetFileName(name));
        if (!File.Exists(path)) throw new KeyNotFoundException("File not found.");
        return Results.File(path, new FileExtensionContentTypeProvider().TryGetContentType(path, out var type) ? type : "application/octet-stream");
    }
}

public static class ItemEndpoints
{
    public static void Map(RouteGroupBuilder items)
    {
        items.MapGet("Mine/GetPage", async (Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var mine = await db.Items.Where(i => i.UserId == me).ToListAsync();
            var junctions = await db.ItemTagJunctions.Where(j => db.Items.Any(i => i.Id == j.ItemId && i.UserId == me)).ToListAsync();
            var purchased = await db.ItemPurchases.Where(p => db.Items.Any(i => i.Id == p.ItemId && i.UserId == me)).Select(p => p.ItemId).ToListAsync();
            var tags = await db.ItemTags.Where(t => t.UserId == me).ToListAsync();
            return new MinePageResponse
            {
                Items = mine.Select(i => new MinePageResponse.Item
                {
                    Id = i.Id, Name = i.Name, HasBeenPurchased = purchased.Contains(i.Id), RowVersion = i.RowVersion,
                    Tags = junctions.Where(j => j.ItemId == i.Id).Select(j => j.TagId).ToList(),
                }).ToList(),
                Tags = tags.Select(t => new MinePageResponse.Tag { Id = t.Id, Name = t.Name, RowVersion = t.RowVersion }).ToList(),
            };
        });

        items.MapGet("Purchased/GetPage", async (Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var purchased = await db.Items.Where(i => db.ItemPurchases.Any(p => p.ItemId == i.Id && p.UserId == me))
                .Join(db.Users, i => i.UserId, u => u.Id, (i, u) => new { Item = i, Owner = u }).ToListAsync();
            return new PurchasedPageResponse
            {
                Items = purchased.Select(x => new PurchasedPageResponse.Item
                {
                    Id = x.Item.Id, Name = x.Item.Name, RowVersion = x.Item.RowVersion,
                    User = new() { Id = x.Owner.Id, UserName = x.Owner.UserName, FirstName = x.Owner.FirstName, LastName = x.Owner.LastName },
                }).ToList(),
            };
        });

        items.MapGet("Details/GetPage/{itemId:guid}", async (Guid itemId, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var item = await Scope.OwnItem(db, itemId, me);
            var owner = (await db.Users.FindAsync(me))!;
            var questions = await db.ItemQuestions.Where(q => q.ItemId == itemId).OrderBy(q => q.Created)
                .Join(db.Users, q => q.UserId, u => u.Id, (q, u) => new { Question = q, Asker = u }).ToListAsync();
            return new DetailsPageResponse
            {
                Item = new()
                {
                    Name = item.Name, Details = item.Details, Images = item.Images, Links = item.Links,
                    IsPrivate = item.IsPrivate, AllowMultiplePurchases = item.AllowMultiplePurchases,
                    Tags = await db.ItemTagJunctions.Where(j => j.ItemId == itemId).Select(j => j.TagId).ToListAsync(),
                    PurchasedByUserIds = await db.ItemPurchases.Where(p => p.ItemId == itemId).Select(p => p.UserId).ToListAsync(),
                    User = new() { Id = owner.Id, FirstName = owner.FirstName, LastName = owner.LastName, HideItemUpdates = owner.HideItemUpdates },
                    Questions = questions.Select(x => new DetailsPageResponse.ItemDto.Question
                    {
                        Id = x.Question.Id, Created = x.Question.Created, Text = x.Question.QuestionText, UserProfilePictureUrl = x.Asker.ProfilePictureUrl,
                        Answer = x.Question.Answer is null ? null
                            : new() { Created = x.Question.AnswerCreated!.Value, Text = x.Question.Answer, UserProfilePictureUrl = owner.ProfilePictureUrl },
                    }).ToList(),
                },
                Tags = await db.ItemTags.Where(t => t.UserId == me).Select(t => new DetailsPageResponse.Tag { Id = t.Id, Name = t.Name }).ToListAsync(),
            };
        });

        items.MapPatch("Details/UnpurchaseItem/{id:guid}", async (Guid id, Db db, ClaimsPrincipal principal) =>
        {
            var item = await Scope.OwnItem(db, id, principal.Id());
            db.ItemPurchases.RemoveRange(db.ItemPurchases.Where(p => p.ItemId == id));
            Scope.AddEvent(db, item, ItemEventType.Unpurchased);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        items.MapPost("Details/ImageUpload", async (HttpRequest request, IFormFile file, Db db, Files files, ClaimsPrincipal principal) =>
        {
            var item = await Scope.OwnItem(db, Files.Header(request, "itemId"), Files.UploaderId(request, principal));
            var url = await files.Save(request, file);
            item.Images = [.. item.Images, url];
            await db.SaveChangesAsync();
            return Results.Json(url);
        }).DisableAntiforgery();
    }
}
