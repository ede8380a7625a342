/*
 * A FollowingUser with an added flag telling whether the follow is approved.
 */
namespace BrameLin.UI.Shared.Features.Following;

public record FollowerUser : FollowingUser
{
    public required bool IsApproved { get; set; }
}
