/*
 * Lets the user unfollow one followed user from a card. Unfollow asks for confirmation, calls the
 * facade with the user's UserName, and shows a success or warning alert. After a successful
 * unfollow it invokes the parent callback so the parent can refresh its list. IsProcessing marks
 * the whole flow as busy.
 */
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Following;

public partial class FollowingUserCard : MgBaseComponent
{
    [Inject]
    private IAlertService _alertService { get; set; } = null!;
    [Inject]
    private FollowingFacade _followingFacade { get; set; } = null!;
    [Inject]
    private IConnectivityService _connectivityService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    [Parameter, EditorRequired]
    public FollowingUser FollowingUser { get; set; } = null!;
    [Parameter, EditorRequired]
    public EventCallback ParentFollowingUsersUpdated { get; set; }
    [Parameter]
    public string? TestId { get; set; }

    /// <summary>
    /// Clears the loading flag whenever the parent supplies new parameters.
    /// </summary>
    protected override void OnParametersSet()
        => IsLoading = false;

    private async Task Unfollow()
    {
        // Set before the prompt, so the card stays busy while the user decides.
        IsProcessing = true;

        var confirmation = await _alertService.ShowPrompt(
            _l["Are you sure?"],
            $"{_l["You will no longer see"]} {this.FollowingUser?.FirstName + " " + this.FollowingUser?.LastName} {_l["in your Following list!"]}",
            _l["Yes"],
            _l["Cancel"],
            AlertType.Error);

        // On cancel nothing is sent and only the busy flag is reset.
        if (confirmation)
        {
            try
            {
                // A null user or UserName throws here and lands in the catch below, so the user
                // sees the warning instead of an unhandled error.
                ArgumentNullException.ThrowIfNull(FollowingUser);
                ArgumentNullException.ThrowIfNull(FollowingUser.UserName);

                await _followingFacade.UnfollowUser(this.FollowingUser.UserName);

                await _alertService.ShowAlert(
                    "Success",
                    $"{_l["You have stopped following"]} {this.FollowingUser.FirstName + " " + this.FollowingUser.LastName}.",
                    AlertType.Success);

                // Inside the try, so an error from the parent callback also shows the warning.
                await ParentFollowingUsersUpdated.InvokeAsync();
            }
            catch (Exception)
            {
                // Every exception is reported as a warning and not rethrown.
                await _alertService.ShowAlert(
                    _l["Something went wrong."],
                    $"{_l["It was not possible to unfollow"]} {this.FollowingUser?.FirstName + " " + this.FollowingUser?.LastName}.",
                    AlertType.Warning);
            }
        }

        IsProcessing = false;
    }
}
