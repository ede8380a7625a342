/*
 * Sync reply for item-tag links: link records that each name an item and a tag, plus the ids of
 * deleted links.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Responses;

public record SyncResponse
{
    public required List<ItemTagJunctionDto> ItemTagJunctions { get; set; } = [];
    /// <summary>
    /// Not marked required, so it defaults to an empty list.
    /// </summary>
    public List<Guid> DeletedItemTagJunctionIds { get; set; } = [];

    public record ItemTagJunctionDto : SyncableDto
    {
        public required Guid ItemId { get; set; }
        public required Guid TagId { get; set; }
    }
}
