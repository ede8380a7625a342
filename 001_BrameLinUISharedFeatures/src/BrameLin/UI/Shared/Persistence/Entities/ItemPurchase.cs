/*
 * Records that the user in UserId purchased the item in ItemId, synced like the other entities.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class ItemPurchase : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    /// <summary>
    /// The purchaser.
    /// </summary>
    public Guid UserId { get; set; }
    public Guid ItemId { get; set; }
}
