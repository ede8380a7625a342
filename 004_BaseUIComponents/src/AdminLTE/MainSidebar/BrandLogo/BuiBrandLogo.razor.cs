/*
 * Parameters of the brand logo: its text and image address.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar.BrandLogo;

public partial class BuiBrandLogo : MgBaseComponent
{
    [Parameter] public string? LogoText { get; set; }
    [Parameter] public string? LogoUrl { get; set; }
}
