using System.Globalization;
using Base.UI.Components.MivoTor;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Localization;

public partial class CultureSelector : MgBaseComponent
{
    [Inject]
    private IKeyValueStorageService _keyValueStorageService { get; set; } = default!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    private static readonly CultureInfo[] Cultures = [new("en")];

    /// <summary>
    /// Styling variant, e.g. "center" or "public".
    /// </summary>
    [Parameter] public string? Variant { get; set; }

    /// <summary>
    /// Stores the culture under "BlazorCulture", which start-up reads, makes it the default for
    /// new threads and reloads the page so everything renders in it.
    /// </summary>
    private async Task OnCultureChanged(ChangeEventArgs e)
    {
        var culture = new CultureInfo(e.Value?.ToString() ?? "en");
        await _keyValueStorageService.SetItem("BlazorCulture", culture.Name);
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        _navigationManager.NavigateTo(_navigationManager.Uri, forceLoad: true);
    }
}
