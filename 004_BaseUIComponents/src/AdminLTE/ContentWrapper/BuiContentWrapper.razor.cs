using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.AdminLTE.ContentWrapper;

/// <summary>
/// Renders ChildContent in a main element with class content-wrapper, inside an MgBaseErrorBoundary
/// that gets this component as Parent.
/// </summary>
public class BuiContentWrapper : MgBaseComponent
{
    /// <summary>
    /// The content to be rendered in the content wrapper area.
    /// Follow the guidance of AdminLTE when, where, and whether to use BuiContent, BuiContentHeader, and such.
    /// </summary>
    [Parameter] public required RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(wrapperBuilder =>
        {
            wrapperBuilder.OpenElement(3, "main");
            wrapperBuilder.AddAttribute(4, "class", "content-wrapper");
            wrapperBuilder.AddContent(5, ChildContent);
            wrapperBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
