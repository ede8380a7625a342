/*
 * Shows the signed-in user's items page: it loads the items and tags once, then lets the user
 * filter by selected tags and by a name search, flip the sort order, and create a new item from a
 * modal. OnInitializedAsync syncs pending local changes, fetches the page data, builds the tag
 * list and the two edit contexts, and then clears IsLoading. The render tree is built by hand, and
 * Items is recomputed from the loaded response and the current tag, search and sort state on every
 * render. Button and input callbacks change that state, and the callbacks created with this as
 * receiver re-render the page.
 */
using System.Linq.Expressions;
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.ListGroup;
using Base.UI.Components.Bootstrap.Components.Modal;
using Base.UI.Components.Bootstrap.Components.Forms;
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
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BrameLin.Shared.Features.Item.Mine.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Mine;

[Layout(typeof(MainLayout))]
[Route("/Items")]
[Route("/Items/Mine")]
public class MinePage : MgBasePageComponent
{

    #region Private Fields

    /// <summary>
    /// Starts at ZToA because OnInitializedAsync calls SortItems once, which flips it, so the page
    /// first shows items A to Z.
    /// </summary>
    private SortDirection _sortDirection = SortDirection.ZToA;

    /// <summary>
    /// Stays null until OnInitializedAsync fetches it. Items and LoadTags treat null as an empty
    /// list of items and tags.
    /// </summary>
    private MinePageResponse? _minePageResponse;

    /// <summary>
    /// Built by LoadTags from the response and then changed by the tags modal: tags can be removed,
    /// added blank, or selected. The Selected flags drive the tag filter in Items.
    /// </summary>
    private List<TagListItem> Tags { get; } = [];

    /// <summary>
    /// Caption of the create modal's submit button. It is set to the localized "Create" at load and
    /// switches to "Creating..." while a submit is running.
    /// </summary>
    private string _createItemModal_SubmitText = string.Empty;
    /// <summary>
    /// Readonly so that _createItemModalFormEditContext, built over this instance, stays bound to
    /// the object the inputs write into.
    /// </summary>
    private readonly CreateItemFormModel _createItemFormModel = new CreateItemFormModel();
    /// <summary>
    /// Null until OnInitializedAsync creates it. SubmitCreateItemForm does nothing while it is
    /// null.
    /// </summary>
    private EditContext? _createItemModalFormEditContext;

    /// <summary>
    /// Its Name is the live search text read by Items and RenderItems. The Clear Search button
    /// resets it to empty, which turns the name filter off.
    /// </summary>
    private readonly SearchFormModel _searchFormModel = new SearchFormModel();
    private EditContext? _searchModalFormEditContext;

    #endregion

    #region Injected Dependencies

    /// <summary>
    /// Supplies the page data through GetPage and creates items through CreateItem.
    /// </summary>
    [Inject]
    private MineFacade _mineFacade { get; set; } = null!;

    [Inject]
    private ISyncHelper _syncHelper { get; set; } = null!;

    /// <summary>
    /// Used only to call the page script that hides a modal by its element id.
    /// </summary>
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private IAlertService _alertService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = null!;

    #endregion

    #region Private Properties

    /// <summary>
    /// Labels the sort button with the direction now in effect, not the one a click would switch
    /// to.
    /// </summary>
    private string SortButtonText =>
        _sortDirection switch
        {
            SortDirection.AToZ => "A - Z",
            SortDirection.ZToA => "Z - A",
            _ => "A - Z"
        };

