/*
 * Returns the signed-in user's id with an access token and a refresh token.
 */
namespace BrameLin.Shared.Features.Auth.Contracts.Responses;

public record SignInResponse
{
    public required Guid UserId { get; set; }
    
    public required string AccessToken { get; set; }

    public required string RefreshToken { get; set; }
}
