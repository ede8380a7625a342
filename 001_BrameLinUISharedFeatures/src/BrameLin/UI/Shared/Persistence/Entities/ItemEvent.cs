/*
 * An event in an item's history, with its type, title, details and creation time, kept in the
 * local database and synced.
 */
using BrameLin.Shared.Features._Shared;

namespace BrameLin.UI.Shared.Persistence.Entities;

public class ItemEvent : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    public Guid ItemId { get; set; }
    public DateTime Created { get; set; }
    public ItemEventType EventType { get; set; }
    public string Title { get; set; }
    public string Details { get; set; }
}
