/*
 * Holds the default internal-API client name and two token key names.
 */
namespace Base.UI;

public static class Constants
{
    public const string NAMED_HTTP_CLIENT_INTERNAL_API = "NamedHttpClient_InternalApi";

    public const string REFRESH_TOKEN_KEY = "RefreshToken";
    public const string ACCESS_TOKEN_KEY = "AccessToken";
}
