/*
 * Blazor component that, after its first render, imports its JavaScript module and passes it a
 * .NET reference to itself, through which the script calls UpdateAvailable; that call sets
 * _updateAvailable and asks for a re-render. The module and the reference stay in fields until
 * DisposeAsync releases them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Base.UI.Components.MivoTor.UpdateAvailableDetector;

public partial class BuiUpdateAvailableDetector : MgBaseComponent, IAsyncDisposable
{
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    /// <summary>
    /// Starts false and is only ever set to true, by UpdateAvailable.
    /// </summary>
    private bool _updateAvailable;
    private IJSObjectReference? _module;
    private DotNetObjectReference<BuiUpdateAvailableDetector>? _selfReference;

    /// <summary>
    /// In a browser with a service worker, offers a reload once a new version has been installed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Guarded so the import and the initialize call run once per component.
        if (firstRender)
        {
            _selfReference = DotNetObjectReference.Create(this);
            _module = await _jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Base.UI/Components/MivoTor/UpdateAvailableDetector/BuiUpdateAvailableDetector.razor.js");
            await _module.InvokeVoidAsync("initialize", _selfReference);
        }
    }

    [JSInvokable]
    public void UpdateAvailable()
    {
        _updateAvailable = true;
        StateHasChanged();
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
            await _module.DisposeAsync();
        _selfReference?.Dispose();
    }
}
