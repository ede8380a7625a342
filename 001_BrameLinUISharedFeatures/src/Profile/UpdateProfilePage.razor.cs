/*
 * Blazor page that loads the signed-in user's profile into an editable form, lets the user add
 * extra-information and stocking-filler rows, and sends the edited form back through the profile
 * facade. On first initialization it checks an authorization policy and redirects to sign-in if
 * that fails; otherwise it syncs pending local edits, fetches the page data, and builds the
 * EditContext over the form model. Saving copies the form model into a request and reports the
 * outcome through alerts. Picture upload checks connectivity and the signed-in user id, then
 * passes the temp file to the facade, while the base class's IsProcessing flag marks the work in
 * progress.
 */
#nullable enable
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputDate;
using Base.UI.Components.Bootstrap.Components.Forms.InputFile;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.InputTextArea;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using BrameLin.Shared.Features.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;
using Microsoft.Extensions.Localization;

namespace BrameLin.UI.Shared.Features.Profile;

public partial class UpdateProfilePage : MgBaseComponent
{
    [Inject] private IAlertService _alertService { get; set; } = null!;
    [Inject] private AuthFacade _authFacade { get; set; } = null!;
    [Inject] private UpdateProfileFacade _updateProfileFacade { get; set; } = null!;
    [Inject] private ISyncHelper _syncHelper { get; set; } = null!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = null!;

    /// <summary>
    /// The model object is never replaced; only its fields and lists are reassigned during
    /// initialization, so the EditContext built on it stays bound to the same instance.
    /// </summary>
    private readonly UpdateProfileFormModel _updateProfileFormModel = new();
    /// <summary>
    /// Stays null until initialization finishes, so the null-conditional calls in the add methods
    /// skip notifications before then.
    /// </summary>
    private EditContext? _updateProfileFormEditContext;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    private void NewAdditionalInformation()
    {
        // The new row is the last element, so Count - 1 addresses it; FieldIdentifier.Create reads
        // the lambda to identify that row object and its property, and the edit context is told
        // that both of the row's fields changed.
        _updateProfileFormModel.AdditionalInformation.Add(new UpdateProfileFormModel.AdditionalInformationDto());
        _updateProfileFormEditContext?.NotifyFieldChanged(
            FieldIdentifier.Create(() =>
                _updateProfileFormModel.AdditionalInformation[_updateProfileFormModel.AdditionalInformation.Count - 1].Item));
        _updateProfileFormEditContext?.NotifyFieldChanged(
            FieldIdentifier.Create(() =>
                _updateProfileFormModel.AdditionalInformation[_updateProfileFormModel.AdditionalInformation.Count - 1].Details));
    }

    /// <summary>
    /// Stocking-filler rows have only an Item, so one notification is enough.
    /// </summary>
    private void NewStockingFiller()
    {
        _updateProfileFormModel.StockingFillers.Add(new UpdateProfileFormModel.StockingFillerDto());
        _updateProfileFormEditContext?.NotifyFieldChanged(
            FieldIdentifier.Create(() =>
                _updateProfileFormModel.StockingFillers[_updateProfileFormModel.StockingFillers.Count - 1].Item));
    }

    private async Task UpdateProfile()
    {
        // IsProcessing is reset after the catch, so a save that fails through an exception also
        // clears it.
        IsProcessing = true;

        try
        {
            // A null required value throws while the request is being built, before the facade is
            // called, so nothing is sent. For example, one extra-information row with an Item but
            // no Details aborts the whole save, and the exception's message reaches the user
            // through the error alert.
            var request = new BrameLin.Shared.Features.Profile.Contracts.Requests.UpdateProfileRequest
            {
                UserName = _updateProfileFormModel.UserName ?? throw new InvalidOperationException(),
                FirstName = _updateProfileFormModel.FirstName ?? throw new InvalidOperationException(),
                LastName = _updateProfileFormModel.LastName ?? throw new InvalidOperationException(),
                PhoneNumber = _updateProfileFormModel.PhoneNumber,
                Birthday = _updateProfileFormModel.Birthday,
                Address = _updateProfileFormModel.Address,
                AdditionalInformation = _updateProfileFormModel.AdditionalInformation.Select(x =>
                    new BrameLin.Shared.Features.Profile.Contracts.Requests.UpdateProfileRequest.AdditionalInformationDto
                    {
                        Item = x.Item ?? throw new InvalidOperationException(),
                        Details = x.Details ?? throw new InvalidOperationException()
                    }).ToList(),
                StockingFillers = _updateProfileFormModel.StockingFillers.Select(x =>
                    new BrameLin.Shared.Features.Profile.Contracts.Requests.UpdateProfileRequest.StockingFillerDto
                    {
                        Item = x.Item ?? throw new InvalidOperationException()
                    }).ToList()
            };

            await _updateProfileFacade.UpdateProfile(request);
            await _alertService.ShowAlert("Profile saved!", "The changes were successfully saved.", AlertType.Success);
        }
        catch (Exception e)
        {
            // The exception message becomes the alert's detail text, with an empty string used if
            // it is null.
            await _alertService.ShowAlert("An error occurred while updating your profile. It was not updated.",
                e.Message ?? "", AlertType.Error);
        }

        IsProcessing = false;
    }

