/*
 * Renders one li with the list-group-item class inside MgBaseErrorBoundary, passing itself as
 * Parent. Id and TestId become attributes, and ChildContent fills the item.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.ListGroup.ListGroupItem;

public class BuiListGroupItem : MgBaseComponent
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "li");
            // A null Id or TestId leaves that attribute off the rendered li.
            content.AddAttribute(4, "id", Id);
            content.AddAttribute(5, "data-testid", TestId);
            content.AddAttribute(6, "class", "list-group-item");
            content.AddContent(7, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
