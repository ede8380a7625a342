using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor;

/// <summary>
/// Wraps a component's content. It catches nothing: an exception from the content reaches the
/// app's own ErrorBoundary (the root component's), whose error screens replace the whole view.
/// </summary>
public class MgBaseErrorBoundary : ComponentBase
{
    [Parameter] public MgBaseComponent? Parent { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}
