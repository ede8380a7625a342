/*
 * Links one item to one tag by their ids; each link is its own synced row.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class ItemTagJunction : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    public Guid ItemId { get; set; }
    public Guid TagId { get; set; }
}
