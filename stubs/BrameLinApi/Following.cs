// Stand-in for the BrameLin back-end server, which this code does not hold: following, search and the public profile.
using System.Security.Claims;
using Base.API.Exceptions;
using BrameLin.Shared.Features.Following.Contracts.Responses;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.Shared.Resources;
using Microsoft.EntityFrameworkCore;
using FollowerDto = BrameLin.Shared.Features.Following.Contracts.Responses.FollowingPageResponse.Follower;
using FollowingDto = BrameLin.Shared.Features.Following.Contracts.Responses.FollowingPageResponse.Following;

namespace BrameLinApi;

public static class FollowingEndpoints
{
    public static void Map(RouteGroupBuilder features, RouteGroupBuilder publicProfile)
    {
        var following = features.MapGroup("Following");

        following.MapGet("GetPage", async (Db db, ClaimsPrincipal principal) =>
            new FollowingPageResponse { Followings = await Followings(db, principal.Id()), Followers = await Followers(db, principal.Id()) });

        following.MapGet("GetFollowingsForFollowingPage", async (Db db, ClaimsPrincipal principal) =>
            new FollowingsForFollowingPageResponse { Followings = await Followings(db, principal.Id()) });

        following.MapGet("GetFollowersForFollowingPage", async (Db db, ClaimsPrincipal principal) =>
            new FollowersForFollowingPageResponse { Followers = await Followers(db, principal.Id()) });

        following.MapGet("SearchUsers", async (string searchTerm, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var pattern = $"%{searchTerm.Trim()}%";
            var users = await db.Users.Where(u => u.Id != me && !u.HideFromSearch && !u.Archived && u.EmailConfirmed &&
                (EF.Functions.Like(u.UserName, pattern) || EF.Functions.Like(u.FirstName, pattern) || EF.Functions.Like(u.LastName, pattern)))
                .OrderBy(u => u.UserName).Take(50).ToListAsync();
            return users.Select(u => Fill(new UserForFollowingListResponse { Id = u.Id, FirstName = u.FirstName, LastName = u.LastName }, u, me, false)).ToList();
        });

        following.MapPost("FollowUser", async (string userName, Db db, ClaimsPrincipal principal) =>
        {
            var target = await Follow(db, userName, principal.Id());
            return Fill(new FollowingDto { Id = target.Id, FirstName = target.FirstName, LastName = target.LastName }, target, principal.Id(), !target.ApproveFollowers);
        });

        following.MapPost("UnfollowUser", async (string userName, Db db, ClaimsPrincipal principal) =>
            await Unfollow(db, userName, principal.Id()));

        following.MapPost("ApproveFollower", async (Guid userId, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            var row = await db.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == userId && f.BeingFollowedUserId == me)
                ?? throw new KeyNotFoundException("The follow request does not exist.");
            row.IsApproved = true;
            await db.SaveChangesAsync();
            var follower = (await db.Users.FindAsync(userId))!;
            return Fill(new FollowerDto { Id = follower.Id, FirstName = follower.FirstName, LastName = follower.LastName, IsApproved = true }, follower, me, false);
        });

