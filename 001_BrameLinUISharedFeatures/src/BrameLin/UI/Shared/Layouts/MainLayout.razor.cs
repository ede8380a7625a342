/*
 * Restores the signed-in user by reading a stored identifier and looking it up in the local
 * database. When no user is found and the device is online, it redirects to the SignIn page with
 * the current relative path as ReturnUrl. After the first render it starts a JavaScript lightbox
 * initialiser. It also offers sign-out behind a confirmation prompt, and sharing of a fixed
 * invitation text with the app's base address.
 */
using Base.Shared.Services;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Localization;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using BuiIcon = Base.UI.Icons.FontAwesomeIcon.Icon;

namespace BrameLin.UI.Shared.Layouts;

public partial class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Starts true and is cleared only when loading finishes without a redirect.
    /// </summary>
    private bool _isLoading = true;
    private AppUserModel? _appUserModel;

    [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private AuthFacade _authFacade { get; set; } = null!;
    [Inject] private IShareProvider _shareService { get; set; } = null!;
    [Inject] private IAlertService _alertService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;
    [Inject] private IKeyValueStorageService _keyValueStorageService { get; set; } = null!;
    [Inject] private IDbContextFactory<AppDbContext> _dbContextFactory { get; set; } = null!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = null!;

    private static bool ShouldShowDevelopmentTools => false;

    protected override async Task OnInitializedAsync()
    {
        if (_isLoading)
        {
            await LoadUserFromLocalAsync();
            
            // When offline with no local user, loading still finishes, so the layout renders
            // without a user instead of navigating to a sign-in page.
            if (_appUserModel == null && _connectivityService.IsOnline)
            {
                var parameters = new Dictionary<string, string?>
                {
                    ["ReturnUrl"] = _navigationManager.Uri.Replace(_navigationManager.BaseUri, string.Empty, StringComparison.Ordinal)
                };
                // Drops an empty ReturnUrl, as on the root page, so no bare "?ReturnUrl=" is
                // added. ToList copies the entries first, so removing keys does not change the
                // dictionary while it is being enumerated.
                parameters.Where(kv => string.IsNullOrWhiteSpace(kv.Value)).ToList().ForEach(kv => parameters.Remove(kv.Key));

                var newUri = QueryHelpers.AddQueryString($"{_navigationManager.BaseUri}SignIn", parameters);
                _navigationManager.NavigateTo(newUri, forceLoad: false, replace: false);

                // Returns before _isLoading is cleared, so the layout stays in its loading state
                // while navigation proceeds.
                return;
            }

            _isLoading = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once per layout instance, against already rendered markup.
        if (firstRender)
            await _jsRuntime.InvokeVoidAsync("jsinterop.ekkoLightbox.initialise");
    }

    private async Task SignOutUser(bool force = false)
    {
        // force skips the confirmation, and the sign-out happens at once.
        if (!force)
        {
            var response = await _alertService.ShowPrompt(
                _l["Are you sure you want to sign out?"],
                _l["You will have to sign in again to access your content."],
                _l["Yes"],
                _l["No"],
                AlertType.Info);

            if (!response)
                return;
        }

        await _authFacade.SignOutUser();
    }

    private async Task Share()
    {
        await _shareService.ShareText(
            "BrameLin",
            _l[ "You should try BrameLin! With it, you can easily create your own list of items and share them with people."],
            _l["You should try BrameLin!"],
            _navigationManager.BaseUri);
    }

    private async Task LoadUserFromLocalAsync()
    {
        var userIdString = await _keyValueStorageService.GetItem<string>("UserIdentifier");

        // A missing or malformed identifier leaves _appUserModel null, which the caller treats as
        // signed out.
        if (!Guid.TryParse(userIdString, out var userId))
            return;

        // The context is made per call from the factory and disposed when the method ends.
        await using var context = await _dbContextFactory.CreateDbContextAsync();

        // Rows whose sync status is Deleted count as absent.
        var user = await context.Users.FirstOrDefaultAsync(u => u.Id == userId && u.SyncStatus != SyncStatus.Deleted);

        if (user != null)
        {
            _appUserModel = new AppUserModel()
            {
                Id = user.Id,
                UserName = user.UserName,
                FirstName = user.FirstName,
                LastName = user.LastName,
                ProfilePictureUrl = user.ProfilePictureUrl
            };
        }
    }
}
