/*
 * Renders a public profile and lets the viewer follow or unfollow its owner through ProfileFacade.
 * Both actions show an error alert and stop when offline, before any state changes. Otherwise each
 * sets IsProcessing and swaps its button label to a progress text, then restores both once the
 * action ends. Follow calls the facade only for signed-in viewers and offers the sign-in page to
 * everyone else. Unfollow calls it only after the viewer confirms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Base.UI.Components.MivoTor;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using Base.Shared.Services;

namespace BrameLin.UI.Shared.Features.Public.Profile.Profile;

public partial class NbsProfile : MgBaseComponent
{
    [EditorRequired, Parameter]
    public string? UserName { get; set; }

    [EditorRequired, Parameter]
    public string? ProfilePictureUrl { get; set; }

    [EditorRequired, Parameter]
    public string? FirstName { get; set; }

    [EditorRequired, Parameter]
    public string? LastName { get; set; }

    [EditorRequired, Parameter]
    public bool IsFollowing { get; set; }

    [EditorRequired, Parameter]
    public bool IsApproved { get; set; }

    [EditorRequired, Parameter]
    public bool IsSignedIn { get; set; }

    [EditorRequired, Parameter]
    public IEnumerable<ProfilePageResponse.Item> Items { get; set; } = [];

    [EditorRequired, Parameter]
    public AppUserModel? AppUserModel { get; set; }

    [Inject] private IAlertService _alertService { get; set; } = default!;
    [Inject] private NavigationManager _navigationManager { get; set; } = default!;
    [Inject] private ProfileFacade _profileFacade { get; set; } = default!;
    [Inject] private IStringLocalizer<BrameLin.UI.Shared.Localization.SharedResource> _l { get; set; } = default!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

    private string _unfollowText = string.Empty;
    private string _followText = string.Empty;

    /// <summary>
    /// Runs on every parameter update, clearing IsLoading and setting both button labels back to
    /// their idle localized text.
    /// </summary>
    protected override void OnParametersSet()
    {
        IsLoading = false;
        _unfollowText = _l["Unfollow"];
        _followText = _l["Follow"];
    }

    private async Task Follow()
    {
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"], _l["You need an internet connection to follow."], AlertType.Error);
            return;
        }

        IsProcessing = true;
        _followText = _l["Following..."];

        try
        {
            // Throws if UserName is null, empty or whitespace, and the catch below shows that
            // exception's message in the error alert.
            ArgumentException.ThrowIfNullOrWhiteSpace(UserName);

            if (IsSignedIn)
            {
                await _profileFacade.FollowUser(UserName);
                // Set locally so the button flips without a reload, and the parent's next value
                // for this parameter replaces it.
                IsFollowing = true;
                _followText = _l["Follow"];
            }
            else
            {
                var goToSignIn = await _alertService.ShowPrompt(_l["Not signed in"],
                    $"{_l["You need to sign in to follow"]} {FirstName} {LastName}. {_l["Click Sign In below to do this."]}",
                    _l["Sign In"], _l["Cancel"], AlertType.Info);

                if (!goToSignIn)
                {
                    _followText = _l["Follow"];
                    IsProcessing = false;
                    return;
                }

                // The return URL leads back to this profile, so a UserName of "anna" gives
                // /SignIn?ReturnUrl=Public/anna. After this call the method falls through to the
                // reset below.
                _navigationManager.NavigateTo($"/SignIn?ReturnUrl=Public/{UserName}", false, false);
            }
        }
        catch (Exception ex)
        {
            await _alertService.ShowAlert(_l["Something went wrong."], $"{_l["It was not possible to follow"]} {FirstName} {LastName}. {ex.Message}", AlertType.Error);
        }

        _followText = _l["Follow"];
        IsProcessing = false;
    }

    private async Task Unfollow()
    {
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"], _l["You need an internet connection to unfollow."], AlertType.Error);
            return;
        }

        IsProcessing = true;
        _unfollowText = _l["Unfollowing..."];

        // The prompt appears while IsProcessing is already set, so the component stays in its
        // processing state until the viewer answers.
        var confirmed = await _alertService.ShowPrompt(_l["Are you sure?"],
            $"{_l["You will no longer see"]} {FirstName} {LastName} {_l["in your Following list!"]}",
            _l["Yes"], _l["Cancel"], AlertType.Warning);

        if (confirmed)
        {
            try
            {
                // Placed inside the try so that a missing UserName raises the same alert as a
                // failed facade call, which here leaves out the exception message.
                ArgumentException.ThrowIfNullOrWhiteSpace(UserName);
                await _profileFacade.UnfollowUser(UserName);
                IsFollowing = false;
            }
            catch (Exception)
            {
                await _alertService.ShowAlert(_l["Something went wrong."], $"{_l["It was not possible to unfollow"]} {FirstName} {LastName}.", AlertType.Error);
            }
        }

        // Reached after a confirm, a cancel or a failure, so the label and the processing flag are
        // restored on each of those paths.
        _unfollowText = _l["Unfollow"];
        IsProcessing = false;
    }
}
