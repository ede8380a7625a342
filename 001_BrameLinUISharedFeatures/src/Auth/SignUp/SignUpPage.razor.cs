/*
 * Backs the sign-up page at /SignUp, rendered inside the auth layout. OnInitialized sets the
 * button caption and wraps the form model in an EditContext. On submit, SignUpFormSubmit copies
 * the model into a SignUpRequest, sends it through the auth facade, shows a success alert and
 * moves to /SignIn. Any exception along that path is caught and its message is kept as the error
 * text. The processing flag and the button caption are reset after either outcome.
 */
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.SignUp;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BrameLin.UI.Shared.Features.Auth._Shared;
using Base.UI.Components.Bootstrap.Components.Button;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Auth.SignUp;

[Route("/SignUp")] 
[Layout(typeof(AuthLayout))]
public partial class SignUpPage : MgBasePageComponent
{
    /// <summary>
    /// One model instance is bound to the form; it is readonly, so the EditContext built over it
    /// keeps tracking the same object.
    /// </summary>
    private readonly SignUpFormModel _signUpFormModel = new();
    /// <summary>
    /// Assigned in OnInitialized; null! only silences the nullable warning until then.
    /// </summary>
    private EditContext _signUpFormEditContext = null!;
    private string _signUpFormSubmitButtonText = string.Empty;
    /// <summary>
    /// Empty means no error. It is cleared at the start of each submit so an earlier error does not
    /// linger.
    /// </summary>
    private string _apiErrorText = string.Empty;

    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    [Inject] private AuthFacade _authFacade { get; set; } = null!;

    [Inject] private IAlertService _alertService { get; set; } = null!;

    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    protected override void OnInitialized()
    {
        _signUpFormSubmitButtonText = _l["Sign Up"];
        _signUpFormEditContext = new EditContext(_signUpFormModel);
        // Field CSS classes come from this provider instead of Blazor's defaults.
        _signUpFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

        IsLoading = false;
    }

    /// <summary>
    /// Takes no arguments and reads the bound model directly.
    /// </summary>
    private async Task SignUpFormSubmit()
    {
        IsProcessing = true;
        _signUpFormSubmitButtonText = _l["Signing Up..."];
        _apiErrorText = string.Empty;

        try
        {
            // Each required text field throws InvalidOperationException when null, and the catch
            // below turns that into the error text. The optional fields are passed through
            // unchanged.
            var request = new SignUpRequest
            {
                UserName = _signUpFormModel.UserName ?? throw new InvalidOperationException(),
                EmailAddress = _signUpFormModel.EmailAddress ?? throw new InvalidOperationException(),
                ConfirmEmailAddress = _signUpFormModel.ConfirmEmailAddress ?? throw new InvalidOperationException(),
                Password = _signUpFormModel.Password ?? throw new InvalidOperationException(),
                ConfirmPassword = _signUpFormModel.ConfirmPassword ?? throw new InvalidOperationException(),
                FirstName = _signUpFormModel.FirstName ?? throw new InvalidOperationException(),
                LastName = _signUpFormModel.LastName ?? throw new InvalidOperationException(),
                Birthday = _signUpFormModel.Birthday,
                Address = _signUpFormModel.Address,
                PhoneNumber = _signUpFormModel.PhoneNumber,
                AgreeToMarketingCommunications = _signUpFormModel.AgreeToMarketingCommunications,
                AgreeToTermsOfUseAndPrivacyPolicy = _signUpFormModel.AgreeToTermsOfUseAndPrivacyPolicy
            };

            // If this call throws, the alert and the navigation are skipped and only the error
            // text is set.
            await _authFacade.SignUp(request);

            await _alertService.ShowAlert(_l["Almost finished"],
                _l["We have sent you an email with an activation link. Please click on this link to activate your account."],
                AlertType.Success);

            // The lines after the try block still run after this call, so the caption and the flag
            // are reset on success too.
            _navigationManager.NavigateTo("/SignIn");
        }
        catch (Exception exception)
        {
            _apiErrorText = exception.Message;
        }

        // Runs on success and failure alike, because the catch swallows the exception.
        _signUpFormSubmitButtonText = _l["Sign Up"];
        IsProcessing = false;
    }
}
