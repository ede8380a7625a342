namespace Base.UI.Components.AdminLTE.Layouts.Authorization;

public partial class BuiAuthLayout : MgBaseComponent
{
    /// <summary>
    /// The full-page background of the sign-in pages: AdminLTE's login-page with a colour, an image
    /// over it and an optional minimum height in pixels.
    /// </summary>
    [Parameter] public string? BackgroundColor { get; set; }
    [Parameter] public string? BackgroundImage { get; set; }
    [Parameter] public int? MinimumHeight { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
