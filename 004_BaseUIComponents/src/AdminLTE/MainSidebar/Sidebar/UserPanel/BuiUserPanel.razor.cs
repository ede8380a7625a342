/*
 * Parameters for the user panel: name, image address, whether the image is circular, an optional
 * link and a test id.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar.Sidebar.UserPanel;

public partial class BuiUserPanel : MgBaseComponent
{
    [Parameter] public string? TestId { get; set; }
    [Parameter] public string? UserName { get; set; }
    [Parameter] public string? UserImageUrl { get; set; }
    [Parameter] public bool CircularImage { get; set; }
    [Parameter] public string? LinkUrl { get; set; }
}
