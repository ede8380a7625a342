/*
 * A menu component whose only parameter is its child content.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar.Sidebar.Menu;

public partial class BuiMenu : MgBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