    protected override async Task OnInitializedAsync()
    {
        // The body runs only while IsLoading is set, and IsLoading is cleared only at the end of a
        // successful load.
        if (IsLoading)
        {
            // If the policy check fails, the page goes to the sign-in route without forcing a full
            // reload and without replacing the history entry. The early return leaves IsLoading
            // set and the edit context null.
            if (!await _authFacade.IsInPolicy("StandardPolicy"))
            {
                _navigationManager.NavigateTo("/SignIn", false, false);
                return;
            }

            // Pending local edits go up first, so the server copy GetPage takes holds them.
            await _syncHelper.EnsureSyncedAsync();
            var data = await _updateProfileFacade.GetPage();

            _updateProfileFormModel.UserName = data.UserName;
            _updateProfileFormModel.FirstName = data.FirstName;
            _updateProfileFormModel.LastName = data.LastName;
            _updateProfileFormModel.PhoneNumber = data.PhoneNumber;
            _updateProfileFormModel.Birthday = data.Birthday;
            _updateProfileFormModel.Address = data.Address;
            // Each entry's Key becomes the row's Item and its Value becomes the row's Details.
            _updateProfileFormModel.AdditionalInformation = data.AdditionalInformation.Select(x => new UpdateProfileFormModel.AdditionalInformationDto
                {
                    Item = x.Key,
                    Details = x.Value
                })
                .ToList();
            _updateProfileFormModel.StockingFillers = data.StockingFillers.Select(x => new UpdateProfileFormModel.StockingFillerDto
                {
                    Item = x
                })
                .ToList();
            // The edit context is created only after the model is filled. The Bootstrap class
            // provider gives each field its validation styling.
            _updateProfileFormEditContext = new EditContext(_updateProfileFormModel);
            _updateProfileFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());
            IsLoading = false;
        }
    }

    /// <summary>
    /// Errors are returned as a (false, message) pair rather than shown as an alert, except for the
    /// offline case, which does both. The finally block clears IsProcessing on every path,
    /// including the early offline return.
    /// </summary>
    private async Task<(bool IsValid, string ErrorMessage)> HandleProfilePictureImageSelected(string tempFile)
    {
        try
        {
            // Set processing state
            IsProcessing = true;
            
            // Check connectivity before attempting upload
            if (!_connectivityService.IsOnline)
            {
                // The check happens before any user lookup or upload, so no upload is attempted
                // while offline.
                await _alertService.ShowAlert("Device is offline", 
                    "Profile picture upload requires an internet connection. Please try again when you're online.", 
                    AlertType.Warning);
                return (false, "Device is offline. Profile picture upload requires an internet connection.");
            }
            
            // A null id throws, and the catch below turns it into the message "An error occurred
            // while processing the file: User is not signed in."
            var userId = await _authFacade.GetSignedInUserId();
            if (userId is null)
                throw new InvalidOperationException("User is not signed in.");

            await _updateProfileFacade.UploadProfilePicture(userId.Value, tempFile);

            return (true, string.Empty);
        }
        catch (Exception e)
        {
            return (false, "An error occurred while processing the file: " + e.Message);
        }
        finally
        {
            // Clear processing state
            IsProcessing = false;
        }
    }
}
