/*
 * Acts as the client-side gateway for authentication. Each remote operation first refuses to run
 * while the connectivity service reports offline, then posts or patches its request to a route
 * under "Auth" through the inherited internal API client. Signing in stores the returned user id,
 * access token and refresh token in key-value storage and then notifies the authentication state
 * provider; signing out removes the same three keys and notifies it again. Whether a user counts
 * as signed in is read back from the stored user id, and policy checks use roles from the token
 * service.
 */
using Base.Shared.Services;
using Base.UI;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.AuthTokenService;
using Base.UI.Services.InternalApiBaseService;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components.Authorization;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.Shared.Features.Auth.Contracts.Responses;

namespace BrameLin.UI.Shared.Features.Auth._Shared;

public class AuthFacade(
    IInternalApiHttpClient httpService,
    IKeyValueStorageService keyValueStorageService,
    IAuthTokenService authTokenService,
    IConnectivityService connectivityService,
    AuthenticationStateProvider authenticationStateProvider) : InternalApiBaseService(httpService)
{
    private readonly IKeyValueStorageService _keyValueStorageService = keyValueStorageService;
    private readonly IAuthTokenService _authTokenService = authTokenService;
    private readonly IConnectivityService _connectivityService = connectivityService;
    private readonly AuthenticationStateProvider _authenticationStateProvider = authenticationStateProvider;
    
    /// <summary>
    /// Every route built below starts with this prefix, so SignUp posts to "Auth/SignUp".
    /// </summary>
    protected override string BaseUrlPrefix => "Auth";

    public async Task SignUp(SignUpRequest request)
    {
        // The online check runs before any request is sent, and the same guard opens every remote
        // method. SignOutUser has no guard because it only touches local storage.
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object, SignUpRequest>($"{BaseUrlPrefix}/SignUp", request);
    }

    public async Task SignIn(SignInRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        SignInResponse? signInResponse =
            await _internalApiHttpService
                .PostAsync<SignInResponse, SignInRequest>($"{BaseUrlPrefix}/SignIn", request);

        // A null response aborts before anything is stored, so a failed sign-in leaves existing
        // storage entries untouched.
        if (signInResponse == null)
            throw new InvalidOperationException("Failed to sign in user.");

        // The "UserIdentifier" key string is repeated in SignOutUser and GetSignedInUserId and
        // must stay identical in all three places. All three values are written before the state
        // provider is notified, and if the registered provider is not an
        // ApplicationAuthenticationStateProvider the notification is skipped without error.
        await _keyValueStorageService.SetItem("UserIdentifier", signInResponse.UserId.ToString());
        await _keyValueStorageService.SetItem(Constants.ACCESS_TOKEN_KEY, signInResponse.AccessToken);
        await _keyValueStorageService.SetItem(Constants.REFRESH_TOKEN_KEY, signInResponse.RefreshToken);
        (_authenticationStateProvider as ApplicationAuthenticationStateProvider)?.NotifyUserSignedIn(signInResponse.AccessToken);
    }

    public async Task SignOutUser()
    {
        // This removes the same keys that SignIn wrote, and once "UserIdentifier" is gone,
        // IsUserSignedIn returns false.
        await _keyValueStorageService.RemoveItem(Constants.ACCESS_TOKEN_KEY);
        await _keyValueStorageService.RemoveItem(Constants.REFRESH_TOKEN_KEY);
        await _keyValueStorageService.RemoveItem("UserIdentifier");
        
        (_authenticationStateProvider as ApplicationAuthenticationStateProvider)?.NotifyUserSignedOut();
    }

    public async Task RequestConfirmEmailAddressToken(RequestConfirmEmailAddressTokenRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object, RequestConfirmEmailAddressTokenRequest>($"{BaseUrlPrefix}/RequestConfirmEmailAddressToken", request);
    }

    public async Task ConfirmEmailAddress(ConfirmEmailAddressRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object, ConfirmEmailAddressRequest>($"{BaseUrlPrefix}/ConfirmEmailAddress", request);
    }

    public async Task AcceptTermsOfUseAndPrivacyPolicy(AcceptTermsOfUseAndPrivacyPolicyRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        // This route and UnarchiveUser use PATCH, while the other remote calls use POST.
        await _internalApiHttpService.PatchAsync<object, AcceptTermsOfUseAndPrivacyPolicyRequest>($"{BaseUrlPrefix}/AcceptTermsOfUseAndPrivacyPolicy", request);
    }

    public async Task UnarchiveUser(UnarchiveRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PatchAsync<object, UnarchiveRequest>($"{BaseUrlPrefix}/UnarchiveUser", request);
    }

    public async Task ResetPassword(ResetPasswordRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");

        await _internalApiHttpService.PostAsync<object, ResetPasswordRequest>($"{BaseUrlPrefix}/ResetPassword", request);
    }

    public async Task ChangePassword(ChangePasswordRequest request)
    {
        if (!_connectivityService.IsOnline)
            throw new InvalidOperationException("This operation requires an internet connection.");
            
        await _internalApiHttpService.PostAsync<object, ChangePasswordRequest>($"{BaseUrlPrefix}/ChangePassword", request);
    }

    public async Task<bool> IsInPolicy(string policy)
    {
        List<string> roles;

        // Any exception from reading the roles makes the method return false instead of
        // propagating.
        try
        {
            roles = await _authTokenService.GetRoles();
        }
        catch (Exception)
        {
            return false;
        }
        
         bool isInPolicy = false;

        // Administrator satisfies both policies, while Standard satisfies only StandardPolicy.
        // Matching uses List.Contains, so it is exact and case-sensitive: for roles ["Standard"],
        // "StandardPolicy" gives true and "AdministratorPolicy" gives false. An unknown policy
        // name throws NotImplementedException, which reaches the caller because it lies outside
        // the try.
        switch (policy)
        {
            case "AdministratorPolicy":
                if (roles.Contains("Administrator"))
                    isInPolicy = true;
                break;
            case "StandardPolicy":
                if (roles.Contains("Administrator") 
                    || roles.Contains("Standard")) 
                    isInPolicy = true;
                break;
            default:
                throw new NotImplementedException();
        }
        
        return isInPolicy;
    }

    public async Task<bool> IsUserSignedIn()
    {
        // This checks only that a user id is stored and does not inspect the tokens.
        return (await GetSignedInUserId()).HasValue;
    }
    
    public async Task<Guid?> GetSignedInUserId()
    {
        // Reads the value that SignIn saved from the response's UserId under this key.
        return await _keyValueStorageService.GetItem<Guid?>("UserIdentifier");
    }
}
