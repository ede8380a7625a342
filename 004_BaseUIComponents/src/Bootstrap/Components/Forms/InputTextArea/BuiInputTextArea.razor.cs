using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputTextArea;

/// <summary>
/// A multi-line text field with a label, help text and validation message around the framework text
/// area. Test ids derive from TestId: "Notes" gives "Notes_Label", "Notes_Help" and
/// "Notes_ValidationMessage", and a null TestId gives just the suffixes.
/// </summary>
public class BuiInputTextArea : Microsoft.AspNetCore.Components.Forms.InputTextArea
{
    /// <summary>
    /// Backing field of the input id.
    /// </summary>
    private string? _id;

    /// <summary>
    /// Gets or sets the input id. Falls back to the label when not set.
    /// </summary>
    [Parameter]
    public string? Id
    {
        // A blank or whitespace id counts as unset, so the label text becomes the id and the
        // label's "for" still matches it. With both blank the result is null, and the id and for
        // attributes are left out.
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
    /// Gets or sets the placeholder text.
    /// </summary>
    [Parameter]
    public string? PlaceHolder { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the input is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the help content.
    /// </summary>
    [Parameter]
    public string? Help { get; set; }

    /// <summary>
    /// Gets or sets the test id.
    /// </summary>
    [Parameter]
    public string? TestId { get; set; }

    /// <summary>
    /// Gets or sets the number of visible text rows.
    /// </summary>
    [Parameter]
    public int? Rows { get; set; }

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

    /// <inheritdoc/>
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

            __builder2.OpenElement(8, "textarea");
            __builder2.AddAttribute(9, "class", "form-control " + CssClass);
            __builder2.AddAttribute(10, "id", Id);
            __builder2.AddAttribute(11, "placeholder", PlaceHolder);
            // The field is disabled by its own flag or while the parent is busy; a null parent
            // counts as not busy.
            __builder2.AddAttribute(12, "disabled", Disabled || Parent?.IsProcessing == true);
            __builder2.AddAttribute(13, "data-testid", TestId);
            // A null row count leaves the attribute out, so the browser's default height applies.
            __builder2.AddAttribute(14, "rows", Rows);
            __builder2.AddAttribute(15, "value", CurrentValue);
            // CurrentValue is written on the change event, not on every keystroke. The next call
            // marks "value" as updated by this event, so re-rendering does not overwrite the text
            // being typed.
            __builder2.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, __value => CurrentValue = __value, CurrentValue));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();

            if (!string.IsNullOrWhiteSpace(Help))
            {
                __builder2.OpenElement(18, "small");
                __builder2.AddAttribute(19, "class", "form-text text-muted");
                __builder2.AddAttribute(20, "data-testid", TestId + "_Help");
                // Help is inserted as markup, so tags in it render as HTML; the number field adds
                // it as encoded text instead.
                __builder2.AddMarkupContent(22, Help);
                __builder2.CloseElement();
            }

            if (!HideValidationMessage)
            {
                __builder2.OpenComponent<ValidationMessage.BuiValidationMessage>(23);
                __builder2.AddComponentParameter(24, nameof(ValidationMessage.BuiValidationMessage.TestId), TestId + "_ValidationMessage");
                __builder2.AddComponentParameter(25, nameof(ValidationMessage.BuiValidationMessage.Parent), Parent);
                __builder2.AddAttribute(26, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(27);
                    __builder3.AddComponentParameter(28, nameof(Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>.For), ValueExpression);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
}
