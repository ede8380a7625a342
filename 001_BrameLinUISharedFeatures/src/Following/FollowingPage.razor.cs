/*
 * Blazor page code-behind that loads the current user's following and follower lists, searches for
 * users to follow, and shares an invitation to the app. On the loading pass, initialization waits
 * for sync, fetches the page response and builds the search form's edit context. The two list
 * properties project that held response into view models on every read. The refresh methods
 * replace one list inside the response and re-render.
 */
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Following.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Following;

public partial class FollowingPage : MgBaseComponent
{
    [Inject]
    private FollowingFacade _followingFacade { get; set; } = default!;
    [Inject]
    private ISyncHelper _syncHelper { get; set; } = default!;
    [Inject]
    private IShareProvider _shareService { get; set; } = default!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;
    [Inject]
    private IConnectivityService _connectivityService { get; set; } = default!;
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = default!;

    private FollowingPageResponse? _followingPageResponse;
    /// <summary>
    /// Rebuilt on every read, so it reflects any later change to the response; it is empty until
    /// the response has loaded.
    /// </summary>
    private List<FollowingUser> FollowingUsers => _followingPageResponse?.Followings.Select(x =>
        new FollowingUser
        {
            Id = x.Id,
            UserName = x.UserName,
            FirstName = x.FirstName,
            LastName = x.LastName,
            ProfilePictureUrl = x.ProfilePictureUrl,
            Birthday = x.Birthday,
            Address = x.Address,
            PhoneNumber = x.PhoneNumber,
        }
    ).ToList() ?? [];
    /// <summary>
    /// False sorts before true, so followers not yet approved come first. The sort is stable, so
    /// each group keeps its server order.
    /// </summary>
    private List<FollowerUser> FollowerUsers => _followingPageResponse?.Followers.Select(x =>
        new FollowerUser
        {
            Id = x.Id,
            UserName = x.UserName,
            FirstName = x.FirstName,
            LastName = x.LastName,
            ProfilePictureUrl = x.ProfilePictureUrl,
            Birthday = x.Birthday,
            Address = x.Address,
            PhoneNumber = x.PhoneNumber,
            IsApproved = x.IsApproved,
        }
    ).OrderBy(x => x.IsApproved).ToList() ?? [];

    protected override async Task OnInitializedAsync()
    {
        // The load runs only while IsLoading is set, and the flag is cleared either way. GetPage
        // starts only after EnsureSyncedAsync completes.
        if (IsLoading)
        {
            await _syncHelper.EnsureSyncedAsync();
            _followingPageResponse = await _followingFacade.GetPage();

            // The edit context wraps the same model instance that SearchUsers reads the search
            // term from.
            _searchUsersModalFormEditContext = new EditContext(_searchUsersFormModel);
            _searchUsersModalFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

            _findUsersModal_SearchText = _l["Search"];
        }

        IsLoading = false;
    }

    private async Task SearchUsers()
    {
        IsProcessing = true;

        // The button label reads "Searching..." and the old results stay hidden until the new
        // results arrive.
        _findUsersModal_SearchText = _l["Searching..."];
        _findUsersModal_SearchResults_IsVisible = false;

        SearchResults = await _followingFacade.SearchUsers(_searchUsersFormModel.SearchTerm);

        _findUsersModal_SearchResults_IsVisible = true;
        _findUsersModal_SearchText = _l["Search"];

        IsProcessing = false;
    }

    private List<UserForFollowingListResponse> SearchResults { get; set; } = [];
    private string _findUsersModal_SearchText = string.Empty;
    private bool _findUsersModal_SearchResults_IsVisible;

    private async Task RefreshFollowingList()
    {
        var response = await _followingFacade.GetFollowings();

        // If the initial load has not produced a response yet, the fetched list is dropped rather
        // than stored.
        if (_followingPageResponse is not null)
        {
            _followingPageResponse.Followings = response.Followings;
        }

        // Re-render so the list properties are recomputed from the updated response.
        StateHasChanged();
    }

    private async Task RefreshFollowerList()
    {
        var response = await _followingFacade.GetFollowers();

        if (_followingPageResponse is not null)
        {
            _followingPageResponse.Followers = response.Followers;
        }

        StateHasChanged();
    }

    private async Task InviteToBrameLin()
    {
        // The app's base URI is passed as the link shared with the invitation text.
        await _shareService.ShareText("BrameLin", _l["You should try BrameLin! With it, you can easily create your own list of items and share them with people."], _l["You should try BrameLin!"], _navigationManager.BaseUri);
    }

    /// <summary>
    /// Readonly, so the edit context built in initialization keeps pointing at this same instance.
    /// </summary>
    private readonly SearchUsersFormModel _searchUsersFormModel = new();
    private EditContext? _searchUsersModalFormEditContext;
}
