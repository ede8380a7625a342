using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputSelect;

/// <summary>
/// A dropdown driven by a script module as well as by normal binding. The module reports choices
/// back through SelectionChanged, and both the module and the self reference are released in
/// DisposeAsync.
/// </summary>
public class BuiInputSelect<TValue> : Microsoft.AspNetCore.Components.Forms.InputSelect<TValue>, IAsyncDisposable
{
    /// <summary>
    /// Backing field of the input id.
    /// </summary>
    private string? _id;

    /// <summary>
    /// JS runtime instance injected via dependency injection.
    /// </summary>
    [Inject]
    public IJSRuntime? _jsRuntime { get; set; }

    /// <summary>
    /// Gets or sets the input id. Falls back to the label when not set.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string? Id
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_id))
            {
                return _id;
            }

            if (!string.IsNullOrWhiteSpace(Label))
            {
                return Label;
            }

            return default;
        }
        set => _id = value;
    }

    /// <summary>
    /// Gets or sets the label content.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets or sets the placeholder text passed to the script module.
    /// </summary>
    [Parameter]
    public string? PlaceHolder { get; set; } = "Please select an option...";

    /// <summary>
    /// Gets or sets a value indicating whether the component is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the test id.
    /// </summary>
    [Parameter]
    public string? TestId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the validation message is hidden.
    /// </summary>
    [Parameter]
    public bool HideValidationMessage { get; set; }

    /// <summary>
    /// Gets or sets the parent component.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public MgBaseComponent Parent { get; set; } = default!;

    /// <summary>
    /// Gets or sets the options that are available for
    /// selection. They are key-value-pairs where the key is presented as option value and the value as
    /// option text.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public IDictionary<TValue, string> Options { get; set; } = new Dictionary<TValue, string>();

    /// <summary>
    /// Holds a reference to this component that is passed to the JavaScript module,
    /// so that the module can report selection changes back.
    /// </summary>
    private DotNetObjectReference<BuiInputSelect<TValue>>? _selfReference;

    /// <summary>
    /// Holds the JS module loader task for the select.
    /// The import of the JavaScript module starts on first access,
    /// and the resulting task is reused afterwards.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;

    /// <summary>
    /// Initializes a new instance of the component.
    /// </summary>
    public BuiInputSelect()
    {
        // Initialize the lazy-loaded JS module task
        _moduleTask = new Lazy<Task<IJSObjectReference>>(() =>
            _jsRuntime!.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/Base.UI/Components/Bootstrap/Components/Forms/InputSelect/BuiInputSelect.razor.js"
            ).AsTask()
        );
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Created here, before the first render, because OnAfterRenderAsync passes it to the
        // module.
        _selfReference = DotNetObjectReference.Create(this);
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is set up only once, after the first render, when the select element exists.
        // The selector is built from Id, so an id of "Country" gives "#Country".
        if (firstRender && _jsRuntime is not null)
        {
            // If the component is disposed while the import or the call is pending, that exception
            // is swallowed so the render does not fault; any other exception still propagates.
            try
            {
                // First access starts the import. The loader reads _jsRuntime only at this point,
                // because the constructor runs before injected properties are set.
                var module = await _moduleTask.Value;
                await module.InvokeVoidAsync("initialize", "#" + Id, _selfReference, Value, PlaceHolder);
            }
            catch (ObjectDisposedException) { }
        }
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Only a started import is awaited and disposed; reading Value otherwise would start an
        // import just to dispose it.
        if (_moduleTask.IsValueCreated)
        {
            var module = await _moduleTask.Value;
            await module.DisposeAsync();
        }

        // Null when OnInitialized never ran. Disposing it stops the module from calling back into
        // this instance.
        _selfReference?.Dispose();
        GC.SuppressFinalize(this);
    }

    [JSInvokable]
    public async Task SelectionChanged(string value)
    {
        // The string is parsed the same way as form binding. The assignment goes through
        // InvokeAsync so it runs on the renderer's dispatcher.
        if (TryParseValueFromString(value, out var parsedValue, out _))
        {
            // Value was parsed successfully, set and notify Blazor
            await InvokeAsync(() => CurrentValue = parsedValue);
        }
        else
        {
            // Value could not be parsed (e.g., empty/null), set to default
            CurrentValue = default!;
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgBaseErrorBoundary>(0);
        __builder.AddComponentParameter(1, nameof(MgBaseErrorBoundary.Parent), null);
        __builder.AddAttribute(2, nameof(MgBaseErrorBoundary.ChildContent), (RenderFragment)((__builder2) =>
        {
            if (!string.IsNullOrWhiteSpace(Label))
            {
                __builder2.OpenElement(3, "label");
                __builder2.AddAttribute(4, "for", Id);
                __builder2.AddAttribute(5, "data-testid", TestId + "_Label");
                __builder2.AddContent(7, Label);
                __builder2.CloseElement();
            }

            __builder2.OpenElement(8, "select");
            __builder2.AddAttribute(9, "class", "form-control select2 " + CssClass);
            __builder2.AddAttribute(10, "id", Id);
            __builder2.AddAttribute(11, "disabled", Disabled || Parent?.IsProcessing == true);
            __builder2.AddAttribute(12, "data-testid", TestId);
            __builder2.AddAttribute(13, "value", BindConverter.FormatValue(CurrentValue));
            __builder2.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, __value => CurrentValue = __value, CurrentValue));
            __builder2.SetUpdatesAttributeName("value");
            // A leading option with an empty value stands for no selection; its text is a
            // non-breaking space rather than an empty string.
            __builder2.OpenElement(16, "option");
            __builder2.AddAttribute(17, "value");
            __builder2.AddContent(19, "\u00A0");
            __builder2.CloseElement();

            foreach (var option in this.Options)
            {
                __builder2.OpenElement(20, "option");
                // The key's string form is the option value and SelectionChanged parses it back
                // into TValue, so keys must survive that round trip. Options appear in the
                // dictionary's enumeration order.
                __builder2.AddAttribute(21, "value", option.Key);
                __builder2.AddContent(23, option.Value);
                __builder2.CloseElement();
            }

            __builder2.CloseElement();

            if (!HideValidationMessage)
            {
                __builder2.OpenComponent<ValidationMessage.BuiValidationMessage>(24);
                __builder2.AddComponentParameter(25, nameof(ValidationMessage.BuiValidationMessage.TestId), TestId + "_ValidationMessage");
                __builder2.AddComponentParameter(26, nameof(ValidationMessage.BuiValidationMessage.Parent), Parent);
                __builder2.AddAttribute(27, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(28);
                    __builder3.AddComponentParameter(29, nameof(Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>.For), ValueExpression);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
}
