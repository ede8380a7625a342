/*
 * Code-behind for a card that lets the user approve or reject one follower. Approve and Reject
 * each set the base component's IsProcessing flag, call the following facade with the follower's
 * Id and show a success or error alert. Only on success do they invoke the parent callback, and
 * they clear the flag afterwards.
 */
using Base.UI.Components.MivoTor;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Following;

public partial class FollowerUserCard : MgBaseComponent
{
    #region Dependency Injection

    [Inject]
    private IAlertService _alertService { get; set; } = default!;
    [Inject]
    private FollowingFacade _followingFacade { get; set; } = default!;
    [Inject]
    private Base.Shared.Services.IConnectivityService _connectivityService { get; set; } = default!;
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = default!;

    #endregion

    #region Parameters

    [Parameter, EditorRequired]
    public FollowerUser FollowerUser { get; set; } = null!;
    /// <summary>
    /// Raised only after a successful approve or reject, so the parent can refresh its follower
    /// list; failures do not raise it.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback ParentFollowerUsersUpdated { get; set; }
    [Parameter]
    public string? TestId { get; set; } = null;

    #endregion

    /// <summary>
    /// Runs whenever new parameters arrive and clears the inherited loading flag.
    /// </summary>
    protected override void OnParametersSet()
    {
        IsLoading = false;
    }

    /// <summary>
    /// Every exception is caught and shown as an error alert, so IsProcessing is reset on both
    /// paths.
    /// </summary>
    private async Task Approve()
    {
        IsProcessing = true;

        try
        {
            // Throwing inside the try means a missing follower ends in the error alert.
            ArgumentNullException.ThrowIfNull(FollowerUser, nameof(FollowerUser));

            await _followingFacade.ApproveFollower(FollowerUser.Id);

            await _alertService.ShowAlert("Success", $"You have approved {FollowerUser.FirstName} {FollowerUser.LastName}.", AlertType.Success);

            await ParentFollowerUsersUpdated.InvokeAsync();
        }
        catch (Exception)
        {
            // Null-conditional access is needed because FollowerUser may be null when the guard
            // above threw.
            await _alertService.ShowAlert("Something went wrong.", $"It was not possible to approve {FollowerUser?.FirstName} {FollowerUser?.LastName}.", AlertType.Error);
        }

        IsProcessing = false;
    }
    /// <summary>
    /// Same flow as Approve, calling RejectFollower instead.
    /// </summary>
    private async Task Reject()
    {
        IsProcessing = true;

        try
        {
            ArgumentNullException.ThrowIfNull(FollowerUser, nameof(FollowerUser));

            await _followingFacade.RejectFollower(FollowerUser.Id);

            await _alertService.ShowAlert("Success", $"You have rejected {FollowerUser.FirstName} {FollowerUser.LastName}.", AlertType.Success);

            await ParentFollowerUsersUpdated.InvokeAsync();
        }
        catch (Exception)
        {
            await _alertService.ShowAlert("Something went wrong.", $"It was not possible to reject {FollowerUser?.FirstName} {FollowerUser?.LastName}.", AlertType.Error);
        }

        IsProcessing = false;
    }
}
