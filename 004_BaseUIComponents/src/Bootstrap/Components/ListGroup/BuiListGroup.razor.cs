/*
 * Renders a Bootstrap list-group ul inside MgBaseErrorBoundary with itself as Parent. Id, TestId
 * and ChildContent pass straight through, and two flags add modifier classes.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.ListGroup;

public class BuiListGroup : MgBaseComponent
{
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool IsUnbordered { get; set; }
    [Parameter] public bool IsFlush { get; set; }

    /// <summary>
    /// Always starts with list-group and appends modifiers in a fixed order, so both flags give
    /// "list-group list-group-unbordered list-group-flush" and neither gives just "list-group".
    /// </summary>
    private string Classes
    {
        get
        {
            var classes = new List<string> { "list-group" };

            if (IsUnbordered)
            {
                classes.Add("list-group-unbordered");
            }
            if (IsFlush)
            {
                classes.Add("list-group-flush");
            }

            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "ul");
            content.AddAttribute(4, "id", Id);
            content.AddAttribute(5, "data-testid", TestId);
            content.AddAttribute(6, "class", Classes);
            content.AddContent(7, ChildContent);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
