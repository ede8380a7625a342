/*
 * A named tag owned by a user; items reach it through ItemTagJunction rows.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class ItemTag : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    public Guid UserId { get; set; }
    public string Name { get; set; }
}
