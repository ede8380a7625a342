using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Base.UI.Components.MivoTor;

public class MgBasePageComponent : MgBaseComponent
{
    [Inject] private NavigationManager _mgNavigationManager { get; set; } = null!;

    /// <summary>
    /// The query string of the current address, read on each access.
    /// </summary>
    public Dictionary<string, StringValues> QueryParameters => QueryHelpers.ParseQuery(new Uri(_mgNavigationManager.Uri).Query);
}
