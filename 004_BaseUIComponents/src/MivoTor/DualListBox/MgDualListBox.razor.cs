/*
 * Renders a multi-select element inside an error boundary and hands it to a JavaScript module,
 * which is imported on first use and is told to initialize after the first render and to refresh
 * after later renders and parameter updates. The script reports selections by calling OnChange
 * with the option values as strings. These are parsed back to T through its TypeConverter,
 * unparsable ones are dropped, and the resulting list goes to ValueChanged. Options supplies the
 * entries: keys become option values and labels become option text, and an option is marked
 * selected when Value contains its key. DisposeAsync releases the module, if it was loaded, and
 * the .NET reference held by the script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Base.UI.Components.MivoTor.DualListBox;

public class MgDualListBox<T>: MgBaseComponent, IAsyncDisposable where T : struct
{
    /// <summary>
    /// Lazy defers the import until first use, which is after _jsRuntime has been injected, and
    /// ensures it runs at most once per component.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;
    /// <summary>
    /// Created on the first after-render and reused afterwards, so the script always holds the same
    /// handle; DisposeAsync disposes it.
    /// </summary>
    private DotNetObjectReference<MgDualListBox<T>> _selfReference;
    private List<T> _value = new();

    [Parameter]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [Parameter]
    public List<T> Value {
        get => _value;
        set
        {
            // List<T> compares by reference, so assigning the same list instance raises nothing
            // even if its items changed, while a new list with identical items still raises
            // ValueChanged.
            if (EqualityComparer<List<T>>.Default.Equals(_value, value))
                return;

            _value = value;
            ValueChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public EventCallback<List<T>> ValueChanged { get; set; }

    [Parameter]
    public Dictionary<T, string> Options { get; set; } = new();

    [Parameter]
    public string TestId { get; set; }

    [Inject]
    private IJSRuntime _jsRuntime { get; set; }

    public MgDualListBox()
    {
        _moduleTask = new Lazy<Task<IJSObjectReference>>(() => _jsRuntime.InvokeAsync<IJSObjectReference>("import",
            "./_content/Base.UI/Components/MivoTor/DualListBox/MgDualListBox.razor.js").AsTask());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        IJSObjectReference module = await _moduleTask.Value;

        // ??= keeps a single reference across renders instead of creating a new one each time.
        _selfReference ??= DotNetObjectReference.Create(this);

        if (firstRender)
        {
            // Only the first render passes the .NET reference, which the script uses to call
            // OnChange.
            await module.InvokeVoidAsync("initialize", Id, _selfReference);
        }
        else
        {
            await module.InvokeVoidAsync("refresh", Id);
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        IJSObjectReference module = await _moduleTask.Value;
        // After an await the module is non-null in practice, so refresh runs on every parameter
        // update, including the first one.
        if (module is not null)
        {
            await module.InvokeVoidAsync("refresh", Id);
            StateHasChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Checking IsValueCreated avoids starting the import only to dispose it when the component
        // never rendered.
        if (_moduleTask.IsValueCreated)
        {
            IJSObjectReference module = await _moduleTask.Value;
            await module.DisposeAsync();
        }

        _selfReference?.Dispose();

        GC.SuppressFinalize(this);
    }

    [JSInvokable]
    public async Task OnChange(string[] values)
    {
        ArgumentNullException.ThrowIfNull(values, nameof(values));

        var newValues = new List<T>();
        foreach (string value in values)
        {
            // With T as int and values "3", "x", "7", this yields the list 3, 7.
            if (TryParse(value, out T parsedValue))
            {
                newValues.Add(parsedValue);
            }
        }

        await ValueChanged.InvokeAsync(newValues);
        StateHasChanged();
    }

    /// <summary>
    /// Looks up T's TypeConverter, checks the string with IsValid, then converts it. With int, "42"
    /// gives 42 and true, while "abc" fails IsValid and gives 0 and false.
    /// </summary>
    internal static bool TryParse(string value, out T parsedValue)
    {
        bool success = false;
        parsedValue = default(T);

        try
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));

            if (converter.IsValid(value))
            {
                var convertedValue = converter.ConvertFromString(value);

                if (convertedValue != null)
                {
                    parsedValue = (T)convertedValue;
                    success = true;
                }
            }
        }
        catch (NotSupportedException)
        {
            // This type is not supported by the TypeConverter
        }
        return success;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgBaseErrorBoundary>(0);
        __builder.AddComponentParameter(1, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(3, "select");
            __builder2.AddAttribute(4, "id", Id);
            __builder2.AddAttribute(5, "data-testid", TestId);
            __builder2.AddAttribute(6, "multiple");
            if (Options is not null)
            {
                foreach (KeyValuePair<T, string> item in Options)
                {
                    __builder2.OpenElement(7, "option");
                    // The option value is the key's ToString, so each key must round-trip through
                    // TryParse to come back from OnChange.
                    __builder2.AddAttribute(8, "value", item.Key.ToString());
                    __builder2.AddAttribute(9, "selected", Value.Contains(item.Key));
                    // Keying each option by its key lets the diff match option elements to keys
                    // when the dictionary changes.
                    __builder2.SetKey(item.Key);
                    __builder2.AddContent(10, item.Value);
                    __builder2.CloseElement();
                }
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
