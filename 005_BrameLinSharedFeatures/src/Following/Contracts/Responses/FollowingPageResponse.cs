/*
 * Response holding two lists of people: Followings and Followers. Follower keeps every Following
 * field and adds IsApproved, so entries from either list can be read as Following records.
 */
namespace BrameLin.Shared.Features.Following.Contracts.Responses;

public record FollowingPageResponse
{
    public required List<Following> Followings { get; set; } = [];
    public required List<Follower> Followers { get; set; } = [];

    public record Following
    {
        public required Guid Id { get; set; }
        public string? UserName { get; set; }
        public required string FirstName { get; set; }
        public required string LastName { get; set; }
        public string? ProfilePictureUrl { get; set; }
        public DateOnly? Birthday { get; set; }
        public string? Address { get; set; }
        public string? PhoneNumber { get; set; }
    }

    public record Follower : Following
    {
        public bool IsApproved { get; set; }
    }
}
