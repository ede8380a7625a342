/*
 * Sync request listing locally held item questions as id and row-version pairs, with the same
 * shape as the item event and purchase requests.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemQuestion.Requests;

public record SyncRequest
{
    public required List<LocalItemQuestionDto> LocalItemQuestions
    {
        get;
        set;
    } = new List<LocalItemQuestionDto>();

    public record LocalItemQuestionDto
    {
        public required Guid Id
        {
            get;
            set;
        }

        public required byte[] RowVersion
        {
            get;
            set;
        }
    }
}
