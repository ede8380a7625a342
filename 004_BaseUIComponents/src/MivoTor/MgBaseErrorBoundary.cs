using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Base.UI.Components.MivoTor;

/// <summary>
/// An ErrorBoundary around a component's content, so one failing component does not take down the
/// page. ChildContent and ErrorContent come from ErrorBoundary.
/// </summary>
public class MgBaseErrorBoundary : ErrorBoundary
{
    [Parameter] public MgBaseComponent? Parent { get; set; }
}
