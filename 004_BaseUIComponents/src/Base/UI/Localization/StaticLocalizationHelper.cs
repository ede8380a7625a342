using Microsoft.Extensions.Localization;

namespace Base.UI.Localization;

/// <summary>
/// Localization for code that cannot inject a localizer, such as field initializers.
/// </summary>
public static class StaticLocalizationHelper
{
    /// <summary>
    /// Set once at start-up; until then GetString returns the key.
    /// </summary>
    public static IStringLocalizer? Localizer { get; set; }

    public static string GetString(string key) => Localizer is null ? key : Localizer[key];

    /// <summary>
    /// The resource key for a sentence: every character that is not a letter or digit becomes "_",
    /// so "The password is incorrect." gives "The_password_is_incorrect_".
    /// </summary>
    public static string ToValidIdentifier(string text) =>
        new(text.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
}
