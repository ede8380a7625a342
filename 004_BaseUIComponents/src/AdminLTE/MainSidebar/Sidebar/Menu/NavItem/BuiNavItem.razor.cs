/*
 * A sidebar menu entry with text, link, icon and click callback; when it has nested items, a click
 * also opens or closes its submenu.
 */
using Base.UI.Icons.FontAwesomeIcon;

namespace Base.UI.Components.AdminLTE.MainSidebar.Sidebar.Menu.NavItem;

public partial class BuiNavItem : MgBaseComponent
{
    /// <summary>
    /// Each item starts with its submenu closed.
    /// </summary>
    private MenuState _menuState = MenuState.Closed;

    [Parameter] public string? ItemText { get; set; }
    [Parameter] public string? LinkUrl { get; set; }
    [Parameter] public FontAwesomeIcon? Icon { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public EventCallback OnClickCallback { get; set; }
    [Parameter] public bool OpenInNewTab { get; set; }

    /// <summary>
    /// Nested BuiNavItems, shown as a submenu that a click on this item opens and closes.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Toggles only items that have children, then always awaits the callback, which does nothing
    /// when no handler was bound.
    /// </summary>
    private async Task OnClick()
    {
        if (ChildContent is not null)
            _menuState = _menuState == MenuState.Open ? MenuState.Closed : MenuState.Open;

        await OnClickCallback.InvokeAsync();
    }
}
