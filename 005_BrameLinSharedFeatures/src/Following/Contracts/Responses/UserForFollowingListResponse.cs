/*
 * Adds nothing to FollowingPageResponse.Following: the same fields under another type name.
 */
namespace BrameLin.Shared.Features.Following.Contracts.Responses;

public record UserForFollowingListResponse : FollowingPageResponse.Following;
