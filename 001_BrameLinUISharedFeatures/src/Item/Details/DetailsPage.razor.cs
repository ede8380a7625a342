/*
 * Lets a signed-in user view and edit one item, chosen by the id in the route. On the first
 * parameter set it syncs pending local changes and reads the user from local storage and the local
 * database. It then fills three form models from the facade's page response. Edits stay in those
 * models until UpdateItem sends them as one command through the facade; uploads, pasted image
 * links, unpurchase and delete also go through the facade. The render tree is built by hand from
 * nested fragment methods that read the shared models and edit contexts, and it shows only a
 * loading indicator until the first load has finished.
 */
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;
using Base.UI.Components.Bootstrap.Components.Forms.InputFile;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Modal;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Components.Complex.NotAuthorized;
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.Summernote;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Base.UI.Services.Browser;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Item.Details.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features._Shared.QuestionAnswers;
using static BrameLin.UI.Shared.Features._Shared.QuestionAnswers.NbsQuestionAnswers;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace BrameLin.UI.Shared.Features.Item.Details;

/// <summary>
/// The ":guid" constraint lets only a path segment that parses as a Guid reach this page, and that
/// value is bound to ItemId.
/// </summary>
[Route("/ItemDetails/{ItemId:guid}")]
[Layout(typeof(MainLayout))]
public class DetailsPage: MgBasePageComponent
{
    #region Services

