/*
 * Renders a single empty element whose classes all come from the FontAwesomeIcon parameter, which
 * must be set before rendering; Icon.None gives an empty class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Icons;

/// <summary>
/// Renders an icon as &lt;i class="fas fa-..."&gt;.
/// </summary>
public class BuiIcon : ComponentBase
{
    [Parameter] public global::Base.UI.Icons.FontAwesomeIcon.FontAwesomeIcon FontAwesomeIcon { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "i");
        builder.AddAttribute(1, "class", FontAwesomeIcon.Classes);
        builder.CloseElement();
    }
}
