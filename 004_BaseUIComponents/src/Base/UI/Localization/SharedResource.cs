namespace Base.UI.Localization;

/// <summary>
/// Marker type for IStringLocalizer&lt;SharedResource&gt;; the strings are in SharedResource.resx.
/// </summary>
public class SharedResource
{
}
