/*
 * Returns tags, each with owner id and name, plus ids of deleted tags.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemTag.Responses;

public record SyncResponse
{
    public required List<ItemTagDto> ItemTags { get; set; } = [];
    /// <summary>
    /// Not required, so it stays empty when omitted.
    /// </summary>
    public List<Guid> DeletedItemTagIds { get; set; } = [];

    public record ItemTagDto : SyncableDto
    {
        public required Guid UserId { get; set; }
        public required string Name { get; set; }
    }
}
