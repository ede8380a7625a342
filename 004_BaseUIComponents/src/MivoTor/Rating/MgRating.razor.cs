/*
 * Renders a star rating inside an error boundary, with one 20-pixel image per star up to Total:
 * the first Rating stars are filled and the rest unfilled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.Rating;

public class MgRating : MgBaseComponent
{
    #region Parameters

    [Parameter]
    [EditorRequired]
    public int Total { get; set; } = 0;

    [Parameter]
    [EditorRequired]
    public int Rating { get; set; } = 0;

    #endregion Parameters

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            // For Total 5 and Rating 3, stars 1 to 3 are filled and 4 to 5 unfilled. A Total of 0
            // or less renders nothing, and a Rating above Total fills every star.
            for (var star = 1; star <= Total; star++)
            {
                if (star <= Rating)
                {
                    content.AddMarkupContent(3, "<img src=\"_content/Base.UI/images/star-filled.png\" alt=\"Filled star\" width=\"20\" height=\"20\">");
                }
                else
                {
                    content.AddMarkupContent(4, "<img src=\"_content/Base.UI/images/star-unfilled.png\" alt=\"Unfilled star\" width=\"20\" height=\"20\">");
                }
            }
        }));
        builder.CloseComponent();
    }
}
