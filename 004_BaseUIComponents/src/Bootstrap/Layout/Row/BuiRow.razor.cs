/*
 * Builds a row's class string, which always starts with "row" and is followed by any spacing
 * classes.
 */
using Base.UI.Components.Bootstrap.Utilities.Spacing;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.Bootstrap.Layout.Row;

public partial class BuiRow : MgBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public List<Spacing>? Spacings { get; set; }

    [Parameter] public string? TestId { get; set; }

    public string Classes
    {
        get
        {
            var classes = new List<string> { "row" };

            // When Spacings is null the result is just "row", and an empty list gives the same
            // result.
            if (Spacings is not null)
            {
                classes.AddRange(Spacings.Select(spacing => spacing.Class));
            }

            return string.Join(' ', classes);
        }
    }
}
