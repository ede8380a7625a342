/*
 * Keeps the signed-in user's account settings in a local database row and in step with the
 * internal API. A read first refreshes that row from the server when online, then always answers
 * from the row, so reads also work offline. Plain setting changes are only written locally and
 * marked for a later sync. Email, password, data-export and archive calls need a connection, post
 * to the server and then run a full sync. Each operation opens its own short-lived context from
 * the factory.
 */
using System;
using System.Threading.Tasks;
using Base.Shared.Services;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.InternalApiBaseService;
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Settings.Contracts.Requests;
using BrameLin.Shared.Features.Settings.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Features.Settings;

public class SettingsFacade : InternalApiBaseService
{
    private readonly IConnectivityService _connectivityService;
    private readonly AuthFacade _authFacade;
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
    private readonly SyncCoordinator _syncCoordinator;

    /// <summary>
    /// Relative route root for every call here, so the password call posts to
    /// "V1/Features/Settings/ChangePassword".
    /// </summary>
    protected override string BaseUrlPrefix => "V1/Features/Settings";

    public SettingsFacade(
        IInternalApiHttpClient internalApiHttpService,
        IConnectivityService connectivityService,
        AuthFacade authFacade,
        IDbContextFactory<AppDbContext> dbContextFactory,
        SyncCoordinator syncCoordinator) : base(internalApiHttpService)
    {
        _connectivityService = connectivityService;
        _authFacade = authFacade;
        _dbContextFactory = dbContextFactory;
        _syncCoordinator = syncCoordinator;
    }

    // ==================== PUBLIC METHODS ====================

    public async Task<SettingsPageResponse> GetPage()
    {
        // Fails before any network or database work when nobody is signed in.
        var currentUserId = await _authFacade.GetSignedInUserId()
            ?? throw new InvalidOperationException("User must be signed in to view settings.");

        // Offline, the refresh is skipped and the last stored values are returned; refresh
        // failures are swallowed, so both paths end at the local read.
        if (_connectivityService.IsOnline)
        {
            await UpdateLocalSettingsFromServerAsync(currentUserId);
        }

        return await GetLocalSettingsAsync(currentUserId);
    }

    public async Task UpdateSettings(UpdateSettingsRequest request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        var currentUserId = await _authFacade.GetSignedInUserId()
            ?? throw new InvalidOperationException("User must be signed in to update settings.");

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // FirstAsync throws when no non-deleted local row exists for the user, for example before
        // a settings read has created one.
        var user = await dbContext.Users
            .FirstAsync(u => u.Id == currentUserId && u.SyncStatus != SyncStatus.Deleted);

        // A row still marked New has not reached the server yet, so it keeps that status; any
        // other non-deleted row becomes Updated.
        if (user.SyncStatus != SyncStatus.New)
        {
            user.SyncStatus = SyncStatus.Updated;
        }

        user.AllowPublicLink = request.AllowPublicLink;
        user.ApproveFollowers = request.ApproveFollowers;
        user.HideFromSearch = request.HideFromSearch;
        // The request's ItemUpdates flag is stored as HideItemUpdates; reads map it back the same
        // way.
        user.HideItemUpdates = request.ItemUpdates;
        user.HidePurchasedItems = request.HidePurchasedItems;
        user.HideAge = request.HideAge;
        user.ReceiveEmailNotifications = request.ReceiveEmailNotifications;
        user.AgreeToMarketingCommunications = request.AgreeToMarketingCommunications;

        // No server call happens here; the change leaves the device only through whatever sync
        // later picks up the status set above.
        await dbContext.SaveChangesAsync();
    }

    public async Task ChangeEmailAddress(ChangeEmailAddressRequest request)
    {
        // The connectivity check runs before the null check, so an offline caller gets
        // InvalidOperationException even for a null request.
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("Cannot change email address while offline. Please connect to the internet and try again.");
        }

        ArgumentNullException.ThrowIfNull(request, nameof(request));

        await _internalApiHttpService.PostAsync<object, ChangeEmailAddressRequest>(
            $"{BaseUrlPrefix}/ChangeEmailAddress", request);

