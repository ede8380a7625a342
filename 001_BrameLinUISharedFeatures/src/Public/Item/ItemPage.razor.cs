/*
 * Shows a public item page, addressed by the owner's user name and an item id, and lets a visitor
 * mark the item as purchased or unpurchased. On the first parameter set it works out who is signed
 * in from a locally stored identifier and the local database. It then fetches the item page from
 * the item facade and flattens it into a user DTO and an item DTO. Both purchase handlers follow
 * one sequence: require connectivity, set IsProcessing, ask for confirmation, send visitors who
 * are not signed in to sign-in, then call the facade and go back to the owner's public list.
 */
using Base.Shared.Services;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.ConnectivityIndicator;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Services.AlertService;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Public.Item.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using static BrameLin.UI.Shared.Features._Shared.QuestionAnswers.NbsQuestionAnswers;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Public.Item;

[Layout(typeof(PublicLayout))]
[Route("/Public/{UserName}/{ItemId:guid}")]
public partial class ItemPage : MgBasePageComponent
{
    [Inject] IAlertService _alertService { get; set; }
    [Inject] ItemFacade _itemFacade { get; set; }
    [Inject] NavigationManager _navigationManager { get; set; }
    [Inject] IJSRuntime _jsRuntime { get; set; }
    [Inject] IStringLocalizer<SharedResource> _l { get; set; }
    [Inject] IKeyValueStorageService _keyValueStorageService { get; set; }
    /// <summary>
    /// A fresh context is created for each lookup and disposed right after it, so no context
    /// outlives a call.
    /// </summary>
    [Inject] IDbContextFactory<AppDbContext> _dbContextFactory { get; set; }
    [Inject] IConnectivityService _connectivityService { get; set; }
    
    /// <summary>
    /// Route value used only to build the redirect URLs back to this page and to the owner's list.
    /// </summary>
    [Parameter] public string UserName { get; set; }
    [Parameter] public Guid? ItemId { get; set; }

    private ItemPageResponse _itemPageResponse;
    /// <summary>
    /// Stays false unless the local lookup finds a matching user that is not deleted. It is checked
    /// only after the visitor confirms a purchase or unpurchase.
    /// </summary>
    private bool _isSignedIn = false;
    private AppUserModel _appUserModel;
    private ItemUserDto _itemUser;
    private ItemDto _itemDto;

    /// <summary>
    /// Both route values must be present, or an ArgumentNullException is thrown before any loading.
    /// Loading runs only while IsLoading is set, and this method clears it afterwards, so later
    /// parameter sets skip the fetch unless IsLoading is set again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        ArgumentNullException.ThrowIfNull(UserName);
        ArgumentNullException.ThrowIfNull(ItemId);

