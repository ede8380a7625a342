using Base.UI.Components.Bootstrap.Utilities.Colors;

namespace Base.UI.Components.AdminLTE.MainHeader;

public partial class BuiMainHeader : MgBaseComponent
{
    /// <summary>
    /// The AdminLTE top bar: a button that opens and closes the sidebar, then NavMenu's
    /// li.nav-item elements on the right.
    /// </summary>
    [Parameter] public Style Style { get; set; } = Style.Light;
    [Parameter] public RenderFragment? NavMenu { get; set; }
}
