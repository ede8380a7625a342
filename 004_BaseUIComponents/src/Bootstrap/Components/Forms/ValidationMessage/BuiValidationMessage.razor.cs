/*
 * Wraps any content in a div with Bootstrap's invalid-feedback class, inside MgBaseErrorBoundary
 * with itself as Parent, tagging the div with Id and TestId. BuiInputText uses it to hold the
 * framework ValidationMessage for its field.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;

public class BuiValidationMessage : MgBaseComponent
{
    [Parameter] public string Id { get; set; } = string.Empty;
    [Parameter] public string TestId { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "invalid-feedback");
            content.AddAttribute(5, "id", Id);
            content.AddAttribute(6, "data-testid", TestId);
            // A null ChildContent adds nothing, leaving the div empty.
            content.AddContent(7, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
