/*
 * List row for an item, with its purchase status and tag ids. Tags must still be set despite its
 * empty default.
 */
namespace BrameLin.UI.Shared.Features.Item.Mine;

public record ItemListItem
{
    public required Guid Id { get; set; }

    public required string Name { get; set; }

    public required bool HasBeenPurchased { get; set; }

    public required IReadOnlyList<Guid> Tags { get; init; } = [];
}