    /// <summary>
    /// Rebuilt on every read from _minePageResponse, so it reflects the current tag, search and
    /// sort state with no cached copy to keep in sync.
    /// </summary>
    private List<ItemListItem> Items
    {
        get
        {
            // Projects the response items into list rows. A null response gives an empty list.
            var items = _minePageResponse?.Items.Select(x => new ItemListItem
                        {
                            Id = x.Id,
                            Name = x.Name,
                            HasBeenPurchased = x.HasBeenPurchased,
                            Tags = x.Tags
                        })
                        .ToList() ??
                        [];

            var result = new List<ItemListItem>();

            // Filter the data using the tags.
            if (Tags.Count == 0)
            {
                // No tags exist, so nothing is filtered out by tag.
                result = items;
            }
            else if (Tags.All(t => !t.Selected))
            {
                // Tags exist but none are selected. This counts as no tag filter rather than as a
                // filter that matches nothing.
                result = items;
            }
            else
            {
                // Keeps an item if any of its tag ids belongs to a selected tag. For example, with
                // tag A selected and tag B not, an item tagged [B] is dropped and an item tagged
                // [A, B] is kept.
                result.AddRange(items.Where(item =>
                    item.Tags.Any(tagId => Tags.Any(t => t.Id == tagId && t.Selected))));
            }

            // Filter the data using the search text.
            if (!string.IsNullOrWhiteSpace(_searchFormModel.Name))
            {
                // Matches case-insensitively by upper-casing both sides. For example, a search for
                // "mil" keeps "Milk" and "Semi-Milled".
                result = result.Where(item => item.Name
                    .ToUpperInvariant()
                    .Contains(_searchFormModel.Name.ToUpperInvariant()))
                    .ToList();
            }

            // Any direction other than AToZ sorts descending, which matches the fallback in
            // SortButtonText.
            result = _sortDirection switch
            {
                SortDirection.AToZ => result.OrderBy(i => i.Name).ToList(),
                _ => result.OrderByDescending(i => i.Name).ToList()
            };

            return result;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Validates through the edit context, which checks the data annotations that the
    /// DataAnnotationsValidator in the create form registers. An invalid form leaves the modal open
    /// with its validation summary. On success the user is sent to the new item's details page.
    /// </summary>
    private async Task SubmitCreateItemForm()
    {
        if (_createItemModalFormEditContext != null && _createItemModalFormEditContext.Validate())
        {
            // While this is set, the search input and the Clear Search button render disabled.
            IsProcessing = true;
            _createItemModal_SubmitText = _l["Creating..."];

            try
            {
                // The returned id builds the details URL that is navigated to below.
                var itemId = await _mineFacade.CreateItem(new CreateItemCommand
                {
                    Name = _createItemFormModel.Name,
                    IsPrivate = _createItemFormModel.IsPrivate,
                    AllowMultiplePurchases = _createItemFormModel.AllowMultiplePurchases
                });

                await _alertService.ShowAlert(
                    _l["Item created"],
                    _l["The item was successfully created."],
                    AlertType.Success);

                await _jsRuntime.InvokeVoidAsync("jsinterop.application.hideModal", "CreateItemModal");

                // Navigates only after the alert has been shown and the modal hidden.
                _navigationManager.NavigateTo($"/ItemDetails/{itemId}");
            }
            catch (Exception e)
            {
                // Reports the failure with the exception message as the alert body. The user stays
                // on this page.
                await _alertService.ShowAlert(
                    _l["An error occurred while creating the item. It was not created."],
                    e.Message ?? "",
                    AlertType.Error);
            }
            finally
            {
                // Runs on both success and failure, so the modal is hidden either way.
                await _jsRuntime.InvokeVoidAsync("jsinterop.application.hideModal", "CreateItemModal");
                _createItemModal_SubmitText = _l["Create"];
                // Restored here rather than in try, so an exception cannot leave the submit
                // caption and the disabled inputs stuck in the busy state.
                IsProcessing = false;
            }
        }
    }

    #endregion

    #region Overrides of ComponentBase

    /// <summary>
    /// Runs the load only while IsLoading is set. It clears the flag at the end, so a later call
    /// returns at once without fetching again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!IsLoading)
        {
            return;
        }

        // Pending local changes go up first, so the page's pull does not overwrite them.
        await _syncHelper.EnsureSyncedAsync();
        // Fetched after the sync has completed, so the response includes the changes just pushed.
        _minePageResponse = await _mineFacade.GetPage();

        // Must run after the response is assigned, because it counts items per tag from that
        // response.
        LoadTags();

        // Flips the initial ZToA to AToZ.
        SortItems();

        // Create the form
        _createItemModalFormEditContext = new EditContext(_createItemFormModel);
        // Both forms get the Bootstrap field class provider so that valid and invalid fields take
        // Bootstrap styling.
        _createItemModalFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());
        _searchModalFormEditContext = new EditContext(_searchFormModel);
        _searchModalFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());

