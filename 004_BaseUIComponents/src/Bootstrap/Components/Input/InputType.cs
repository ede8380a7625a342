namespace Base.UI.Components.Bootstrap.Components.Input;

/// <summary>
/// Text is 0, so an unset value means a single-line text field. Add new members at the end, because
/// inserting one shifts the numeric values of those after it.
/// </summary>
public enum InputType
{
    /// <summary>
    /// Single-line text field.
    /// </summary>
    Text,

    /// <summary>
    /// Password field, the text field is obfuscated.
    /// </summary>
    Password,

    /// <summary>
    /// E-mail address, browsers may validate input.
    /// </summary>
    Email,

    /// <summary>
    /// Numeric keyboard on mobile, integer by default.
    /// </summary>
    Number,

    /// <summary>
    /// Telephone number, non-numeric keyboard on mobile.
    /// </summary>
    Tel,

    /// <summary>
    /// URL input, partial parsing by older browsers.
    /// </summary>
    Url,

    /// <summary>
    /// Search field, may change appearance to match OS.
    /// </summary>
    Search,

    /// <summary>
    /// Date picker with no time.
    /// </summary>
    Date,

    /// <summary>
    /// Time only.
    /// </summary>
    Time,

    /// <summary>
    /// Combined date and time (local timezone).
    /// </summary>
    DateTimeLocal,

    /// <summary>
    /// Month and year only.
    /// </summary>
    Month,

    /// <summary>
    /// Week number input.
    /// </summary>
    Week,

    /// <summary>
    /// Color picker input.
    /// </summary>
    Color,

    /// <summary>
    /// File upload input.
    /// </summary>
    File,

    /// <summary>
    /// Checkbox input type.
    /// </summary>
    Checkbox
}
