using System.Text.RegularExpressions;

namespace Base.UI.Icons.FontAwesomeIcon;

/// <summary>
/// The Font Awesome 6 classes of an Icon: ShareAlternative gives "fas fa-share-alt", Facebook gives
/// "fab fa-facebook".
/// </summary>
public class FontAwesomeIcon(Icon icon)
{
    public string Classes { get; } = icon == Icon.None ? string.Empty :
        (icon is Icon.Facebook or Icon.Twitter ? "fab fa-" : "fas fa-") +
        Regex.Replace(icon.ToString(), "(?<=[a-z])([A-Z])", "-$1").ToLowerInvariant().Replace("-alternative", "-alt").Replace("-alternate", "-alt");
}
