/*
 * Lists purchased items as a grid of linked cards, with a search modal that filters them by name
 * and a button that flips the name order. On first initialization the page waits for a sync and
 * then loads a PurchasedPageResponse through the facade. It then builds the search EditContext and
 * clears the loading flag; until then only a loading indicator renders. Each render rebuilds the
 * visible list from the stored response through ItemsList, applying the current search text and
 * sort direction. The search input, clear button and sort button therefore only change
 * _searchFormModel.Name or _sortDirection and leave the rest to the re-render.
 */
using System.Linq.Expressions;
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Modal;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.NotAuthorized;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Item.Purchased.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Purchased;

/// <summary>
/// The page answers /Items/Purchased and renders inside MainLayout; its whole render tree is
/// written in code in BuildRenderTree and the Build helper methods below it.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/Items/Purchased")]
public class PurchasedPage : MgBasePageComponent
{
    [Inject]
    private PurchasedFacade _purchasedFacade { get; set; } = default!;

    [Inject]
    private ISyncHelper _syncHelper { get; set; } = default!;

    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; } = default!;

    /// <summary>
    /// Stays null until OnInitializedAsync finishes loading; ItemsList treats null as an empty
    /// list.
    /// </summary>
    private PurchasedPageResponse? _purchasedPageResponse;

    /// <summary>
    /// Starts at ZToA because OnInitializedAsync calls SortItems once, which flips it to AToZ, so
    /// the first rendered list is ascending.
    /// </summary>
    private SortDirection _sortDirection = SortDirection.ZToA;

    /// <summary>
    /// Labels the order currently applied, not the order a click will produce: after initialization
    /// it reads "A - Z", and one click on the sort button switches both the list and the label to
    /// "Z - A".
    /// </summary>
    private string SortButtonText =>
        _sortDirection switch
        {
            SortDirection.AToZ => "A - Z",
            SortDirection.ZToA => "Z - A",
            _ => "A - Z"
        };

    /// <summary>
    /// Created in OnInitializedAsync and handed to the search EditForm; rendering reaches the form
    /// only after IsLoading is false, by which time this is set.
    /// </summary>
    private EditContext? _searchModalFormEditContext;

    /// <summary>
    /// Holds the search text; the same instance backs the EditContext, the input binding and the
    /// filter in ItemsList, so writing Name is all a search or a clear needs to do.
    /// </summary>
    private readonly SearchFormModel _searchFormModel = new();

    /// <summary>
    /// Computed on every read: maps the loaded items to ItemListItem, filters, then sorts, and
    /// returns a new list each time; BuildItems reads it twice per render, once for Count and once
    /// for the loop, and both reads see the same state.
    /// </summary>
    private List<ItemListItem> ItemsList
    {
        get
        {
            // A missing response yields an empty list through the collection expression, so the
            // empty-state message shows instead of an exception.
            var itemListItems = _purchasedPageResponse?.Items.Select(
                x =>
                    new ItemListItem
                    {
                        Id = x.Id,
                        Name = x.Name,
                        User =
                            new ItemListItem.UserDto
                            {
                                Id = x.User.Id,
                                UserName = x.User.UserName,
                                FirstName = x.User.FirstName,
                                LastName = x.User.LastName
                            }
                    }
            ).ToList() ?? [];

            // Case-insensitive substring match done by upper-casing both sides with the invariant
            // culture: search "cup" becomes "CUP" and matches "Coffee Cup" as "COFFEE CUP". Empty
            // or whitespace-only text skips filtering entirely.
            if (!string.IsNullOrWhiteSpace(_searchFormModel.Name))
                itemListItems = itemListItems
                    .Where(itemListItem => itemListItem.Name.ToUpperInvariant().Contains(_searchFormModel.Name.ToUpperInvariant()))
                    .ToList();

            // Sorting runs after filtering and uses the default string comparer on Name; a
            // direction value outside the two known ones sorts descending.
            itemListItems = _sortDirection switch
            {
                SortDirection.AToZ => itemListItems.OrderBy(i => i.Name).ToList(),
                SortDirection.ZToA => itemListItems.OrderByDescending(i => i.Name).ToList(),
                _ => itemListItems.OrderByDescending(i => i.Name).ToList()
            };
            return itemListItems;
        }
    }

    /// <summary>
    /// The load runs only while the base class reports IsLoading, so a later call after the flag is
    /// cleared does nothing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IsLoading)
        {
            // The sync finishes before GetPage is called, so the fetch always comes second.
            await _syncHelper.EnsureSyncedAsync();
            _purchasedPageResponse = await _purchasedFacade.GetPage();

            // Flips the initial ZToA to AToZ, so the first display runs A to Z.
            SortItems();

            // The EditContext wraps the same _searchFormModel that ItemsList reads, and the
            // Bootstrap class provider supplies the CSS classes for its fields.
            _searchModalFormEditContext = new EditContext(_searchFormModel);
            _searchModalFormEditContext.SetFieldCssClassProvider(new Base.UI.Components.Bootstrap.Components.Forms.BootstrapFieldClassProvider());

            // Clearing the flag last keeps the loading indicator up until the response, the sort
            // order and the EditContext are all ready.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Toggles between the two directions. It serves both as the initial setup step and as the sort
    /// button's click handler, so each click reverses the order on the next render.
    /// </summary>
    private void SortItems()
    {
        _sortDirection = _sortDirection switch
        {
            SortDirection.AToZ => SortDirection.ZToA,
            SortDirection.ZToA => SortDirection.AToZ,
            _ => SortDirection.AToZ
        };
    }

    /// <summary>
    /// Sequence numbers passed to the builder are fixed literals tied to each code position, and
    /// the Blazor diff uses them to match frames between renders, so they should stay constant per
    /// position when editing. The title is always emitted first, followed by either the loading
    /// indicator or the role-guarded content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            titleBuilder.AddContent(2, _l["Purchased Items"].Value)));
        builder.CloseComponent();

        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(3);
            builder.AddComponentParameter(4, "Parent", this);
            builder.CloseComponent();
            // Returning here keeps AuthorizeView and everything beneath it from rendering while
            // the data and the EditContext are not ready.
            return;
        }

        builder.OpenComponent<AuthorizeView>(5);
        // Only users in the "Standard" role get the Authorized fragment; everyone else gets
        // BuiNotAuthorized.
        builder.AddComponentParameter(6, "Roles", "Standard");
        // The authentication state passed to the fragment is ignored; BuildAuthorizedContent
        // renders the same content for any authorized user.
        builder.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildAuthorizedContent));
        // Sequence numbers jump to 114 here because 8 through 113 are taken by the authorized
        // content methods.
        builder.AddAttribute(114, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorizedBuilder =>
        {
            notAuthorizedBuilder.OpenComponent<BuiNotAuthorized>(115);
            notAuthorizedBuilder.AddComponentParameter(116, "Parent", this);
            notAuthorizedBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the header row and then the main content area, each as a child fragment delegated to
    /// its own builder method.
    /// </summary>
    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContentHeader>(8);
        builder.AddComponentParameter(9, "Parent", this);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildHeaderRow);
        builder.CloseComponent();
        // Raw whitespace markup between the header and the content; it only affects spacing in the
        // output HTML.
        builder.AddMarkupContent(29, "\r\n\r\n            ");
        builder.OpenComponent<BuiContent>(30);
        builder.AddComponentParameter(31, "Parent", this);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)BuildContainer);
        builder.CloseComponent();
    }

    /// <summary>
    /// One row with two columns: the first holds the localized page heading tagged "PageHeading",
    /// the second the breadcrumb trail.
    /// </summary>
    private void BuildHeaderRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiRow>(11);
        builder.AddComponentParameter(12, "Parent", this);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(rowBuilder =>
        {
            rowBuilder.OpenComponent<BuiColumn>(14);
            rowBuilder.AddComponentParameter(15, "Parent", this);
            rowBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<MgLevel1Heading>(17);
                columnBuilder.AddComponentParameter(18, "Text", _l["Purchased Items"].Value);
                columnBuilder.AddComponentParameter(19, "TestId", "PageHeading");
                columnBuilder.AddComponentParameter(20, "Parent", this);
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
            rowBuilder.AddMarkupContent(21, "\r\n                    ");
            rowBuilder.OpenComponent<BuiColumn>(22);
            rowBuilder.AddComponentParameter(23, "Parent", this);
            rowBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                // Maps each localized parent page name to its path for the breadcrumb; because the
                // indexer form is used, two identical localized names would keep only the last
                // path instead of throwing.
                IDictionary<string, string> parentPages = new Dictionary<string, string>
                {
                    [_l["Home"].Value] = "/",
                    [_l["Items"].Value] = "/Items"
                };
                columnBuilder.OpenComponent<BuiBreadcrumb>(25);
                columnBuilder.AddComponentParameter(26, "ParentPages", parentPages);
                columnBuilder.AddComponentParameter(27, "CurrentPageName", _l["Purchased"].Value);
                columnBuilder.AddComponentParameter(28, "Parent", this);
                columnBuilder.CloseComponent();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A full-width container with two rows: the toolbar row, where the search modal and sort
    /// button sit in a button group, and the items row tagged "Items_Row", whose cards come from
    /// BuildItems.
    /// </summary>
    private void BuildContainer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContainer>(33);
        builder.AddComponentParameter(34, "IsFullWidth", true);
        builder.AddComponentParameter(35, "Parent", this);
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(containerBuilder =>
        {
            containerBuilder.OpenComponent<BuiRow>(37);
            containerBuilder.AddComponentParameter(38, "Parent", this);
            containerBuilder.AddAttribute(39, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<BuiColumn>(40);
                rowBuilder.AddComponentParameter(41, "Parent", this);
                rowBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<BuiFormGroup>(43);
                    columnBuilder.AddComponentParameter(44, "Parent", this);
                    columnBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(formGroupBuilder =>
                    {
                        formGroupBuilder.OpenComponent<BuiButtonGroup>(46);
                        formGroupBuilder.AddComponentParameter(47, "Parent", this);
                        formGroupBuilder.AddAttribute(48, "ChildContent", (RenderFragment)BuildToolbar);
                        formGroupBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();
                }));
                rowBuilder.CloseComponent();
            }));
            containerBuilder.CloseComponent();
            containerBuilder.AddMarkupContent(91, "\r\n                    ");
            containerBuilder.OpenComponent<BuiRow>(92);
            containerBuilder.AddComponentParameter(93, "TestId", "Items_Row");
            containerBuilder.AddComponentParameter(94, "Parent", this);
            containerBuilder.AddAttribute(95, "ChildContent", (RenderFragment)BuildItems);
            containerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the search modal with its name input and clear button, followed by the sort button;
    /// all three only change page fields and rely on the re-render to update the list.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(49);
        builder.AddComponentParameter(50, "Id", "SearchModal");
        builder.AddComponentParameter(51, "TestId", "SearchModal");
        builder.AddComponentParameter(52, "ModalButtonText", _l["Search"].Value);
        builder.AddComponentParameter(53, "ModalButtonIcon", new FontAwesomeIcon(Icon.Search));
        builder.AddComponentParameter(54, "Parent", this);
        builder.AddAttribute(55, "BodyContent", (RenderFragment)(bodyBuilder =>
        {
            bodyBuilder.OpenComponent<EditForm>(56);
            // The form is given the EditContext created during initialization rather than a model,
            // so the form and ItemsList share _searchFormModel.
            bodyBuilder.AddComponentParameter(57, "EditContext", _searchModalFormEditContext);
            bodyBuilder.AddAttribute(58, "ChildContent", (RenderFragment<EditContext>)(searchModalFormContext => formBuilder =>
            {
                formBuilder.OpenComponent<BuiFormGroup>(59);
                formBuilder.AddComponentParameter(60, "Parent", this);
                formBuilder.AddAttribute(61, "ChildContent", (RenderFragment)(formGroupBuilder =>
                {
                    formGroupBuilder.OpenComponent<BuiInputText>(62);
                    formGroupBuilder.AddComponentParameter(63, "Id", "SearchModal_Input");
                    formGroupBuilder.AddComponentParameter(64, "TestId", "SearchModal_Input");
                    formGroupBuilder.AddComponentParameter(65, "Label", _l["Name"].Value);
                    // IsProcessing from the base class disables the input, as it does the clear
                    // button.
                    formGroupBuilder.AddComponentParameter(66, "Disabled", IsProcessing);
                    formGroupBuilder.AddComponentParameter(67, "UseOnInputHandler", true);
                    formGroupBuilder.AddComponentParameter(68, "Parent", this);
                    formGroupBuilder.AddComponentParameter(69, "Value", _searchFormModel.Name);
                    // ValueChanged writes the text straight into the model; because the callback's
                    // receiver is this page, the page re-renders and ItemsList refilters with the
                    // new text.
                    formGroupBuilder.AddComponentParameter(70, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => _searchFormModel.Name = value));
                    // ValueExpression tells the input which model field it edits, which the
                    // EditContext uses to identify that field.
                    formGroupBuilder.AddComponentParameter(71, "ValueExpression",
                        (Expression<Func<string>>)(() => _searchFormModel.Name));
                    formGroupBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
            }));
            bodyBuilder.CloseComponent();
        }));
        builder.AddAttribute(72, "AdditionalButtons", (RenderFragment)(buttonsBuilder =>
        {
            buttonsBuilder.OpenComponent<BuiButton>(73);
            buttonsBuilder.AddComponentParameter(74, "Id", "SearchModal_ClearSearch_Button");
            buttonsBuilder.AddComponentParameter(75, "TestId", "SearchModal_ClearSearch_Button");
            buttonsBuilder.AddComponentParameter(76, "Style", Style.Success);
            buttonsBuilder.AddComponentParameter(77, "Text", _l["Clear Search"].Value);
            buttonsBuilder.AddComponentParameter(78, "Icon", new FontAwesomeIcon(Icon.Eraser));
            // Clearing sets Name to empty rather than null, which the IsNullOrWhiteSpace checks
            // treat the same way; the callback's string argument is ignored.
            buttonsBuilder.AddComponentParameter(79, "OnClickCallback",
                EventCallback.Factory.Create<string>(this, () => _searchFormModel.Name = string.Empty));
            buttonsBuilder.AddComponentParameter(80, "IsDisabled", IsProcessing);
            buttonsBuilder.AddComponentParameter(81, "Parent", this);
            buttonsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(82, "\r\n\r\n                                    ");
        builder.OpenComponent<BuiButton>(83);
        builder.AddComponentParameter(84, "Id", "Sort_Button");
        builder.AddComponentParameter(85, "TestId", "Sort_Button");
        builder.AddComponentParameter(86, "Text", SortButtonText);
        builder.AddComponentParameter(87, "Icon", new FontAwesomeIcon(Icon.Sort));
        builder.AddComponentParameter(88, "Style", Style.Secondary);
        // SortItems is the click handler, so each click flips _sortDirection, and both the list
        // order and SortButtonText change on the following render.
        builder.AddComponentParameter(89, "OnClickCallback", EventCallback.Factory.Create<string>(this, SortItems));
        builder.AddComponentParameter(90, "Parent", this);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders either one of two empty-state messages or one linked card per item in the filtered,
    /// sorted list.
    /// </summary>
    private void BuildItems(RenderTreeBuilder builder)
    {
        if (ItemsList.Count == 0)
        {
            // With no search text, an empty list means the response had no items, so the plain
            // message shows; otherwise the message says nothing matches the search text.
            if (string.IsNullOrWhiteSpace(_searchFormModel.Name))
            {
                builder.OpenElement(96, "p");
                builder.AddContent(97, _l["You have not purchased any items."].Value);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(98, "p");
            builder.AddAttribute(99, "data-testid", "NoItemsMatchingSearchTextAndTags_Message");
            builder.AddContent(100, _l["You have not purchased any items matching the search text."].Value);
            builder.CloseElement();
            return;
        }

        foreach (var item in ItemsList)
        {
            builder.OpenComponent<NavLink>(101);
            // Bootstrap column classes give four cards per row on extra-large screens, three on
            // large, two on medium and one on small.
            builder.AddComponentParameter(102, "class", "col-xl-3 col-lg-4 col-md-6 col-sm-12");
            // Links to the public item page addressed by the owner's UserName and the item Id,
            // e.g. UserName "demo" and Id 42 give "/Public/demo/42".
            builder.AddComponentParameter(103, "href", $"/Public/{item.User.UserName}/{item.Id}");
            builder.AddComponentParameter(104, "data-testid", $"ItemLink_{item.Id}");
            builder.AddAttribute(105, "ChildContent", (RenderFragment)(linkBuilder =>
            {
                linkBuilder.OpenComponent<BuiCard>(106);
                linkBuilder.AddComponentParameter(107, "Title", item.Name);
                linkBuilder.AddComponentParameter(108, "Parent", this);
                linkBuilder.AddAttribute(109, "BodyContent", (RenderFragment)(cardBuilder =>
                {
                    cardBuilder.OpenElement(110, "div");
                    cardBuilder.AddAttribute(111, "data-testid", "Item_FirstLastName_Text");
                    cardBuilder.AddAttribute(112, "class", "text-muted");
                    // Plain concatenation with one space between the names; a null first or last
                    // name drops out and leaves the space.
                    cardBuilder.AddContent(113, item.User.FirstName + " " + item.User.LastName);
                    cardBuilder.CloseElement();
                }));
                linkBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
