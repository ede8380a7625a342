/*
 * Declares two values, Closed and Open, for a navigation item's menu state.
 */
namespace Base.UI.Components.AdminLTE.MainSidebar.Sidebar.Menu.NavItem;

public enum MenuState { Closed, Open }
