/*
 * Builds a grid column's class string from optional breakpoint groupings, followed by optional
 * spacing classes.
 */
using Base.UI.Components.Bootstrap.Utilities.Spacing;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.Bootstrap.Layout.Column;

public partial class BuiColumn : MgBaseComponent
{
    [Parameter] public string? Id { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public List<Spacing>? Spacings { get; set; }

    [Parameter] public List<SizeColumnGrouping> SizeColumnGroupings { get; set; } = [];

    private string Classes
    {
        get
        {
            var classes = new List<string>();

            // With no groupings the column gets the plain "col" class. Otherwise each grouping
            // supplies its own class and "col" is left out, so [Medium, 6] gives "col-md-6".
            if (SizeColumnGroupings.Count == 0)
            {
                classes.Add("col");
            }
            else
            {
                classes.AddRange(SizeColumnGroupings.Select(grouping => grouping.ToString()));
            }

            // Spacing classes are appended after the column classes, so a Margin, Top, Three
            // spacing turns "col-md-6" into "col-md-6 mt-3".
            if (Spacings is not null)
            {
                classes.AddRange(Spacings.Select(spacing => spacing.Class));
            }

            return string.Join(' ', classes);
        }
    }
}
