/*
 * Declares column sizes: All, then five breakpoints from ExtraSmall to ExtraLarge.
 */
namespace Base.UI.Components.Bootstrap.Layout.Column;

public enum Size { All, ExtraSmall, Small, Medium, Large, ExtraLarge }
