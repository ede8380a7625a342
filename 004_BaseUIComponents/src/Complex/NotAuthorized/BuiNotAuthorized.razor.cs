/*
 * Code-behind that gives the component's markup an injected NavigationManager and nothing else.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.Complex.NotAuthorized
{
    public partial class BuiNotAuthorized : MgBaseComponent
    {
        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;
    }
}
