namespace BrameLin.Shared.Resources;

public static class Constants
{
	// Authentication
	public const string FACEBOOK_CLIENT_ID	= "YOUR_FACEBOOK_APP_ID"; // App ID
	public const string GOOGLE_CLIENT_ID	= "YOUR_GOOGLE_CLIENT_ID"; // Not a secret, goes into app.
	public const string MICROSOFT_CLIENT_ID	= "YOUR_MICROSOFT_CLIENT_ID"; // App (client) ID
	public const string APPLE_CLIENT_ID		= "YOUR_APPLE_SERVICES_ID"; // https://developer.apple.com/account/resources/identifiers/list/serviceId
	/// <summary>
	/// Already ends with "://", so callers append only the path, for example the scheme followed by
	/// "login".
	/// </summary>
	public const string APP_LINK_URI_SCHEME	= "bramelin://";

	// Security
	public const string ADMINISTRATOR_ROLE			= "Administrator";
	public const string STANDARD_ROLE				= "Standard";
	/// <summary>
	/// Declared static readonly because a Guid cannot be a const; the value must stay fixed so
	/// every component recognises the same id.
	/// </summary>
	public static readonly Guid ANONYMOUS_USER_ID	= Guid.Parse("57e0c031-ff3b-4b50-86b8-60f0b9684151");
	public const string ADMINISTRATOR_POLICY		= "AdministratorPolicy"; // Can manage users including other clients.
	public const string STANDARD_POLICY				= "StandardPolicy"; // Can manage users on personal technical client.

	// Cloud Storage
	public const string CONTAINER_ITEM_IMAGES			= "item-images";
	public const string CONTAINER_PROFILE_PICTURES		= "profile-pictures";
	public const string BLOB_METADATA_KEY_FILENAME		= "FileName";

	// Http Client
	public const string NAMED_HTTP_CLIENT_EXTERNAL_API  = "NamedHttpClient_ExternalApi";

    // SignalR
    public const string USER_ID_KEY                     = "UserIdentifier";

	// Environments
	public const string TEST_ENVIRONMENT				= "Test";
	public const string DEVELOPMENT_ENVIRONMENT			= "Development";
	public const string STAGING_ENVIRONMENT				= "Staging";
	public const string PRODUCTION_ENVIRONMENT			= "Production";
	/// <summary>
	/// Must match the configured environment name exactly; these two go beyond the standard
	/// Development, Staging and Production.
	/// </summary>
	public const string DEBUG_PRODUCTION_ENVIRONMENT	= "DebugProduction";
	public const string DEBUG_BETA_ENVIRONMENT			= "DebugBeta";
}
