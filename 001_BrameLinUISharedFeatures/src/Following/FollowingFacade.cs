/*
 * Gives the UI the signed-in user's follow relationships and keeps a local database copy in step
 * with the internal API. The three read methods first pull lists from the server when the device
 * is online and upsert users and follow rows into the local store. They swallow any sync error and
 * then answer from the local database, so an offline caller gets the last saved data. The other
 * public methods need a connection; the follow, unfollow, approve and reject methods call the API
 * first and then mirror the result locally. Each local step opens its own context from the factory
 * and keys follow rows by the signed-in user id from AuthFacade.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Following.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;

namespace BrameLin.UI.Shared.Features.Following;

/// <summary>
/// The HTTP client goes to InternalApiBaseService; the other three dependencies are kept in the
/// fields below and used for the connectivity check, the current user id and the local store.
/// </summary>
public class FollowingFacade(
    IInternalApiHttpClient internalApiHttpService,
    IConnectivityService connectivityService,
    AuthFacade authFacade,
    IDbContextFactory<AppDbContext> dbContextFactory)
    : InternalApiBaseService(internalApiHttpService)
{
    private readonly IConnectivityService _connectivityService = connectivityService;
    private readonly AuthFacade _authFacade = authFacade;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory = dbContextFactory;

    /// <summary>
    /// Prefix of every endpoint path built here. For example, following the user name "a b" posts
    /// to V1/Features/Following/FollowUser?userName=a%20b.
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Following";

    /// <summary>
    /// Sync then read. When online, SyncPageFromServer refreshes both lists, and it swallows its
    /// own errors, so the result still comes from the local database. When offline, no request is
    /// made and the last saved lists are returned.
    /// </summary>
    public async Task<FollowingPageResponse> GetPage()
    {
        if (_connectivityService.IsOnline) await SyncPageFromServer();
        return await GetPageFromLocalDatabase();
    }

    /// <summary>
    /// Same sync-then-read pattern as GetPage, limited to the people the signed-in user follows.
    /// </summary>
    public async Task<FollowingsForFollowingPageResponse> GetFollowings()
    {
        if (_connectivityService.IsOnline) await SyncFollowingsFromServer();
        return await GetFollowingsFromLocalDatabase();
    }

    /// <summary>
    /// Same sync-then-read pattern as GetPage, limited to the people following the signed-in user,
    /// pending requests included.
    /// </summary>
    public async Task<FollowersForFollowingPageResponse> GetFollowers()
    {
        if (_connectivityService.IsOnline) await SyncFollowersFromServer();
        return await GetFollowersFromLocalDatabase();
    }

    /// <summary>
    /// Has no local fallback. Offline it throws, and a null API result also throws instead of
    /// giving an empty list. The term is escaped, so "a b&amp;c" is sent as a%20b%26c and cannot
    /// add query parameters. Results are not written to the local store.
    /// </summary>
    public async Task<List<UserForFollowingListResponse>> SearchUsers(string searchTerm)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        return await _internalApiHttpService.GetAsync<List<UserForFollowingListResponse>>(
                   $"{BaseUrlPrefix}/SearchUsers?searchTerm={Uri.EscapeDataString(searchTerm)}")
               ?? throw new InvalidOperationException("Failed to search users.");
    }

    /// <summary>
    /// Posts the follow request, then caches the returned user and a follow row owned by the
    /// signed-in user. A null response ends the method with no local change.
    /// </summary>
    public async Task FollowUser(string userName)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        var response =
            await _internalApiHttpService.PostAsync<FollowingPageResponse.Following>(
                $"{BaseUrlPrefix}/FollowUser?userName={Uri.EscapeDataString(userName)}");
        if (response is null) return;

        // The server follow has already happened here. With no signed-in user, only the local copy
        // is skipped.
        var currentUserId = await _authFacade.GetSignedInUserId();
        if (currentUserId is null) return;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // Upserts the followed user. An existing local row is overwritten with the server's
        // fields; otherwise a row is added with the server's Id, so later syncs match it by that
        // Id.
        var existingUser = await dbContext.Users.FirstOrDefaultAsync(x => x.Id == response.Id);
        if (existingUser is not null)
        {
            existingUser.UserName = response.UserName;
            existingUser.FirstName = response.FirstName;
            existingUser.LastName = response.LastName;
            existingUser.ProfilePictureUrl = response.ProfilePictureUrl;
            existingUser.Birthday = response.Birthday;
            existingUser.Address = response.Address;
            existingUser.PhoneNumber = response.PhoneNumber;
            existingUser.SyncStatus = SyncStatus.Synced;
        }
        else
        {
            var newUser = new User
            {
                Id = response.Id,
                UserName = response.UserName,
                FirstName = response.FirstName,
                LastName = response.LastName,
                ProfilePictureUrl = response.ProfilePictureUrl,
                Birthday = response.Birthday,
                Address = response.Address,
                PhoneNumber = response.PhoneNumber,
                RowVersion = [],
                SyncStatus = SyncStatus.Synced
            };
            await dbContext.AddAsync(newUser);
        }

        // This lookup does not filter on SyncStatus, so a soft-deleted row is found and revived
        // below rather than a second row being added for the same pair. An existing row that is
        // not Deleted is left unchanged, including its IsApproved.
        var existingFollower = await dbContext.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == currentUserId && f.BeingFollowedUserId == response.Id);
        if (existingFollower is null)
        {
            // A new follow starts unapproved. Its Id is a version 7 GUID made on the device, not
            // taken from the server.
            var newFollower = new Persistence.Entities.Follower
            {
                Id = Guid.CreateVersion7(),
                FollowerUserId = currentUserId.Value,
                BeingFollowedUserId = response.Id,
                IsApproved = false,
                RowVersion = [],
                SyncStatus = SyncStatus.Synced
            };
            await dbContext.AddAsync(newFollower);
        }
        else if (existingFollower.SyncStatus == SyncStatus.Deleted)
        {
            existingFollower.SyncStatus = SyncStatus.Synced;
            existingFollower.IsApproved = false;
        }

        // One save commits the user upsert and the follow row together.
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The API result is ignored, so the local row is removed whenever the call returns without
    /// throwing. The row is deleted outright rather than marked Deleted.
    /// </summary>
    public async Task UnfollowUser(string userName)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object>($"{BaseUrlPrefix}/UnfollowUser?userName={Uri.EscapeDataString(userName)}");

        var currentUserId = await _authFacade.GetSignedInUserId();
        if (currentUserId is null) return;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // The local match is by user name. If that user was never cached locally, nothing is
        // removed, and the next sync decides what the local data shows.
        var userToUnfollow = await dbContext.Users.FirstOrDefaultAsync(u => u.UserName == userName);
        if (userToUnfollow is not null)
        {
            var follower = await dbContext.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == currentUserId && f.BeingFollowedUserId == userToUnfollow.Id);
            if (follower is not null)
            {
                dbContext.Followers.Remove(follower);
                await dbContext.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// userId is the follower's id. The row updated has the signed-in user as the one being
    /// followed. A null API response leaves the local row unapproved until a later sync copies the
    /// server's IsApproved.
    /// </summary>
    public async Task ApproveFollower(Guid userId)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        var response = await _internalApiHttpService.PostAsync<FollowingPageResponse.Follower>($"{BaseUrlPrefix}/ApproveFollower?userId={userId}");
        if (response is null) return;

        var currentUserId = await _authFacade.GetSignedInUserId();
        if (currentUserId is null) return;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // Matches the request where userId follows the signed-in user; the reverse pair is not
        // touched.
        var follower = await dbContext.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == userId && f.BeingFollowedUserId == currentUserId);
        if (follower is not null)
        {
            follower.IsApproved = true;
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Works like ApproveFollower, but the API result is ignored and the matching local follow row
    /// is deleted. That removes the request from the lists the local reads return.
    /// </summary>
    public async Task RejectFollower(Guid userId)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object>($"{BaseUrlPrefix}/RejectFollower?userId={userId}");

        var currentUserId = await _authFacade.GetSignedInUserId();
        if (currentUserId is null) return;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        var follower = await dbContext.Followers.FirstOrDefaultAsync(f => f.FollowerUserId == userId && f.BeingFollowedUserId == currentUserId);
        if (follower is not null)
        {
            dbContext.Followers.Remove(follower);
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Merges both lists from GetPage into the local store. A null response throws into the catch
    /// below, so it ends the sync like any other error and leaves local data as it was.
    /// </summary>
    private async Task SyncPageFromServer()
    {
        try
        {
            var response = await _internalApiHttpService.GetAsync<FollowingPageResponse>($"{BaseUrlPrefix}/GetPage")
                           ?? throw new InvalidOperationException("API response was null.");

            var userId = await _authFacade.GetSignedInUserId();
            if (userId is null) return;

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Followings are rows where the signed-in user is the follower. Each one the server
            // returns is stored as approved and Synced. Local rows absent from the response are
            // not changed by this loop.
            foreach (var apiFollowing in response.Followings)
            {
                // This query hits the database, so it finds users saved by earlier calls. The
                // tracked entity it returns is then visible to FindAsync in the followers loop.
                var localUser = await dbContext.Users.FirstOrDefaultAsync(x => x.Id == apiFollowing.Id);
                if (localUser is not null)
                {
                    localUser.UserName = apiFollowing.UserName;
                    localUser.FirstName = apiFollowing.FirstName;
                    localUser.LastName = apiFollowing.LastName;
                    localUser.ProfilePictureUrl = apiFollowing.ProfilePictureUrl;
                    localUser.Birthday = apiFollowing.Birthday;
                    localUser.Address = apiFollowing.Address;
                    localUser.PhoneNumber = apiFollowing.PhoneNumber;
                    localUser.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var userFromApiResponse = new User
                    {
                        Id = apiFollowing.Id,
                        UserName = apiFollowing.UserName,
                        FirstName = apiFollowing.FirstName,
                        LastName = apiFollowing.LastName,
                        ProfilePictureUrl = apiFollowing.ProfilePictureUrl,
                        Birthday = apiFollowing.Birthday,
                        Address = apiFollowing.Address,
                        PhoneNumber = apiFollowing.PhoneNumber,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(userFromApiResponse);
                }

                // There is no SyncStatus filter here, so a row marked Deleted locally is set back
                // to Synced and shows up again in local reads.
                var localFollowing = await dbContext.Followers.FirstOrDefaultAsync(x => x.FollowerUserId == userId && x.BeingFollowedUserId == apiFollowing.Id);
                if (localFollowing is not null)
                {
                    localFollowing.IsApproved = true;
                    localFollowing.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var newFollowing = new Persistence.Entities.Follower
                    {
                        Id = Guid.CreateVersion7(),
                        FollowerUserId = userId.Value,
                        BeingFollowedUserId = apiFollowing.Id,
                        IsApproved = true,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(newFollowing);
                }
            }

            // Followers are rows where the signed-in user is the one being followed. IsApproved is
            // copied from the server, so pending requests stay unapproved locally.
            foreach (var apiFollower in response.Followers)
            {
                // FindAsync also sees a user the loop above has just added, as in a mutual follow.
                var localUser = await dbContext.Users.FindAsync(apiFollower.Id);
                if (localUser is not null)
                {
                    localUser.UserName = apiFollower.UserName;
                    localUser.FirstName = apiFollower.FirstName;
                    localUser.LastName = apiFollower.LastName;
                    localUser.ProfilePictureUrl = apiFollower.ProfilePictureUrl;
                    localUser.Birthday = apiFollower.Birthday;
                    localUser.Address = apiFollower.Address;
                    localUser.PhoneNumber = apiFollower.PhoneNumber;
                    localUser.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var userFromApiResponse = new User
                    {
                        Id = apiFollower.Id,
                        UserName = apiFollower.UserName,
                        FirstName = apiFollower.FirstName,
                        LastName = apiFollower.LastName,
                        ProfilePictureUrl = apiFollower.ProfilePictureUrl,
                        Birthday = apiFollower.Birthday,
                        Address = apiFollower.Address,
                        PhoneNumber = apiFollower.PhoneNumber,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(userFromApiResponse);
                }

                // The pair is reversed compared with the followings loop. A mutual follow
                // therefore keeps two separate rows: one from each loop.
                var localFollower = await dbContext.Followers.FirstOrDefaultAsync(x => x.FollowerUserId == apiFollower.Id && x.BeingFollowedUserId == userId);
                if (localFollower is not null)
                {
                    localFollower.IsApproved = apiFollower.IsApproved;
                    localFollower.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var newFollower = new Persistence.Entities.Follower
                    {
                        Id = Guid.CreateVersion7(),
                        FollowerUserId = apiFollower.Id,
                        BeingFollowedUserId = userId.Value,
                        IsApproved = apiFollower.IsApproved,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(newFollower);
                }
            }

            // Every upsert from both loops is written in this one save. If anything fails before
            // this point, nothing from this sync is stored. A failing save is also swallowed.
            await dbContext.SaveChangesAsync();
        }
        catch (Exception)
        {
            // Suppress syncing remote exceptions and fallback to local data
        }
    }

    /// <summary>
    /// With no signed-in user, both lists are empty. Otherwise each list is an inner join of follow
    /// rows with users, and both sides exclude Deleted rows.
    /// </summary>
    private async Task<FollowingPageResponse> GetPageFromLocalDatabase()
    {
        var userId = await _authFacade.GetSignedInUserId();
        if (userId is null) return new FollowingPageResponse { Followings = [], Followers = [] };

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // Joins on BeingFollowedUserId, so each entry describes the followed user. A follow row
        // whose user is missing locally or marked Deleted produces no entry.
        var followings = await dbContext.Followers
            .Where(f => f.FollowerUserId == userId && f.SyncStatus != SyncStatus.Deleted)
            .Join(dbContext.Users.Where(u => u.SyncStatus != SyncStatus.Deleted), 
                f => f.BeingFollowedUserId, 
                u => u.Id, 
                (f, u) => new FollowingPageResponse.Following
                {
                    Id = u.Id,
                    UserName = u.UserName,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    ProfilePictureUrl = u.ProfilePictureUrl,
                    Birthday = u.Birthday,
                    Address = u.Address,
                    PhoneNumber = u.PhoneNumber,
                })
            .ToListAsync();

        // Joins on FollowerUserId and carries the row's IsApproved. Pending requests therefore
        // appear with IsApproved false rather than being filtered out.
        var followers = await dbContext.Followers
            .Where(f => f.BeingFollowedUserId == userId && f.SyncStatus != SyncStatus.Deleted)
            .Join(dbContext.Users.Where(u => u.SyncStatus != SyncStatus.Deleted), 
                f => f.FollowerUserId, 
                u => u.Id, 
                (f, u) => new FollowingPageResponse.Follower
                {
                    Id = u.Id,
                    UserName = u.UserName,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    ProfilePictureUrl = u.ProfilePictureUrl,
                    Birthday = u.Birthday,
                    Address = u.Address,
                    PhoneNumber = u.PhoneNumber,
                    IsApproved = f.IsApproved
                })
            .ToListAsync();

        return new FollowingPageResponse
        {
            Followings = followings,
            Followers = followers
        };
    }

    /// <summary>
    /// Does the same work as the followings half of SyncPageFromServer, but against
    /// GetFollowingsForFollowingPage. Errors, including a null response, are swallowed so the
    /// caller falls back to local data.
    /// </summary>
    private async Task SyncFollowingsFromServer()
    {
        try
        {
            var response = await _internalApiHttpService.GetAsync<FollowingsForFollowingPageResponse>($"{BaseUrlPrefix}/GetFollowingsForFollowingPage")
                           ?? throw new InvalidOperationException("API response was null.");

            var userId = await _authFacade.GetSignedInUserId();
            if (userId is null) return;

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Each following from the server is upserted as a user and as an approved, Synced
            // follow row owned by the signed-in user. Soft-deleted rows found here are revived.
            foreach (var apiFollowing in response.Followings)
            {
                var localUser = await dbContext.Users.FirstOrDefaultAsync(x => x.Id == apiFollowing.Id);
                if (localUser is not null)
                {
                    localUser.UserName = apiFollowing.UserName;
                    localUser.FirstName = apiFollowing.FirstName;
                    localUser.LastName = apiFollowing.LastName;
                    localUser.ProfilePictureUrl = apiFollowing.ProfilePictureUrl;
                    localUser.Birthday = apiFollowing.Birthday;
                    localUser.Address = apiFollowing.Address;
                    localUser.PhoneNumber = apiFollowing.PhoneNumber;
                    localUser.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var userFromApiResponse = new User
                    {
                        Id = apiFollowing.Id,
                        UserName = apiFollowing.UserName,
                        FirstName = apiFollowing.FirstName,
                        LastName = apiFollowing.LastName,
                        ProfilePictureUrl = apiFollowing.ProfilePictureUrl,
                        Birthday = apiFollowing.Birthday,
                        Address = apiFollowing.Address,
                        PhoneNumber = apiFollowing.PhoneNumber,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(userFromApiResponse);
                }

                var localFollowing = await dbContext.Followers.FirstOrDefaultAsync(x => x.FollowerUserId == userId && x.BeingFollowedUserId == apiFollowing.Id);
                if (localFollowing is not null)
                {
                    localFollowing.IsApproved = true;
                    localFollowing.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var newFollowing = new Persistence.Entities.Follower
                    {
                        Id = Guid.CreateVersion7(),
                        FollowerUserId = userId.Value,
                        BeingFollowedUserId = apiFollowing.Id,
                        IsApproved = true,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(newFollowing);
                }
            }

            // The user and follow upserts for the whole list are committed in one save.
            await dbContext.SaveChangesAsync();
        }
        catch (Exception)
        {
            // Suppress syncing remote exceptions and fallback to local data
        }
    }

    /// <summary>
    /// Uses the same query as the followings half of GetPageFromLocalDatabase. It returns an empty
    /// list when no user is signed in, and excludes Deleted rows on both sides of the join.
    /// </summary>
    private async Task<FollowingsForFollowingPageResponse> GetFollowingsFromLocalDatabase()
    {
        var userId = await _authFacade.GetSignedInUserId();
        if (userId is null) return new FollowingsForFollowingPageResponse { Followings = [] };

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        var followings = await dbContext.Followers
            .Where(f => f.FollowerUserId == userId && f.SyncStatus != SyncStatus.Deleted)
            .Join(dbContext.Users.Where(u => u.SyncStatus != SyncStatus.Deleted), 
                f => f.BeingFollowedUserId, 
                u => u.Id, 
                (f, u) => new FollowingPageResponse.Following
                {
                    Id = u.Id,
                    UserName = u.UserName,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    ProfilePictureUrl = u.ProfilePictureUrl,
                    Birthday = u.Birthday,
                    Address = u.Address,
                    PhoneNumber = u.PhoneNumber,
                })
            .ToListAsync();

        return new FollowingsForFollowingPageResponse { Followings = followings };
    }

    /// <summary>
    /// Does the same work as the followers half of SyncPageFromServer, but against
    /// GetFollowersForFollowingPage. Errors, including a null response, are swallowed.
    /// </summary>
    private async Task SyncFollowersFromServer()
    {
        try
        {
            var response = await _internalApiHttpService.GetAsync<FollowersForFollowingPageResponse>($"{BaseUrlPrefix}/GetFollowersForFollowingPage")
                           ?? throw new InvalidOperationException("API response was null.");

            var userId = await _authFacade.GetSignedInUserId();
            if (userId is null) return;

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Unlike the combined page sync, the user lookup here always queries the database,
            // because this sync has no earlier loop whose added users it would need to see.
            foreach (var apiFollower in response.Followers)
            {
                var localUser = await dbContext.Users.FirstOrDefaultAsync(x => x.Id == apiFollower.Id);
                if (localUser is not null)
                {
                    localUser.UserName = apiFollower.UserName;
                    localUser.FirstName = apiFollower.FirstName;
                    localUser.LastName = apiFollower.LastName;
                    localUser.ProfilePictureUrl = apiFollower.ProfilePictureUrl;
                    localUser.Birthday = apiFollower.Birthday;
                    localUser.Address = apiFollower.Address;
                    localUser.PhoneNumber = apiFollower.PhoneNumber;
                    localUser.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var userFromApiResponse = new User
                    {
                        Id = apiFollower.Id,
                        UserName = apiFollower.UserName,
                        FirstName = apiFollower.FirstName,
                        LastName = apiFollower.LastName,
                        ProfilePictureUrl = apiFollower.ProfilePictureUrl,
                        Birthday = apiFollower.Birthday,
                        Address = apiFollower.Address,
                        PhoneNumber = apiFollower.PhoneNumber,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(userFromApiResponse);
                }

                // The row matched is follower equals the server user and followed equals the
                // signed-in user. Its IsApproved mirrors the server, and a local Deleted status is
                // reset to Synced.
                var localFollower = await dbContext.Followers.FirstOrDefaultAsync(x => x.FollowerUserId == apiFollower.Id && x.BeingFollowedUserId == userId);
                if (localFollower is not null)
                {
                    localFollower.IsApproved = apiFollower.IsApproved;
                    localFollower.SyncStatus = SyncStatus.Synced;
                }
                else
                {
                    var newFollower = new Persistence.Entities.Follower
                    {
                        Id = Guid.CreateVersion7(),
                        FollowerUserId = apiFollower.Id,
                        BeingFollowedUserId = userId.Value,
                        IsApproved = apiFollower.IsApproved,
                        RowVersion = [],
                        SyncStatus = SyncStatus.Synced
                    };
                    await dbContext.AddAsync(newFollower);
                }
            }

            // One save commits all follower upserts. An exception here is caught like the rest,
            // and local data stays as it was before the save.
            await dbContext.SaveChangesAsync();
        }
        catch (Exception)
        {
            // Suppress syncing remote exceptions and fallback to local data
        }
    }

    /// <summary>
    /// Uses the same query as the followers half of GetPageFromLocalDatabase, with pending requests
    /// included and each one's IsApproved taken from the follow row.
    /// </summary>
    private async Task<FollowersForFollowingPageResponse> GetFollowersFromLocalDatabase()
    {
        var userId = await _authFacade.GetSignedInUserId();
        if (userId is null) return new FollowersForFollowingPageResponse { Followers = [] };

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        var followers = await dbContext.Followers
            .Where(f => f.BeingFollowedUserId == userId && f.SyncStatus != SyncStatus.Deleted)
            .Join(dbContext.Users.Where(u => u.SyncStatus != SyncStatus.Deleted), 
                f => f.FollowerUserId, 
                u => u.Id, 
                (f, u) => new FollowingPageResponse.Follower
                {
                    Id = u.Id,
                    UserName = u.UserName,
                    FirstName = u.FirstName,
                    LastName = u.LastName,
                    ProfilePictureUrl = u.ProfilePictureUrl,
                    Birthday = u.Birthday,
                    Address = u.Address,
                    PhoneNumber = u.PhoneNumber,
                    IsApproved = f.IsApproved
                })
            .ToListAsync();

        return new FollowersForFollowingPageResponse { Followers = followers };
    }
}
