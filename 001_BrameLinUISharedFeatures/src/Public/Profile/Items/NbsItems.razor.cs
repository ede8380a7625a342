/*
 * A Blazor component that shows a profile's items in a card, with a toolbar to search by name,
 * filter by tags and flip the sort order. The visible list is rebuilt from the Items parameter on
 * every render through ItemsList. It keeps items carrying any selected tag, then items whose name
 * contains the search term, then sorts by name. The toolbar's modals and buttons change three
 * private fields: the selected tags, the search term and the sort direction. Their callbacks are
 * created with this component as receiver, so the list is redrawn with the new state. The render
 * tree is built by hand from nested render fragments.
 */
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Modal;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Features.Public.Profile.Items.Item;
using BrameLin.UI.Shared.Features.Public.Profile.Items.Tags;
using BrameLin.UI.Shared.Localization;
using System.Linq.Expressions;

namespace BrameLin.UI.Shared.Features.Public.Profile.Items;

public class NbsItems : MgBaseComponent
{
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; }
    [Parameter, EditorRequired] public string UserName { get; set; }
    [Parameter, EditorRequired] public string FirstName { get; set; }
    [Parameter, EditorRequired] public string LastName { get; set; }
    [Parameter, EditorRequired] public IEnumerable<ProfilePageResponse.Tag> Tags { get; set; }
    [Parameter, EditorRequired] public IEnumerable<ProfilePageResponse.Item> Items { get; set; }
    /// <summary>
    /// Starts as A to Z; SortItems flips it, and both SortButtonText and ItemsList read it.
    /// </summary>
    private SortDirection _sortDirection = SortDirection.AToZ;

    /// <summary>
    /// The label names the order currently shown, not the one the next click switches to.
    /// </summary>
    private string SortButtonText => _sortDirection switch
    {
        SortDirection.AToZ => "A - Z",
        SortDirection.ZToA => "Z - A",
        _ => "A - Z",
    };
    /// <summary>
    /// Computed fresh on every read, so it never caches and always reflects the current parameters,
    /// tags, search term and direction. A null Items yields an empty list before any filtering.
    /// </summary>
    private List<ProfilePageResponse.Item> ItemsList
    {
        get
        {
            List<ProfilePageResponse.Item> list = new();
            if (Items == null)
            {
                return list;
            }
            // With no tags selected, every item passes the tag stage. Otherwise an item passes if
            // any of its tags is among the selected ones. For example, with {A} selected, an item
            // tagged {A, B} is kept and one tagged {C} is dropped.
            if (_selectedTags.Count == 0)
            {
                list = Items.ToList();
            }
            else
            {
                foreach (ProfilePageResponse.Item item in Items.Where(item => item.Tags.Any(t => _selectedTags.Any(u => u == t))))
                {
                    list.Add(item);
                }
            }
            // Both sides are upper-cased with the invariant culture, so the match ignores case:
            // "lamp" matches "Desk Lamp". A null search term becomes the empty string, which every
            // name contains, so no search keeps every item.
            list = list.Where(item => item.Name.ToUpperInvariant().Contains(_searchFormModel.SearchTerm?.ToUpperInvariant() ?? string.Empty)).ToList();
            // Names are ordered with the default string comparer. Any direction other than AToZ
            // sorts descending.
            switch (_sortDirection)
            {
                case SortDirection.AToZ:
                    list = list.OrderBy(i => i.Name).ToList();
                    break;
                case SortDirection.ZToA:
                default:
                    list = list.OrderByDescending(i => i.Name).ToList();
                    break;
            }
            return list;
        }
    }
    /// <summary>
    /// Replaced wholesale by the list NbsTags reports through SelectedTagsChanged. The Clear button
    /// in the tags modal empties the current instance in place instead.
    /// </summary>
    private List<Guid> _selectedTags = [];
    private readonly SearchFormModel _searchFormModel = new();
    /// <summary>
    /// Created in OnInitialized and handed to the EditForm that wraps the search modal.
    /// </summary>
    private EditContext _searchFormEditContext;
    private EventCallback<List<Guid>> SelectedTagsChanged { get; set; }

    protected override void OnInitialized()
    {
        // The edit context must exist before the first render, because BuildToolbar passes it to
        // EditForm. The Bootstrap class provider controls the CSS classes the form's fields get
        // from it.
        _searchFormEditContext = new(_searchFormModel);
        _searchFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());
        // Stores the list NbsTags hands back, so the next read of ItemsList filters by it.
        SelectedTagsChanged = EventCallback.Factory.Create<List<Guid>>(this, tags =>
         {
             _selectedTags = tags;
         });
        // Clears the base loading flag, so the first render shows the card rather than the
        // indicator.
        IsLoading = false;
    }

    /// <summary>
    /// Toggles between the two directions; any unexpected value resets to AToZ.
    /// </summary>
    private void SortItems()
    {
        switch (_sortDirection)
        {
            case SortDirection.AToZ:
                _sortDirection = SortDirection.ZToA;
                break;
            case SortDirection.ZToA:
            default:
                _sortDirection = SortDirection.AToZ;
                break;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While loading, only the indicator is emitted and the card is skipped.
        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(0);
            builder.AddComponentParameter(1, "Parent", this);
            builder.CloseComponent();
            return;
        }

        // The card body holds two form groups: the toolbar button group first, then the item list.
        builder.OpenComponent<BuiCard>(2);
        builder.AddComponentParameter(3, "Title", _l["Items"].Value);
        builder.AddComponentParameter(4, "Parent", this);
        builder.AddAttribute(5, "BodyContent", (RenderFragment)(cardBody =>
        {
            cardBody.OpenComponent<BuiFormGroup>(6);
            cardBody.AddComponentParameter(7, "Parent", this);
            cardBody.AddAttribute(8, "ChildContent", (RenderFragment)(formGroup =>
            {
                formGroup.OpenComponent<BuiButtonGroup>(9);
                formGroup.AddComponentParameter(10, "Parent", this);
                formGroup.AddAttribute(11, "ChildContent", (RenderFragment)BuildToolbar);
                formGroup.CloseComponent();
            }));
            cardBody.CloseComponent();

            cardBody.OpenComponent<BuiFormGroup>(76);
            cardBody.AddComponentParameter(77, "Parent", this);
            cardBody.AddAttribute(78, "ChildContent", (RenderFragment)BuildItemList);
            cardBody.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "text-left");
        builder.OpenComponent<EditForm>(14);
        builder.AddComponentParameter(15, "EditContext", _searchFormEditContext);
        // The form's EditContext argument is ignored; the lambda returns BuildSearchModal as the
        // fragment to render inside the form.
        builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildSearchModal));
        builder.CloseComponent();
        builder.CloseElement();

        // The tags modal is rendered only when Tags is non-null and has at least one entry.
        if (Tags?.Any() == true)
        {
            builder.OpenComponent<BuiModal>(47);
            builder.AddComponentParameter(48, "Id", "Tags_Modal");
            builder.AddComponentParameter(49, "TestId", "Tags_Modal");
            builder.AddComponentParameter(50, "Title", _l["Tags"].Value);
            builder.AddComponentParameter(51, "ModalButtonText", _l["Tags"].Value);
            builder.AddComponentParameter(52, "ModalButtonIcon", new FontAwesomeIcon(Icon.Tags));
            builder.AddComponentParameter(53, "Parent", this);
            builder.AddAttribute(54, "BodyContent", (RenderFragment)(modalBody =>
            {
                modalBody.OpenComponent<NbsTags>(55);
                // Wraps SelectedTagsChanged in a new callback with this component as receiver.
                // NbsTags gets the current _selectedTags instance as SelectedTags.
                modalBody.AddComponentParameter(56, "SelectedTagsChanged", EventCallback.Factory.Create<List<Guid>>(this, SelectedTagsChanged));
                modalBody.AddComponentParameter(57, "Tags", Tags);
                modalBody.AddComponentParameter(58, "SelectedTags", _selectedTags);
                modalBody.AddComponentParameter(59, "Parent", this);
                modalBody.CloseComponent();
            }));
            builder.AddAttribute(60, "AdditionalButtons", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<BuiButton>(61);
                buttons.AddComponentParameter(62, "Style", Style.Secondary);
                buttons.AddComponentParameter(63, "Text", _l["Clear"].Value);
                buttons.AddComponentParameter(64, "Icon", new FontAwesomeIcon(Icon.Times));
                // Empties the existing list rather than assigning a new one; ItemsList then treats
                // it as no tag filter.
                buttons.AddComponentParameter(65, "OnClickCallback", EventCallback.Factory.Create<string>(this, () => _selectedTags.Clear()));
                buttons.AddComponentParameter(66, "IsDisabled", IsProcessing);
                buttons.AddComponentParameter(67, "Parent", this);
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<BuiButton>(68);
        builder.AddComponentParameter(69, "TestId", "Sort_Button");
        builder.AddComponentParameter(70, "Style", Style.Primary);
        // Each click flips the direction; the label and list pick up the new value on re-render.
        builder.AddComponentParameter(71, "OnClickCallback", EventCallback.Factory.Create<string>(this, SortItems));
        builder.AddComponentParameter(72, "Icon", new FontAwesomeIcon(Icon.Sort));
        builder.AddComponentParameter(73, "Text", SortButtonText);
        builder.AddComponentParameter(74, "Parent", this);
        builder.CloseComponent();
    }

    private void BuildSearchModal(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiModal>(17);
        builder.AddComponentParameter(18, "Id", "SearchModal");
        builder.AddComponentParameter(19, "TestId", "SearchModal");
        builder.AddComponentParameter(20, "ModalButtonText", _l["Search"].Value);
        builder.AddComponentParameter(21, "ModalButtonIcon", new FontAwesomeIcon(Icon.Search));
        builder.AddComponentParameter(22, "Title", _l["Search"].Value);
        builder.AddComponentParameter(23, "Parent", this);
        builder.AddAttribute(24, "BodyContent", (RenderFragment)(modalBody =>
        {
            modalBody.OpenComponent<BuiFormGroup>(25);
            modalBody.AddComponentParameter(26, "Parent", this);
            modalBody.AddAttribute(27, "ChildContent", (RenderFragment)(formGroup =>
            {
                formGroup.OpenComponent<BuiInputText>(28);
                formGroup.AddComponentParameter(29, "Id", "SearchModal_Input");
                formGroup.AddComponentParameter(30, "TestId", "SearchModal_Input");
                formGroup.AddComponentParameter(31, "Label", _l["Name"].Value);
                formGroup.AddComponentParameter(32, "Disabled", IsProcessing);
                formGroup.AddComponentParameter(33, "UseOnInputHandler", true);
                formGroup.AddComponentParameter(34, "Parent", this);
                // Value, ValueChanged and ValueExpression form the usual two-way binding. The
                // expression identifies SearchTerm as the field within the edit context.
                formGroup.AddComponentParameter(35, "Value", _searchFormModel.SearchTerm);
                formGroup.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchFormModel.SearchTerm = value));
                formGroup.AddComponentParameter(37, "ValueExpression", (Expression<Func<string>>)(() => _searchFormModel.SearchTerm));
                formGroup.CloseComponent();
            }));
            modalBody.CloseComponent();
        }));
        builder.AddAttribute(38, "AdditionalButtons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<BuiButton>(39);
            buttons.AddComponentParameter(40, "TestId", "SearchModal_ClearSearch_Button");
            buttons.AddComponentParameter(41, "Style", Style.Secondary);
            buttons.AddComponentParameter(42, "Text", _l["Clear"].Value);
            buttons.AddComponentParameter(43, "Icon", new FontAwesomeIcon(Icon.Times));
            // Sets the term to empty, which ItemsList treats as matching every name.
            buttons.AddComponentParameter(44, "OnClickCallback", EventCallback.Factory.Create<string>(this, () => _searchFormModel.SearchTerm = string.Empty));
            buttons.AddComponentParameter(45, "IsDisabled", IsProcessing);
            buttons.AddComponentParameter(46, "Parent", this);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildItemList(RenderTreeBuilder builder)
    {
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "data-testid", "Items_Div");
        // Read once, so filtering and sorting run a single time per render of the list.
        List<ProfilePageResponse.Item> items = ItemsList;
        // The message depends on why nothing is shown. With a null Items, it says the user has no
        // items. If Tags is non-null and empty and the search term is blank, the message names the
        // user. Every other case gets the no-match message. For example, an empty Items list with
        // an empty Tags and search "x" shows the no-match message. An empty Items list with a null
        // Tags also shows it.
        if (!items.Any())
        {
            if (Items == null)
            {
                builder.OpenElement(81, "p");
                builder.AddContent(82, _l["This user not created any items."].Value);
                builder.CloseElement();
            }
            else if (Tags != null && Tags.Count() == 0 && string.IsNullOrWhiteSpace(_searchFormModel.SearchTerm))
            {
                builder.OpenElement(83, "p");
                builder.AddContent(84, $"{FirstName} {LastName} {_l["has not created any items."]}");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(85, "p");
                builder.AddAttribute(86, "data-testid", "NoItemsMatchingSearchTextAndTags_Message");
                builder.AddContent(87, $"{FirstName} {LastName} {_l["has not created any items matching the search text and selected tags."]}");
                builder.CloseElement();
            }
        }
        else
        {
            // One NbsItem per filtered, sorted item, each given the profile's UserName alongside
            // the item.
            foreach (ProfilePageResponse.Item item in items)
            {
                builder.OpenComponent<NbsItem>(88);
                builder.AddComponentParameter(89, "UserName", UserName);
                builder.AddComponentParameter(90, "Item", item);
                builder.AddComponentParameter(91, "Parent", this);
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }
}

/// <summary>
/// Backs the search form's edit context. SearchTerm stays null until the input or the clear button
/// sets it.
/// </summary>
internal class SearchFormModel
{
    public string SearchTerm { get; set; }
}
