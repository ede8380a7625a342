using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.AdminLTE.Footer;

/// <summary>
/// Renders an AdminLTE footer inside an MgBaseErrorBoundary, with this component passed as its
/// Parent.
/// </summary>
public class BuiFooter : MgBaseComponent
{
    /// <summary>
    /// The content that appears in the footer at left aligned.
    /// Defaults to a single non-breaking space if not inputted to keep a line-height.
    /// </summary>
    [Parameter] public RenderFragment? LeftContent { get; set; }

    /// <summary>
    /// The content that appears in the footer right aligned.
    /// </summary>
    [Parameter] public RenderFragment? RightContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are literals so Blazor's diff can match frames across renders. Keep
        // each one unique and unchanged.
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footerBuilder =>
        {
            footerBuilder.OpenElement(3, "footer");
            footerBuilder.AddAttribute(4, "class", "main-footer");

            // The right block comes before the left div so that float-right can sit beside the
            // content that follows it. The d-none d-sm-inline classes hide it below the sm
            // breakpoint.
            if (RightContent != null)
            {
                footerBuilder.OpenElement(5, "div");
                footerBuilder.AddAttribute(6, "class", "float-right d-none d-sm-inline");
                footerBuilder.AddContent(7, RightContent);
                footerBuilder.CloseElement();
            }

            footerBuilder.OpenElement(8, "div");
            if (LeftContent != null)
            {
                footerBuilder.AddContent(9, LeftContent);
            }
            else
            {
                // When LeftContent is null, a non-breaking-space paragraph keeps the left block
                // one line tall so the footer does not collapse.
                footerBuilder.AddMarkupContent(10, "<p>&nbsp;</p>");
            }
            footerBuilder.CloseElement();

            footerBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
