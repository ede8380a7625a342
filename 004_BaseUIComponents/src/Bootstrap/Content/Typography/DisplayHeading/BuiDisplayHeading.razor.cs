/*
 * Builds the CSS class string for a display heading from its level and its horizontal alignment.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.Bootstrap.Content.Typography.DisplayHeading;

public partial class BuiDisplayHeading : MgBaseComponent
{
    [Parameter] [EditorRequired] public string Text { get; set; } = null!;

    [Parameter] [EditorRequired] public DisplayType DisplayType { get; set; }

    [Parameter] public HorizontalAlignment HorizontalAlignment { get; set; }

    [Parameter] public string? TestId { get; set; }

    private string Classes
    {
        get
        {
            var classes = new List<string>();

            // Levels One to Four map to "display-1" to "display-4", and any other value throws.
            classes.Add(DisplayType switch
            {
                DisplayType.One => "display-1",
                DisplayType.Two => "display-2",
                DisplayType.Three => "display-3",
                DisplayType.Four => "display-4",
                _ => throw new NotImplementedException()
            });

            // Center and Right each add their class and then jump to the Left case, which joins
            // the list and returns. Left adds nothing of its own, so Three with Center gives
            // "display-3 text-center" and Three with Left gives "display-3". Any other alignment
            // throws.
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    classes.Add("text-center");
                    goto case HorizontalAlignment.Left;
                case HorizontalAlignment.Right:
                    classes.Add("float-right");
                    goto case HorizontalAlignment.Left;
                case HorizontalAlignment.Left:
                    return string.Join(' ', classes);
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
