/*
 * Sends the id and row version of each item a client holds locally.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.Item.Requests;

public record SyncRequest
{
    public required List<LocalItemDto> LocalItems { get; set; } = [];

    public record LocalItemDto
    {
        public required Guid Id { get; set; }
        public required byte[]? RowVersion { get; set; }
    }
}
