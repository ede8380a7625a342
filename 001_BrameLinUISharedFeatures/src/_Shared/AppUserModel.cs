/*
 * A user's identity and display details, where the Id and both names must be set when the record
 * is created.
 */
namespace BrameLin.UI.Shared.Features._Shared;

public record AppUserModel
{
    public required Guid Id { get; set; }
    public string? UserName { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? ProfilePictureUrl { get; set; }
}
