using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Item.Details;

internal class ImageLinksFormModel
{
    /// <summary>
    /// The link of an image to download and upload; the form's valid submit is the only gate.
    /// </summary>
    [Required]
    public string? Link { get; set; }
}