        // The full sync runs only after the post returns; if the post throws, nothing is synced.
        await _syncCoordinator.SyncAllAsync();
    }

    public async Task ChangePassword(ChangePasswordRequest request)
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("Cannot change password while offline. Please connect to the internet and try again.");
        }

        ArgumentNullException.ThrowIfNull(request, nameof(request));

        await _internalApiHttpService.PostAsync<object, ChangePasswordRequest>(
            $"{BaseUrlPrefix}/ChangePassword", request);

        await _syncCoordinator.SyncAllAsync();
    }

    public async Task EmailAccountData()
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("Cannot email account data while offline. Please connect to the internet and try again.");
        }

        // A post with no request body; only the route selects the action.
        await _internalApiHttpService.PostAsync<object>(
            $"{BaseUrlPrefix}/EmailAccountData");

        await _syncCoordinator.SyncAllAsync();
    }

    public async Task ArchiveAccount()
    {
        if (!_connectivityService.IsOnline)
        {
            throw new InvalidOperationException("Cannot archive account while offline. Please connect to the internet and try again.");
        }

        await _internalApiHttpService.PostAsync<object>(
            $"{BaseUrlPrefix}/ArchiveAccount");

        await _syncCoordinator.SyncAllAsync();
    }

    // ==================== PRIVATE METHODS ====================

    private async Task UpdateLocalSettingsFromServerAsync(Guid currentUserId)
    {
        // Any failure, whether an HTTP error, a null response or a database error, is swallowed
        // and leaves the local row as it was; the local read then decides whether the page can be
        // shown.
        try
        {
            var liveData = await _internalApiHttpService.GetAsync<SettingsPageResponse>(
                $"{BaseUrlPrefix}/GetPage")
                ?? throw new InvalidOperationException("Failed to retrieve user settings.");

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // Unlike the lookup in UpdateSettings, this one does not exclude rows marked Deleted,
            // so such a row is overwritten too.
            var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == currentUserId);

            if (user is not null)
            {
                user.Email = liveData.EmailAddress;
                user.AllowPublicLink = liveData.AllowPublicLink;
                user.ApproveFollowers = liveData.ApproveFollowers;
                user.HideFromSearch = liveData.HideFromSearch;
                user.HideItemUpdates = liveData.ItemUpdates;
                user.HidePurchasedItems = liveData.HidePurchasedItems;
                user.HideAge = liveData.HideAge;
                user.ReceiveEmailNotifications = liveData.ReceiveEmailNotifications;
                user.AgreeToMarketingCommunications = liveData.AgreeToMarketingCommunications;
                // Server values replace any local edits not yet synced, and the row is marked
                // Synced.
                user.SyncStatus = SyncStatus.Synced;
            }
            else
            {
                // On first contact the row is created with empty names and an empty RowVersion
                // array, because the settings response carries neither.
                var newUser = new User
                {
                    Id = currentUserId,
                    Email = liveData.EmailAddress,
                    FirstName = string.Empty,
                    LastName = string.Empty,
                    AllowPublicLink = liveData.AllowPublicLink,
                    ApproveFollowers = liveData.ApproveFollowers,
                    HideFromSearch = liveData.HideFromSearch,
                    HideItemUpdates = liveData.ItemUpdates,
                    HidePurchasedItems = liveData.HidePurchasedItems,
                    HideAge = liveData.HideAge,
                    ReceiveEmailNotifications = liveData.ReceiveEmailNotifications,
                    AgreeToMarketingCommunications = liveData.AgreeToMarketingCommunications,
                    SyncStatus = SyncStatus.Synced,
                    RowVersion = []
                };

                await dbContext.AddAsync(newUser);
            }

            await dbContext.SaveChangesAsync();
        }
        catch (Exception)
        {
            // Silent fail - tolerate server offline
        }
    }

    private async Task<SettingsPageResponse> GetLocalSettingsAsync(Guid currentUserId)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // Throws when no row exists, as on a first visit while offline or after a failed refresh.
        var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == currentUserId)
            ?? throw new InvalidOperationException("User not found in local database.");

        // Each nullable column must hold a value; any null makes the read throw
        // ArgumentNullException rather than fall back to a default.
        ArgumentNullException.ThrowIfNull(user.Email);
        ArgumentNullException.ThrowIfNull(user.AllowPublicLink);
        ArgumentNullException.ThrowIfNull(user.ApproveFollowers);
        ArgumentNullException.ThrowIfNull(user.HideFromSearch);
        ArgumentNullException.ThrowIfNull(user.HideItemUpdates);
        ArgumentNullException.ThrowIfNull(user.HidePurchasedItems);
        ArgumentNullException.ThrowIfNull(user.HideAge);
        ArgumentNullException.ThrowIfNull(user.ReceiveEmailNotifications);
        ArgumentNullException.ThrowIfNull(user.AgreeToMarketingCommunications);

        // The stored HideItemUpdates value is returned as ItemUpdates, mirroring the mapping used
        // when writing.
        return new SettingsPageResponse
        {
            EmailAddress = user.Email,
            AllowPublicLink = user.AllowPublicLink.Value,
            ApproveFollowers = user.ApproveFollowers.Value,
            HideFromSearch = user.HideFromSearch.Value,
            ItemUpdates = user.HideItemUpdates.Value,
            HidePurchasedItems = user.HidePurchasedItems.Value,
            HideAge = user.HideAge.Value,
            ReceiveEmailNotifications = user.ReceiveEmailNotifications.Value,
            AgreeToMarketingCommunications = user.AgreeToMarketingCommunications.Value
        };
    }  
}
