/*
 * Wraps the framework InputFile in a Bootstrap custom-file group that copies uploaded files to the
 * temp folder and hands their paths to a caller-supplied delegate. ProcessFile runs on the input's
 * change event. It checks the selection, writes each file under a GUID name that keeps its
 * extension, and stores the delegate's (success, message) result in the two private fields.
 * AllowMultiple chooses the single or multiple path, and each path needs its own callback. Classes
 * reads those fields to choose is-valid or is-invalid, and BuildContent shows the message below
 * the input.
 */
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputFile;

public class BuiInputFile : MgBaseComponent
{
    private string _id;

    [Parameter, EditorRequired]
    public string Id
    {
        get
        {
            if (!String.IsNullOrWhiteSpace(_id)) return _id;
            if (!String.IsNullOrWhiteSpace(Label)) return Label;
            return null;
        }
        set => _id = value;
    }

    [Parameter, EditorRequired]
    public string Label { get; set; }

    [Parameter]
    public string TestId { get; set; }

    /// <summary>
    /// Byte limit passed to OpenReadStream. A larger file makes the read stream throw, and the
    /// catch turns that into the shown message.
    /// </summary>
    [Parameter]
    public long MaximumAllowedFileSize { get; set; } = 512000; //512kb

    [Parameter]
    public FileProcessed FileProcessedCallback { get; set; }

    [Parameter]
    public MultipleFilesProcessed MultipleFilesProcessedCallback { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool AllowMultiple { get; set; }

    [Parameter]
    public bool HideValidationMessage { get; set; }

    /// <summary>
    /// Null until a callback has returned; only true adds is-valid.
    /// </summary>
    private bool? _successfullyProcessed;

    private string _validationMessage;

    private string Classes
    {
        get
        {
            // custom-file-input is always present. A non-blank message wins over success, so a
            // callback returning (true, "Check the sheet") yields "custom-file-input is-invalid".
            List<string> classes = ["custom-file-input"];

            if (!String.IsNullOrWhiteSpace(_validationMessage))
                classes.Add("is-invalid");
            else if (_successfullyProcessed == true)
                classes.Add("is-valid");

            return string.Join(' ', classes);
        }
    }

    private async Task ProcessFile(InputFileChangeEventArgs e)
    {
        // Clearing first stops a message from an earlier attempt from carrying over into a new
        // selection; _successfullyProcessed is not reset here.
        _validationMessage = null;

        try
        {
            if (e.FileCount == 0) throw new InvalidOperationException("No files were selected.");

            if (AllowMultiple)
            {
                if (MultipleFilesProcessedCallback == null)
                    throw new InvalidOperationException("The MultipleFilesProcessedCallback has not been set.");

                List<string> filePaths = new();

                foreach (IBrowserFile file in e.GetMultipleFiles(e.FileCount))
                {
                    // An empty file stops the loop by throwing, so later files are not copied and
                    // the callback is not called.
                    if (file.Size == 0)
                        throw new InvalidOperationException($"The file ({file.Name}) contains no data.");

                    string filePath = Path.Combine(
                        Path.GetTempPath(),
                        $"{Guid.NewGuid()}{Path.GetExtension(file.Name) ?? string.Empty}");

                    // The file stream is disposed before the path is added, so each file is fully
                    // written and closed by the time the callback gets the list.
                    await using (var fs = new FileStream(filePath, FileMode.Create))
                    {
                        await using var readStream = file.OpenReadStream(MaximumAllowedFileSize);
                        await readStream.CopyToAsync(fs);
                    }
                    filePaths.Add(filePath);
                }

                (_successfullyProcessed, _validationMessage) =
                    await MultipleFilesProcessedCallback.Invoke(filePaths);
            }
            else /* SingleFile */
            {
                if (FileProcessedCallback == null)
                    throw new InvalidOperationException("The FileProcessedCallback has not been set.");

                if (e.File.Size == 0)
                    throw new InvalidOperationException($"The file ({e.File.Name}) contains no data.");

                string filePath = Path.Combine(
                    Path.GetTempPath(),
                    $"{Guid.NewGuid()}{Path.GetExtension(e.File.Name) ?? string.Empty}");

                await using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    await using var readStream = e.File.OpenReadStream(MaximumAllowedFileSize);
                    await readStream.CopyToAsync(fs);
                }

                (_successfullyProcessed, _validationMessage) = await FileProcessedCallback.Invoke(filePath);
            }

            // Requests a render with the callback's result. On the exception path, the render
            // comes from the EventCallback created in BuildContent, which re-renders this
            // component after the handler finishes.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Any exception from the checks, the copy or a callback becomes the displayed message,
            // and _successfullyProcessed keeps its value from the previous run. The non-blank
            // message still forces is-invalid.
            _validationMessage = ex.Message;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        // Unlike the other inputs, this one gives the boundary itself as the Parent.
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "input-group");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "custom-file");

        builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(9);
        builder.AddComponentParameter(10, "class", Classes);
        builder.AddComponentParameter(11, "id", Id);
        builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ProcessFile));
        builder.AddComponentParameter(13, "data-testid", TestId);
        builder.AddComponentParameter(14, "multiple", AllowMultiple);
        builder.AddComponentParameter(15, "disabled", Disabled || (Parent?.IsProcessing ?? false));
        builder.CloseComponent();

        builder.OpenElement(17, "label");
        builder.AddAttribute(18, "class", "custom-file-label");
        builder.AddAttribute(19, "for", Id);
        builder.AddAttribute(20, "data-testid", TestId + "_Label");
        builder.AddContent(22, Label);
        builder.CloseElement();

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Classes) && !HideValidationMessage)
        {
            builder.OpenComponent<BuiValidationMessage>(23);
            builder.AddComponentParameter(24, "TestId", TestId + "_ValidationMessage");
            builder.AddComponentParameter(25, "Parent", Parent);
            builder.AddComponentParameter(26, "class", Classes);
            // The child content is the raw _validationMessage text, rendered with the same classes
            // as the input.
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(content => content.AddContent(28, _validationMessage)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Callbacks return whether processing succeeded and an optional message. Success true with a
    /// blank message marks the input valid.
    /// </summary>
    public delegate Task<(bool success, string validationMessage)>
        FileProcessed(string filePath);

    public delegate Task<(bool success, string validationMessage)>
        MultipleFilesProcessed(List<string> filePaths);
}
