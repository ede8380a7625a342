namespace BrameLin.UI.Shared.Features.Following;

public record FollowerUser
{
    public required Guid Id { get; set; }
    public string? UserName { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? PhoneNumber { get; set; }
    public required bool IsApproved { get; set; }
}
