/*
 * Local record state: synced, or pending as new, updated or deleted.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public enum SyncStatus
{
    Synced,
    New,
    Updated,
    Deleted
}
