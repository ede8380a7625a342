/*
 * Sync request listing locally held item events, each reduced to an id and a row-version byte
 * array.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemEvent.Requests;

public record SyncRequest
{
    public required List<LocalItemEventDto> LocalItemEvents
    {
        get;
        set;
    } = new List<LocalItemEventDto>();

    public record LocalItemEventDto
    {
        public required Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Record equality compares this array by reference, not by its bytes.
        /// </summary>
        public required byte[] RowVersion
        {
            get;
            set;
        }
    }
}
