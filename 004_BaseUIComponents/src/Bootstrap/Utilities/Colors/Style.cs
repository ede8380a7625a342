/*
 * Declares color styles, with None first for no style and Link last.
 */
namespace Base.UI.Components.Bootstrap.Utilities.Colors;

public enum Style { None, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, Link }
