/*
 * Sends the user to the sign-in page, carrying the current relative location as a ReturnUrl query
 * value.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace BrameLin.UI.Shared.Features.Auth._Shared
{
    public class RedirectToSignIn : MgBaseComponent
    {
        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        protected override void OnInitialized()
        {
            string? returnUrl = _navigationManager.Uri.Replace(_navigationManager.BaseUri, string.Empty, StringComparison.Ordinal);

            string redirectUrl = string.IsNullOrWhiteSpace(returnUrl)
                ? "/SignIn"
                : Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString("/SignIn", "ReturnUrl", returnUrl);

            _navigationManager.NavigateTo(redirectUrl, forceLoad: false, replace: true);
        }
    }
}
