namespace Base.UI.Components.Complex.SignUp;

/// <summary>
/// A complete sign-up form component that displays the company logo, heading, user input form,
/// and culture selector for localization. Supports async JavaScript initialization for enhanced form interactions.
/// </summary>
/// <remarks>
/// <para>
/// <strong>Dependency Injection:</strong> Injects IJSRuntime and IStringLocalizer&lt;SharedResource&gt; for
/// JavaScript interop and localization of UI messages.
/// </para>
/// <para>
/// <strong>Lazy JavaScript Loading:</strong> Uses Lazy&lt;Task&lt;IJSObjectReference&gt;&gt; to defer loading
/// of the BuiSignUp.razor.js module until the first render, optimizing startup performance.
/// </para>
/// <para>
/// <strong>Component Composition:</strong> Contains multiple Base.UI components including MgBaseErrorBoundary (error handling),
/// BuiCard (card container), and NavLink (navigation to sign-in page).
/// </para>
/// <para>
/// <strong>Localization:</strong> Displays localized messages for sign-in prompts and headings, enabling multilingual support.
/// </para>
/// <para>
/// <strong>Logo Display:</strong> Renders company logo at page header with configurable dimensions (75px width)
/// and alt text for accessibility.
/// </para>
/// </remarks>
public partial class BuiSignUp : MgBaseComponent, IAsyncDisposable
{
    /// <summary>
    /// Lazily loads and caches the JavaScript module for sign-up form enhancements.
    /// Resolves ./_content/Base.UI/Components/Complex/SignUp/BuiSignUp.razor.js on first access.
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
    /// Injected to display localized UI text throughout the sign-up component.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; }

    /// <summary>
    /// The heading text displayed in the sign-up card.
    /// Typically displays a welcome or call-to-action message before the sign-up form.
    /// This parameter is required.
    /// </summary>
    [Parameter, EditorRequired]
    public string Heading { get; set; }

    /// <summary>
    /// The URL to the company logo image to display at the top of the sign-up card.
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
    /// The content to render inside the sign-up card body.
    /// Typically this would include sign-up form and registration fields.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// Initializes a new instance of the BuiSignUp class.
    /// Sets up the lazy module task with lazy-loaded JavaScript import of the component's JS module.
    /// </summary>
    public BuiSignUp() => _moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Base.UI/Components/Complex/SignUp/BuiSignUp.razor.js").AsTask());

    /// <summary>
    /// Lifecycle method called after component rendering completes.
    /// On first render, calls the JavaScript module's initialize function.
    /// </summary>
    /// <param name="firstRender">True if this is the first render; false for subsequent renders.</param>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // OnAfterRenderAsync does not run during prerendering, so the module is imported only once
        // the page is interactive. The first-render check limits initialize to one call per
        // component instance.
        if (firstRender)
        {
            // The first access to Value starts the import, and the Lazy keeps that task, so later
            // reads reuse the same module. A failed import stays cached as a faulted task and is
            // not retried; its exception surfaces from this method.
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
        // Without this check, reading Value would start an import only to dispose it, for instance
        // when the component is disposed before OnAfterRenderAsync ever ran, as during
        // prerendering.
        if (_moduleTask.IsValueCreated)
        {
            // An import still in progress is awaited here, and a faulted one rethrows from
            // DisposeAsync.
            var module = await _moduleTask.Value;
            await module.DisposeAsync();
        }
        GC.SuppressFinalize(this);
    }
}
