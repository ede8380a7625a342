/*
 * A sidebar container whose only parameter is its child content.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar;

public partial class BuiMainSidebar : MgBaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
