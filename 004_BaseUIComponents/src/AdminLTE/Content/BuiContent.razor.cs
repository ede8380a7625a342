using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.AdminLTE.Content;

/// <summary>
/// Renders ChildContent in a div with class "content", inside an MgBaseErrorBoundary that gets this
/// component as Parent.
/// </summary>
public class BuiContent : MgBaseComponent
{
    /// <summary>
    /// The content to be rendered in the main content area.
    /// The user is responsible for the layout of the content inside.
    /// For example, except when the component has a fixed direct parent instead,
    /// the user will likely want to wrap the content in some combination of a BuiContainer, BuiRow, and BuiColumns.
    /// </summary>
    [Parameter] public required RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenElement(3, "div");
            contentBuilder.AddAttribute(4, "class", "content");
            // ChildContent is required, so there is no fallback markup. Callers supply their own
            // container, rows and columns.
            contentBuilder.AddContent(5, ChildContent);
            contentBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
