/*
 * Declares eight alert styles, from Primary through Dark, for alert components.
 */
namespace Base.UI.Components.Bootstrap.Components.Alert;

public enum BuiAlertType { Primary, Secondary, Success, Danger, Warning, Info, Light, Dark }
