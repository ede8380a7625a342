/*
 * Auth-layout page at /AppRedirect with nothing to load, so initialization only clears the
 * inherited loading flag.
 */
using Microsoft.AspNetCore.Components;
using Base.UI.Components.MivoTor;
using BrameLin.UI.Shared.Layouts;

namespace BrameLin.UI.Shared.Features.Auth.AppRedirect;

[Layout(typeof(AuthLayout))]
[Route("/AppRedirect")]
public partial class AppRedirectPage : MgBasePageComponent
{
    protected override void OnInitialized()
    {
        IsLoading = false;
    }
}
