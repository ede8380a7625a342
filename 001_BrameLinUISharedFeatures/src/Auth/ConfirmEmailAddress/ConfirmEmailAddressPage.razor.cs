/*
 * Confirms a user's email address whenever the page's parameters are set. It reads the Id and
 * Token query parameters, URL-decodes them and sends them through the auth facade. The outcome is
 * recorded in _emailConfirmed, and the inherited IsLoading flag is cleared once the attempt has
 * finished.
 */
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Layouts;

namespace BrameLin.UI.Shared.Features.Auth.ConfirmEmailAddress;

[Layout(typeof(AuthLayout))]
[Route("/ConfirmEmailAddress")]
public partial class ConfirmEmailAddressPage : MgBasePageComponent
{
    #region Dependency Injection

    [Inject] private AuthFacade _authFacade { get; set; } = null!;
    [Inject] private IAlertService _alertService { get; set; } = null!;

    #endregion

    #region Component Properties and Lifecycle Methods

    /// <summary>
    /// Becomes true only when ConfirmEmailAddress returns without throwing. It stays false if a
    /// parameter is missing or any step fails.
    /// </summary>
    private bool _emailConfirmed { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        #region Confirm the email address

        await TryConfirmEmailAddress();

        #endregion

        // Runs after every outcome of TryConfirmEmailAddress, including the early return, so
        // loading always ends.
        IsLoading = false;
    }

    #endregion

    #region Component API method calls

    private async Task TryConfirmEmailAddress()
    {
        // The catch below also covers new Guid throwing on an Id that is not a valid GUID after
        // decoding.
        try
        {
            #region Check that required parameters are there

            //Check the id of the user and the token are passed in
            if (!QueryParameters.ContainsKey("Id") || !QueryParameters.ContainsKey("Token"))
            {
                //Notify the user that the verification failed and return
                await _alertService.ShowAlert("Something went wrong", "We were unable to process your verification request.", AlertType.Error);
                IsLoading = false;
                return;
            }

            #endregion

            #region Confirm the email address

            //Send the request to the server to confirm the email address and wait for a response
            ConfirmEmailAddressRequest request = new()
            {
                Id = new Guid(System.Net.WebUtility.UrlDecode(QueryParameters["Id"]!)),
                Token = System.Net.WebUtility.UrlDecode(QueryParameters["Token"]!)
            };
            await _authFacade.ConfirmEmailAddress(request);
            // Set only after the awaited call completes, so a failed request never marks the
            // address as confirmed.
            _emailConfirmed = true;

            #endregion
        }
        catch (Exception)
        {
            // Any failure is silently treated as unconfirmed, with no alert, unlike the
            // missing-parameter path.
            _emailConfirmed = false;
        }
    }

    #endregion
}
