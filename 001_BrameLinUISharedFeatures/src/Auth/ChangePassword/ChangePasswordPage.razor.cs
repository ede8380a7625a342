/*
 * Auth-layout page at /ChangePassword where a user sets a new password using the Id and Token from
 * the query string. Initialization builds the form's EditContext; parameter setting then checks
 * that both query values exist, and either redirects to /SignIn with an error alert or clears
 * IsLoading. Submitting builds a ChangePasswordRequest, sends it through AuthFacade, and shows a
 * success alert or the exception message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.ChangePassword;
using Base.UI.Components.MivoTor;
using Base.UI.Services.AlertService;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Layouts;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using System.Net;

namespace BrameLin.UI.Shared.Features.Auth.ChangePassword;

[Layout(typeof(AuthLayout))]
[Route("/ChangePassword")]
public partial class ChangePasswordPage : MgBasePageComponent
{
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IAlertService? _alertService { get; set; }
    [Inject] private AuthFacade _authFacade { get; set; }
        
    private EditContext? _changePasswordFormEditContext;
    private readonly ChangePasswordFormModel _changePasswordFormModel = new ChangePasswordFormModel();

    private string _changePasswordFormSubmitButtonText = "Change Password";
    private string _apiErrorText = string.Empty;

    protected override void OnInitialized()
    {
        _changePasswordFormEditContext = new EditContext(_changePasswordFormModel);
        // Gives invalid and valid fields Bootstrap styling classes when validation runs.
        _changePasswordFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());
        base.OnInitialized();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Both keys must exist; if either is missing, the page redirects and IsLoading is left
        // untouched.
        if (!QueryParameters.ContainsKey("Id") || !QueryParameters.ContainsKey("Token"))
        {
            await _alertService.ShowAlert("Something went wrong", "We were unable to process your verification request.",  AlertType.Error);
            _navigationManager.NavigateTo("/SignIn");
            return;
        }
        
        IsLoading = false;
    }
    
    private async Task ChangePasswordFormSubmit()
    {
        IsProcessing = true;

        _changePasswordFormSubmitButtonText = "Changing Password...";
        // Clears the previous attempt's error so a retry does not show an old message.
        _apiErrorText = string.Empty;

        try
        {
            // An Id that is not a valid GUID makes the Guid constructor throw, which the catch
            // handles like any API failure.
            var request = new ChangePasswordRequest
            {
                Id = new Guid(WebUtility.UrlDecode(QueryParameters["Id"])),
                Token = WebUtility.UrlDecode(QueryParameters["Token"]),
                Password = _changePasswordFormModel.Password,
                ConfirmPassword = _changePasswordFormModel.ConfirmPassword
            };
            
            await _authFacade.ChangePassword(request);

            // NavigationManager.BaseUri ends with a slash, so appending SignIn forms the sign-in
            // route.
            await _alertService.ShowAlert("Success", $"We have reset your password. You can now sign in <a href=\"{_navigationManager.BaseUri}SignIn\">here</a>.", AlertType.Success);
        }
        catch (Exception ex)
        {
            // Every exception is caught here, so the button label and IsProcessing below are
            // always reset.
            _apiErrorText = ex.Message;
        }

        _changePasswordFormSubmitButtonText = "Change Password";

        IsProcessing = false;
    }
}
