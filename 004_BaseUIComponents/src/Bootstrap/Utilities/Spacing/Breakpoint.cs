/*
 * Declares breakpoints, sides, sizes and the margin-or-padding choice used for spacing.
 */
namespace Base.UI.Components.Bootstrap.Utilities.Spacing;

public enum Breakpoint { SM, MD, LG, XL }
public enum Side { Top, Bottom, Left, Right, X, Y, All }
public enum Size { Zero, One, Two, Three, Four, Five, Auto }
public enum SpacingProperty { Margin, Padding }
