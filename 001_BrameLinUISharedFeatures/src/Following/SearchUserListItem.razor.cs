/*
 * Code-behind for one entry in a user search result list, showing the given FollowingUser.
 * Clicking it hides the search modal through JavaScript and then navigates to that user's public
 * page.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BrameLin.Shared.Features.Following.Contracts.Responses;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Following;

public partial class SearchUserListItem : MgBaseComponent
{
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    [Inject]
    private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; } = default!;

    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public UserForFollowingListResponse FollowingUser { get; set; } = default!;

    [Parameter]
    public string TestId { get; set; } = default!;

    protected override void OnParametersSet()
    {
        // Resets the inherited loading flag each time the parent supplies parameters, such as when
        // the item is re-rendered with another user.
        this.IsLoading = false;
    }

    private async Task CloseModalAndNavigate()
    {
        await _jsRuntime.InvokeVoidAsync("eval", "$('#SearchUsersModal').modal('hide');");
        // If FollowingUser is null, the interpolation yields "/Public/" with an empty user
        // segment.
        _navigationManager.NavigateTo($"/Public/{FollowingUser?.UserName}");
    }
}
