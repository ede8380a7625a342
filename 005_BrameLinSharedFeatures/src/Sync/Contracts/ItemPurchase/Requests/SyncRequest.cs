/*
 * Sync request listing locally held item purchases as id and row-version pairs; the list is
 * required, so every initializer must assign it.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemPurchase.Requests;

public record SyncRequest
{
    public required List<LocalItemPurchaseDto> LocalItemPurchases
    {
        get;
        set;
    } = new List<LocalItemPurchaseDto>();

    public record LocalItemPurchaseDto
    {
        public required Guid Id
        {
            get;
            set;
        }

        public required byte[] RowVersion
        {
            get;
            set;
        }
    }
}
