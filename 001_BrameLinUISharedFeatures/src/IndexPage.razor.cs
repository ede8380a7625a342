/*
 * Handles the root route by sending the user to /Items/Mine during initialization, and renders
 * only a page title, BrameLin.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features;
[Route("/")]
public class IndexPage : ComponentBase
{
    [Inject]
    private NavigationManager _navigationManager { get; set; }

    protected override void OnInitialized()
    {
        // With forceLoad false and replace false, the navigation stays client-side and adds a
        // history entry instead of replacing the current one.
        _navigationManager.NavigateTo("/Items/Mine", false, false);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment title = content => content.AddContent(0, "BrameLin");

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", title);
        builder.CloseComponent();
    }
}
