/*
 * Declares four display heading levels and three horizontal alignments.
 */
namespace Base.UI.Components.Bootstrap.Content.Typography.DisplayHeading;

public enum DisplayType { One, Two, Three, Four }
public enum HorizontalAlignment { Left, Center, Right }