        _createItemModal_SubmitText = _l["Create"];

        // Cleared last, so the first full render sees the edit contexts and tags already built.
        IsLoading = false;
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, which lets Blazor diff renders.
    /// They only need to be constant and unique per position, so the NotAuthorized branch can use
    /// 204 to 206 after the numbers used in the helper methods.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered before the loading check, so the browser title is set while data is still
        // loading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _l["Items"].Value)));
        builder.CloseComponent();

        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(3);
            builder.AddComponentParameter(4, "Parent", this);
            builder.CloseComponent();
            // Nothing else renders until loading finishes, so the modals never see null edit
            // contexts.
            return;
        }

        builder.OpenComponent<AuthorizeView>(5);
        // The page content is shown only to users in the "Standard" role. Anyone else sees
        // BuiNotAuthorized instead.
        builder.AddComponentParameter(6, "Roles", "Standard");
        // The authentication state passed in is ignored. The same content renders for any
        // authorized user.
        builder.AddComponentParameter(7, "Authorized", (RenderFragment<AuthenticationState>)(_ => RenderAuthorizedContent));
        builder.AddComponentParameter(204, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<BuiNotAuthorized>(205);
            notAuthorized.AddComponentParameter(206, "Parent", this);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Private Methods

    private bool SearchMatchesItem(ItemListItem item) =>
        item.Name.ToUpperInvariant().Contains(_searchFormModel.Name.ToUpperInvariant());

    private bool ContainsAtLeastOneSelectedTag(ItemListItem item) =>
        item.Tags.Any(tagId => Tags.Any(t => t.Id == tagId && t.Selected));

    private void LoadTags()
    {
        Tags.Clear();
        var tags = _minePageResponse?.Tags ?? [];
        var items = _minePageResponse?.Items ?? [];

        foreach (var tag in tags.OrderBy(t => t.Name))
        {
            var count = items.Count(item => item.Tags.Any(tagId => tagId == tag.Id));

            Tags.Add(new TagListItem
            {
                Id = tag.Id,
                Name = tag.Name,
                ItemCount = count
            });
        }
    }

    private void SortItems()
    {
        _sortDirection = _sortDirection switch
        {
            SortDirection.AToZ => SortDirection.ZToA,
            _ => SortDirection.AToZ
        };
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Lays out the content header, then a full-width container with the toolbar row and the items
    /// row.
    /// </summary>
    private void RenderAuthorizedContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContentHeader>(8);
        builder.AddComponentParameter(9, "Parent", this);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderContentHeader);
        builder.CloseComponent();

        builder.OpenComponent<BuiContent>(30);
        builder.AddComponentParameter(31, "Parent", this);
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BuiContainer>(33);
            content.AddComponentParameter(34, "IsFullWidth", true);
            content.AddComponentParameter(35, "Parent", this);
            content.AddComponentParameter(36, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<BuiRow>(37);
                container.AddComponentParameter(38, "Parent", this);
                container.AddComponentParameter(39, "ChildContent", (RenderFragment)RenderToolbar);
                container.CloseComponent();

                container.OpenComponent<BuiRow>(178);
                container.AddComponentParameter(179, "TestId", "Items_Row");
                container.AddComponentParameter(180, "Parent", this);
                container.AddComponentParameter(181, "ChildContent", (RenderFragment)RenderItems);
                container.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts the localized heading in one column and a breadcrumb in the next. Passing null for
    /// ParentPages makes this page the breadcrumb's only named entry.
    /// </summary>
    private void RenderContentHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiRow>(11);
        builder.AddComponentParameter(12, "Parent", this);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<BuiColumn>(14);
            row.AddComponentParameter(15, "Parent", this);
            row.AddComponentParameter(16, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<MgLevel1Heading>(17);
                column.AddComponentParameter(18, "Text", _l["Items"].Value);
                column.AddComponentParameter(19, "TestId", "PageHeading");
                column.AddComponentParameter(20, "Parent", this);
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<BuiColumn>(22);
            row.AddComponentParameter(23, "Parent", this);
            row.AddComponentParameter(24, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<BuiBreadcrumb>(25);
                column.AddComponentParameter(26, "ParentPages", null);
                column.AddComponentParameter(27, "CurrentPageName", _l["Items"].Value);
                column.AddComponentParameter(28, "Parent", this);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The four toolbar controls share one button group, in this order: create, search, tags and
    /// sort. Each modal helper renders its own trigger button.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiColumn>(40);
        builder.AddComponentParameter(41, "Parent", this);
        builder.AddComponentParameter(42, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<BuiFormGroup>(43);
            column.AddComponentParameter(44, "Parent", this);
            column.AddComponentParameter(45, "ChildContent", (RenderFragment)(formGroup =>
            {
                formGroup.OpenComponent<BuiButtonGroup>(46);
                formGroup.AddComponentParameter(47, "Parent", this);
                formGroup.AddComponentParameter(48, "ChildContent", (RenderFragment)(buttonGroup =>
                {
                    RenderCreateItemModal(buttonGroup);
                    RenderSearchModal(buttonGroup);
                    RenderTagsModal(buttonGroup);
                    RenderSortButton(buttonGroup);
                }));
                formGroup.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Inputs write straight into _createItemFormModel through ValueChanged. ValueExpression tells
    /// the edit context which field each input belongs to, so validation messages attach to the
    /// right field.
    /// </summary>
    private void RenderCreateItemModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(49);
        builder.AddComponentParameter(50, "Id", "CreateItemModal");
        builder.AddComponentParameter(51, "TestId", "CreateItemModal");
        builder.AddComponentParameter(52, "ModalButtonText", _l["Create Item"].Value);
        builder.AddComponentParameter(53, "ModalButtonIcon", new FontAwesomeIcon(Icon.Plus));
        builder.AddComponentParameter(54, "Parent", this);
        builder.AddComponentParameter(55, "BodyContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(56);
            body.AddComponentParameter(57, "EditContext", _createItemModalFormEditContext);
            // Gives the form element a fixed id.
            body.AddComponentParameter(58, "id", "CreateItemForm");
            body.AddComponentParameter(59, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(60);
                form.CloseComponent();

                form.OpenComponent<BuiFormGroup>(62);
                form.AddComponentParameter(63, "Parent", this);
                form.AddComponentParameter(64, "ChildContent", (RenderFragment)(formGroup =>
                {
                    formGroup.OpenComponent<BuiInputText>(65);
                    formGroup.AddComponentParameter(66, "Id", "CreateItemModal_Name");
                    formGroup.AddComponentParameter(67, "TestId", "CreateItemModal_Name");
                    formGroup.AddComponentParameter(68, "Label", _l["Name"].Value);
                    formGroup.AddComponentParameter(69, "Parent", this);
                    formGroup.AddComponentParameter(70, "Value", _createItemFormModel.Name);
                    formGroup.AddComponentParameter(71, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => _createItemFormModel.Name = value));
                    formGroup.AddComponentParameter(72, "ValueExpression",
                        (Expression<Func<string>>)(() => _createItemFormModel.Name));
                    formGroup.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<BuiFormGroup>(74);
                form.AddComponentParameter(75, "Parent", this);
                form.AddComponentParameter(76, "ChildContent", (RenderFragment)(formGroup =>
                {
                    formGroup.OpenComponent<BuiInputCheckbox>(77);
                    formGroup.AddComponentParameter(78, "Id", "CreateItemModal_IsPrivate");
                    formGroup.AddComponentParameter(79, "TestId", "CreateItemModal_IsPrivate");
                    formGroup.AddComponentParameter(80, "Label", _l["Private"].Value);
                    formGroup.AddComponentParameter(81, "Parent", this);
                    formGroup.AddComponentParameter(82, "Value", _createItemFormModel.IsPrivate);
                    formGroup.AddComponentParameter(83, "ValueChanged",
                        EventCallback.Factory.Create<bool>(this, (bool value) => _createItemFormModel.IsPrivate = value));
                    formGroup.AddComponentParameter(84, "ValueExpression",
                        (Expression<Func<bool>>)(() => _createItemFormModel.IsPrivate));
                    formGroup.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<BuiFormGroup>(86);
                form.AddComponentParameter(87, "Parent", this);
                form.AddComponentParameter(88, "ChildContent", (RenderFragment)(formGroup =>
                {
                    formGroup.OpenComponent<BuiInputCheckbox>(89);
                    formGroup.AddComponentParameter(90, "Id", "CreateItemModal_AllowMultiplePurchases");
                    formGroup.AddComponentParameter(91, "TestId", "CreateItemModal_AllowMultiplePurchases");
                    formGroup.AddComponentParameter(92, "Label", _l["Allow Multiple Purchases"].Value);
                    formGroup.AddComponentParameter(93, "Parent", this);
                    formGroup.AddComponentParameter(94, "Value", _createItemFormModel.AllowMultiplePurchases);
                    formGroup.AddComponentParameter(95, "ValueChanged",
                        EventCallback.Factory.Create<bool>(this, (bool value) => _createItemFormModel.AllowMultiplePurchases = value));
                    formGroup.AddComponentParameter(96, "ValueExpression",
                        (Expression<Func<bool>>)(() => _createItemFormModel.AllowMultiplePurchases));
                    formGroup.CloseComponent();
                }));
                form.CloseComponent();

                // Lists every message from the last Validate call made in SubmitCreateItemForm.
                form.OpenComponent<ValidationSummary>(98);
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.AddComponentParameter(99, "AdditionalButtons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<BuiButton>(100);
            buttons.AddComponentParameter(101, "Id", "CreateItemModalFormSubmitButton");
            buttons.AddComponentParameter(102, "TestId", "CreateItemModalFormSubmitButton");
            // Reads the caption at render time, so the switch to "Creating..." shows once the page
            // re-renders.
            buttons.AddComponentParameter(103, "Text", _createItemModal_SubmitText);
            buttons.AddComponentParameter(104, "ElementType", ElementType.Button);
            buttons.AddComponentParameter(105, "Style", Style.Primary);
            // Receiving this as the callback's receiver, the page re-renders after the submit
            // completes.
            buttons.AddComponentParameter(106, "OnClickCallback", EventCallback.Factory.Create<string>(this, SubmitCreateItemForm));
            buttons.AddComponentParameter(107, "Parent", this);
            buttons.AddComponentParameter(108, "Icon", new FontAwesomeIcon(Icon.Plus));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The search form has no validator and no submit. Each change to the input updates
    /// _searchFormModel.Name, and the page re-render recomputes Items with the new text.
    /// </summary>
    private void RenderSearchModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(110);
        builder.AddComponentParameter(111, "Id", "SearchModal");
        builder.AddComponentParameter(112, "TestId", "SearchModal");
        builder.AddComponentParameter(113, "ModalButtonText", _l["Search"].Value);
        builder.AddComponentParameter(114, "ModalButtonIcon", new FontAwesomeIcon(Icon.Search));
        builder.AddComponentParameter(115, "Parent", this);
        builder.AddComponentParameter(116, "BodyContent", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(117);
            body.AddComponentParameter(118, "EditContext", _searchModalFormEditContext);
            body.AddComponentParameter(119, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
            {
                form.OpenComponent<BuiFormGroup>(120);
                form.AddComponentParameter(121, "Parent", this);
                form.AddComponentParameter(122, "ChildContent", (RenderFragment)(formGroup =>
                {
                    formGroup.OpenComponent<BuiInputText>(123);
                    formGroup.AddComponentParameter(124, "Id", "SearchModal_Input");
                    formGroup.AddComponentParameter(125, "TestId", "SearchModal_Input");
                    formGroup.AddComponentParameter(126, "Label", _l["Name"].Value);
                    formGroup.AddComponentParameter(127, "Disabled", IsProcessing);
                    formGroup.AddComponentParameter(128, "UseOnInputHandler", true);
                    formGroup.AddComponentParameter(129, "Parent", this);
                    formGroup.AddComponentParameter(130, "Value", _searchFormModel.Name);
                    formGroup.AddComponentParameter(131, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => _searchFormModel.Name = value));
                    formGroup.AddComponentParameter(132, "ValueExpression",
                        (Expression<Func<string>>)(() => _searchFormModel.Name));
                    formGroup.CloseComponent();
                }));
                form.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.AddComponentParameter(133, "AdditionalButtons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<BuiButton>(134);
            buttons.AddComponentParameter(135, "Id", "SearchModal_ClearSearch_Button");
            buttons.AddComponentParameter(136, "TestId", "SearchModal_ClearSearch_Button");
            buttons.AddComponentParameter(137, "Style", Style.Secondary);
            buttons.AddComponentParameter(138, "Text", _l["Clear Search"].Value);
            buttons.AddComponentParameter(139, "Icon", new FontAwesomeIcon(Icon.Eraser));
            buttons.AddComponentParameter(140, "OnClickCallback",
                EventCallback.Factory.Create<string>(this, () => { _searchFormModel.Name = string.Empty; }));
            buttons.AddComponentParameter(141, "IsDisabled", IsProcessing);
            buttons.AddComponentParameter(142, "Parent", this);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists the tags with their item counts when there are any. Otherwise it shows a hint to
    /// create one. All changes made here only update the in-memory Tags list.
    /// </summary>
    private void RenderTagsModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(144);
        builder.AddComponentParameter(145, "Id", "Tags_Modal");
        builder.AddComponentParameter(146, "TestId", "Tags_Modal");
        builder.AddComponentParameter(147, "ModalButtonText", _l["Tags"].Value);
        builder.AddComponentParameter(148, "ModalButtonIcon", new FontAwesomeIcon(Icon.Tags));
        builder.AddComponentParameter(149, "Parent", this);
        builder.AddComponentParameter(150, "BodyContent", (RenderFragment)(body =>
        {
            if (Tags.Any())
            {
                body.OpenComponent<BuiListGroup>(151);
                body.AddComponentParameter(152, "Parent", this);
                body.AddComponentParameter(153, "ChildContent", (RenderFragment)(listGroup =>
                {
                    foreach (var tagListItem in Tags)
                    {
                        listGroup.OpenComponent<NbsTagListItem>(154);
                        // Keys each entry by its TagListItem, so removing or adding a tag keeps
                        // each remaining entry's component state with its own tag.
                        listGroup.SetKey(tagListItem);
                        listGroup.AddComponentParameter(155, "TagListItem", tagListItem);
                        listGroup.AddComponentParameter(156, "TagDeleted",
                            EventCallback.Factory.Create<TagListItem>(this, (TagListItem tag) => { Tags.Remove(tag); }));
                        listGroup.AddComponentParameter(157, "TagSelected",
                            EventCallback.Factory.Create<TagListItem>(this, (TagListItem tag) =>
                            {
                                // Copies the new selection onto the list entry that has the same
                                // Id. First throws if no entry has that Id, so the tag must still
                                // be in Tags.
                                Tags.First(t => t.Id == tag.Id).Selected = tag.Selected;
                            }));
                        listGroup.AddComponentParameter(158, "Parent", this);
                        listGroup.CloseComponent();
                    }
                }));
                body.CloseComponent();
                return;
            }

            body.AddMarkupContent(159, "<p>You have not created any tags. Click on \"Create Tag\" to create one.</p>");
        }));
        builder.AddComponentParameter(160, "AdditionalButtons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<BuiButton>(161);
            buttons.AddComponentParameter(162, "Id", "CreateTag_Button");
            buttons.AddComponentParameter(163, "TestId", "CreateTag_Button");
            buttons.AddComponentParameter(164, "Text", _l["Create Tag"].Value);
            buttons.AddComponentParameter(165, "Style", Style.Primary);
            buttons.AddComponentParameter(166, "OnClickCallback",
                EventCallback.Factory.Create<string>(this, () => { Tags.Add(new TagListItem()); }));
            buttons.AddComponentParameter(167, "Parent", this);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSortButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiButton>(169);
        builder.AddComponentParameter(170, "Id", "Sort_Button");
        builder.AddComponentParameter(171, "TestId", "Sort_Button");
        builder.AddComponentParameter(172, "Text", SortButtonText);
        builder.AddComponentParameter(173, "Icon", new FontAwesomeIcon(Icon.Sort));
        builder.AddComponentParameter(174, "Style", Style.Primary);
        // Each click flips the direction. The re-render then updates both the button label and the
        // order of Items.
        builder.AddComponentParameter(175, "OnClickCallback", EventCallback.Factory.Create<string>(this, SortItems));
        builder.AddComponentParameter(176, "Parent", this);
        builder.CloseComponent();
    }

    /// <summary>
    /// Picks an empty-state message when no items are left. The first message shows only when there
    /// are no tags and no search text. For example, with one unselected tag and no items, the
    /// second message shows instead.
    /// </summary>
    private void RenderItems(RenderTreeBuilder builder)
    {
        if (Items.Count == 0)
        {
            if (Tags.Count == 0 && string.IsNullOrWhiteSpace(_searchFormModel.Name))
            {
                builder.OpenElement(182, "p");
                builder.AddContent(183, _l["You have not created any items. Click on 'Create Item' to create one."].Value);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(184, "p");
            builder.AddAttribute(185, "data-testid", "NoItemsMatchingSearchTextAndTags_Message");
            builder.AddContent(186, _l["You have not created any items matching the search text and selected tags."].Value);
            builder.CloseElement();
            return;
        }

        // Each card is wrapped in a NavLink to the item's details page. The class, href and
        // data-testid values are handed to NavLink, which puts them on its anchor, so each card is
        // a full-width link that wraps across the responsive column grid.
        foreach (var item in Items)
        {
            builder.OpenComponent<NavLink>(187);
            builder.AddComponentParameter(188, "class", "col-xl-3 col-lg-4 col-md-6 col-sm-12");
            builder.AddComponentParameter(189, "href", $"/ItemDetails/{item.Id}");
            builder.AddComponentParameter(190, "data-testid", $"ItemLink_{item.Id}");
            builder.AddComponentParameter(191, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenComponent<BuiCard>(192);
                link.AddComponentParameter(193, "Title", item.Name);
                link.AddComponentParameter(194, "Parent", this);
                link.AddComponentParameter(195, "BodyContent", (RenderFragment)(body =>
                {
                    // Only one of the two status lines is rendered. Purchased items show
                    // "Purchased", and all others fall through to "Not Purchased".
                    if (item.HasBeenPurchased)
                    {
                        body.OpenElement(196, "div");
                        body.AddAttribute(197, "data-testid", "PurchasedText");
                        body.AddAttribute(198, "class", "text-muted");
                        body.AddContent(199, _l["Purchased"].Value);
                        body.CloseElement();
                        return;
                    }

                    body.OpenElement(200, "div");
                    body.AddAttribute(201, "data-testid", "NotPurchasedText");
                    body.AddAttribute(202, "class", "text-muted");
                    body.AddContent(203, _l["Not Purchased"].Value);
                    body.CloseElement();
                }));
                link.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    #endregion
}
