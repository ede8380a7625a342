/*
 * Renders a bool checkbox inside an error boundary, followed by an optional help line and a
 * validation message. BuildRenderTree only opens the boundary and passes BuildContent as its child
 * content, so all markup is built inside the boundary. Text parsing goes through bool.TryParse,
 * and a failure yields a message that names the field.
 */
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;

public class BuiInputCheckbox : BuiInputCheckboxBase<bool>
{
    /// <summary>
    /// Succeeds only for text that bool.TryParse accepts, such as "true" or "False". "1" or "yes"
    /// fail, leaving result false and a message that uses DisplayName, or the field name when
    /// DisplayName is null.
    /// </summary>
    protected override bool TryParseValueFromString(string value, out bool result, [NotNullWhen(false)] out string validationErrorMessage)
    {
        if (bool.TryParse(value, out result))
        {
            validationErrorMessage = null;
            return true;
        }

        result = false;
        validationErrorMessage = $"The {DisplayName ?? FieldIdentifier.FieldName} field must be a valid boolean.";
        return false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        // The boundary gets a null Parent. The component's own Parent is used only for the
        // disabled state and the validation message.
        builder.AddComponentParameter(1, "Parent", null);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "icheck-primary");

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "checkbox");
        builder.AddAttribute(7, "class", CssClass);
        builder.AddAttribute(8, "id", Id);
        builder.AddAttribute(9, "name", Id);
        // The box is disabled when Disabled is set or when a Parent is present and reports
        // IsProcessing. A null Parent counts as not processing.
        builder.AddAttribute(10, "disabled", Disabled || (Parent?.IsProcessing ?? false));
        builder.AddAttribute(11, "data-testid", TestId);
        builder.AddAttribute(12, "checked", BindConverter.FormatValue(CurrentValue));
        // The binder writes the toggled bool into CurrentValue. SetUpdatesAttributeName tells the
        // renderer that this handler changes "checked", so the rendered state follows the
        // browser's toggle.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => CurrentValue = value, CurrentValue));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "for", Id);
            builder.AddAttribute(16, "data-testid", TestId + "_Label");
            builder.AddContent(17, Label);
            builder.CloseElement();
        }

        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Help))
        {
            builder.OpenElement(18, "small");
            builder.AddAttribute(19, "class", "form-text text-muted");
            builder.AddAttribute(20, "data-testid", TestId + "_Help");
            builder.AddContent(21, Help);
            builder.CloseElement();
        }

        if (!HideValidationMessage)
        {
            builder.OpenComponent<BuiValidationMessage>(22);
            builder.AddComponentParameter(23, "TestId", TestId + "_ValidationMessage");
            builder.AddComponentParameter(24, "Parent", Parent);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<bool>>(26);
                content.AddComponentParameter(27, "For", ValueExpression);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
