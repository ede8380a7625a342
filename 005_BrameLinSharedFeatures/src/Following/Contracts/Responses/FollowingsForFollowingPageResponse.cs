/*
 * Carries only a Followings list, in FollowingPageResponse.Following records.
 */
namespace BrameLin.Shared.Features.Following.Contracts.Responses;

public record FollowingsForFollowingPageResponse
{
    public required List<FollowingPageResponse.Following> Followings { get; set; } = [];
}