    /// <summary>
    /// Handles every server-facing step: reading the page, uploading images, saving, unpurchasing
    /// and deleting.
    /// </summary>
    [Inject] private DetailsFacade _detailsFacade { get; set; } = null!;
    [Inject] private ISyncHelper _syncHelper { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private IAlertService _alertService { get; set; } = null!;
    [Inject] private IBrowserService _browserService { get; set; } = null!;
    [Inject] private AuthFacade _authFacade { get; set; } = null!;
    [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
    /// <summary>
    /// Each user-visible string is looked up with its English text as the key; `.Value` is taken
    /// where a plain string parameter is needed.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = null!;
    /// <summary>
    /// Read when an action starts (uploads, pasted links) and at render time (upload input,
    /// Unpurchase button); saving and deleting do not check it.
    /// </summary>
    [Inject] private IConnectivityService _connectivityService { get; set; } = null!;
    /// <summary>
    /// Supplies the "UserIdentifier" value that LoadUserFromLocalAsync parses into a user id.
    /// </summary>
    [Inject] private IKeyValueStorageService _keyValueStorageService  { get; set; } = null!;
    /// <summary>
    /// A new context is created for each local read and disposed when that read finishes.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> _dbContextFactory  { get; set; } = null!;

    #endregion Services
    
    #region Properties

    /// <summary>
    /// Filled from the route; every facade call on this page is scoped to this id.
    /// </summary>
    [Parameter] public Guid ItemId { get; set; }
    
    #endregion Properties
    
    #region Fields

    /// <summary>
    /// Bound to the main EditForm. RefreshItem overwrites its values, the gallery and link table
    /// render its Images and Links lists, and UpdateItem builds the save command from it.
    /// </summary>
    private readonly ItemDetailsFormModel _itemDetailsFormModel = new();
    /// <summary>
    /// Holds only the link pasted into the Add Image modal; AddImageLink clears it after every
    /// attempt.
    /// </summary>
    private readonly ImageLinksFormModel _imageLinksFormModel = new();
    /// <summary>
    /// One checkbox entry per available tag, rebuilt by RefreshItem; UpdateItem turns the checked
    /// entries into _itemDetailsFormModel.Tags.
    /// </summary>
    private readonly TagsFormModel _tagsFormModel = new();
    /// <summary>
    /// Null until the first RefreshItem, and left unchanged if a later read returns null.
    /// </summary>
    private DetailsPageResponse? _detailsPageResponse;
    /// <summary>
    /// When true, the card title reads "Not Purchased" even for a purchased item, so the owner is
    /// not told about purchases.
    /// </summary>
    private bool _hideItemUpdates;
    /// <summary>
    /// Set by uploads, pasted links, AddLink, RemoveLink and RemoveImage, and cleared only by a
    /// successful UpdateItem; GoBack offers to save while it is set.
    /// </summary>
    private bool _changesMadeButNotSaved = false;
    /// <summary>
    /// True when the item lists at least one purchaser id. It adds a warning prompt before save and
    /// delete and shows the Unpurchase button; a successful Unpurchase resets it.
    /// </summary>
    private bool _hasBeenPurchased;
    /// <summary>
    /// Stays null when storage has no parseable id or no matching non-deleted local user; it is
    /// passed to the question and answer component.
    /// </summary>
    private AppUserModel? _appUserModel;
    /// <summary>
    /// Built by RefreshItem from the item's owner for the question and answer component.
    /// </summary>
    private ItemUserDto? _itemUser;
    /// <summary>
    /// A read-only copy of the item with its questions and answers, rebuilt on each RefreshItem.
    /// </summary>
    private ItemDto? _itemDto;
    /// <summary>
    /// All three contexts are recreated by RefreshItem around the current model instances, so they
    /// are null until the first successful load.
    /// </summary>
    private EditContext? _itemDetailsFormEditContext;
    private EditContext? _imageLinksFormEditContext;
    private EditContext? _tagsFormEditContext;

    #endregion Fields

    #region Events

    /// <summary>
    /// Callback for the upload component. The tuple tells it whether all files went through and
    /// what to show. Files are uploaded one at a time. An exception stops the loop, and images
    /// uploaded before it stay in the list, marked as unsaved changes.
    /// </summary>
    private async Task<(bool success, string userFeedback)> HandleItemImageSelected(List<string> tempFiles)
    {
        // Returns before the try block, so the offline message skips the processing flag and the
        // forced re-render.
        if (!_connectivityService.IsOnline)
        {
            return (false, _l["Uploading images is only possible when you are online."]);
        }

        try
        {
            // Set before the loop so the gallery hides its remove links while uploads run.
            IsProcessing = true;

            foreach (var tempFile in tempFiles)
            {
                // The user id is fetched again for each file; a missing user throws here and is
                // caught below, so files uploaded before it stay in the list.
                var userId = await _authFacade.GetSignedInUserId() ?? throw new InvalidOperationException(_l["User is not signed in."]);

                // The facade returns the link under which the uploaded image can be shown; only
                // that link is kept in the form.
                var imageLink = await _detailsFacade.ImageUpload(userId, ItemId, tempFile);

                _itemDetailsFormModel.Images.Add(new ItemDetailsFormModel.LinkDto
                {
                    Link = imageLink
                });
                _changesMadeButNotSaved = true;
            }

            // Success carries an empty feedback string, so there is no message to show.
            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            // The localized prefix is joined with the raw exception message, e.g. "An error
            // occurred while processing the file: Timeout".
            return (false, $"{_l["An error occurred while processing the file:"]} {ex.Message}");
        }
        finally
        {
            IsProcessing = false;
            // Called as BuiInputFile's plain delegate, so the page renders the new images itself.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Downloads the pasted link to a temp file, checks its size, then uploads it like a selected
    /// file. A download or upload exception is shown as an alert, and the temp file is deleted.
    /// </summary>
    private async Task AddImageLink()
    {
        // Unlike the upload callback, this path reports being offline through an alert, because it
        // is called from a form submit that has no return channel.
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No Internet Connection"], _l["Uploading images is only possible when you are online."], AlertType.Warning);
            return;
        }

        // Declared outside the try block so the finally block can delete whatever was created,
        // even when a later step throws.
        string? tempFile = null;
        try
        {
            IsProcessing = true;
            
            var tempDir = Path.GetTempPath();
            // Keeps the extension of the link's path on a random name; a link ending in ".png" (or
            // ".png?v=1") becomes "{guid}.png".
            tempFile = Path.Combine(tempDir, $"{Guid.NewGuid()}{Path.GetExtension(new Uri(_imageLinksFormModel.Link!).AbsolutePath)}");

            // A new HttpClient is made and disposed for each pasted link.
            using (var httpClient = new HttpClient())
            {
                // The response is streamed straight to disk instead of being buffered in memory
                // first.
                await using (var httpStream = await httpClient.GetStreamAsync(_imageLinksFormModel.Link))
                {
                    await using (var tempFileStream = File.Create(tempFile))
                    {
                        await httpStream.CopyToAsync(tempFileStream);
                    }
                }
            }

            // The size is known only after the full download, so a too-large file is downloaded
            // and then rejected.
            var fileInfo = new FileInfo(tempFile);
            
            // The limit is 5 × 1024 × 1024 = 5,242,880 bytes; a file of 5,242,881 bytes gets the
            // "too large" alert and is not uploaded.
            if (fileInfo.Length > 5 * 1024 * 1024)
            {
                await _alertService.ShowAlert(_l["File too large"], $"'{fileInfo.Name}' {_l["exceeds the 5 MB limit."]}", AlertType.Warning);
                return;
            }
            
            // A missing user throws here; the catch below turns it into a warning alert.
            var userId =  await _authFacade.GetSignedInUserId() ?? throw new InvalidOperationException(_l["User is not signed in."]);
            
            // Uploaded the same way as a selected file, so the item stores the returned link and
            // not the pasted one.
            var imageLink = await _detailsFacade.ImageUpload(userId, ItemId, tempFile);

            _itemDetailsFormModel.Images.Add(new ItemDetailsFormModel.LinkDto
            {
                Link = imageLink
            });
            
            // Marks the form dirty because the new image is only in the form until the item is
            // saved.
            _changesMadeButNotSaved = true;
        }
        catch (Exception ex)
        {
            // Every failure, from a malformed link to a failed upload, ends in this one warning
            // alert.
            await _alertService.ShowAlert(_l["Error"], $"{_l["An error occurred while processing the file:"]} {ex.Message}", AlertType.Warning);
        }
        finally
        {
            // Runs on every exit, including the too-large return and any exception, so the pasted
            // link is always cleared, the downloaded file deleted and processing ends.
            if (tempFile != null) File.Delete(tempFile);
            _imageLinksFormModel.Link = null;
            IsProcessing = false;
        }
    }

    /// <summary>
    /// Called with the index captured while rendering the gallery; RemoveAt throws if that index is
    /// no longer in the list. The EventCallback re-renders the page afterwards.
    /// </summary>
    private void RemoveImage(int index)
    {
        IsProcessing = true;
        _itemDetailsFormModel.Images.RemoveAt(index);
        _changesMadeButNotSaved = true;
        IsProcessing = false;
    }

    #endregion Events
    
    #region Lifecycle Events

    /// <summary>
    /// IsLoading comes from the base class. While it is true, the load runs; once it has been
    /// cleared, later parameter sets do nothing here.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (IsLoading)
        {
            // Pending local changes go up first (a new item too), so the page's pull finds the
            // item and does not overwrite them.
            await _syncHelper.EnsureSyncedAsync();
            // Load from local 
            await LoadUserFromLocalAsync();
            // Fills the form models, edit contexts and tag list that the render methods read.
            await RefreshItem();

            // Clearing the flag makes BuildRenderTree switch from the loading indicator to the
            // authorized view.
            IsLoading = false;
        }
    }

    #endregion Lifecycle Events
    
    #region Methods

    /// <summary>
    /// Adds an empty link that renders as a blank input row; blank links are dropped when saving.
    /// </summary>
    private void AddLink()
    {
        IsProcessing = true;
        _itemDetailsFormModel.Links.Add(new ItemDetailsFormModel.LinkDto());
        _changesMadeButNotSaved = true;
        StateHasChanged();
        IsProcessing = false;
    }

    /// <summary>
    /// Does nothing when the index is out of range or the link is blank, so an empty row's open
    /// button has no effect.
    /// </summary>
    private async Task OpenLink(int index)
    {
        if (index >= 0 && index < _itemDetailsFormModel.Links.Count && !string.IsNullOrWhiteSpace(_itemDetailsFormModel.Links[index].Link))
        {
            try
            {
                var url = _itemDetailsFormModel.Links[index].Link;
                // The browser service reports false when it could not open the link, and that case
                // gets its own alert.
                var opened = await _browserService.OpenAsync(url);
                if (!opened)
                {
                    await _alertService.ShowAlert(_l["Error"], _l["Unable to open link"], AlertType.Warning);
                }
            }
            catch (Exception ex)
            {
                await _alertService.ShowAlert(_l["Error"], $"{_l["Unable to open link:"]} {ex.Message}", AlertType.Warning);
            }
        }
    }

    /// <summary>
    /// The index comes from the row's captured closure; RemoveAt shifts later rows up, and the next
    /// render rebuilds their indexes.
    /// </summary>
    private void RemoveLink(int index)
    {
        IsProcessing = true;
        _itemDetailsFormModel.Links.RemoveAt(index);
        _changesMadeButNotSaved = true;
        StateHasChanged();
        IsProcessing = false;
    }

    /// <summary>
    /// Reached through the main form's OnValidSubmit after data-annotation validation passes, and
    /// also directly from GoBack, which does not validate.
    /// </summary>
    private async Task UpdateItem()
    {
        IsProcessing = true;
        
        try
        {
            // Saving a purchased item needs an extra confirmation.
            if (_hasBeenPurchased)
            {
                // ShowPrompt returns true for the confirm button, so cancel is true when the user
                // picks "No".
                var cancel = !await _alertService.ShowPrompt(
                    _l["This item has been purchased!"],
                    _l["Someone has indicated that they have purchased this item. Are you sure you want to make changes to it?"],
                    "Yes",
                    "No",
                    AlertType.Error
                );
                
                if (cancel)
                {
                    await _alertService.ShowAlert(_l["Cancelled"], _l["Your changes have not been saved."], AlertType.Error);
                    // Reset here because the early return skips the reset at the end of the
                    // method.
                    IsProcessing = false;
                    return;
                }
            }
            
            
            // Copies the checked tag ids into the main model just before saving, so tag checkbox
            // changes count only on save.
            _itemDetailsFormModel.Tags = _tagsFormModel.Items
                .Where(tag => tag.IsSelected)
                .Select(tag => tag.Id)
                .ToList();

            // Blank image and link entries are filtered out. For example, links ["a", "", " "] are
            // sent as ["a"], while the form itself keeps all three rows.
            await _detailsFacade.UpdateItem(ItemId, new UpdateItemCommand
            {
                Name = _itemDetailsFormModel.Name,
                Details = _itemDetailsFormModel.Details,
                Images = _itemDetailsFormModel.Images
                    .Where(image => !string.IsNullOrWhiteSpace(image.Link))
                    .Select(image => new UpdateItemCommand.LinkDto
                    {
                        Link = image.Link!
                    }).ToList(),
                Links = _itemDetailsFormModel.Links
                    .Where(link => !string.IsNullOrWhiteSpace(link.Link))
                    .Select(link => new UpdateItemCommand.LinkDto
                    {
                        Link = link.Link!
                    }).ToList(),
                Tags = _itemDetailsFormModel.Tags,
                IsPrivate = _itemDetailsFormModel.IsPrivate,
                AllowMultiplePurchases = _itemDetailsFormModel.AllowMultiplePurchases
            });
            
            // Reached only when the facade call returns without throwing, so a failed save leaves
            // the form marked dirty.
            _changesMadeButNotSaved = false;

            await _alertService.ShowAlert(_l["Item saved!"], _l["The item was successfully saved."], AlertType.Success);
        }
        catch (Exception e)
        {
            // The exception message is used as the alert body, with an empty string in its place
            // if it is null.
            await _alertService.ShowAlert(_l["An error occurred while updating the item. It was not updated."], 
                e.Message ?? "", AlertType.Warning);
        }

        // Runs after both the success path and the caught failure.
        IsProcessing = false;
    }

    /// <summary>
    /// Asks to save only when the form is marked dirty. Navigation then happens whatever the answer
    /// and whether or not the save succeeded.
    /// </summary>
    private async Task GoBack()
    {
        if (_changesMadeButNotSaved)
        {
            var save = await _alertService.ShowPrompt(
                _l["Do you want to save your changes?"],
                _l["You have made changes to your item details, but have not saved them."],
                "Yes",
                "No",
                AlertType.Info);

            if (save)
            {
                await UpdateItem();
            }
        }
        
        // Goes back through browser history rather than to a fixed route, returning to wherever
        // the user came from.
        await _jsRuntime.InvokeVoidAsync("history.back");
    }

    /// <summary>
    /// Reverses purchases through the facade after a confirmation; the button that calls it is
    /// shown only for purchased items.
    /// </summary>
    private async Task Unpurchase()
    {
        IsProcessing = true;
        
        try
        {
            var unpurchase = await _alertService.ShowPrompt(
                _l["Are you sure you want to unpurchase this item?"],
                string.Empty,
                _l["Yes"],
                _l["No"],
                AlertType.Info
            );

            // A "No" answer ends quietly without an alert.
            if (unpurchase)
            {
                // Only the purchased flag is changed locally afterwards; the page is not reloaded
                // from the facade.
                await _detailsFacade.UnpurchaseItem(ItemId);

                // Hides the Unpurchase button and removes the extra warnings on save and delete.
                _hasBeenPurchased = false;

                await _alertService.ShowAlert(_l["Unpurchased!"], _l["The item has been successfully unpurchased."], AlertType.Success);
            }
        }
        catch (Exception e)
        {
            await _alertService.ShowAlert(_l["An error occurred while unpurchasing the item. It was not unpurchased."], 
                e.Message ?? "", AlertType.Warning);
        }
        
        IsProcessing = false;
    }

    /// <summary>
    /// Asks for confirmation, with stronger wording when the item has been purchased, then deletes
    /// through the facade and leaves for the item list.
    /// </summary>
    private async Task ConfirmDelete()
    {
        IsProcessing = true;

        // The same "Yes, delete it!" prompt is used in both cases; only the title and text change
        // with the purchase state.
        var title = _hasBeenPurchased ? _l["This item has been purchased!"] : _l["Are you sure?"];

        var text = _hasBeenPurchased
            ? _l["Someone has indicated that they have purchased this item. Are you sure you want to delete it?"]
            : _l["You will not be able to recover the data once it has been deleted!"];
        
        var delete = await _alertService.ShowPrompt(title, text, _l["Yes, delete it!"], _l["No"], AlertType.Error);

        // Cancelling shows an alert and resets the processing flag before returning.
        if (!delete)
        {
            await _alertService.ShowAlert(_l["Cancelled"], _l["Your item is safe."], AlertType.Error);
            IsProcessing = false;
            return;
        }

        try
        {
            await _detailsFacade.DeleteItem(ItemId);
            
            await _alertService.ShowAlert(_l["Item deleted"], _l["The item was successfully deleted."], AlertType.Success);
            
            // Navigates within the app without a full page reload. The processing flag stays set
            // on success because the page is being left.
            _navigationManager.NavigateTo("/Items", false);
        }
        catch (Exception e)
        {
            await _alertService.ShowAlert(_l["An error occurred while deleting the item. It was not deleted."], 
                e.Message ?? "", AlertType.Warning);
            // The flag is reset only on failure, so the user can try again.
            IsProcessing = false;
        }
    }

    /// <summary>
    /// Runs once during loading and again whenever the question and answer component reports an
    /// update.
    /// </summary>
    private async Task RefreshItem()
    {
        _detailsPageResponse = await _detailsFacade.GetPage(ItemId);
        
        // A null response returns early and leaves the form, tags and contexts as they were.
        if (_detailsPageResponse is null)
            
        {
            return;
        }

        var item = _detailsPageResponse.Item;
        // Overwrites the form fields with the stored values; links and images are rebuilt as new
        // LinkDto lists.
        _itemDetailsFormModel.Name = item.Name;
        _itemDetailsFormModel.Details = item.Details;
        _itemDetailsFormModel.Images = item.Images
            .Select(image => new ItemDetailsFormModel.LinkDto { Link = image })
            .ToList();
        _itemDetailsFormModel.Links = item.Links
            .Select(link => new ItemDetailsFormModel.LinkDto { Link = link })
            .ToList();
        _itemDetailsFormModel.Tags = item.Tags;
        _itemDetailsFormModel.IsPrivate = item.IsPrivate;
        _itemDetailsFormModel.AllowMultiplePurchases = item.AllowMultiplePurchases;
        // New contexts discard earlier validation messages and field state. The Bootstrap class
        // provider makes inputs use Bootstrap's valid and invalid classes.
        _itemDetailsFormEditContext = new EditContext(_itemDetailsFormModel);
        _itemDetailsFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());
        _imageLinksFormEditContext = new EditContext(_imageLinksFormModel);
        _imageLinksFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());
        
        _hideItemUpdates = item.User.HideItemUpdates;
        // Any listed purchaser counts as purchased, whatever AllowMultiplePurchases is set to.
        _hasBeenPurchased = item.PurchasedByUserIds.Any();

        // Cleared and refilled so a refresh does not duplicate entries.
        _tagsFormModel.Items.Clear();

        // One entry is made for each tag in the response, checked when the item has that id. For
        // example, tags {A, B, C} with item tags {B} give only B checked.
        foreach (var tag in _detailsPageResponse.Tags)
        {
            _tagsFormModel.Items.Add(new TagItem
            {
                Id = tag.Id,
                Name = tag.Name,
                IsSelected = item.Tags.Contains(tag.Id)
            });
        }
        
        _tagsFormEditContext = new EditContext(_tagsFormModel);
        _tagsFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

        // Holds only the owner's id and names, as needed by the question and answer component.
        _itemUser = new ItemUserDto
        {
            Id = item.User.Id,
            FirstName = item.User.FirstName,
            LastName = item.User.LastName
        };

        // Copies each question with its answer; a question whose Answer is null keeps a null
        // answer, and an item without questions gets an empty list.
        _itemDto = new ItemDto
        {
            Name = item.Name,
            Details = item.Details,
            HasBeenPurchased = item.PurchasedByUserIds.Any(),
            Images = item.Images,
            Links = item.Links,
            Questions = item.Questions.Any()
                ? item.Questions.Select(q => new ItemDto.QuestionDto
                    {
                        Id = q.Id,
                        Created = q.Created,
                        Text = q.Text,
                        UserProfilePictureUrl = q.UserProfilePictureUrl,
                        Answer = q.Answer is null
                            ? null
                            : new ItemDto.QuestionDto.AnswerDto
                            {
                                Created = q.Answer.Created,
                                Text = q.Answer.Text,
                                UserProfilePictureUrl = q.Answer.UserProfilePictureUrl
                            }
                    })
                    .ToList()
                : new List<ItemDto.QuestionDto>()
        };
    }

