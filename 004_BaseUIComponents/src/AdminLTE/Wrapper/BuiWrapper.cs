/*
 * Renders child content inside a div with class "wrapper", passed as ChildContent to an
 * MgBaseErrorBoundary that also receives this component as Parent.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.AdminLTE.Wrapper;

public class BuiWrapper :MgBaseComponent
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        // The cast makes RenderContent a RenderFragment that the boundary renders as its own
        // content.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "wrapper");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}
