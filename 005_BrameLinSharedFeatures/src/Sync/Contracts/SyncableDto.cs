/*
 * Abstract base record that requires every derived sync DTO to carry an Id and RowVersion bytes.
 */
namespace BrameLin.Shared.Features.Sync.Contracts;

public abstract record SyncableDto
{
    public required Guid Id { get; set; }
    public required byte[] RowVersion { get; set; }
}
