/*
 * Contract for one awaitable, cancellable call that brings data into sync.
 */
namespace BrameLin.UI.Shared.Features.Sync;

public interface ISyncHelper
{
    Task EnsureSyncedAsync(CancellationToken cancellationToken = default);
}
