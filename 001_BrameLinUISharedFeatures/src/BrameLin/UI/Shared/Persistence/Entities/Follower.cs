/*
 * A synced follow relation from FollowerUserId to BeingFollowedUserId, with IsApproved telling
 * whether it is approved.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class Follower : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    /// <summary>
    /// The user who follows.
    /// </summary>
    public Guid FollowerUserId { get; set; }
    public Guid BeingFollowedUserId { get; set; }
    public bool IsApproved { get; set; }
}
