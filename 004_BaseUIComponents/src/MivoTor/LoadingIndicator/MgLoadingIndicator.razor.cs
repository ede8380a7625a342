/*
 * Shows a centered Bootstrap spinner inside an error boundary, with LoadingText kept in a visually
 * hidden span for screen readers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.LoadingIndicator;

public class MgLoadingIndicator: MgBaseComponent
{
    [Parameter]
    public string LoadingText { get; set; } = "Loading...";

    protected override void OnInitialized() 
    {
        // Clears the inherited IsLoading flag once, at initialization; later parameter updates do
        // not run this again.
        IsLoading = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MgBaseErrorBoundary>(0);
        __builder.AddComponentParameter(1, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "d-flex justify-content-center p-2");

            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "spinner-border");
            // The status role lets assistive technology announce the hidden text as a live status.
            __builder2.AddAttribute(7, "role", "status");

            __builder2.OpenElement(8, "span");
            // Bootstrap's sr-only class hides the text visually but keeps it readable by screen
            // readers.
            __builder2.AddAttribute(9, "class", "sr-only");
            __builder2.AddContent(10, LoadingText);
            __builder2.CloseElement();

            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
