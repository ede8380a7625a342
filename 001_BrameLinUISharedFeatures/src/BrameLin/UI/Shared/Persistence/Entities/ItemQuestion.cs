/*
 * A question a user asked about an item, with its creation time and optional answer, synced
 * through SyncStatus and RowVersion.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class ItemQuestion : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    /// <summary>
    /// The asker.
    /// </summary>
    public Guid UserId { get; set; }
    public Guid ItemId { get; set; }
    public string QuestionText { get; set; }
    public DateTime Created { get; set; }
    /// <summary>
    /// The context stores the answer as a JSON column in the question's row.
    /// </summary>
    public QuestionAnswer? Answer { get; set; }

    public class QuestionAnswer
    {
        public string Answer { get; set; }
        public DateTime Created { get; set; }
    }
}
