// Stand-in for the BrameLin back-end server, which this code does not hold: own profile and settings.
using System.Security.Claims;
using System.Text.Json;
using Base.API.Exceptions;
using BrameLin.Shared.Features.Profile.Contracts.Responses;
using BrameLin.Shared.Features.Settings.Contracts.Requests;
using BrameLin.Shared.Features.Settings.Contracts.Responses;
using Microsoft.EntityFrameworkCore;

namespace BrameLinApi;

public static class ProfileEndpoints
{
    public static void Map(RouteGroupBuilder features)
    {
        features.MapGet("Profile", async (Db db, Mailer mailer, ClaimsPrincipal principal) =>
        {
            var (user, total, purchased, events) = await Load(db, principal.Id());
            return new ProfilePageResponse
            {
                Id = user.Id, UserName = user.UserName, FirstName = user.FirstName, LastName = user.LastName, EmailAddress = user.Email,
                PhoneNumber = user.PhoneNumber, Birthday = user.Birthday, Address = user.Address, ProfilePictureUrl = user.ProfilePictureUrl,
                TotalItems = total, PurchasedItems = purchased, PublicLink = mailer.Link($"Public/{user.UserName}"),
                AdditionalInformation = user.AdditionalInformation, StockingFillers = user.StockingFillers,
                ItemEvents = events.Select(e => new ProfilePageResponse.ItemEvent
                {
                    ItemId = e.ItemId, EventTitle = e.Title, EventType = e.EventType, Created = e.Created, EventDetails = e.Details,
                }).ToList(),
            };
        });

        features.MapGet("Profile/Update/GetPage", async (Db db, Mailer mailer, ClaimsPrincipal principal) =>
        {
            var (user, total, purchased, events) = await Load(db, principal.Id());
            return new UpdateProfilePageResponse
            {
                Id = user.Id, UserName = user.UserName, FirstName = user.FirstName, LastName = user.LastName, EmailAddress = user.Email,
                PhoneNumber = user.PhoneNumber, Birthday = user.Birthday, Address = user.Address, ProfilePictureUrl = user.ProfilePictureUrl,
                TotalItems = total, PurchasedItems = purchased, PublicLink = mailer.Link($"Public/{user.UserName}"),
                AdditionalInformation = user.AdditionalInformation, StockingFillers = user.StockingFillers,
                ItemEvents = events.Select(e => new UpdateProfilePageResponse.ItemEvent
                {
                    ItemId = e.ItemId, EventTitle = e.Title, EventType = e.EventType, Created = e.Created, EventDetails = e.Details,
                }).ToList(),
            };
        });

        // The client ignores the returned address and reads the picture from the next User sync.
        features.MapPost("Profile/Update/ProfilePicture", async (HttpRequest request, IFormFile file, Db db, Files files, ClaimsPrincipal principal) =>
        {
            var user = (await db.Users.FindAsync(Files.UploaderId(request, principal)))!;
            user.ProfilePictureUrl = await files.Save(request, file);
            await db.SaveChangesAsync();
            return Results.Json(user.ProfilePictureUrl);
        }).DisableAntiforgery();

        features.MapGet("Settings/GetPage", async (Db db, ClaimsPrincipal principal) =>
        {
            var user = (await db.Users.FindAsync(principal.Id()))!;
            return new SettingsPageResponse
            {
                EmailAddress = user.Email, AllowPublicLink = user.AllowPublicLink, ApproveFollowers = user.ApproveFollowers,
                HideFromSearch = user.HideFromSearch, ItemUpdates = user.HideItemUpdates, HidePurchasedItems = user.HidePurchasedItems,
                HideAge = user.HideAge, ReceiveEmailNotifications = user.ReceiveEmailNotifications,
                AgreeToMarketingCommunications = user.AgreeToMarketingCommunications,
            };
        });

        features.MapPost("Settings/ChangeEmailAddress", async (ChangeEmailAddressRequest request, Db db, Mailer mailer, ClaimsPrincipal principal) =>
        {
            var user = (await db.Users.FindAsync(principal.Id()))!;
            if (await db.Users.AnyAsync(u => u.Id != user.Id && u.Email == request.EmailAddress))
                throw new BusinessException("The email address is already in use.");
            user.Email = request.EmailAddress;
            user.EmailConfirmed = false;
            user.EmailToken = Tokens.NewSecret();
            await db.SaveChangesAsync();
            mailer.SendEmailConfirmation(user, "Confirm your new email address");
            return Results.NoContent();
        });

        features.MapPost("Settings/ChangePassword", async (ChangePasswordRequest request, Db db, ClaimsPrincipal principal) =>
        {
            var user = (await db.Users.FindAsync(principal.Id()))!;
            if (!AuthEndpoints.PasswordMatches(user, request.CurrentPassword)) throw new BusinessException("The password is incorrect.");
            AuthEndpoints.SetPassword(user, request.NewPassword);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        features.MapPost("Settings/EmailAccountData", async (Db db, Mailer mailer, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var user = (await db.Users.FindAsync(me))!;
            var data = new
            {
                user.Id, user.UserName, user.Email, user.FirstName, user.LastName, user.Created, user.Birthday, user.Address,
                user.PhoneNumber, user.AdditionalInformation, user.StockingFillers, user.ProfilePictureUrl,
                Items = await db.Items.Where(i => i.UserId == me).Select(i => new { i.Id, i.Name, i.Details, i.IsPrivate, i.Links, i.Images }).ToListAsync(),
                Tags = await db.ItemTags.Where(t => t.UserId == me).Select(t => t.Name).ToListAsync(),
                Following = await db.Followers.Where(f => f.FollowerUserId == me).Join(db.Users, f => f.BeingFollowedUserId, u => u.Id, (f, u) => u.UserName).ToListAsync(),
                Followers = await db.Followers.Where(f => f.BeingFollowedUserId == me).Join(db.Users, f => f.FollowerUserId, u => u.Id, (f, u) => u.UserName).ToListAsync(),
            };
            mailer.Send(user.Email, "Your account data", $"Hello {user.FirstName},\n\nhere is the data we hold for your account:\n" +
                JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            return Results.NoContent();
        });

        features.MapPost("Settings/ArchiveAccount", async (Db db, ClaimsPrincipal principal) =>
        {
            var user = (await db.Users.FindAsync(principal.Id()))!;
            user.Archived = true;
            user.ArchivedSince = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    private static async Task<(User User, int Total, int Purchased, List<ItemEvent> Events)> Load(Db db, Guid me)
    {
        var user = (await db.Users.FindAsync(me))!;
        var itemIds = await db.Items.Where(i => i.UserId == me).Select(i => i.Id).ToListAsync();
        var purchased = await db.ItemPurchases.Where(p => itemIds.Contains(p.ItemId)).Select(p => p.ItemId).Distinct().CountAsync();
        var events = await db.ItemEvents.Where(e => itemIds.Contains(e.ItemId)).OrderByDescending(e => e.Created).ToListAsync();
        return (user, itemIds.Count, purchased, events);
    }
}
