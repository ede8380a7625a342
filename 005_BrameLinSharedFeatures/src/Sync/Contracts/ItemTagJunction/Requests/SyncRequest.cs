/*
 * Sync request listing each locally held item-tag link as an id paired with its row version bytes.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Requests;

public record SyncRequest
{
    public required List<LocalItemTagJunctionDto> LocalItemTagJunctions { get; set; } = [];

    public record LocalItemTagJunctionDto
    {
        public required Guid Id { get; set; }
        public required byte[] RowVersion { get; set; }
    }
}