        if (IsLoading)
        {
            // The user lookup and the item fetch are both awaited before IsLoading is cleared, so
            // the page never leaves the loading state with half its data.
            await LoadCurrentUserFromLocalAsync();
            await RefreshItem();
            IsLoading = false;
        }
    }

    private async Task LoadCurrentUserFromLocalAsync()
    {
        // A missing or non-Guid stored value counts as signed out, and the database is not
        // touched.
        var storedUserId = await _keyValueStorageService.GetItem<string>("UserIdentifier");
        if (!Guid.TryParse(storedUserId, out Guid currentUserId))
        {
            _isSignedIn = false;
            return;
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync();

        // Users whose sync status is Deleted count as absent, so a soft-deleted local account
        // signs the visitor out.
        var user = await db.Users.FirstOrDefaultAsync(u =>
            u.Id == currentUserId &&
            u.SyncStatus != SyncStatus.Deleted);

        if (user is null)
        {
            _isSignedIn = false;
            return;
        }

        _appUserModel = new AppUserModel
        {
            Id = user.Id,
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            ProfilePictureUrl = user.ProfilePictureUrl
        };

        _isSignedIn = true;
    }

    private async Task RefreshItem()
    {
        ArgumentNullException.ThrowIfNull(ItemId);
        // The response may be null; the null-conditional chains below turn that into empty names,
        // Guid.Empty and empty collections.
        _itemPageResponse = await _itemFacade.GetPage(ItemId.Value);

        _itemUser = new ItemUserDto
        {
            Id = _itemPageResponse?.User.Id ?? Guid.Empty,
            FirstName = _itemPageResponse?.User.FirstName ?? string.Empty,
            LastName = _itemPageResponse?.User.LastName ?? string.Empty,
        };

        // HasBeenPurchased is true as soon as one purchaser id exists: one id gives true, an empty
        // list gives false.
        _itemDto = new ItemDto
        {
            Name = _itemPageResponse?.Item.Name ?? string.Empty,
            Details = _itemPageResponse?.Item.Details,
            HasBeenPurchased = _itemPageResponse?.Item.PurchasedByUserIds.Any() ?? false,
            Images = _itemPageResponse?.Item.Images ?? new(),
            Links = _itemPageResponse?.Item.Links ?? new(),
            Questions = _itemPageResponse?.Item.Questions.Any() == true
                ? _itemPageResponse.Item.Questions.Select(q => new ItemDto.QuestionDto
                    {
                        Id = q.Id,
                        Created = q.Created,
                        Text = q.Text,
                        UserProfilePictureUrl = q.UserProfilePictureUrl,
                        Answer = q.Answer is null ? null : new ItemDto.QuestionDto.AnswerDto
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

    private async Task PurchaseItem()
    {
        ArgumentNullException.ThrowIfNull(ItemId);

        // This check sits before the try block, so an offline visitor leaves IsProcessing
        // untouched.
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"], _l["You need an internet connection to purchase."],
                AlertType.Warning);
            return;
        }

        try
        {
            IsProcessing = true;

            bool userConfirmed = await _alertService.ShowPrompt(
                _l["Did/Will you definitely purchase this item?"],
                $"{_l["Please do not purchase this item if you are not definitely purchasing it, or have purchased it. Other people and"]} {_itemPageResponse?.User.FirstName} {_l["will see this item marked as 'purchased' if you choose 'Yes'."]}",
                _l["Yes"],
                _l["No"],
                AlertType.Error
            );

            if (!userConfirmed)
                return;

            // The sign-in check comes after confirmation. ReturnUrl points back to this item: for
            // user name "ann" the visitor goes to /SignIn?ReturnUrl=Public/ann/ followed by the
            // item id.
            if (!_isSignedIn)
            {
                await _alertService.ShowAlert(_l["Not signed in!"],
                    _l["You are not signed in. You will be redirected to the sign in page. After signing in you will be able to purchase this item."],
                    AlertType.Info);
                _navigationManager.NavigateTo($"/SignIn?ReturnUrl=Public/{UserName}/{ItemId}", false, false);
                return;
            }
            
            // Exceptions from Purchase are not caught here; they propagate once the finally block
            // has reset IsProcessing.
            await _itemFacade.Purchase(ItemId.Value);
            await _alertService.ShowAlert(_l["Purchased!"],
                $"{_l["We've notified"]} {_itemPageResponse?.User.FirstName} {_itemPageResponse?.User.LastName} {_l["that someone has purchased this item."]}",
                AlertType.Success);
            // On success the visitor goes to the owner's public list, and this page is not
            // reloaded.
            _navigationManager.NavigateTo($"/Public/{UserName}", false, false);
        }
        finally
        {
            IsProcessing = false;
        }
    }

    private async Task UnpurchaseItem()
    {
        ArgumentNullException.ThrowIfNull(ItemId);

        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"], _l["You need an internet connection to unpurchase."],
                AlertType.Warning);
            return;
        }

        try
        {
            IsProcessing = true;

            bool userConfirmed = await _alertService.ShowPrompt(
                _l["Did you purchase this item?"],
                _l["Please do not unpurchase this item if you were not the person who first purchased it."],
                _l["Yes"],
                _l["No"],
                AlertType.Error
            );

            if (!userConfirmed)
                return;

            if (!_isSignedIn)
            {
                await _alertService.ShowAlert("Not signed in!",
                    "You are not signed in. You will be redirected to the sign in page. After signing in you will be able to unpurchase this item.",
                    AlertType.Info);
                _navigationManager.NavigateTo($"/SignIn?ReturnUrl=Public/{UserName}/{ItemId}", false, false);
                return;
            }

            // Unlike purchasing, failures from the facade call, the success alert or navigation
            // are caught here and shown as alerts. The outer finally still resets IsProcessing.
            try
            {
                await _itemFacade.Unpurchase(ItemId.Value);
                await _alertService.ShowAlert("Unpurchased!",
                    $"We've notified {_itemPageResponse?.User.FirstName} {_itemPageResponse?.User.LastName} that someone has unpurchased this item.",
                    AlertType.Success);
                _navigationManager.NavigateTo($"/Public/{UserName}", false, false);
            }
            catch (Exception e)
            {
                // A forbidden response is told apart only by the exception message containing
                // "Forbidden", a case-sensitive substring match.
                if (e.Message.Contains("Forbidden"))
                {
                    await _alertService.ShowAlert("You may not unpurchase this!",
                        "You may only unpurchase items that you purchased, or items that are on your own list.",
                        AlertType.Warning);
                }
                else
                {
                    // Any other failure shows the exception message as the alert body.
                    await _alertService.ShowAlert(_l["An error occurred while unpurchasing the item. It was not unpurchased."],
                        e.Message ?? "", AlertType.Warning);
                }
            }
        }
        finally
        {
            IsProcessing = false;
        }
    }
}
