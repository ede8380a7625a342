/*
 * Declares async calls to check, fetch and refresh an access token and to look up roles.
 */
namespace Base.UI.Services.AuthTokenService;

public interface IAuthTokenService
{
    Task<bool> HasValidAccessToken();
    Task<string> GetAccessToken();
    Task RefreshAccessToken();
    Task<List<string>> GetRoles();
}
