using System.Security.Claims;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.KeyValueStorageService;

namespace Base.UI.Services.AuthTokenService;

/// <summary>
/// Works on the AccessToken and RefreshToken in key-value storage. A token is valid until its
/// "exp" claim; the roles are its role claims.
/// </summary>
public class AuthTokenService(IKeyValueStorageService keyValueStorageService, IInternalApiHttpClient internalApiHttpClient) : IAuthTokenService
{
    private record RefreshAccessTokenRequest(string? AccessToken, string RefreshToken);
    private record RefreshAccessTokenResponse(string AccessToken, string RefreshToken);

    public async Task<bool> HasValidAccessToken()
    {
        var accessToken = await GetAccessToken();
        if (string.IsNullOrWhiteSpace(accessToken))
            return false;

        var exp = ApplicationAuthenticationStateProvider.ParseClaimsFromJwt(accessToken).FirstOrDefault(c => c.Type == "exp");
        return exp is null || DateTimeOffset.FromUnixTimeSeconds(long.Parse(exp.Value)) > DateTimeOffset.UtcNow;
    }

    public async Task<string> GetAccessToken()
    {
        return await keyValueStorageService.GetItem<string>(Constants.ACCESS_TOKEN_KEY);
    }

    /// <summary>
    /// Does nothing when no refresh token is stored. Otherwise stores the pair the server returns;
    /// a rejected refresh token throws with the server's title.
    /// </summary>
    public async Task RefreshAccessToken()
    {
        var refreshToken = await keyValueStorageService.GetItem<string>(Constants.REFRESH_TOKEN_KEY);
        if (string.IsNullOrWhiteSpace(refreshToken))
            return;

        // The URL contains RefreshAccessToken, so the client does not try to attach a token to it.
        var response = await internalApiHttpClient.PostAsync<RefreshAccessTokenResponse, RefreshAccessTokenRequest>(
            "Auth/RefreshAccessToken", new RefreshAccessTokenRequest(await GetAccessToken(), refreshToken));
        if (response is null)
            return;

        await keyValueStorageService.SetItem(Constants.ACCESS_TOKEN_KEY, response.AccessToken);
        await keyValueStorageService.SetItem(Constants.REFRESH_TOKEN_KEY, response.RefreshToken);
    }

    public async Task<List<string>> GetRoles()
    {
        var accessToken = await GetAccessToken();
        if (string.IsNullOrWhiteSpace(accessToken))
            return [];

        return ApplicationAuthenticationStateProvider.ParseClaimsFromJwt(accessToken)
            .Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value).ToList();
    }
}
