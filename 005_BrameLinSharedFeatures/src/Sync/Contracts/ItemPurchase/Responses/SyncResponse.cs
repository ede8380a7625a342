/*
 * Sync response carrying item purchase DTOs, each linking a user id to an item id on top of
 * SyncableDto, plus the ids of deleted purchases.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemPurchase.Responses;

public record SyncResponse
{
    public required List<ItemPurchaseDto> ItemPurchases
    {
        get;
        set;
    } = new List<ItemPurchaseDto>();

    /// <summary>
    /// Defaults to an empty list when not set.
    /// </summary>
    public List<Guid> DeletedItemPurchaseIds
    {
        get;
        set;
    } = new List<Guid>();

    public record ItemPurchaseDto : SyncableDto
    {
        public required Guid UserId
        {
            get;
            set;
        }

        public required Guid ItemId
        {
            get;
            set;
        }
    }
}
