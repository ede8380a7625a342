/*
 * Rewrites the current address into an app-link address and navigates to it whenever parameters
 * are set. After the first render it imports a JavaScript module and calls its initialize
 * function, and it disposes that module only if it was imported.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Base.UI.Components.Complex.AppRedirect;

public partial class BuiAppRedirect :  MgBaseComponent, IAsyncDisposable
{
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;

    [Parameter, EditorRequired]
    public string LogoUrl { get; set; } = null!;
    
    [Parameter, EditorRequired]
    public string BrandName { get; set; } = null!;
    
    [Parameter, EditorRequired]
    public string AppLinkUriScheme { get; set; } = null!;
    
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

    public BuiAppRedirect()
    {
        // The lambda runs only when Value is first read, after injection has set _jsRuntime.
        _moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Base.UI/Components/Complex/AppRedirect/BuiAppRedirect.razor.js")
            .AsTask());
    }
    
    protected override void OnParametersSet()
    {
        var newRedirectUri =_navigationManager.Uri.Replace(
            _navigationManager.BaseUri + "AppRedirect",
            AppLinkUriScheme ?? "");
        
        // We need to navigate one more time to trigger the intent/universal link redirect
        _navigationManager.NavigateTo(newRedirectUri, false, false);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            var module = await _moduleTask.Value;
            await module.InvokeVoidAsync("initialize");
        }
    }
    
    public async ValueTask DisposeAsync()
    {
        // Checking IsValueCreated keeps disposal from starting an import that never ran. Awaiting
        // Value also waits for an import that is still pending.
        if (_moduleTask.IsValueCreated)
        {
            var module = await _moduleTask.Value;
            await module.DisposeAsync();
        }
        
        GC.SuppressFinalize(this);
    }
}
