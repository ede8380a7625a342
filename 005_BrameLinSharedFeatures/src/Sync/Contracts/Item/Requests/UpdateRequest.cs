/*
 * Holds the item fields a client sends to change an item: the same set as the create request,
 * minus anything inherited from SyncableDto.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.Item.Requests;

public record UpdateRequest
{
    [Required(ErrorMessage = "A name for the item is required.")]
    public required string Name { get; set; }
    public string? Details { get; set; }

    [Required]
    public required bool IsPrivate { get; set; }

    [Required]
    public required bool AllowMultiplePurchases { get; set; }

    public required List<string> Images { get; set; } = [];
    public required List<string> Links { get; set; } = [];
}
