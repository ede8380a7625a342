/*
 * Renders the account settings screen as a hand-built render tree and runs its actions: changing
 * email, changing password, saving privacy and notification toggles, archiving the account,
 * emailing account data, and syncing for offline use. On first initialization it checks the user's
 * policy, pushes pending local changes, loads current values from the settings facade into three
 * form models, and only then creates the edit contexts the forms bind to. Rendering shows a
 * loading indicator until that finishes, then gates everything behind a role check. Each action
 * sets IsProcessing, calls a facade, reports through the alert service and clears the flag.
 * Connectivity is read on every render to disable online-only controls.
 */
using Base.Shared.Services;
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.NotAuthorized;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.Shared.Features.Settings.Contracts.Requests;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;
using BrameLin.UI.Shared.Features.Sync;
using System.Linq.Expressions;

namespace BrameLin.UI.Shared.Features.Settings;

/// <summary>
/// IsLoading and IsProcessing come from MgBaseComponent; this class clears IsLoading in one place
/// only, at the end of initialization, and sets IsProcessing around every action.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/Settings")]
public class SettingsPage : MgBaseComponent
{
    #region Injections

    [Inject] private IAlertService _alertService { get; set; } = default!;
    [Inject] private AuthFacade _authFacade { get; set; } = default!;
    [Inject] private SettingsFacade _settingsFacade { get; set; } = default!;
    [Inject] private NavigationManager _navigationManager { get; set; } = default!;
    /// <summary>
    /// Localizer for visible labels and help texts; the alert titles and messages in the action
    /// methods are passed as literal strings and are not localized.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = default!;
    /// <summary>
    /// _syncCoordinator runs the full manual sync behind the Sync card, while _syncHelper is only
    /// used during initialization to push pending edits before loading.
    /// </summary>
    [Inject] private SyncCoordinator _syncCoordinator { get; set; } = default!;
    [Inject] private ISyncHelper _syncHelper { get; set; } = default!;
    /// <summary>
    /// Read both in the action methods and during every render, so disabled controls and offline
    /// hints reflect connectivity as of the last render.
    /// </summary>
    [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

    #endregion

    #region Form Models
    /// <summary>
    /// These instances are the ones the edit contexts are built around, so they are mutated in
    /// place rather than replaced; a new instance would no longer match the edit context the form
    /// uses.
    /// </summary>
    private readonly ChangeEmailFormModel _changeEmailFormModel = new();
    private readonly ChangePasswordFormModel _changePasswordFormModel = new();
    private readonly UpdateSettingsFormModel _updateSettingsFormModel = new();
    #endregion

    #region Form Edit Contexts
    /// <summary>
    /// Assigned only in OnInitializedAsync; BuildRenderTree returns early while IsLoading is set,
    /// so AddForm does not receive them before they exist.
    /// </summary>
    private EditContext _changeEmailFormEditContext = null!;
    private EditContext _changePasswordFormEditContext = null!;
    private EditContext _updateSettingsFormEditContext = null!;
    #endregion

    #region Methods

    /// <summary>
    /// Sends the new address to the settings facade, confirms with an alert, then signs the user
    /// out and redirects to /SignIn; any failure skips sign-out and navigation and leaves the user
    /// on the page.
    /// </summary>
    private async Task ChangeEmailAddress()
    {
        IsProcessing = true;
        try
        {
            // A null address throws before the facade is called, and the failure is reported
            // through one of the alerts below.
            var request = new ChangeEmailAddressRequest
            {
                EmailAddress = _changeEmailFormModel.EmailAddress ?? throw new InvalidOperationException()
            };

            await _settingsFacade.ChangeEmailAddress(request);

            await _alertService.ShowAlert("Email changed!",
                "Your email address has been changed successfully. Please check your new email for a verification link. You will now be signed out.",
                AlertType.Success);

            // Sign-out follows the awaited success alert, so the message is shown before the
            // redirect; navigation is the last step.
            await _authFacade.SignOutUser();
            _navigationManager.NavigateTo("/SignIn");
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("offline"))
        {
            // The filter is a case-sensitive substring test, so only messages containing lowercase
            // "offline" land here; a message starting with "Offline" falls through to the general
            // handler.
            await _alertService.ShowAlert("Cannot change email while offline", ex.Message, AlertType.Warning);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAlert("An error occurred while changing your email address.", ex.Message ?? "",
                AlertType.Warning);
        }

        // Reached after success or after either handler, since both swallow the exception; the
        // flag stays set only if an alert call itself throws.
        IsProcessing = false;
    }

    /// <summary>
    /// Requires all three fields to be non-null; nothing in this method compares the new password
    /// with its confirmation, that is left to whatever the facade and model validation enforce.
    /// </summary>
    private async Task ChangePassword()
    {
        IsProcessing = true;
        try
        {
            var request = new ChangePasswordRequest
            {
                CurrentPassword = _changePasswordFormModel.CurrentPassword ?? throw new InvalidOperationException(),
                NewPassword = _changePasswordFormModel.NewPassword ?? throw new InvalidOperationException(),
                NewPasswordConfirmation = _changePasswordFormModel.NewPasswordConfirmation ?? throw new InvalidOperationException(),
            };

            await _settingsFacade.ChangePassword(request);

            await _alertService.ShowAlert("Password changed!",
                "Your password has been changed successfully.",
                AlertType.Success);

            // Cleared only after success and in place, so the model stays attached to its edit
            // context and the inputs re-render empty; on failure the typed values remain for
            // correction.
            _changePasswordFormModel.CurrentPassword = string.Empty;
            _changePasswordFormModel.NewPassword = string.Empty;
            _changePasswordFormModel.NewPasswordConfirmation = string.Empty;
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("offline"))
        {
            await _alertService.ShowAlert("Cannot change password while offline", ex.Message, AlertType.Warning);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAlert("An error occurred while changing your password.", ex.Message ?? "",
                AlertType.Warning);
        }

        IsProcessing = false;
    }

    /// <summary>
    /// Copies all eight toggles straight from the model; they are bool-typed, as the checkbox
    /// helper binds Func&lt;bool&gt;, so no null checks are needed.
    /// </summary>
    private async Task UpdateSettings()
    {
        IsProcessing = true;
        try
        {
            var request = new UpdateSettingsRequest
            {
                AllowPublicLink = _updateSettingsFormModel.AllowPublicLink,
                ApproveFollowers = _updateSettingsFormModel.ApproveFollowers,
                HideFromSearch = _updateSettingsFormModel.HideFromSearch,
                ItemUpdates = _updateSettingsFormModel.ItemUpdates,
                HidePurchasedItems = _updateSettingsFormModel.HidePurchasedItems,
                HideAge = _updateSettingsFormModel.HideAge,
                ReceiveEmailNotifications = _updateSettingsFormModel.ReceiveEmailNotifications,
                AgreeToMarketingCommunications = _updateSettingsFormModel.AgreeToMarketingCommunications,
            };

            await _settingsFacade.UpdateSettings(request);

            // The message is chosen after the save from connectivity at that moment: online gives
            // the will-be-synced text, offline the saved-locally text. There is no
            // offline-specific catch here because saving is allowed without a connection.
            var message = _connectivityService.IsOnline
                ? "The settings were successfully saved and will be synced."
                : "The settings were successfully saved locally. They will be synced when you are back online.";

            await _alertService.ShowAlert("Settings saved!", message,
                AlertType.Success);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAlert("An error occurred while updating the settings. They were not updated.",
                ex.Message ?? "", AlertType.Warning);
        }

        IsProcessing = false;
    }

    #endregion

    #region Lifecycle Methods

    /// <summary>
    /// The IsLoading guard means the body runs only while the component is still loading; once the
    /// last step clears the flag, a repeated call does nothing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IsLoading)
        {
            // Users outside StandardPolicy are redirected and the method returns with IsLoading
            // still set, so only the loading indicator renders while navigation happens.
            if (!await _authFacade.IsInPolicy("StandardPolicy"))
            {
                _navigationManager.NavigateTo("/SignIn");
                return;
            }


            // Pending local edits go up first, so the server copy GetPage takes holds them.
            await _syncHelper.EnsureSyncedAsync();
            var page = await _settingsFacade.GetPage();


            // Only the email is prefilled from the page; the password model starts empty and is
            // never loaded.
            _changeEmailFormModel.EmailAddress = page.EmailAddress;


            // Each edit context is created after its model is filled and gets the
            // BootstrapFieldClassProvider, which supplies the CSS classes the form uses to show
            // each field's validation state.
            _changeEmailFormEditContext = new EditContext(_changeEmailFormModel);
            _changeEmailFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());


            _changePasswordFormEditContext = new EditContext(_changePasswordFormModel);
            _changePasswordFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());


