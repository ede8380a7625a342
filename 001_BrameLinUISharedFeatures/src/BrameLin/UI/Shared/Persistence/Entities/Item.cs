/*
 * An item a user owns, saved locally with client-chosen ids and synced through SyncStatus and
 * RowVersion.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class Item : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    public Guid UserId { get; set; }
    public string Name { get; set; }
    public string? Details { get; set; }
    public bool? IsPrivate { get; set; }
    public bool? AllowMultiplePurchases { get; set; }
    /// <summary>
    /// The context stores Links and Images as JSON columns in the item's row rather than as
    /// separate tables.
    /// </summary>
    public ItemLinks? Links { get; set; }
    public ItemImages? Images { get; set; }

    /// <summary>
    /// The null! initializer only silences the nullable warning; the value comes from EF when the
    /// user is loaded.
    /// </summary>
    public User User { get; set; } = null!;
    public ICollection<ItemPurchase> ItemPurchases { get; set; } = new List<ItemPurchase>();
    /// <summary>
    /// The item's tag junctions, not the tags themselves.
    /// </summary>
    public ICollection<ItemTagJunction> ItemTags { get; set; } = new List<ItemTagJunction>();

    public class ItemLinks
    {
        public List<string> Urls { get; set; } = new();
    }

    public class ItemImages
    {
        public List<string> Urls { get; set; } = new();
    }
}
