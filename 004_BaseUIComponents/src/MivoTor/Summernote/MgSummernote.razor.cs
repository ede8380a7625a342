/*
 * Wraps a rich-text editor run by a JavaScript module and keeps Value in two-way sync with it.
 * After the first render the module is imported, initialized with the Id and a reference to this
 * component, and given the current Value. If any of that fails, the component switches to a plain
 * textarea for good. Edits come in through OnChange or OnFallbackInput, and UpdateValue pushes
 * .NET values back to the editor. The script also calls the upload methods, which post files and
 * return the response body.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Base.UI.Components.MivoTor.Summernote;

public class MgSummernote : MgBaseComponent, IAsyncDisposable
{
    private string _value = null!;
    private DotNetObjectReference<MgSummernote>? _selfReference;
    private readonly Lazy<Task<IJSObjectReference>> _moduleTask;
    /// <summary>
    /// Set by DisposeAsync. UpdateValue and OnFallbackInput return early once it is set.
    /// </summary>
    private bool _isDisposed;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    [Parameter]
    public string Value
    {
        get => _value;
        set
        {
            // Only a real change fires ValueChanged, so setting the same text, such as a parent
            // passing back the value it just received, raises no further event.
            if (_value != value)
            {
                _value = value;
                ValueChanged.InvokeAsync(value);
            }
        }
    }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }
    [Parameter]
    public string? TestId { get; set; }
    [Parameter]
    public string? ImageUploadUrl { get; set; }
    [Parameter]
    public Dictionary<string, string>? ImageUploadHeaders { get; set; } = new Dictionary<string, string>();

    [Parameter]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// Only ever set to true, so once the textarea appears it stays for the life of the component.
    /// </summary>
    public bool JsModuleUnavailable { get; private set; }

    public MgSummernote()
    {
        _moduleTask = new(() => _jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/Base.UI/Components/MivoTor/Summernote/MgSummernote.razor.js")
            .AsTask());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            // In fallback mode a textarea stands in for the editor, with value written out and
            // changes read back through oninput.
            if (JsModuleUnavailable)
            {
                content.OpenElement(3, "textarea");
                content.AddAttribute(4, "id", Id);
                content.AddAttribute(5, "data-testid", TestId);
                content.AddAttribute(6, "class", "form-control");
                content.AddAttribute(7, "value", Value);
                content.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFallbackInput));
                content.CloseElement();
                return;
            }

            content.OpenElement(9, "div");
            content.AddAttribute(10, "id", Id);
            content.AddAttribute(11, "data-testid", TestId);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        _selfReference ??= DotNetObjectReference.Create(this);

        if (firstRender)
        {
            try
            {
                var module = await _moduleTask.Value;
                await module.InvokeVoidAsync("initialize", Id, _selfReference);
                // setCode runs after initialize so that the editor starts with the parent's Value.
                await module.InvokeVoidAsync("setCode", Id, Value);
            }
            catch (JSException)
            {
                // A failed import or script call leaves the editor unusable, so the flag switches
                // rendering to the textarea and StateHasChanged redraws it.
                JsModuleUnavailable = true;
                StateHasChanged();
            }
            catch (TaskCanceledException)
            {
                JsModuleUnavailable = true;
                StateHasChanged();
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Awaiting Value starts the import if it never ran. Failures from a missing or
            // disconnected script are swallowed so that disposal still frees the reference and
            // sets the flag.
            var module = await _moduleTask.Value;

            if (module is not null)
            {
                await module.InvokeVoidAsync("destroy", Id);
                await module.DisposeAsync();
            }
        }
        catch (JSException)
        {
            // Ignore JS disposal exceptions
        }
        catch (TaskCanceledException)
        {
            // Ignore JS disposal exceptions
        }
        catch (JSDisconnectedException)
        {
            // Ignore JS disposal exceptions
        }
        _selfReference?.Dispose();
        _isDisposed = true;
        GC.SuppressFinalize(this);
    }

    public async Task OnFallbackInput(ChangeEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        if (_isDisposed)
        {
            return;
        }

        // A null input value is stored as an empty string.
        var newValue = e.Value?.ToString() ?? string.Empty;
        // The field, not the setter, so the parent hears of the change once.
        _value = newValue;
        await ValueChanged.InvokeAsync(newValue);
    }

    public async Task UpdateValue(string value)
    {
        if (_isDisposed) return;

        // Goes through the setter so that the parent hears of a change, then pushes the value to
        // the editor unless the textarea is in use.
        Value = value;

        if (JsModuleUnavailable) return;

        try
        {
            var module = await _moduleTask.Value;

            if (module is not null)
            {
                await module.InvokeVoidAsync("setCode", Id, Value);
            }
        }
        catch (JSException)
        {
            // A failure here also switches to the textarea for the rest of the component's life.
            JsModuleUnavailable = true;
            StateHasChanged();
        }
        catch (TaskCanceledException)
        {
            JsModuleUnavailable = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called by the script with a Base64 file. Invalid Base64 throws FormatException, and a
    /// non-success status throws in EnsureSuccessStatusCode, so the script gets either the response
    /// body as text or an error.
    /// </summary>
    [JSInvokable]
    public async Task<string> OnImageUpload(string base64Image, string imageName)
    {
        // Convert Base64 string back to byte array
        var byteArray = Convert.FromBase64String(base64Image);

        // Call the specified upload API
        using var httpClient = new HttpClient();
        using var byteArrayContent = new ByteArrayContent(byteArray);
        using var formContent = new MultipartFormDataContent
        {
            { byteArrayContent, "file", imageName }
        };

        // Apply each header from the dictionary
        if (ImageUploadHeaders != null)
        {
            foreach (var header in ImageUploadHeaders)
            {
                // TryAddWithoutValidation takes header values as given, without the format checks
                // that Add applies.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        var response = await httpClient.PostAsync(ImageUploadUrl, formContent);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Follows the same steps as OnImageUpload, posting to ImageUploadUrl with ImageUploadHeaders.
    /// </summary>
    [JSInvokable]
    public async Task<string> OnVideoUpload(string base64Video, string videoName)
    {
        // Convert Base64 string back to byte array
        var byteArray = Convert.FromBase64String(base64Video);

        // Call the specified upload API
        using var httpClient = new HttpClient();
        using var byteArrayContent = new ByteArrayContent(byteArray);
        using var formContent = new MultipartFormDataContent
        {
            { byteArrayContent, "file", videoName }
        };

        // Apply each header from the dictionary
        if (ImageUploadHeaders != null)
        {
            foreach (var header in ImageUploadHeaders)
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        var response = await httpClient.PostAsync(ImageUploadUrl, formContent);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Editor edits arrive here and pass through the Value setter, which raises ValueChanged only
    /// when the contents differ.
    /// </summary>
    [JSInvokable]
    public void OnChange(string contents)
    {
        Value = contents;
    }
}
