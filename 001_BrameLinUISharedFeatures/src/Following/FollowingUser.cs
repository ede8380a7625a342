/*
 * Holds one followed user's details for display; Id, FirstName and LastName must be set on
 * creation.
 */
namespace BrameLin.UI.Shared.Features.Following;

public record FollowingUser
{
    public required Guid Id { get; set; }
    /// <summary>
    /// Optional here, yet unfollowing needs it.
    /// </summary>
    public string? UserName { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? PhoneNumber { get; set; }
}
