/*
 * Lets a user request a password-reset email by entering a user name or email address.
 * OnInitialized sets the localized button label and builds the EditContext around the form model
 * with Bootstrap field classes. On submit, the handler marks the page as processing, clears any
 * earlier error and sends a ResetPasswordRequest through the auth facade. It then shows a success
 * alert or keeps the exception message in _apiErrorText, and finally restores the button label.
 */
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.ResetPassword;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Auth.ResetPassword;

[Layout(typeof(AuthLayout))]
[Route("/ResetPassword")]
public partial class ResetPasswordPage : MgBasePageComponent
{
    #region Dependency Injection

    [Inject] private AuthFacade _authFacade { get; set; } = null!;
    [Inject] private IAlertService _alertService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    #endregion

    #region Component Properties, Lifecycle Methods

    protected override void OnInitialized()
    {
        #region Modifying The Page Settings

        // Uses the same localized key as the reset after submission, so the label returns to
        // exactly this text.
        _resetPasswordFormSubmitButtonText = _l["Reset Password"];

        #endregion

        #region Setup Up The Forms

        //Reset Password form
        _resetPasswordFormEditContext = new EditContext(_resetPasswordFormModel);
        // Wraps the readonly model instance that ResetPasswordFormSubmit later reads, so the
        // values tracked and validated here are the ones sent.
        _resetPasswordFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

        #endregion

        IsLoading = false;
    }

    #endregion

    #region UI Event Handlers

    //Reset Password form
    private async Task ResetPasswordFormSubmit()
    {
        IsProcessing = true;
        // Unlike the other labels, this in-progress text is a literal and is not passed through
        // the localizer.
        _resetPasswordFormSubmitButtonText = "Sending Reset Email...";
        // Clears the error from a previous attempt so only the current outcome is displayed.
        _apiErrorText = string.Empty;
        try
        {
            //Send the request to the server to reset the password and wait for a response
            ResetPasswordRequest request = new()
            {
                UserNameOrEmailAddress = _resetPasswordFormModel.UserNameOrEmailAddress
            };
            await _authFacade.ResetPassword(request);

            //Notify the user that the reset email address was successfully sent
            await _alertService.ShowAlert(_l["Almost finished"], _l["We have sent you an email with a password reset link. Please click on this link to reset your password."], AlertType.Success);
        }
        catch (Exception e)
        {
            // The exception message is kept verbatim for display, and no alert is shown on
            // failure.
            _apiErrorText = e.Message;
        }
        // Reached after both success and failure because the catch absorbs every exception.
        _resetPasswordFormSubmitButtonText = _l["Reset Password"];
        IsProcessing = false;
    }

    #endregion

    #region Component Properties, UI Event Handlers

    //Reset Password form
    private readonly ResetPasswordFormModel _resetPasswordFormModel = new();
    /// <summary>
    /// Null until OnInitialized assigns it.
    /// </summary>
    private EditContext _resetPasswordFormEditContext = null!;
    private string _resetPasswordFormSubmitButtonText = string.Empty;
    private string _apiErrorText = string.Empty;

    #endregion
}
