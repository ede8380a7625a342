/*
 * Per-entity-type sync contract with separate cancellable download and upload steps, limited to
 * classes implementing ISyncableEntity.
 */
using BrameLin.UI.Shared.Persistence;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

public interface ISyncStrategy<TEntity> where TEntity : class, ISyncableEntity
{
    Task DownloadChangesAsync(CancellationToken cancellationToken = default);
    Task UploadChangesAsync(CancellationToken cancellationToken = default);
}
