/*
 * Holds the sidebar's child content; it declares no other parameters.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar.Sidebar;

public partial class BuiSidebar : MgBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
