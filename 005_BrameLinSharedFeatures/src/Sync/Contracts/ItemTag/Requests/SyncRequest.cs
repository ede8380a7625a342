/*
 * Sends the id and possibly null row version of each tag a client holds.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemTag.Requests;

public record SyncRequest
{
    public required List<LocalItemTagDto> LocalItemTags { get; set; } = [];

    public record LocalItemTagDto
    {
        public required Guid Id { get; set; }
        public required byte[]? RowVersion { get; set; }
    }
}