            // All eight toggles are copied before the settings edit context is created, so the
            // form starts from the server values GetPage returned after the pending edits were
            // pushed.
            _updateSettingsFormModel.AllowPublicLink = page.AllowPublicLink;
            _updateSettingsFormModel.ApproveFollowers = page.ApproveFollowers;
            _updateSettingsFormModel.HideFromSearch = page.HideFromSearch;
            _updateSettingsFormModel.ItemUpdates = page.ItemUpdates;
            _updateSettingsFormModel.HidePurchasedItems = page.HidePurchasedItems;
            _updateSettingsFormModel.HideAge = page.HideAge;
            _updateSettingsFormModel.ReceiveEmailNotifications = page.ReceiveEmailNotifications;
            _updateSettingsFormModel.AgreeToMarketingCommunications = page.AgreeToMarketingCommunications;


            _updateSettingsFormEditContext = new EditContext(_updateSettingsFormModel);
            _updateSettingsFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());


            // Cleared last, so BuildRenderTree moves past the loading indicator only once all
            // three edit contexts exist.
            IsLoading = false;
        }
    }

    #endregion

    #region GDPR Methods

    /// <summary>
    /// Unlike the form actions, this checks connectivity itself before calling the facade, and
    /// reports offline with its own alert rather than relying on an exception.
    /// </summary>
    private async Task EmailMyData()
    {
        IsProcessing = true;
        try
        {
            if (!_connectivityService.IsOnline)
            {
                await _alertService.ShowAlert("Cannot email data while offline",
                    "Please connect to the internet to request your account data.", AlertType.Warning);
                // Reset here because the return inside try skips the reset after the catch.
                IsProcessing = false;
                return;
            }

            await _settingsFacade.EmailAccountData();

            await _alertService.ShowAlert("Success!",
                "Your account data is being processed and will be emailed to you shortly.", AlertType.Success);
        }
        catch (Exception exc)
        {
            await _alertService.ShowAlert("An error occurred while requesting your account data to be emailed.",
                exc.Message ?? "", AlertType.Warning);
        }

        IsProcessing = false;
    }

    /// <summary>
    /// Order is archive, sign out, navigate to /SignIn, then show the success alert. If archiving
    /// throws, sign-out and navigation are skipped; if sign-out throws, the account is already
    /// archived but the user stays on the page with the error alert.
    /// </summary>
    private async Task ArchiveAccount()
    {
        IsProcessing = true;
        try
        {
            if (!_connectivityService.IsOnline)
            {
                await _alertService.ShowAlert("Cannot archive account while offline",
                    "Please connect to the internet to archive your account.", AlertType.Warning);
                // Reset before returning for the same reason as in EmailMyData: the early return
                // bypasses the reset at the end.
                IsProcessing = false;
                return;
            }

            await _settingsFacade.ArchiveAccount();
            await _authFacade.SignOutUser();

            _navigationManager.NavigateTo("/SignIn");

            await _alertService.ShowAlert("Success!",
                "Your account has been archived.", AlertType.Success);
        }
        catch (Exception exc)
        {
            await _alertService.ShowAlert("An error occurred while archiving your account.", exc.Message ?? "",
                AlertType.Warning);
        }

        IsProcessing = false;
    }

    #endregion

    #region Sync

    /// <summary>
    /// Two failure paths report differently: a result with Success false shows the result's
    /// Message, while a thrown exception shows the exception's message; a null result Message
    /// becomes an empty string in both result branches.
    /// </summary>
    private async Task Sync()
    {
        IsProcessing = true;
        try
        {
            if (!_connectivityService.IsOnline)
            {
                await _alertService.ShowAlert("Cannot sync while offline",
                    "Please connect to the internet to sync your data.", AlertType.Warning);
                IsProcessing = false;
                // The early return skips the reset below, so the flag is cleared here.
                return;
            }

            var result = await _syncCoordinator.SyncAllAsync();

            if (result.Success)
            {
                await _alertService.ShowAlert("Success!",
                    result.Message ?? string.Empty, AlertType.Success);
            }
            else
            {
                await _alertService.ShowAlert("An error occurred while syncing your data.",
                    result.Message ?? "", AlertType.Warning);
            }
        }
        catch (Exception exc)
        {
            await _alertService.ShowAlert("An error occurred while syncing your data.", exc.Message ?? "",
                AlertType.Warning);
        }

        IsProcessing = false;
    }

    #endregion

    #region Rendering

    /// <summary>
    /// The page title is emitted on every render, including while loading; the outer sequence
    /// numbers are fixed literals so the renderer can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, _l["Settings"].Value)));
        builder.CloseComponent();

        // Returns early so no form is built before OnInitializedAsync has created the edit
        // contexts.
        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(2);
            builder.AddComponentParameter(3, "Parent", this);
            builder.CloseComponent();
            return;
        }

        // AuthorizeView checks the "Standard" role, separate from the "StandardPolicy" check at
        // initialization; failing the policy redirects, while failing the role renders
        // BuiNotAuthorized.
        builder.OpenComponent<AuthorizeView>(4);
        builder.AddComponentParameter(5, "Roles", "Standard");
        // The authentication state argument is ignored; the fragment is the BuildAuthorizedContent
        // method group itself.
        builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildAuthorizedContent));
        builder.AddAttribute(7, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<BuiNotAuthorized>(0);
            notAuthorized.AddComponentParameter(1, "Parent", this);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a content header with the heading and breadcrumb side by side in one row, then a
    /// full-width container whose child content is the cards.
    /// </summary>
    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        AddLayout<BuiContentHeader>(builder, 0, header =>
            AddLayout<BuiRow>(header, 0, row =>
            {
                AddLayout<BuiColumn>(row, 0, column =>
                {
                    column.OpenComponent<MgLevel1Heading>(0);
                    column.AddComponentParameter(1, "Text", _l["Settings"].Value);
                    column.AddComponentParameter(2, "TestId", "PageHeading");
                    column.AddComponentParameter(3, "Parent", this);
                    column.CloseComponent();
                });
                AddLayout<BuiColumn>(row, 1, column =>
                {
                    // Built with the indexer, which overwrites instead of throwing, so if the two
                    // localized names were ever equal the later path would replace the earlier
                    // entry.
                    var parentPages = new Dictionary<string, string>
                    {
                        [_l["Home"].Value] = "/",
                        [_l["Profile"].Value] = "/Profile"
                    };
                    column.OpenComponent<BuiBreadcrumb>(0);
                    column.AddComponentParameter(1, "ParentPages", parentPages);
                    column.AddComponentParameter(2, "CurrentPageName", _l["Settings"].Value);
                    column.AddComponentParameter(3, "Parent", this);
                    column.CloseComponent();
                });
            }));

        AddLayout<BuiContent>(builder, 1, content =>
        {
            content.OpenComponent<BuiContainer>(0);
            content.AddComponentParameter(1, "IsFullWidth", true);
            content.AddComponentParameter(2, "Parent", this);
            content.AddAttribute(3, "ChildContent", (RenderFragment)BuildCards);
            content.CloseComponent();
        });
    }

    /// <summary>
    /// Emits six card rows in fixed order with sequences 0 to 5: three forms that submit to their
    /// action methods through OnValidSubmit, then three action cards. Each getter, setter and
    /// expression triple points at the same model property, which lets the input read, write and
    /// validate that field.
    /// </summary>
    private void BuildCards(RenderTreeBuilder builder)
    {
        AddCardRow(builder, 0, _l["Change Email Address"].Value, body =>
            AddForm(body, _changeEmailFormEditContext, ChangeEmailAddress, fields =>
            {
                AddTextInput(fields, 0, "ChangeEmailAddress", _l["Email Address"].Value, null,
                    () => _changeEmailFormModel.EmailAddress,
                    value => _changeEmailFormModel.EmailAddress = value,
                    () => _changeEmailFormModel.EmailAddress,
                    _l["You must be online to change your email address."].Value);
                // The email and password submit buttons pass true and are disabled while offline;
                // the Save button below passes false.
                AddSubmitButton(fields, 1, "ChangeEmailButton", "ChangeEmail_Button", _l["Change Email"].Value, true);
            }));

        AddCardRow(builder, 1, _l["Change Password"].Value, body =>
            AddForm(body, _changePasswordFormEditContext, ChangePassword, fields =>
            {
                // Only the first password field carries the offline hint, so when offline the hint
                // appears once under Current Password rather than under all three inputs.
                AddTextInput(fields, 0, "CurrentPassword", _l["Current Password"].Value, InputType.Password,
                    () => _changePasswordFormModel.CurrentPassword,
                    value => _changePasswordFormModel.CurrentPassword = value,
                    () => _changePasswordFormModel.CurrentPassword,
                    _l["You must be online to change your password."].Value);
                AddTextInput(fields, 1, "NewPassword", _l["New Password"].Value, InputType.Password,
                    () => _changePasswordFormModel.NewPassword,
                    value => _changePasswordFormModel.NewPassword = value,
                    () => _changePasswordFormModel.NewPassword);
                AddTextInput(fields, 2, "NewPasswordConfirmation", _l["Confirm New Password"].Value, InputType.Password,
                    () => _changePasswordFormModel.NewPasswordConfirmation,
                    value => _changePasswordFormModel.NewPasswordConfirmation = value,
                    () => _changePasswordFormModel.NewPasswordConfirmation);
                AddSubmitButton(fields, 3, "ChangePasswordButton", "ChangePassword_Button", _l["Change Password"].Value, true);
            }));

        AddCardRow(builder, 2, _l["Update Settings"].Value, body =>
            AddForm(body, _updateSettingsFormEditContext, UpdateSettings, fields =>
            {
                AddCheckbox(fields, 0, "AllowPublicLink", _l["Allow Public Link"].Value,
                    _l["If this is not enabled, other users will not be able to follow you. You will also be hidden from users who have already followed you."].Value,
                    () => _updateSettingsFormModel.AllowPublicLink,
                    value => _updateSettingsFormModel.AllowPublicLink = value,
                    () => _updateSettingsFormModel.AllowPublicLink);
                AddCheckbox(fields, 1, "ApproveFollowers", _l["Approve Followers"].Value,
                    _l["If this is set, you will have to approve any new followers before they can follow you or see your detailed profile."].Value,
                    () => _updateSettingsFormModel.ApproveFollowers,
                    value => _updateSettingsFormModel.ApproveFollowers = value,
                    () => _updateSettingsFormModel.ApproveFollowers);
                AddCheckbox(fields, 2, "HideFromSearch", _l["Hide from Search Results"].Value,
                    _l["If this is set, you will not appear in search results. Other users will only be able to view your profile and follow you if you share your public link directly with them."].Value,
                    () => _updateSettingsFormModel.HideFromSearch,
                    value => _updateSettingsFormModel.HideFromSearch = value,
                    () => _updateSettingsFormModel.HideFromSearch);
                AddCheckbox(fields, 3, "ItemUpdates", _l["Hide Item Updates"].Value,
                    _l["If this is set, you will not be notified, nor be able to see if someone has purchased one of your items."].Value,
                    () => _updateSettingsFormModel.ItemUpdates,
                    value => _updateSettingsFormModel.ItemUpdates = value,
                    () => _updateSettingsFormModel.ItemUpdates);
                AddCheckbox(fields, 4, "HidePurchasedItems", _l["Hide Purchased Items"].Value,
                    _l["If this is set, items that have been marked as purchased will be removed from your public link's list."].Value,
                    () => _updateSettingsFormModel.HidePurchasedItems,
                    value => _updateSettingsFormModel.HidePurchasedItems = value,
                    () => _updateSettingsFormModel.HidePurchasedItems);
                AddCheckbox(fields, 5, "HideAge", _l["Hide Age"].Value,
                    _l["If set, your age and birth year will not be visible. Your birth day and month will still be visible."].Value,
                    () => _updateSettingsFormModel.HideAge,
                    value => _updateSettingsFormModel.HideAge = value,
                    () => _updateSettingsFormModel.HideAge);
                AddCheckbox(fields, 6, "ReceiveEmailNotifications", _l["Receive Email Notifications"].Value, null,
                    () => _updateSettingsFormModel.ReceiveEmailNotifications,
                    value => _updateSettingsFormModel.ReceiveEmailNotifications = value,
                    () => _updateSettingsFormModel.ReceiveEmailNotifications);
                AddCheckbox(fields, 7, "AgreeToMarketingCommunications", _l["I agree to receive marketing communications."].Value, null,
                    () => _updateSettingsFormModel.AgreeToMarketingCommunications,
                    value => _updateSettingsFormModel.AgreeToMarketingCommunications = value,
                    () => _updateSettingsFormModel.AgreeToMarketingCommunications);
                // Save stays enabled offline, matching UpdateSettings, which reports a local save
                // when there is no connection.
                AddSubmitButton(fields, 8, "SaveButton", "Save_Button", _l["Save"].Value, false);
            }));

        // Action card buttons are disabled whenever offline, and the archive, email and sync
        // methods also check connectivity themselves before doing any work.
        AddActionCard(builder, 3, _l["Archive Account"].Value, _l["Archive Account"].Value,
            "ArchiveAccountButton", "ArchiveAccount_Button", ArchiveAccount, Icon.Archive, _l["Archive"].Value,
            _l["Your account will be archived for two weeks during which you will not be able to access the platform unless you unarchive the account again. After two weeks your account will be deleted. This is not reversible and you will lose access to any data in your account. You will also be signed out immediately."].Value,
            _l["You must be online to archive your account."].Value);

        AddActionCard(builder, 4, _l["Email My Data"].Value, _l["Email my data"].Value,
            "EmailMyDataButton", "EmailMyData_Button", EmailMyData, Icon.Envelope, _l["Send"].Value,
            _l["Once ready, your data will be emailed to the email address linked to your account."].Value,
            _l["You must be online to request your account data."].Value);

        // Sync passes no offline hint, so when offline its card shows only the description under a
        // disabled button.
        AddActionCard(builder, 5, _l["Sync Data for Offline Use"].Value, _l["Sync"].Value,
            "SyncButton", "Sync_Button", Sync, Icon.Rotate, _l["Sync"].Value,
            _l["Sync your data for offline access."].Value,
            null);
    }

    /// <summary>
    /// Shared wrapper for the layout components: opens TComponent at the caller's sequence, passes
    /// this page as Parent and the given ChildContent. Nested calls build each level as its own
    /// fragment, which is why inner sequence numbers restart at 0.
    /// </summary>
    private void AddLayout<TComponent>(RenderTreeBuilder builder, int sequence, RenderFragment childContent)
        where TComponent : IComponent
    {
        builder.OpenComponent<TComponent>(sequence);
        builder.AddComponentParameter(0, "Parent", this);
        builder.AddAttribute(1, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Places one BuiCard in a single-column row; the card takes its content as BodyContent rather
    /// than ChildContent, so it is opened directly instead of through AddLayout.
    /// </summary>
    private void AddCardRow(RenderTreeBuilder builder, int sequence, string title, RenderFragment bodyContent)
    {
        AddLayout<BuiRow>(builder, sequence, row =>
            AddLayout<BuiColumn>(row, 0, column =>
            {
                column.OpenComponent<BuiCard>(0);
                column.AddComponentParameter(1, "Title", title);
                column.AddComponentParameter(2, "Parent", this);
                column.AddAttribute(3, "BodyContent", bodyContent);
                column.CloseComponent();
            }));
    }

    /// <summary>
    /// OnValidSubmit fires only when the edit context validates, which DataAnnotationsValidator
    /// drives from the model's data annotations; an invalid form never reaches the action method.
    /// The EditContext argument of the child content is ignored because the caller already holds
    /// it.
    /// </summary>
    private void AddForm(RenderTreeBuilder builder, EditContext editContext, Func<Task> onValidSubmit, RenderFragment fields)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "EditContext", editContext);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, onValidSubmit));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();
            AddLayout<BuiRow>(form, 1, row => AddLayout<BuiColumn>(row, 0, fields));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Binds one string field through the Value, ValueChanged and ValueExpression trio; the
    /// expression identifies the field so validation messages and CSS classes attach to it.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string id, string label, InputType? inputType,
        Func<string?> getValue, Action<string?> setValue, Expression<Func<string?>> valueExpression,
        string? offlineHint = null)
    {
        AddLayout<BuiFormGroup>(builder, sequence, group =>
        {
            group.OpenComponent<BuiInputText>(0);
            group.AddComponentParameter(1, "Id", id);
            group.AddComponentParameter(2, "TestId", $"{id}_Input");
            group.AddComponentParameter(3, "Label", label);
            // InputType is passed only when given, so the email input, which passes null, keeps
            // the component's own default.
            if (inputType.HasValue)
            {
                group.AddComponentParameter(4, "InputType", inputType);
            }
            // Every text input is disabled while offline, whether or not it has a hint.
            group.AddComponentParameter(5, "Disabled", !_connectivityService.IsOnline);
            group.AddComponentParameter(6, "Parent", this);
            group.AddComponentParameter(7, "Value", getValue());
            group.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
            group.AddComponentParameter(9, "ValueExpression", valueExpression);
            group.CloseComponent();

            // Offline with a hint, the muted small text is rendered under the input; online, or
            // with a null hint as for NewPassword, nothing extra is rendered.
            if (offlineHint is not null && !_connectivityService.IsOnline)
            {
                group.OpenElement(10, "small");
                group.AddAttribute(11, "class", "form-text text-muted");
                group.AddContent(12, offlineHint);
                group.CloseElement();
            }
        });
    }

    /// <summary>
    /// Same binding trio for bool fields; checkboxes receive no Disabled parameter, so the toggles
    /// stay editable offline for a local save.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string id, string label, string? help,
        Func<bool> getValue, Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        AddLayout<BuiFormGroup>(builder, sequence, group =>
        {
            group.OpenComponent<BuiInputCheckbox>(0);
            group.AddComponentParameter(1, "Id", id);
            group.AddComponentParameter(2, "TestId", $"{id}_Input");
            group.AddComponentParameter(3, "Label", label);
            // Help is optional; the two notification and marketing checkboxes pass null and render
            // without it.
            if (help is not null)
            {
                group.AddComponentParameter(4, "Help", help);
            }
            group.AddComponentParameter(5, "Parent", this);
            group.AddComponentParameter(6, "Value", getValue());
            group.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            group.AddComponentParameter(8, "ValueExpression", valueExpression);
            group.CloseComponent();
        });
    }

    /// <summary>
    /// The button is a submit element with no click callback, so pressing it submits the enclosing
    /// EditForm and the action runs through AddForm's OnValidSubmit after validation.
    /// </summary>
    private void AddSubmitButton(RenderTreeBuilder builder, int sequence, string id, string testId, string text,
        bool disableWhenOffline)
    {
        AddLayout<BuiFormGroup>(builder, sequence, group =>
            AddLayout<BuiButtonGroup>(group, 0, buttons =>
            {
                buttons.OpenComponent<BuiButton>(0);
                buttons.AddComponentParameter(1, "Id", id);
                buttons.AddComponentParameter(2, "TestId", testId);
                buttons.AddComponentParameter(3, "ElementType", ElementType.Submit);
                buttons.AddComponentParameter(4, "Icon", new FontAwesomeIcon(Icon.Save));
                buttons.AddComponentParameter(5, "Text", text);
                buttons.AddComponentParameter(6, "Style", Style.Primary);
                // When disableWhenOffline is false, IsDisabled is omitted entirely and the button
                // keeps its own default.
                if (disableWhenOffline)
                {
                    buttons.AddComponentParameter(7, "IsDisabled", !_connectivityService.IsOnline);
                }
                buttons.AddComponentParameter(8, "Parent", this);
                buttons.CloseComponent();
            }));
    }

    /// <summary>
    /// Builds a card with a label, a standalone button outside any form, the description text and
    /// an optional offline hint; the button runs onClick directly with no validation step.
    /// </summary>
    private void AddActionCard(RenderTreeBuilder builder, int sequence, string title, string label, string id,
        string testId, Func<Task> onClick, Icon icon, string text, string description, string? offlineHint)
    {
        AddCardRow(builder, sequence, title, body =>
            AddLayout<BuiRow>(body, 0, row =>
                AddLayout<BuiColumn>(row, 0, column =>
                    AddLayout<BuiFormGroup>(column, 0, group =>
                    {
                        group.OpenElement(0, "label");
                        group.AddContent(1, label);
                        group.CloseElement();
                        group.AddMarkupContent(2, "<br>");
                        group.OpenComponent<BuiButton>(3);
                        group.AddComponentParameter(4, "Id", id);
                        group.AddComponentParameter(5, "TestId", testId);
                        // The callback is typed for a string argument; the argument is discarded
                        // and onClick is invoked with none.
                        group.AddComponentParameter(6, "OnClickCallback", EventCallback.Factory.Create<string>(this, onClick));
                        group.AddComponentParameter(7, "Style", Style.Primary);
                        group.AddComponentParameter(8, "Icon", new FontAwesomeIcon(icon));
                        group.AddComponentParameter(9, "Text", text);
                        // Disabled offline for every action card, unlike submit buttons, which opt
                        // in through disableWhenOffline.
                        group.AddComponentParameter(10, "IsDisabled", !_connectivityService.IsOnline);
                        group.AddComponentParameter(11, "Parent", this);
                        group.CloseComponent();
                        group.OpenElement(12, "small");
                        group.AddAttribute(13, "class", "form-text text-muted");
                        group.AddContent(14, description);
                        group.CloseElement();

                        // As in AddTextInput, the hint appears only when one is given and the
                        // device is offline.
                        if (offlineHint is not null && !_connectivityService.IsOnline)
                        {
                            group.OpenElement(15, "small");
                            group.AddAttribute(16, "class", "form-text text-muted");
                            group.AddContent(17, offlineHint);
                            group.CloseElement();
                        }
                    }))));
    }

    #endregion
}
