/*
 * Contract for records tracked by Id, sync status and row-version bytes.
 */
using BrameLin.UI.Shared.Persistence.Entities;

namespace BrameLin.UI.Shared.Persistence;

public interface ISyncableEntity
{
    Guid Id { get; set; }
    SyncStatus SyncStatus { get; set; }
    byte[] RowVersion { get; set; }
}
