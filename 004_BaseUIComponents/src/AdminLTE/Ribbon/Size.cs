/*
 * Declares three ribbon sizes: Normal, Large and ExtraLarge.
 */
namespace Base.UI.Components.AdminLTE.Ribbon;

public enum Size { Normal, Large, ExtraLarge }
