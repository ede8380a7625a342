using System.Globalization;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputNumber;

/// <summary>
/// A numeric input with a label, range, step, help text and validation message around the framework
/// number input. Test ids derive from TestId with the same suffixes as the other fields.
/// </summary>
public class BuiInputNumber<TValue> : Microsoft.AspNetCore.Components.Forms.InputNumber<TValue>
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
        // A blank id falls back to the label so the label's "for" matches. With both blank it is
        // null, and the attributes are left out.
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
    /// Gets or sets the Minimum Value.
    /// </summary>
    [Parameter]
    public double? Minimum { get; set; }

    /// <summary>
    /// Gets or sets the Maximum Value.
    /// </summary>
    [Parameter]
    public double? Maximum { get; set; }

    /// <summary>
    /// Gets or sets the Step.
    /// </summary>
    [Parameter]
    public double? Step { get; set; }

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
                __builder2.AddContent(6, Label);
                __builder2.CloseElement();
            }

            __builder2.OpenElement(7, "input");
            __builder2.AddAttribute(8, "type", "number");
            __builder2.AddAttribute(9, "class", "form-control " + CssClass);
            __builder2.AddAttribute(10, "id", Id);
            // A null minimum, maximum or step leaves that attribute out, so the browser applies no
            // bound and its default step. They are written with a dot, as a number input reads them.
            __builder2.AddAttribute(11, "min", Minimum?.ToString(CultureInfo.InvariantCulture));
            __builder2.AddAttribute(12, "max", Maximum?.ToString(CultureInfo.InvariantCulture));
            __builder2.AddAttribute(13, "step", Step?.ToString(CultureInfo.InvariantCulture));
            __builder2.AddAttribute(14, "placeholder", PlaceHolder);
            // Disabled by the own flag or while the parent is busy; a null parent counts as not
            // busy.
            __builder2.AddAttribute(15, "disabled", Disabled || Parent?.IsProcessing == true);
            __builder2.AddAttribute(16, "data-testid", TestId);
            // Formatting and parsing use the invariant culture because a number input always uses
            // a dot. So 1.5 is rendered as "1.5" even under a culture that writes "1,5", and "1.5"
            // from the browser parses back as 1.5.
            __builder2.AddAttribute(17, "value", BindConverter.FormatValue(CurrentValue, CultureInfo.InvariantCulture));
            __builder2.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, __value => CurrentValue = __value, CurrentValue, CultureInfo.InvariantCulture));
            // Marks "value" as updated by the change event, so re-rendering keeps the input's own
            // text.
            __builder2.SetUpdatesAttributeName("value");

            __builder2.CloseElement();

            if (!string.IsNullOrWhiteSpace(Help))
            {
                __builder2.OpenElement(19, "small");
                __builder2.AddAttribute(20, "class", "form-text text-muted");
                __builder2.AddAttribute(21, "data-testid", TestId + "_Help");
                // Help is added as encoded text, so tags in it show literally rather than render.
                __builder2.AddContent(22, Help);
                __builder2.CloseElement();
            }

            if (!HideValidationMessage)
            {
                __builder2.OpenComponent<ValidationMessage.BuiValidationMessage>(23);
                __builder2.AddComponentParameter(24, nameof(ValidationMessage.BuiValidationMessage.TestId), TestId + "_ValidationMessage");
                __builder2.AddComponentParameter(25, nameof(ValidationMessage.BuiValidationMessage.Parent), Parent);
                __builder2.AddAttribute(26, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(27);
                    // ValueExpression ties the message to the bound property, so only that
                    // property's errors are listed.
                    __builder3.AddComponentParameter(28, nameof(Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>.For), ValueExpression);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }
}
