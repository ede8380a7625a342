/*
 * Renders the sign-in page, signs the user in through the injected AuthFacade, runs a data sync
 * and then navigates away. OnInitialized binds an EditContext to the form model. OnParametersSet
 * reads a ReturnUrl query value once. BuildRenderTree shows a loading indicator until that is done
 * and the form after it. SignInFormSubmit turns certain exception messages into flags, and each
 * flag shows a panel with a recovery button. Those buttons call a facade method; the terms and
 * archive buttons then retry sign-in. All actions share IsProcessing and one button-text field to
 * disable controls and show progress.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.SignIn;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Microsoft.AspNetCore.Components.Web;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Services.AlertService;
using BrameLin.UI.Shared.Features.Auth._Shared;
using Microsoft.Extensions.Primitives;
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;

#pragma warning disable CS4014

namespace BrameLin.UI.Shared.Features.Auth.SignIn;

[Route("/SignIn")]
[Layout(typeof(AuthLayout))]
public class SignInPage : MgBasePageComponent
{
    [Inject] private NavigationManager _navigationManager { get; set; }

    [Inject] private AuthFacade _authFacade { get; set; }

    [Inject] private IAlertService _alertService { get; set; }

    /// <summary>
    /// Localizer for the visible page texts. It is used for the title, labels, progress texts and
    /// the localized API error.
    /// </summary>
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<BrameLin.UI.Shared.Localization.SharedResource> _l { get; set; } = default!;

    /// <summary>
    /// Kept as one readonly instance because the EditContext built in OnInitialized tracks this
    /// object, and the input callbacks write straight into it.
    /// </summary>
    private readonly SignInFormModel _signInForm = new();
    private EditContext _signInFormEditContext;

    /// <summary>
    /// Set through StaticLocalizationHelper rather than _l because injected properties are not
    /// assigned yet when field initializers run. The sign-in button shows this text, and every
    /// action overwrites it with its progress text and restores "Sign In" at its end.
    /// </summary>
    private string _signInFormSubmitButtonText = StaticLocalizationHelper.GetString("Sign In");

    /// <summary>
    /// Only SignInFormSubmit's catch block sets these three flags, and it sets at most one of them.
    /// Each submit clears all three first, so at most one recovery panel shows at a time.
    /// </summary>
    private bool _emailNotConfirmed;
    private bool _termsOfUseAndPrivacyPolicyNotAccepted;
    private bool _isArchived;
    /// <summary>
    /// Holds any sign-in failure message that matches none of the known prefixes. When it is empty
    /// or whitespace, no API error is rendered.
    /// </summary>
    private string _apiErrorText = string.Empty;

    /// <summary>
    /// Set from the ReturnUrl query string on first load. When it stays null, a successful sign-in
    /// goes to /Profile instead.
    /// </summary>
    [Parameter] public Uri? ReturnUrl { get; set; }

    [Inject] private SyncCoordinator _syncCoordinator { get; set; } = default!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

    #region Component Life Cycle

    protected override void OnInitialized()
    {
        // The form must have its EditContext before the first render, because EditForm receives it
        // as a parameter.
        _signInFormEditContext = new EditContext(_signInForm);
        // Installed on the same context so the form inputs take their CSS state classes from this
        // provider.
        _signInFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // The block only runs while the inherited IsLoading flag is set, and it clears that flag
        // at the end. Later parameter updates therefore neither parse the query again nor
        // overwrite ReturnUrl.
        if (IsLoading)
        {
            // Only the first value of the query key is used, and a blank value leaves ReturnUrl
            // unchanged.
            if (QueryParameters.TryGetValue("ReturnUrl", out StringValues returnUrlValue)
                && !string.IsNullOrWhiteSpace(returnUrlValue[0]))
            {
                // For example, a query value of "Profile/Edit" becomes BaseUri followed by
                // "Profile/Edit". Because the result is absolute, navigation later uses its
                // AbsoluteUri.
                ReturnUrl = new Uri(_navigationManager.BaseUri + returnUrlValue[0]); // Kind = Relative --> BaseUri = https://localhost:5000/ + value = https://localhost:5000/{ReturnUrl}
            }

            IsLoading = false;
        }
    }

    #endregion

    #region Markup

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page title is emitted before the IsLoading check, so it is present even while the
        // loading indicator shows.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            titleBuilder.AddContent(2, (string)_l["Sign in to BrameLin"])));
        builder.CloseComponent();

        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(3);
            builder.AddComponentParameter(4, "Parent", this);
            builder.CloseComponent();
            // Returning early keeps the form out of the tree until OnParametersSet has finished
            // handling ReturnUrl.
            return;
        }

        builder.OpenComponent<BuiSignIn>(5);
        builder.AddComponentParameter(6, "Heading", (string)_l["Sign in to BrameLin"]);
        builder.AddComponentParameter(7, "LogoUrl", "_content/BrameLin.UI.Shared/custom/images/branding/logo.png");
        builder.AddComponentParameter(8, "BrandName", "BrameLin");
        builder.AddComponentParameter(9, "Parent", this);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(signInBuilder =>
        {
            signInBuilder.OpenComponent<EditForm>(11);
            signInBuilder.AddAttribute(12, "id", "SignInForm");
            signInBuilder.AddComponentParameter(13, "EditContext", _signInFormEditContext);
            // The callback is created with this component as its receiver. Blazor therefore
            // re-renders the page after the synchronous part of SignInFormSubmit, which shows the
            // disabled state, and again when it completes. OnValidSubmit only fires once the
            // DataAnnotationsValidator below finds no errors.
            signInBuilder.AddComponentParameter(14, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SignInFormSubmit));
            signInBuilder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(16);
                formBuilder.CloseComponent();

                // Sequence values 17 and 18 are the region numbers for the two input groups.
                // Inside each region BuildInputFormGroup numbers its frames from 0, so the two
                // groups cannot clash with each other or with the frames around them.
                BuildInputFormGroup(formBuilder, 17, _l["User Name or Email Address"], "UserNameOrEmailAddress", "fa-envelope", null,
                    _signInForm.UserNameOrEmailAddress,
                    value => _signInForm.UserNameOrEmailAddress = value,
                    () => _signInForm.UserNameOrEmailAddress);

                BuildInputFormGroup(formBuilder, 18, _l["Password"], "Password", "fa-lock", InputType.Password,
                    _signInForm.Password,
                    value => _signInForm.Password = value,
                    () => _signInForm.Password);

                formBuilder.OpenComponent<BuiFormGroup>(19);
                formBuilder.AddComponentParameter(20, "TestId", "ResetPasswordLink");
                formBuilder.AddComponentParameter(21, "Parent", this);
                formBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    groupBuilder.OpenElement(23, "div");
                    groupBuilder.AddAttribute(24, "class", "text-center");
                    groupBuilder.OpenComponent<NavLink>(25);
                    groupBuilder.AddAttribute(26, "href", "/ResetPassword");
                    groupBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(linkBuilder =>
                    {
                        linkBuilder.AddMarkupContent(28, "<i class=\"fas fa-lock mr-2\"></i> ");
                        linkBuilder.OpenElement(29, "strong");
                        linkBuilder.AddContent(30, (string)_l["Reset Password"]);
                        linkBuilder.CloseElement();
                    }));
                    groupBuilder.CloseComponent();
                    groupBuilder.CloseElement();
                }));
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<BuiFormGroup>(31);
                formBuilder.AddComponentParameter(32, "Parent", this);
                formBuilder.AddAttribute(33, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    groupBuilder.OpenElement(34, "div");
                    groupBuilder.AddAttribute(35, "class", "text-center");

                    // A localized API error appears above the submit button only after a sign-in
                    // failure that matched no known message prefix.
                    if (!string.IsNullOrWhiteSpace(_apiErrorText))
                    {
                        groupBuilder.OpenComponent<BuiValidationMessage>(36);
                        groupBuilder.AddComponentParameter(37, "TestId", "ApiError_ValidationMessage");
                        groupBuilder.AddComponentParameter(38, "Parent", this);
                        groupBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(messageBuilder =>
                        {
                            messageBuilder.OpenElement(40, "p");
                            // The raw message is converted to an identifier and used as the
                            // localizer key. If no resource exists for that key, IStringLocalizer
                            // returns the key itself, so the identifier form of the message is
                            // shown.
                            messageBuilder.AddContent(41, (string)_l[StaticLocalizationHelper.ToValidIdentifier(_apiErrorText)]);
                            messageBuilder.CloseElement();
                        }));
                        groupBuilder.CloseComponent();
                    }

                    groupBuilder.OpenComponent<BuiButton>(42);
                    groupBuilder.AddComponentParameter(43, "Id", "SignInFormSubmit");
                    groupBuilder.AddComponentParameter(44, "TestId", "SignInFormSubmit");
                    groupBuilder.AddComponentParameter(45, "ElementType", ElementType.Submit);
                    groupBuilder.AddComponentParameter(46, "Style", Style.Primary);
                    // Binding IsDisabled to IsProcessing blocks a second submit while an action is
                    // awaiting the facade. The recovery buttons below use the same binding.
                    groupBuilder.AddComponentParameter(47, "IsDisabled", IsProcessing);
                    groupBuilder.AddComponentParameter(48, "Text", _signInFormSubmitButtonText);
                    groupBuilder.AddComponentParameter(49, "IsBlockLevel", true);
                    groupBuilder.AddComponentParameter(50, "Size", Size.Large);
                    groupBuilder.AddComponentParameter(51, "Parent", this);
                    groupBuilder.CloseComponent();

                    // Shown after a failure whose message starts with the email-not-confirmed
                    // text. RequestConfirmEmailAddressToken does not clear this flag, so the panel
                    // stays until the next sign-in attempt.
                    if (_emailNotConfirmed)
                    {
                        groupBuilder.OpenComponent<BuiValidationMessage>(52);
                        groupBuilder.AddComponentParameter(53, "TestId", "EmailNotConfirmedValidationMessage");
                        groupBuilder.AddComponentParameter(54, "Parent", this);
                        groupBuilder.AddAttribute(55, "ChildContent", (RenderFragment)(messageBuilder =>
                            messageBuilder.AddMarkupContent(56, "<p>You first need to confirm your email address before signing in. If you have not received your confirmation email, please click below to resend it.</p>")));
                        groupBuilder.CloseComponent();

                        groupBuilder.OpenComponent<BuiButton>(57);
                        groupBuilder.AddComponentParameter(58, "TestId", "RequestConfirmEmailAddressToken");
                        groupBuilder.AddComponentParameter(59, "OnClickCallback", EventCallback.Factory.Create<string>(this, RequestConfirmEmailAddressToken));
                        groupBuilder.AddComponentParameter(60, "ElementType", ElementType.Button);
                        groupBuilder.AddComponentParameter(61, "Style", Style.Primary);
                        groupBuilder.AddComponentParameter(62, "IsDisabled", IsProcessing);
                        groupBuilder.AddComponentParameter(63, "Text", "Resend confirmation email");
                        groupBuilder.AddComponentParameter(64, "Parent", this);
                        groupBuilder.CloseComponent();
                    }

                    // Shown for the terms-not-accepted message. Its button runs
                    // AcceptTermsOfUseAndPrivacyPolicy, which on success retries sign-in, and that
                    // retry clears this flag.
                    if (_termsOfUseAndPrivacyPolicyNotAccepted)
                    {
                        groupBuilder.OpenComponent<BuiValidationMessage>(65);
                        groupBuilder.AddComponentParameter(66, "TestId", "TermsOfUseAndPrivacyPolicyNotAcceptedValidationMessage");
                        groupBuilder.AddComponentParameter(67, "Parent", this);
                        groupBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(messageBuilder =>
                            messageBuilder.AddMarkupContent(69, "<p>The <a id=\"termsOfUseLink\" href=\"https://www.legal.example/terms-of-use\" target=\"_blank\">Terms of Use</a> and/or the <a id=\"privacyPolicyLink\" href=\"https://www.legal.example/privacy-policy\" target=\"_blank\">Privacy Policy</a> has changed. You need to accept them before you can continue.</p>")));
                        groupBuilder.CloseComponent();

                        groupBuilder.OpenComponent<BuiButton>(70);
                        groupBuilder.AddComponentParameter(71, "TestId", "AcceptTermsOfUseAndPrivacyPolicy");
                        groupBuilder.AddComponentParameter(72, "OnClickCallback", EventCallback.Factory.Create<string>(this, AcceptTermsOfUseAndPrivacyPolicy));
                        groupBuilder.AddComponentParameter(73, "ElementType", ElementType.Button);
                        groupBuilder.AddComponentParameter(74, "Style", Style.Primary);
                        groupBuilder.AddComponentParameter(75, "IsDisabled", IsProcessing);
                        groupBuilder.AddComponentParameter(76, "Text", "I accept the Terms of Use and Privacy Policy");
                        groupBuilder.AddComponentParameter(77, "Parent", this);
                        groupBuilder.CloseComponent();
                    }

                    // Shown for the archived-user message. Its button runs UnarchiveUser, which on
                    // success retries sign-in with the same form values.
                    if (_isArchived)
                    {
                        groupBuilder.OpenComponent<BuiValidationMessage>(78);
                        groupBuilder.AddComponentParameter(79, "Id", "IsArchivedValidationMessage");
                        groupBuilder.AddComponentParameter(80, "TestId", "IsArchived_Message");
                        groupBuilder.AddComponentParameter(81, "Parent", this);
                        groupBuilder.AddAttribute(82, "ChildContent", (RenderFragment)(messageBuilder =>
                            messageBuilder.AddMarkupContent(83, "<p>You have previously chosen to archive your account. If you continue, your account will be unarchived and <strong>not</strong> deleted.</p>")));
                        groupBuilder.CloseComponent();

                        groupBuilder.OpenComponent<BuiButton>(84);
                        groupBuilder.AddComponentParameter(85, "TestId", "Unarchive");
                        groupBuilder.AddComponentParameter(86, "OnClickCallback", EventCallback.Factory.Create<string>(this, UnarchiveUser));
                        groupBuilder.AddComponentParameter(87, "ElementType", ElementType.Button);
                        groupBuilder.AddComponentParameter(88, "Style", Style.Primary);
                        groupBuilder.AddComponentParameter(89, "IsDisabled", IsProcessing);
                        groupBuilder.AddComponentParameter(90, "Text", "Unarchive my account");
                        groupBuilder.AddComponentParameter(91, "Parent", this);
                        groupBuilder.CloseComponent();
                    }

                    groupBuilder.CloseElement();
                }));
                formBuilder.CloseComponent();
            }));
            signInBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildInputFormGroup(RenderTreeBuilder builder, int sequence, string label, string id, string iconClass,
        InputType? inputType, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        // Wrapping the group in a region gives its frames their own sequence scope, so the fixed
        // numbers 0 to 24 below can be reused for each call.
        builder.OpenRegion(sequence);

        builder.OpenComponent<BuiFormGroup>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(groupBuilder =>
        {
            groupBuilder.OpenComponent<BuiInputGroup>(3);
            groupBuilder.AddComponentParameter(4, "Label", label);
            groupBuilder.AddComponentParameter(5, "Parent", this);
            groupBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(inputBuilder =>
            {
                inputBuilder.OpenComponent<BuiInputText>(7);
                inputBuilder.AddComponentParameter(8, "Id", id);
                inputBuilder.AddComponentParameter(9, "TestId", id);
                // The input is disabled while IsProcessing is set, so the field values cannot
                // change during a request that has already read them.
                inputBuilder.AddComponentParameter(10, "Disabled", IsProcessing);
                // InputType is only passed when the caller gives one. The user-name field passes
                // null and keeps BuiInputText's default type, while the password field passes
                // InputType.Password.
                if (inputType.HasValue)
                {
                    inputBuilder.AddComponentParameter(11, "InputType", inputType);
                }
                inputBuilder.AddComponentParameter(12, "DisplayName", label);
                // The input's own message is hidden because the ValidationMessage below shows
                // errors for the same expression, so each error appears only once.
                inputBuilder.AddComponentParameter(13, "HideValidationMessage", true);
                inputBuilder.AddComponentParameter(14, "Parent", this);
                inputBuilder.AddComponentParameter(15, "Value", value);
                inputBuilder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
                // The expression identifies the model field for the EditContext. ValidationMessage
                // receives the same expression so it reports errors for that field.
                inputBuilder.AddComponentParameter(17, "ValueExpression", valueExpression);
                inputBuilder.CloseComponent();
            }));
            groupBuilder.AddAttribute(18, "AppendContent", (RenderFragment)(appendBuilder =>
                appendBuilder.AddMarkupContent(19, $"<div class=\"input-group-text\"><span class=\"fas {iconClass}\"></span></div>")));
            groupBuilder.CloseComponent();

            groupBuilder.OpenComponent<BuiValidationMessage>(20);
            groupBuilder.AddComponentParameter(21, "Parent", this);
            groupBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(messageBuilder =>
            {
                messageBuilder.OpenComponent<ValidationMessage<string>>(23);
                messageBuilder.AddComponentParameter(24, "For", valueExpression);
                messageBuilder.CloseComponent();
            }));
            groupBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseRegion();
    }

    #endregion

    #region Sign In Form

    private async Task SignInFormSubmit()
    {
        // IsProcessing is set and the flags are cleared before the first await, so the re-render
        // at that point disables the controls and hides old error panels.
        IsProcessing = true;
        _signInFormSubmitButtonText = _l["Signing In..."];
        _apiErrorText = string.Empty;
        _emailNotConfirmed = _termsOfUseAndPrivacyPolicyNotAccepted = _isArchived = false;

        try
        {
            SignInRequest signInRequest = new()
            {
                UserNameOrEmailAddress = _signInForm.UserNameOrEmailAddress,
                Password = _signInForm.Password
            };

            // A failed sign-in is expected to arrive as an exception, and its message decides the
            // branch in the catch block. SyncDataAfterSignIn catches its own errors, so only
            // sign-in or navigation failures reach the catch.
            await _authFacade.SignIn(signInRequest);
            await SyncDataAfterSignIn();

            if (ReturnUrl is null)
            {
                _navigationManager.NavigateTo("/Profile");
            }
            else
            {
                // ReturnUrl was built from BaseUri, so AbsoluteUri navigates within the app.
                _navigationManager.NavigateTo(ReturnUrl.AbsoluteUri);
            }
        }
        catch (Exception ex)
        {
            // Messages are matched by ordinal prefix. A message that only contains one of these
            // texts further in, or differs in case, falls through to _apiErrorText.
            if (ex.Message.StartsWith("The email address has not been confirmed.", StringComparison.Ordinal))
            {
                _emailNotConfirmed = true;
            }
            else if (ex.Message.StartsWith("The Terms of Use and Privacy Policy have not been accepted.", StringComparison.Ordinal))
            {
                _termsOfUseAndPrivacyPolicyNotAccepted = true;
            }
            else if (ex.Message.StartsWith("The user is archived.", StringComparison.Ordinal))
            {
                _isArchived = true;
            }
            else
            {
                _apiErrorText = ex.Message;
            }
        }

        // Runs after both success and failure, so the button text and IsProcessing are always
        // restored, including after a navigation call.
        _signInFormSubmitButtonText = _l["Sign In"];
        IsProcessing = false;
    }

    private async Task RequestConfirmEmailAddressToken()
    {
        IsProcessing = true;
        // The sign-in button's text shows the progress of this action, even though the action is
        // started by the resend button.
        _signInFormSubmitButtonText = _l["Sending Email Confirmation..."];

        // Only the entered user name or email is sent, so the request depends on what is still in
        // that field after the failed sign-in.
        RequestConfirmEmailAddressTokenRequest model = new()
        {
            UserNameOrEmailAddress = _signInForm.UserNameOrEmailAddress
        };

        try
        {
            await _authFacade.RequestConfirmEmailAddressToken(model);

            await _alertService.ShowAlert(_l["Almost finished"],
                _l["We have sent you an email with an activation link. Please click on this link to activate your account."]);
        }
        catch (Exception ex)
        {
            // Failures are reported as an error alert instead of through the page's flags. The
            // email-not-confirmed panel therefore stays visible for another attempt.
            await _alertService.ShowAlert(_l["Something went wrong"], ex.Message ?? "", AlertType.Error);
        }

        _signInFormSubmitButtonText = _l["Sign In"];
        IsProcessing = false;
    }

    private async Task AcceptTermsOfUseAndPrivacyPolicy()
    {
        IsProcessing = true;
        _signInFormSubmitButtonText = _l["Accepting Terms of Use and Privacy Policy..."];

        AcceptTermsOfUseAndPrivacyPolicyRequest model = new()
        {
            UserNameOrEmailAddress = _signInForm.UserNameOrEmailAddress
        };

        try
        {
            await _authFacade.AcceptTermsOfUseAndPrivacyPolicy(model);

            // If all is good, continue to sign in
            await SignInFormSubmit();
        }
        catch (Exception ex)
        {
            // Only failures of the accept call itself reach this handler. Failures of the retried
            // sign-in are handled inside SignInFormSubmit and shown through its flags or API
            // error.
            await _alertService.ShowAlert(_l["Something went wrong"], ex.Message ?? "", AlertType.Error);
        }

        _signInFormSubmitButtonText = _l["Sign In"];
        IsProcessing = false;
    }

    private async Task UnarchiveUser()
    {
        IsProcessing = true;
        _signInFormSubmitButtonText = _l["Unarchiving..."];

        // Like the other recovery actions, this one identifies the account only by the entered
        // user name or email.
        UnarchiveRequest model = new()
        {
            UserNameOrEmailAddress = _signInForm.UserNameOrEmailAddress
        };

        try
        {
            await _authFacade.UnarchiveUser(model);

            // If all is good, continue to sign in
            await SignInFormSubmit();
        }
        catch (Exception ex)
        {
            await _alertService.ShowAlert(_l["Something went wrong"], ex.Message ?? "", AlertType.Error);
        }

        _signInFormSubmitButtonText = _l["Sign In"];
        IsProcessing = false;
    }

    #endregion

    private async Task SyncDataAfterSignIn()
    {
        try
        {
            // StateHasChanged is called explicitly because this runs in the middle of
            // SignInFormSubmit's await chain. Without it the syncing text would not show until the
            // whole submit completed.
            _signInFormSubmitButtonText = _l["Syncing your data..."];
            StateHasChanged();

            // Initialize sync coordinator
            await _syncCoordinator.InitializeAsync();

            // Check if we're online to perform sync
            if (_connectivityService.IsOnline)
            {
                // A failed sync result is logged to the console only. SignInFormSubmit goes on to
                // navigate either way.
                var syncResult = await _syncCoordinator.SyncAllAsync();

                if (!syncResult.Success)
                {
                    // Log the sync failure but don't prevent sign-in
                    // The user can still access the app and sync later
                    Console.WriteLine($"Sync warning: {syncResult.Message}");
                }
            }
        }
        catch (Exception ex)
        {
            // Log the error but don't prevent sign-in
            // Data sync can be retried later
            Console.WriteLine($"Failed to sync data after sign-in: {ex.Message}");
        }
    }
}

#pragma warning restore CS4014
