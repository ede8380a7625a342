/*
 * Request to create one link between an item and a tag, carrying both ids.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Requests;

public record CreateItemTagJunctionRequest : SyncableDto
{
    public required Guid ItemId { get; set; }
    public required Guid TagId { get; set; }
}
