/*
 * Shapes a sync reply for item questions: a list of question records plus the ids of deleted
 * questions. Each question may nest one answer with its own creation time.
 */
namespace BrameLin.Shared.Features.Sync.Contracts.ItemQuestion.Responses;

public record SyncResponse
{
    public required List<ItemQuestionDto> ItemQuestions { get; set; } = [];
    /// <summary>
    /// Not marked required, so it stays an empty list when no deletions are reported.
    /// </summary>
    public List<Guid> DeletedItemQuestionIds { get; set; } = [];

    public record ItemQuestionDto : SyncableDto
    {
        public required Guid UserId { get; set; }
        public required Guid ItemId { get; set; }
        public required string QuestionText { get; set; }
        public required DateTime Created { get; set; }
        /// <summary>
        /// Null when no answer is attached to the question.
        /// </summary>
        public QuestionAnswerDto? Answer { get; set; }

        public record QuestionAnswerDto
        {
            public required string Answer { get; set; }
            public required DateTime Created { get; set; }
        }
    }
}
