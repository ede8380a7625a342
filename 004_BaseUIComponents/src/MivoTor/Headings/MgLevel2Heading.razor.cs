/*
 * Renders Text as an h2 element that carries the given id and data-testid. The element is wrapped
 * in an MgBaseErrorBoundary, which receives this component as its Parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.Headings;

public class MgLevel2Heading: MgBaseComponent
{
    [Parameter]
    public string Id { get; set; }

    [Parameter]
    public string? TestId { get; set; }

    [Parameter]
    [EditorRequired]
    public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgBaseErrorBoundary>(0);
        __builder.AddComponentParameter(1, "Parent", this);
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(3, "h2");
            __builder2.AddAttribute(4, "id", Id);
            __builder2.AddAttribute(5, "data-testid", TestId);
            // AddContent inserts Text as a text node, so any HTML it contains is shown literally
            // rather than parsed as markup.
            __builder2.AddContent(7, Text);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
