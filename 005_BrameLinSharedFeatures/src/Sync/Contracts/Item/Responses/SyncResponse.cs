/*
 * Shapes the sync reply for items: new or changed items travel as full ItemDto records, while
 * removed items are sent only as their ids.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.Item.Responses;

public record SyncResponse
{
    public required List<ItemDto> Items { get; set; } = [];

    /// <summary>
    /// Defaults to empty, so a reply with no deletions can leave it out.
    /// </summary>
    public List<Guid> DeletedItemIds { get; set; } = [];

    public record ItemDto : SyncableDto
    {
        public required Guid UserId { get; set; }

        public required string Name { get; set; }
        public string? Details { get; set; }
        public required bool IsPrivate { get; set; }
        public required bool AllowMultiplePurchases { get; set; }
        /// <summary>
        /// Links and Images have no initializer, so they stay null unless set.
        /// </summary>
        public List<string> Links { get; set; }
        public List<string> Images { get; set; }
    }
}
