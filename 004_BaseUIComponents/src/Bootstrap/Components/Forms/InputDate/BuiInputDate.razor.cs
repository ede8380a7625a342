/*
 * Replaces InputDate's own markup with a Bootstrap-styled date field for a nullable DateOnly,
 * inside an error boundary. BuildRenderTree opens the boundary and passes BuildContent as its
 * child. BuildContent emits an optional label, the input, an optional help line and, unless
 * hidden, a validation message tied to ValueExpression. Display and parsing both use the fixed
 * yyyy-MM-dd pattern with the invariant culture, so the value matches what a date input sends
 * whatever the user's culture. The input is disabled while the Parent reports IsProcessing.
 */
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputDate;

public class BuiInputDate : InputDate<DateOnly?>
{
    private string _id;

    /// <summary>
    /// Falls back to Label when no Id is given, so a label "Start date" becomes the element id
    /// "Start date" and the label's for attribute still matches. With neither set, id is null.
    /// </summary>
    [Parameter]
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

    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public DateOnly? Minimum { get; set; }

    [Parameter]
    public DateOnly? Maximum { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string Help { get; set; }

    [Parameter]
    public string TestId { get; set; }

    [Parameter]
    public bool HideValidationMessage { get; set; }

    /// <summary>
    /// Marked EditorRequired, but the disabled check tolerates null by treating a missing Parent as
    /// not processing.
    /// </summary>
    [Parameter, EditorRequired]
    public MgBaseComponent Parent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", null);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "for", Id);
            builder.AddAttribute(5, "data-testid", TestId + "_Label");
            builder.AddContent(6, Label);
            builder.CloseElement();
        }

        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "date");
        // CssClass comes from InputBase and carries the EditContext's field state classes, which
        // are appended after form-control.
        builder.AddAttribute(9, "class", "form-control " + CssClass);
        builder.AddAttribute(10, "id", Id);
        // min and max use the HTML date format in the invariant (Gregorian) calendar; a null
        // bound leaves the attribute out.
        builder.AddAttribute(11, "min", Minimum?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(12, "max", Maximum?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(13, "disabled", Disabled || (Parent?.IsProcessing ?? false));
        builder.AddAttribute(14, "data-testid", TestId);
        builder.AddAttribute(15, "value", BindConverter.FormatValue(CurrentValue, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The binder parses the changed text with the same pattern and culture used to format
        // value, so a round trip keeps the date unchanged. SetUpdatesAttributeName marks value as
        // changed by this handler.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly? value) => CurrentValue = value, CurrentValue, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Help))
        {
            builder.OpenElement(17, "small");
            builder.AddAttribute(18, "class", "form-text text-muted");
            builder.AddAttribute(19, "data-testid", TestId + "_Help");
            builder.AddContent(20, Help);
            builder.CloseElement();
        }

        if (!HideValidationMessage)
        {
            builder.OpenComponent<BuiValidationMessage>(21);
            builder.AddComponentParameter(22, "TestId", TestId + "_ValidationMessage");
            builder.AddComponentParameter(23, "Parent", Parent);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<DateOnly?>>(25);
                content.AddComponentParameter(26, "For", ValueExpression);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
