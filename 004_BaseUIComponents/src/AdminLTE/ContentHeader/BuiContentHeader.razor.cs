/*
 * Renders a content header: an MgBaseErrorBoundary, given this component as Parent, wraps a div
 * with class content-header, and that div holds a full-width BuiContainer whose only content is
 * the caller's ChildContent. Rows and columns are left to that content.
 */
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.AdminLTE.ContentHeader;

public class BuiContentHeader : MgBaseComponent
{
    /// <summary>
    /// The content to be rendered in the content header area.
    /// Wrap the content in some BuiRow and BuiColumn components for a proper layout.
    /// </summary>
    [Parameter] public required RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        // The sequence numbers 0 to 9 are fixed per call site and must stay unique and constant,
        // because the renderer uses them to match frames between renders.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenElement(3, "div");
            headerBuilder.AddAttribute(4, "class", "content-header");

            headerBuilder.OpenComponent<BuiContainer>(5);
            headerBuilder.AddComponentParameter(6, "IsFullWidth", true);
            headerBuilder.AddComponentParameter(7, "Parent", this);
            headerBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.AddContent(9, ChildContent);
            }));
            headerBuilder.CloseComponent();

            headerBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
