/*
 * Defines the read-only data returned for a page of items together with the tags available to
 * them. Items and tags are nested records, and items reference tags only by Guid.
 */
namespace BrameLin.Shared.Features.Item.Mine.Contracts.Responses;

public record MinePageResponse
{
    public required IReadOnlyList<Item> Items { get; init; }

    public required IReadOnlyList<Tag> Tags { get; init; }

    public record Item
    {
        public required Guid Id { get; set; }

        public required string Name { get; set; }

        public required bool HasBeenPurchased { get; set; }

        /// <summary>
        /// Only tag Guids are stored per item; the names for those Guids are carried by the outer
        /// Tags list.
        /// </summary>
        public required IReadOnlyList<Guid> Tags { get; init; } = [];

        public required IReadOnlyList<byte> RowVersion { get; set; }
    }

    public record Tag
    {
        public required Guid Id { get; set; }

        public required string Name { get; set; }

        public required IReadOnlyList<byte> RowVersion { get; set; }
    }
}
