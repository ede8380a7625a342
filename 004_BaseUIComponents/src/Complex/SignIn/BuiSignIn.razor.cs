namespace Base.UI.Components.Complex.SignIn;

/// <summary>
/// A complete sign-in form component that displays the company logo, heading, user credentials form,
/// and culture selector for localization. Supports async JavaScript initialization for interactive form behavior.
/// </summary>
/// <remarks>
/// <para>
/// <strong>Dependency Injection:</strong> Injects IJSRuntime and IStringLocalizer&lt;SharedResource&gt; for
/// JavaScript interop and localization of UI messages.
/// </para>
/// <para>
/// <strong>Lazy JavaScript Loading:</strong> Uses Lazy&lt;Task&lt;IJSObjectReference&gt;&gt; to defer loading
/// of the BuiSignIn.razor.js module until the first render, optimizing startup performance.
/// </para>
/// <para>
/// <strong>Component Composition:</strong> Contains multiple Base.UI components including MgBaseErrorBoundary (error handling),
/// BuiCard (card container), and NavLink (navigation to sign-up page).
/// </para>
/// <para>
/// <strong>Localization:</strong> Displays localized messages for sign-up prompts and headings, enabling multilingual support.
/// </para>
/// <para>
/// <strong>Logo Display:</strong> Renders company logo at page header with configurable dimensions and alt text for accessibility.
/// </para>
/// </remarks>
public partial class BuiSignIn : MgBaseComponent, IAsyncDisposable
{
    /// <summary>
    /// Lazily loads and caches the JavaScript module for sign-in form enhancements.
    /// Resolves ./_content/Base.UI/Components/Complex/SignIn/BuiSignIn.razor.js on first access.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

    /// <summary>
    /// JavaScript runtime for invoking JavaScript modules and functions.
    /// Injected by the Blazor framework to execute client-side operations.
    /// </summary>
    [Inject]
    private IJSRuntime _jsRuntime { get; set; }

    /// <summary>
    /// Localization service for accessing shared resource strings.
    /// Injected to display localized UI text throughout the sign-in component.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; }

    /// <summary>
    /// The heading text displayed in the sign-in card.
    /// Typically displays a sign-in prompt or welcome message.
    /// This parameter is required.
    /// </summary>
    [Parameter, EditorRequired]
    public string Heading { get; set; }

    /// <summary>
    /// The URL to the company logo image to display at the top of the sign-in card.
    /// This parameter is required.
    /// </summary>
    [Parameter, EditorRequired]
    public string LogoUrl { get; set; }

    /// <summary>
    /// The brand name used as alt text for the logo image and for accessibility.
    /// This parameter is required.
    /// </summary>
    [Parameter, EditorRequired]
    public string BrandName { get; set; }

    /// <summary>
    /// The content to render inside the sign-in card body.
    /// Typically this would include sign-in form and credential fields.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Initializes a new instance of the BuiSignIn class.
    /// Sets up the lazy module task with lazy-loaded JavaScript import of the component's JS module.
    /// </summary>
    public BuiSignIn() => _moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Base.UI/Components/Complex/SignIn/BuiSignIn.razor.js").AsTask());

    /// <summary>
    /// Lifecycle method called after component rendering completes.
    /// On first render, initializes JavaScript enhancements for the sign-in form.
    /// </summary>
    /// <param name="firstRender">True if this is the first render; false for subsequent renders.</param>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This method is skipped during prerendering, so the import waits until the page is
        // interactive. The first-render check makes initialize run once per component instance,
        // not on every re-render.
        if (firstRender)
        {
            // Reading Value the first time starts the import, and the Lazy holds on to that task,
            // so every later read gets the same module. If the import fails, the faulted task
            // stays cached, is never retried, and its exception propagates from here.
            await (await _moduleTask.Value).InvokeVoidAsync("initialize");
        }
    }

    /// <summary>
    /// Asynchronously disposes of resources and cleans up the JavaScript module reference.
    /// Safely disposes the module only if it was initialized, preventing null reference exceptions.
    /// </summary>
    /// <returns>A ValueTask that represents the asynchronous disposal operation.</returns>
    public async ValueTask DisposeAsync()
    {
        // Checking IsValueCreated avoids triggering an import just to dispose it, which would
        // happen if the component is disposed before OnAfterRenderAsync ever ran, for example
        // after prerendering only.
        if (_moduleTask.IsValueCreated)
        {
            // An import that has not finished yet is awaited, and a faulted import rethrows from
            // DisposeAsync.
            var module = await _moduleTask.Value;
            await module.DisposeAsync();
        }
        GC.SuppressFinalize(this);
    }
}
