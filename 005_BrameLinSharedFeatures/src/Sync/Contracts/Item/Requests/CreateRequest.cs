/*
 * Holds the fields a client sends to create an item, on top of what SyncableDto supplies.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.Item.Requests;

public record CreateRequest : SyncableDto
{
    [Required(ErrorMessage = "A name for the item is required.")]
    public required string Name { get; set; }
    public string? Details { get; set; }

    [Required]
    public required bool IsPrivate { get; set; }

    [Required]
    public required bool AllowMultiplePurchases { get; set; }

    /// <summary>
    /// The required keyword still makes each initializer set both lists.
    /// </summary>
    public required List<string> Images { get; set; } = [];
    public required List<string> Links { get; set; } = [];
}
