/*
 * A labelled ribbon with a style, whose Size and TextSize map to extra CSS classes.
 */
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Utilities.Colors;

namespace Base.UI.Components.AdminLTE.Ribbon;

public partial class BuiRibbon : MgBaseComponent
{
    [Parameter] public string? Label { get; set; }
    [Parameter] public Style Style { get; set; }
    [Parameter] public Size Size { get; set; }
    [Parameter] public TextSize TextSize { get; set; }
    [Parameter] public string? TestId { get; set; }

    /// <summary>
    /// Only Large and ExtraLarge add a class, e.g. Large gives ribbon-lg; any other size gives
    /// null, so no class is added.
    /// </summary>
    private string? SizeClass => Size switch { Size.Large => "ribbon-lg", Size.ExtraLarge => "ribbon-xl", _ => null };

    private string? TextSizeClass => TextSize switch
    {
        TextSize.ExtraSmall => "text-xs", TextSize.Large => "text-lg", TextSize.ExtraLarge => "text-xl", _ => null
    };
}
