/*
 * Request record for creating an item, holding a name and two flags, each marked required for
 * DataAnnotations validation.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features.Item.Mine;

public record CreateItemCommand
{
    [Required(ErrorMessage = "A name for the item is required.")]
    public required string Name { get; set; }

    [Required]
    public required bool IsPrivate { get; set; }

    [Required]
    public required bool AllowMultiplePurchases { get; set; }
}
