/*
 * Sync response that returns full item event DTOs built on the shared SyncableDto, along with a
 * separate list of ids for item events reported as deleted.
 */
using BrameLin.Shared.Features._Shared;

namespace BrameLin.Shared.Features.Sync.Contracts.ItemEvent.Responses;

public record SyncResponse
{
    public required List<ItemEventDto> ItemEvents
    {
        get;
        set;
    } = new List<ItemEventDto>();

    /// <summary>
    /// This list is not required, so when it is omitted it stays an empty list rather than null.
    /// </summary>
    public List<Guid> DeletedItemEventIds
    {
        get;
        set;
    } = new List<Guid>();

    public record ItemEventDto : SyncableDto
    {
        public required Guid ItemId
        {
            get;
            set;
        }

        public required DateTime Created
        {
            get;
            set;
        }

        public required ItemEventType EventType
        {
            get;
            set;
        }

        public required string Title
        {
            get;
            set;
        }

        public required string Details
        {
            get;
            set;
        }
    }
}
