/*
 * Declares button element kinds together with size and text-size options.
 */
namespace Base.UI.Components.Bootstrap.Components.Button;

public enum ElementType { Button, Anchor, Submit, Reset }
public enum Size { Normal, Large, Small }
public enum TextSize { Normal, Large, ExtraLarge, ExtraSmall }
