/*
 * Wraps a follower list, reusing the follower record nested in FollowingPageResponse.
 */
using System.Collections.Generic;

namespace BrameLin.Shared.Features.Following.Contracts.Responses;

public record FollowersForFollowingPageResponse
{
    public required List<FollowingPageResponse.Follower> Followers { get; set; } = [];
}