    /// <summary>
    /// Reads the locally stored user for the question and answer component; each failed step simply
    /// leaves _appUserModel null.
    /// </summary>
    private async Task LoadUserFromLocalAsync()
    {
        var userId = await _keyValueStorageService.GetItem<string>("UserIdentifier");
        
        // TryParse fails on a null or non-Guid value, which covers a missing storage entry.
        if(!Guid.TryParse(userId, out var id))
        {
            return;
        }

        // The context is disposed when the method returns.
        await using var db = await _dbContextFactory.CreateDbContextAsync();

        // Rows marked Deleted by sync are treated as absent.
        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == id && u.SyncStatus != SyncStatus.Deleted);

        if (user is not null)
        {
            _appUserModel = new AppUserModel
            {
                Id = user.Id,
                UserName = user.UserName,
                FirstName = user.FirstName,
                LastName = user.LastName,
                ProfilePictureUrl = user.ProfilePictureUrl,
            };
        }
    }

    #endregion Methods

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match frames between renders;
    /// each nested fragment starts again at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page title is set before the loading check, so it also appears while loading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, _l["Item Details"].Value)));
        builder.CloseComponent();

        // Until the first load finishes, only the loading indicator is shown and the form, which
        // needs the edit contexts, is not built.
        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(2);
            builder.AddComponentParameter(3, "Parent", this);
            builder.CloseComponent();
            return;
        }

        // Only users in the "Standard" role see the editing form; everyone else gets the
        // not-authorized component.
        builder.OpenComponent<AuthorizeView>(4);
        builder.AddComponentParameter(5, "Roles", "Standard");
        // The authentication state passed in is ignored; the fragment just returns the authorized
        // content.
        builder.AddComponentParameter(6, "Authorized", (RenderFragment<AuthenticationState>)(_ => RenderAuthorized));
        builder.AddComponentParameter(7, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<BuiNotAuthorized>(0);
            notAuthorized.AddComponentParameter(1, "Parent", this);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps the main EditForm in the page's header, content and full-width container components.
    /// </summary>
    private void RenderAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContentHeader>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderContentHeader);
        builder.CloseComponent();

        builder.OpenComponent<BuiContent>(3);
        builder.AddComponentParameter(4, "Parent", this);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BuiContainer>(0);
            content.AddComponentParameter(1, "IsFullWidth", true);
            content.AddComponentParameter(2, "Parent", this);
            content.AddComponentParameter(3, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<EditForm>(0);
                container.AddComponentParameter(1, "EditContext", _itemDetailsFormEditContext);
                // The Save button submits this form, so UpdateItem runs only after the main model
                // passes validation.
                container.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, UpdateItem));
                // The form's edit context argument is ignored because the body reads the page's
                // fields directly.
                container.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(_ => RenderItemDetailsForm));
                container.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the heading in one column and the breadcrumb trail in the other.
    /// </summary>
    private void RenderContentHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiRow>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<BuiColumn>(0);
            row.AddComponentParameter(1, "Parent", this);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(headingColumn =>
            {
                headingColumn.OpenComponent<MgLevel1Heading>(0);
                headingColumn.AddComponentParameter(1, "Text", _l["Item Details"].Value);
                headingColumn.AddComponentParameter(2, "TestId", "PageHeading");
                headingColumn.AddComponentParameter(3, "Parent", this);
                headingColumn.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<BuiColumn>(3);
            row.AddComponentParameter(4, "Parent", this);
            row.AddComponentParameter(5, "ChildContent", (RenderFragment)(breadcrumbColumn =>
            {
                // The keys are the localized page names and the values are their routes, e.g.
                // "Items" → "/Items".
                var parentPages = new Dictionary<string, string>
                {
                    [_l["Home"]] = "/",
                    [_l["Items"]] = "/Items"
                };

                breadcrumbColumn.OpenComponent<BuiBreadcrumb>(0);
                breadcrumbColumn.AddComponentParameter(1, "ParentPages", parentPages);
                breadcrumbColumn.AddComponentParameter(2, "CurrentPageName", _l["Item Details"].Value);
                breadcrumbColumn.AddComponentParameter(3, "Parent", this);
                breadcrumbColumn.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts the validator and the item card into one column of the main form.
    /// </summary>
    private void RenderItemDetailsForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiColumn>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(column =>
        {
            // Validates _itemDetailsFormModel through the EditContext that the surrounding
            // EditForm cascades.
            column.OpenComponent<DataAnnotationsValidator>(0);
            column.CloseComponent();

            column.OpenComponent<BuiCard>(1);
            column.AddComponentParameter(2, "TestId", "ItemDetails_Card");
            // The title reads "Purchased" only when the item is purchased and the owner has not
            // chosen to hide item updates.
            column.AddComponentParameter(3, "Title", _hasBeenPurchased && !_hideItemUpdates ? _l["Purchased"].Value : _l["Not Purchased"].Value);
            column.AddComponentParameter(4, "Parent", this);
            column.AddComponentParameter(5, "BodyContent", (RenderFragment)RenderItemDetailsCardBody);
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses three consecutive sequence numbers (sequence, +1, +2), so sibling calls step by 3, e.g.
    /// 3, 4, 5 and then 6 for the next group.
    /// </summary>
    private void RenderFormGroup(RenderTreeBuilder builder, int sequence, RenderFragment childContent)
    {
        builder.OpenComponent<BuiFormGroup>(sequence);
        builder.AddComponentParameter(sequence + 1, "Parent", this);
        builder.AddComponentParameter(sequence + 2, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Form groups use sequences 0, 3, … 21 in steps of three, and the manually built button group
    /// continues at 24 to 27.
    /// </summary>
    private void RenderItemDetailsCardBody(RenderTreeBuilder builder)
    {
        RenderFormGroup(builder, 0, nameGroup =>
        {
            nameGroup.OpenComponent<BuiInputText>(0);
            nameGroup.AddComponentParameter(1, "Id", "Name");
            nameGroup.AddComponentParameter(2, "TestId", "NameInput");
            nameGroup.AddComponentParameter(3, "Label", _l["Name"].Value);
            nameGroup.AddComponentParameter(4, "Parent", this);
            nameGroup.AddComponentParameter(5, "Value", _itemDetailsFormModel.Name);
            // The ValueExpression tells validation which model field this input stands for.
            nameGroup.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _itemDetailsFormModel.Name = value));
            nameGroup.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => _itemDetailsFormModel.Name));
            nameGroup.CloseComponent();
        });

        // The label's "for" matches the editor's Id "Details"; the rich-text editor gets no
        // ValueExpression, so validation does not track it as a field.
        RenderFormGroup(builder, 3, detailsGroup =>
        {
            detailsGroup.OpenElement(0, "label");
            detailsGroup.AddAttribute(1, "for", "Details");
            detailsGroup.AddContent(2, _l["Details"].Value);
            detailsGroup.CloseElement();

            detailsGroup.OpenComponent<MgSummernote>(3);
            detailsGroup.AddComponentParameter(4, "Id", "Details");
            detailsGroup.AddComponentParameter(5, "TestId", "DetailsInput");
            detailsGroup.AddComponentParameter(6, "Parent", this);
            detailsGroup.AddComponentParameter(7, "Value", _itemDetailsFormModel.Details);
            detailsGroup.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _itemDetailsFormModel.Details = value));
            detailsGroup.CloseComponent();
        });

        // Images, links and tags each get their own group, built by the methods below.
        RenderFormGroup(builder, 6, RenderImages);

        RenderFormGroup(builder, 9, RenderLinks);

        RenderFormGroup(builder, 12, RenderTags);

        // IsPrivate and AllowMultiplePurchases are nullable, and RenderYesNoOption shows a sync
        // hint instead of a checkbox while they are null.
        RenderFormGroup(builder, 15, isPrivateGroup => RenderYesNoOption(
            isPrivateGroup,
            _l["Is Private?"],
            "IsPrivate",
            _itemDetailsFormModel.IsPrivate,
            value => _itemDetailsFormModel.IsPrivate = value,
            () => _itemDetailsFormModel.IsPrivate));

        RenderFormGroup(builder, 18, multiplePurchasesGroup => RenderYesNoOption(
            multiplePurchasesGroup,
            _l["Allow Multiple Purchases?"],
            "AllowMultiplePurchases",
            _itemDetailsFormModel.AllowMultiplePurchases,
            value => _itemDetailsFormModel.AllowMultiplePurchases = value,
            () => _itemDetailsFormModel.AllowMultiplePurchases));

        RenderFormGroup(builder, 21, questionsGroup =>
        {
            questionsGroup.OpenElement(0, "label");
            questionsGroup.AddContent(1, _l["Questions"].Value);
            questionsGroup.CloseElement();

            // IsSignedIn is always passed as true here. The component's QuestionAnswersUpdated
            // callback triggers RefreshItem, which rebuilds the form from the facade.
            questionsGroup.OpenComponent<NbsQuestionAnswers>(2);
            questionsGroup.AddComponentParameter(3, "TestId", "QuestionAnswers");
            questionsGroup.AddComponentParameter(4, "IsSignedIn", true);
            questionsGroup.AddComponentParameter(5, "ItemUser", _itemUser);
            questionsGroup.AddComponentParameter(6, "Item", _itemDto);
            questionsGroup.AddComponentParameter(7, "AppUserModel", _appUserModel);
            questionsGroup.AddComponentParameter(8, "ItemId", ItemId);
            questionsGroup.AddComponentParameter(9, "UserName", _appUserModel?.UserName);
            questionsGroup.AddComponentParameter(10, "QuestionAnswersUpdated", EventCallback.Factory.Create(this, RefreshItem));
            questionsGroup.AddComponentParameter(11, "Parent", this);
            questionsGroup.CloseComponent();
        });

        // Built without RenderFormGroup because this group also needs the "text-center" class.
        builder.OpenComponent<BuiFormGroup>(24);
        builder.AddComponentParameter(25, "AdditionalClasses", new[] { "text-center" });
        builder.AddComponentParameter(26, "Parent", this);
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)RenderFormButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the Add Image modal trigger, then either the gallery row or a message that no images
    /// have been added.
    /// </summary>
    private void RenderImages(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, _l["Images"].Value);
        builder.CloseElement();

        RenderFormGroup(builder, 2, RenderAddImageModal);

        // The gallery branch uses sequences 5 to 7 and the empty-list message uses 8 to 14, so the
        // two branches never share frame numbers.
        if (_itemDetailsFormModel.Images.Any())
        {
            builder.OpenComponent<BuiRow>(5);
            builder.AddComponentParameter(6, "Parent", this);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderImageGallery);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "data-testid", "NoImagesMessage");
        builder.AddContent(10, _l["No images have been added."].Value);
        builder.AddContent(11, " ");
        builder.AddContent(12, _l["Click the "].Value);
        builder.AddMarkupContent(13, "<i class=\"fas fa-plus\"></i> ");
        builder.AddContent(14, _l["button to add an image."].Value);
        builder.CloseElement();
    }

    /// <summary>
    /// The modal renders its own button with a plus icon that opens it; the body comes from
    /// RenderAddImageModalBody.
    /// </summary>
    private void RenderAddImageModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(0);
        builder.AddComponentParameter(1, "Id", "AddImagesModal");
        builder.AddComponentParameter(2, "TestId", "AddImagesModal");
        builder.AddComponentParameter(3, "Title", _l["Add Image"].Value);
        builder.AddComponentParameter(4, "ModalButtonText", _l["Add Image"].Value);
        builder.AddComponentParameter(5, "ModalButtonIcon", new FontAwesomeIcon(Icon.Plus));
        builder.AddComponentParameter(6, "Parent", this);
        builder.AddComponentParameter(7, "BodyContent", (RenderFragment)RenderAddImageModalBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// Offers two ways to add an image: choosing files, handled by HandleItemImageSelected, or
    /// pasting a link, handled by AddImageLink.
    /// </summary>
    private void RenderAddImageModalBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddContent(1, _l["Upload an image or paste a link to an existing image."].Value);
        builder.CloseElement();

        RenderFormGroup(builder, 2, uploadGroup =>
        {
            uploadGroup.OpenComponent<BuiInputFile>(0);
            uploadGroup.AddComponentParameter(1, "Label", _l["Upload Image"].Value);
            uploadGroup.AddComponentParameter(2, "Id", "UploadImageFiles");
            uploadGroup.AddComponentParameter(3, "TestId", "UploadImageFiles");
            uploadGroup.AddComponentParameter(4, "AllowMultiple", true);
            // The file input calls this delegate once with the temp paths of all chosen files and
            // shows the returned feedback.
            uploadGroup.AddComponentParameter(5, "MultipleFilesProcessedCallback", new BuiInputFile.MultipleFilesProcessed(HandleItemImageSelected));
            // Selected files may be up to 25 × 1024 × 1024 = 26,214,400 bytes, while pasted links
            // are limited to 5 MB in AddImageLink.
            uploadGroup.AddComponentParameter(6, "MaximumAllowedFileSize", 25L * 1024 * 1024);
            // Computed when rendering, so the input's state follows connectivity only as of the
            // last render.
            uploadGroup.AddComponentParameter(7, "Disabled", !_connectivityService.IsOnline);
            uploadGroup.AddComponentParameter(8, "Parent", this);
            uploadGroup.CloseComponent();
        });

        // A separate EditForm with its own context, so submitting a link validates only
        // _imageLinksFormModel and never triggers a save of the item.
        builder.OpenComponent<EditForm>(5);
        builder.AddComponentParameter(6, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddImageLink));
        builder.AddComponentParameter(7, "EditContext", _imageLinksFormEditContext);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment<EditContext>)(_ => imageLinkForm =>
        {
            imageLinkForm.OpenComponent<DataAnnotationsValidator>(0);
            imageLinkForm.CloseComponent();

            RenderFormGroup(imageLinkForm, 1, imageLinkGroup =>
            {
                imageLinkGroup.OpenComponent<BuiInputText>(0);
                imageLinkGroup.AddComponentParameter(1, "Id", "ImageLink");
                imageLinkGroup.AddComponentParameter(2, "PlaceHolder", _l["Paste an image link here."].Value);
                imageLinkGroup.AddComponentParameter(3, "Parent", this);
                imageLinkGroup.AddComponentParameter(4, "Value", _imageLinksFormModel.Link);
                imageLinkGroup.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _imageLinksFormModel.Link = value));
                imageLinkGroup.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => _imageLinksFormModel.Link));
                imageLinkGroup.CloseComponent();
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one column per image, with a lightbox link and a remove control.
    /// </summary>
    private void RenderImageGallery(RenderTreeBuilder builder)
    {
        for (var i = 0; i < _itemDetailsFormModel.Images.Count; i++)
        {
            // Copied into a local so each closure captures its own index; the shared loop variable
            // would give every closure the final count.
            var index = i;
            var imageCount = _itemDetailsFormModel.Images.Count;

            // Every iteration reuses the same sequence numbers without keys, so the renderer
            // matches images by position.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "position: relative");

            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "href", _itemDetailsFormModel.Images[index].Link);
            // The data attributes group all images into one gallery for a lightbox script on the
            // page.
            builder.AddAttribute(6, "data-toggle", "lightbox");
            builder.AddAttribute(7, "data-gallery", "gallery");
            // Positions are shown 1-based, e.g. the second of five images is titled "Image 2 of
            // 5".
            builder.AddAttribute(8, "data-title", $"Image {index + 1} of {imageCount}");
            builder.OpenElement(9, "img");
            builder.AddAttribute(10, "src", _itemDetailsFormModel.Images[index].Link);
            builder.AddAttribute(11, "alt", $"{_l["Image"]} {index + 1} {_l["of"]} {imageCount}");
            builder.AddAttribute(12, "class", "img-fluid mb-2");
            builder.AddAttribute(13, "data-testid", $"Image_{index}");
            builder.CloseElement();
            builder.CloseElement();

            // The remove control is left out while an action is running, so images cannot be
            // removed in the middle of an upload.
            if (!IsProcessing)
            {
                builder.OpenElement(14, "a");
                builder.AddAttribute(15, "href", "javascript:void(0)");
                // The closure passes the captured index to RemoveImage.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveImage(index)));
                builder.AddAttribute(17, "data-testid", $"RemoveImageLink_{index}");
                builder.AddMarkupContent(18, "<span style=\"position: absolute; right: 5px; background-color: rgba(255, 255, 255, 0.6);\"><i class=\"fas fa-times\"></i></span>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Shows the Add Link button above a row that holds either the links table or an empty-list
    /// message.
    /// </summary>
    private void RenderLinks(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, _l["Links"].Value);
        builder.CloseElement();

        RenderFormGroup(builder, 2, addLinkGroup =>
        {
            addLinkGroup.OpenComponent<BuiButton>(0);
            addLinkGroup.AddComponentParameter(1, "Id", "AddLinksButton");
            addLinkGroup.AddComponentParameter(2, "TestId", "AddLinksButton");
            // The button callback carries a string argument that AddLink ignores.
            addLinkGroup.AddComponentParameter(3, "OnClickCallback", EventCallback.Factory.Create<string>(this, AddLink));
            addLinkGroup.AddComponentParameter(4, "Style", Style.Primary);
            addLinkGroup.AddComponentParameter(5, "Icon", new FontAwesomeIcon(Icon.Plus));
            addLinkGroup.AddComponentParameter(6, "Text", _l["Add Link"].Value);
            addLinkGroup.AddComponentParameter(7, "Parent", this);
            addLinkGroup.CloseComponent();
        });

        builder.OpenComponent<BuiRow>(5);
        builder.AddComponentParameter(6, "Parent", this);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderLinkRows);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a message when there are no links; otherwise renders a table with one row per link,
    /// holding open and remove buttons and an editable input.
    /// </summary>
    private void RenderLinkRows(RenderTreeBuilder builder)
    {
        if (!_itemDetailsFormModel.Links.Any())
        {
            builder.OpenComponent<BuiColumn>(0);
            builder.AddComponentParameter(1, "Parent", this);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenElement(0, "p");
                column.AddAttribute(1, "data-testid", "NoLinksMessage");
                column.AddContent(2, _l["No links have been added."].Value);
                column.AddContent(3, " ");
                column.AddContent(4, _l["Click the "].Value);
                column.AddMarkupContent(5, "<i class=\"fas fa-plus\"></i> ");
                column.AddContent(6, _l["button to add a link."].Value);
                column.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // The table sequences start at 3, after the ones used by the empty-list branch.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "table-responsive");
        builder.OpenElement(5, "table");
        builder.AddAttribute(6, "class", "table table-bordered");
        builder.OpenElement(7, "tbody");

        // Each iteration reuses sequences 8 to 23, so rows are matched by position when links are
        // removed.
        for (var i = 0; i < _itemDetailsFormModel.Links.Count; i++)
        {
            // A per-iteration copy so each row's buttons and input act on their own entry.
            var index = i;

            builder.OpenElement(8, "tr");

            builder.OpenElement(9, "td");
            builder.AddAttribute(10, "class", "text-center align-middle");
            // A width of 1% with no wrapping shrinks the button column to fit its content and
            // leaves the rest to the input.
            builder.AddAttribute(11, "style", "width: 1%; white-space: nowrap;");
            builder.OpenComponent<BuiButtonGroup>(12);
            builder.AddComponentParameter(13, "Parent", this);
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<BuiButton>(0);
                buttons.AddComponentParameter(1, "Id", $"OpenLink_{index}");
                // Opens the row's current link text, so edits made to the input count before
                // saving.
                buttons.AddComponentParameter(2, "OnClickCallback", EventCallback.Factory.Create<string>(this, () => OpenLink(index)));
                buttons.AddComponentParameter(3, "Text", string.Empty);
                buttons.AddComponentParameter(4, "Style", Style.Primary);
                buttons.AddComponentParameter(5, "IsOutlined", true);
                buttons.AddComponentParameter(6, "Icon", new FontAwesomeIcon(Icon.ExternalLinkAlternative));
                buttons.AddComponentParameter(7, "Parent", this);
                buttons.CloseComponent();

                buttons.OpenComponent<BuiButton>(8);
                buttons.AddComponentParameter(9, "Id", $"RemoveLink_{index}");
                buttons.AddComponentParameter(10, "TestId", $"RemoveLink_{index}");
                // Removes this row from the form; the change reaches the item only on save.
                buttons.AddComponentParameter(11, "OnClickCallback", EventCallback.Factory.Create<string>(this, () => RemoveLink(index)));
                buttons.AddComponentParameter(12, "Text", string.Empty);
                buttons.AddComponentParameter(13, "Style", Style.Primary);
                buttons.AddComponentParameter(14, "IsOutlined", true);
                buttons.AddComponentParameter(15, "Icon", new FontAwesomeIcon(Icon.Trash));
                buttons.AddComponentParameter(16, "Parent", this);
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "td");
            // The input writes straight into the row's LinkDto, and its ValueExpression points at
            // that element so any validation message belongs to that row.
            builder.OpenComponent<BuiInputText>(16);
            builder.AddComponentParameter(17, "Id", $"Link_{index}");
            builder.AddComponentParameter(18, "TestId", $"Link_{index}");
            builder.AddComponentParameter(19, "PlaceHolder", "https://www...");
            builder.AddComponentParameter(20, "Parent", this);
            builder.AddComponentParameter(21, "Value", _itemDetailsFormModel.Links[index].Link);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _itemDetailsFormModel.Links[index].Link = value));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => _itemDetailsFormModel.Links[index].Link));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the tag checkboxes, or a message when there are no tags to choose from.
    /// </summary>
    private void RenderTags(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, _l["Tags"].Value);
        builder.CloseElement();

        builder.OpenComponent<BuiRow>(2);
        builder.AddComponentParameter(3, "Parent", this);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<BuiColumn>(0);
            row.AddComponentParameter(1, "Parent", this);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(column =>
            {
                // With no tags, neither the tags EditForm nor its validator is rendered.
                if (!_tagsFormModel.Items.Any())
                {
                    column.OpenElement(0, "p");
                    column.AddContent(1, _l["You have not created any tags yet."].Value);
                    column.CloseElement();
                    return;
                }

                // A form with no submit handler; checkbox states are read by UpdateItem when the
                // main form is saved.
                column.OpenComponent<EditForm>(2);
                column.AddComponentParameter(3, "EditContext", _tagsFormEditContext);
                column.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(_ => tagsForm =>
                {
                    tagsForm.OpenComponent<DataAnnotationsValidator>(0);
                    tagsForm.CloseComponent();

                    // Each tag group uses sequence 1, the same for every iteration, so tags are
                    // matched by position.
                    for (var i = 0; i < _tagsFormModel.Items.Count; i++)
                    {
                        var index = i;

                        RenderFormGroup(tagsForm, 1, tagGroup =>
                        {
                            var tag = _tagsFormModel.Items[index];

                            tagGroup.OpenComponent<BuiInputCheckbox>(0);
                            tagGroup.AddComponentParameter(1, "Id", $"tag_{tag.Id}");
                            tagGroup.AddComponentParameter(2, "TestId", $"Tag_{tag.Id}");
                            tagGroup.AddComponentParameter(3, "Label", tag.Name);
                            tagGroup.AddComponentParameter(4, "Parent", this);
                            tagGroup.AddComponentParameter(5, "Value", tag.IsSelected);
                            // The new state is written back by index and copied into the main
                            // model only at save time.
                            tagGroup.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _tagsFormModel.Items[index].IsSelected = value));
                            tagGroup.AddComponentParameter(7, "ValueExpression", (Expression<Func<bool>>)(() => _tagsFormModel.Items[index].IsSelected));
                            tagGroup.CloseComponent();
                        });
                    }
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a labelled nullable checkbox. A null value means the local data has not been loaded,
    /// so a sync hint is shown instead.
    /// </summary>
    private void RenderYesNoOption(RenderTreeBuilder builder, string label, string id, bool? value, Action<bool?> valueChanged, Expression<Func<bool?>> valueExpression)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, label);
        builder.CloseElement();

        builder.OpenComponent<BuiRow>(2);
        builder.AddComponentParameter(3, "Parent", this);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<BuiColumn>(0);
            row.AddComponentParameter(1, "Parent", this);
            row.AddComponentParameter(2, "ChildContent", (RenderFragment)(column =>
            {
                if (!value.HasValue)
                {
                    column.OpenElement(0, "p");
                    column.AddContent(1, _l["No local data was found - please sync to get the latest data."].Value);
                    column.CloseElement();
                    return;
                }

                column.OpenComponent<BuiInputCheckboxNullable>(2);
                column.AddComponentParameter(3, "Id", id);
                column.AddComponentParameter(4, "TestId", id);
                column.AddComponentParameter(5, "Label", _l["Yes"].Value);
                column.AddComponentParameter(6, "Parent", this);
                column.AddComponentParameter(7, "Value", value);
                // The caller's setter is wrapped as an EventCallback so the page re-renders after
                // each change.
                column.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<bool?>(this, valueChanged));
                column.AddComponentParameter(9, "ValueExpression", valueExpression);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the validation summary and the action buttons. Back and Delete always appear;
    /// Unpurchase appears only for purchased items.
    /// </summary>
    private void RenderFormButtons(RenderTreeBuilder builder)
    {
        // Lists the main form's validation messages, taken from the EditContext cascaded by the
        // surrounding EditForm.
        builder.OpenComponent<ValidationSummary>(0);
        builder.CloseComponent();

        builder.OpenComponent<BuiButtonGroup>(1);
        builder.AddComponentParameter(2, "Parent", this);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<BuiButton>(0);
            buttons.AddComponentParameter(1, "Id", "SaveButton");
            buttons.AddComponentParameter(2, "TestId", "SaveButton");
            // A submit button, so saving goes through the EditForm's validation and then
            // UpdateItem.
            buttons.AddComponentParameter(3, "ElementType", ElementType.Submit);
            buttons.AddComponentParameter(4, "IsApp", true);
            buttons.AddComponentParameter(5, "Icon", new FontAwesomeIcon(Icon.Save));
            buttons.AddComponentParameter(6, "Text", _l["Save"].Value);
            buttons.AddComponentParameter(7, "Parent", this);
            buttons.CloseComponent();

            buttons.OpenComponent<BuiButton>(8);
            buttons.AddComponentParameter(9, "Id", "BackButton");
            buttons.AddComponentParameter(10, "TestId", "BackButton");
            buttons.AddComponentParameter(11, "IsApp", true);
            buttons.AddComponentParameter(12, "Icon", new FontAwesomeIcon(Icon.ArrowLeft));
            buttons.AddComponentParameter(13, "Text", _l["Back"].Value);
            buttons.AddComponentParameter(14, "OnClickCallback", EventCallback.Factory.Create<string>(this, GoBack));
            buttons.AddComponentParameter(15, "Parent", this);
            buttons.CloseComponent();

            // Disabled while offline, checked at render time.
            if (_hasBeenPurchased)
            {
                buttons.OpenComponent<BuiButton>(16);
                buttons.AddComponentParameter(17, "Id", "Unpurchase_Button");
                buttons.AddComponentParameter(18, "TestId", "Unpurchase_Button");
                buttons.AddComponentParameter(19, "IsApp", true);
                buttons.AddComponentParameter(20, "Icon", new FontAwesomeIcon(Icon.Undo));
                buttons.AddComponentParameter(21, "Text", _l["Unpurchase"].Value);
                buttons.AddComponentParameter(22, "OnClickCallback", EventCallback.Factory.Create<string>(this, Unpurchase));
                buttons.AddComponentParameter(23, "IsDisabled", !_connectivityService.IsOnline);
                buttons.AddComponentParameter(24, "Parent", this);
                buttons.CloseComponent();
            }

            // Delete is always offered; ConfirmDelete adjusts its warning when the item has been
            // purchased.
            buttons.OpenComponent<BuiButton>(25);
            buttons.AddComponentParameter(26, "Id", "DeleteButton");
            buttons.AddComponentParameter(27, "TestId", "DeleteButton");
            buttons.AddComponentParameter(28, "IsApp", true);
            buttons.AddComponentParameter(29, "Icon", new FontAwesomeIcon(Icon.Trash));
            buttons.AddComponentParameter(30, "Text", _l["Delete"].Value);
            buttons.AddComponentParameter(31, "OnClickCallback", EventCallback.Factory.Create<string>(this, ConfirmDelete));
            buttons.AddComponentParameter(32, "Parent", this);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion Rendering
}