        following.MapPost("RejectFollower", async (Guid userId, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.Id();
            db.Followers.RemoveRange(db.Followers.Where(f => f.FollowerUserId == userId && f.BeingFollowedUserId == me));
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Signed-out visitors may open a public profile; a valid token adds the caller's follow state.
        publicProfile.MapGet("Page", async (string userName, Db db, ClaimsPrincipal principal) =>
        {
            var me = principal.IdOrNull();
            var target = await db.Users.FirstOrDefaultAsync(u => u.UserName == userName && !u.Archived)
                ?? throw new KeyNotFoundException("This user does not exist.");
            var row = me is null ? null : await db.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == me && f.BeingFollowedUserId == target.Id);
            var approved = target.Id == me || row?.IsApproved == true;
            if (!target.AllowPublicLink && !approved) throw new KeyNotFoundException("This user does not exist.");
            var items = await db.Items.Where(i => i.UserId == target.Id && (approved || !i.IsPrivate)).OrderBy(i => i.Name).ToListAsync();
            var itemIds = items.Select(i => i.Id).ToList();
            var junctions = await db.ItemTagJunctions.Where(j => itemIds.Contains(j.ItemId)).ToListAsync();
            var purchases = await db.ItemPurchases.Where(p => itemIds.Contains(p.ItemId)).ToListAsync();
            var tags = await db.ItemTags.Where(t => t.UserId == target.Id).ToListAsync();
            return new ProfilePageResponse
            {
                UserId = target.Id, FirstName = target.FirstName, LastName = target.LastName, ProfilePictureUrl = target.ProfilePictureUrl,
                IsFollowing = row is not null, ApproveFollowers = target.ApproveFollowers, IsApproved = approved,
                AboutMe = !approved ? null : new()
                {
                    Birthday = Scope.Birthday(target, me ?? Guid.Empty), Address = target.Address, PhoneNumber = target.PhoneNumber,
                    AdditionalInformation = target.AdditionalInformation, StockingFillers = target.StockingFillers,
                },
                Items = items.Select(i => new ProfilePageResponse.Item
                {
                    Id = i.Id, UserId = i.UserId, Name = i.Name, Details = i.Details, IsPrivate = i.IsPrivate, AllowMultiplePurchases = i.AllowMultiplePurchases,
                    PurchasedByUserIds = purchases.Where(p => p.ItemId == i.Id).Select(p => p.UserId).ToList(),
                    Tags = junctions.Where(j => j.ItemId == i.Id).Select(j => j.TagId).ToList(),
                }).ToList(),
                Tags = tags.Select(t => new ProfilePageResponse.Tag { Id = t.Id, Name = t.Name, ItemCount = junctions.Count(j => j.TagId == t.Id) })
                    .Where(t => t.ItemCount > 0).ToList(),
            };
        }).AllowAnonymous();

        publicProfile.MapPost("FollowUser", async (string userName, Db db, ClaimsPrincipal principal) =>
        {
            await Follow(db, userName, principal.Id());
            return Results.NoContent();
        }).RequireAuthorization(Constants.STANDARD_POLICY);

        publicProfile.MapPost("UnfollowUser", async (string userName, Db db, ClaimsPrincipal principal) =>
            await Unfollow(db, userName, principal.Id())).RequireAuthorization(Constants.STANDARD_POLICY);
    }

    /// <summary>Creates the caller's follow, approved at once unless the target approves followers. Repeating it changes nothing.</summary>
    private static async Task<User> Follow(Db db, string userName, Guid me)
    {
        var target = await db.Users.FirstOrDefaultAsync(u => u.UserName == userName && !u.Archived)
            ?? throw new KeyNotFoundException("This user does not exist.");
        if (target.Id == me) throw new BusinessException("You cannot follow yourself.");
        if (!await db.Followers.AnyAsync(f => f.FollowerUserId == me && f.BeingFollowedUserId == target.Id))
        {
            db.Followers.Add(new Follower { Id = Guid.CreateVersion7(), FollowerUserId = me, BeingFollowedUserId = target.Id, IsApproved = !target.ApproveFollowers });
            await db.SaveChangesAsync();
        }
        return target;
    }

    private static async Task<IResult> Unfollow(Db db, string userName, Guid me)
    {
        db.Followers.RemoveRange(db.Followers.Where(f => f.FollowerUserId == me && db.Users.Any(u => u.Id == f.BeingFollowedUserId && u.UserName == userName)));
        await db.SaveChangesAsync();
        return Results.NoContent();
    }

    private static async Task<List<FollowingDto>> Followings(Db db, Guid me) =>
        (await db.Followers.Where(f => f.FollowerUserId == me && f.IsApproved).Join(db.Users, f => f.BeingFollowedUserId, u => u.Id, (f, u) => u).ToListAsync())
        .Select(u => Fill(new FollowingDto { Id = u.Id, FirstName = u.FirstName, LastName = u.LastName }, u, me, true)).ToList();

    private static async Task<List<FollowerDto>> Followers(Db db, Guid me) =>
        (await db.Followers.Where(f => f.BeingFollowedUserId == me).Join(db.Users, f => f.FollowerUserId, u => u.Id, (f, u) => new { f.IsApproved, User = u }).ToListAsync())
        .Select(x => Fill(new FollowerDto { Id = x.User.Id, FirstName = x.User.FirstName, LastName = x.User.LastName, IsApproved = x.IsApproved }, x.User, me, false)).ToList();

    /// <summary>Personal details only of users who approved the caller; their birthday without the year when they hide their age.</summary>
    private static T Fill<T>(T person, User user, Guid me, bool approved) where T : FollowingDto
    {
        person.UserName = user.UserName;
        person.ProfilePictureUrl = user.ProfilePictureUrl;
        if (approved)
        {
            person.Birthday = Scope.Birthday(user, me);
            person.Address = user.Address;
            person.PhoneNumber = user.PhoneNumber;
        }
        return person;
    }
}
