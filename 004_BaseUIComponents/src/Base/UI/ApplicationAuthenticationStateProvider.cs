using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components.Authorization;

namespace Base.UI;

/// <summary>
/// The user is the stored access token's claims; "role" claims become role claims. Expiry is not
/// checked here: the HTTP client refreshes the token when it needs one.
/// </summary>
public class ApplicationAuthenticationStateProvider(IKeyValueStorageService keyValueStorageService) : AuthenticationStateProvider
{
    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        return CreateState(await keyValueStorageService.GetItem<string>(Constants.ACCESS_TOKEN_KEY));
    }

    public void NotifyUserSignedIn(string accessToken)
    {
        NotifyAuthenticationStateChanged(Task.FromResult(CreateState(accessToken)));
    }

    public void NotifyUserSignedOut()
    {
        NotifyAuthenticationStateChanged(Task.FromResult(CreateState(null)));
    }

    private static AuthenticationState CreateState(string? accessToken)
    {
        var identity = string.IsNullOrWhiteSpace(accessToken)
            ? new ClaimsIdentity()
            : new ClaimsIdentity(ParseClaimsFromJwt(accessToken), "jwt");
        return new AuthenticationState(new ClaimsPrincipal(identity));
    }

    /// <summary>
    /// Reads the claims of a JWT's payload without validating it; an array gives one claim per
    /// element.
    /// </summary>
    internal static List<Claim> ParseClaimsFromJwt(string jwt)
    {
        var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        using var json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));

        var claims = new List<Claim>();
        foreach (var property in json.RootElement.EnumerateObject())
        {
            var type = property.Name is "role" or "roles" ? ClaimTypes.Role : property.Name;
            var values = property.Value.ValueKind == JsonValueKind.Array ? property.Value.EnumerateArray().ToList() : [property.Value];
            claims.AddRange(values.Select(v => new Claim(type, v.ValueKind == JsonValueKind.String ? v.GetString()! : v.GetRawText())));
        }
        return claims;
    }
}
