/*
 * Renders the signed-in user's profile page as a Blazor component whose whole UI is built by hand
 * with RenderTreeBuilder calls. On initialization it awaits a sync, fetches one
 * ProfilePageResponse from ProfileFacade, and turns the response's item events into timeline
 * entries grouped by local date in TimelineEvents. Rendering reads only that stored response and
 * dictionary. A loading indicator shows until IsLoading is cleared. After that, an AuthorizeView
 * for the Standard role lays out a header, a toolbar, a profile card, an optional About Me card
 * and a timeline card. The birthday texts and AboutMe_IsVisible are recomputed from the response
 * on every read, and a JavaScript interop call follows each render.
 */
using Base.UI.Components.AdminLTE.Content;
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Breadcrumb;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.ListGroup;
using Base.UI.Components.Bootstrap.Components.ListGroup.ListGroupItem;
using Base.UI.Components.Bootstrap.Layout.Column;
using Size = Base.UI.Components.Bootstrap.Layout.Column.Size;
using Base.UI.Components.Bootstrap.Layout.Container;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.Complex.NotAuthorized;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Components.MivoTor.Timeline;
using Base.UI.Icons.FontAwesomeIcon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Net;

using BrameLin.Shared.Features.Profile.Contracts.Responses;
using BrameLin.Shared.Features._Shared;
using BrameLin.UI.Shared;
using BrameLin.UI.Shared.Features;
using BrameLin.UI.Shared.Features.Profile;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Features.Sync;
using BrameLin.UI.Shared.Layouts;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Profile;
/// <summary>
/// Routed at /Profile and wrapped in MainLayout; everything the page shows comes from the
/// BuildRenderTree override below.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/Profile")]
public class ProfilePage : MgBasePageComponent
{
    /// <summary>
    /// Services filled in by Blazor dependency injection before OnInitializedAsync runs; [Inject]
    /// needs a settable property, which is why these are properties rather than fields.
    /// </summary>
    [Inject] private ProfileFacade _profileFacade { get; set; }
    /// <summary>
    /// Its EnsureSyncedAsync is awaited before the page data is fetched.
    /// </summary>
    [Inject] private ISyncHelper _syncHelper { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    /// <summary>
    /// Share provider, used only by SharePublicLink.
    /// </summary>
    [Inject] private IShareProvider _shareService { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    /// <summary>
    /// Localizer for the user-visible labels; indexing returns a LocalizedString, which the render
    /// code turns into text with .Value or by implicit conversion to string.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; }

    /// <summary>
    /// The single server response for the page, set once in OnInitializedAsync. It is null until
    /// then, which is why the properties and card renderers reach it with ?. or check it for null.
    /// </summary>
    private ProfilePageResponse _profilePageResponse;
    /// <summary>
    /// Timeline entries keyed by the short local date string of each event; filled once during
    /// initialization and handed unchanged to BuiTimeline in RenderTimelineCard.
    /// </summary>
    public Dictionary<string, List<TimeLineEvent>> TimelineEvents { get; } = new();

    /// <summary>
    /// Birthday as day, localized month name and year, or an empty string when there is no response
    /// or no birthday. For 5 March 2000 it gives "5 ", then the localized "March", then " 2000".
    /// Callers use its emptiness to decide whether the birthday section shows.
    /// </summary>
    public string BirthdayText
    {
        get
        {
            // A null response and a null birthday both end here, before the month table is built.
            if (_profilePageResponse?.Birthday == null)
            {
                return string.Empty;
            }

            // Month number to localized name, rebuilt on each read so it follows the localizer's
            // current culture; keys 1 to 12 cover every value DateOnly.Month can take, so the
            // lookup below cannot miss.
            var months = new Dictionary<int, string>
            {
                { 1, _l["January"] },
                { 2, _l["February"] },
                { 3, _l["March"] },
                { 4, _l["April"] },
                { 5, _l["May"] },
                { 6, _l["June"] },
                { 7, _l["July"] },
                { 8, _l["August"] },
                { 9, _l["September"] },
                { 10, _l["October"] },
                { 11, _l["November"] },
                { 12, _l["December"] },
            };

            // The order is always day, month, year separated by spaces, whatever the culture's own
            // date pattern is.
            return
                $"{_profilePageResponse.Birthday.Value.Day} {months[_profilePageResponse.Birthday.Value.Month]} {_profilePageResponse.Birthday.Value.Year}";
        }
    }

    /// <summary>
    /// Age in whole years followed by the localized word "years", or an empty string when there is
    /// no birthday or the date arithmetic throws; an empty result hides the age line in
    /// RenderAboutMeCard.
    /// </summary>
    public string BirthdayYearsText
    {
        get
        {
            if (_profilePageResponse?.Birthday == null)
            {
                return string.Empty;
            }

            try
            {
                // Age is the year difference, less one if this year's birthday is still to come.
                // For example, a 30-year difference with today before this year's birthday gives 29.
                var age = DateTime.UtcNow.Year - _profilePageResponse.Birthday.Value.Year;
                // Compares calendar dates only, using the UTC day. In a non-leap year AddYears
                // moves a 29 February birthday to 28 February, so on that 28 February the age has
                // already gone up.
                if (DateOnly.FromDateTime(DateTime.UtcNow) < _profilePageResponse.Birthday.Value.AddYears(age))
                {
                    age--;
                }

                return $"{age} {_l["years"]}";
            }
            catch (ArgumentOutOfRangeException)
            {
                // AddYears throws this when the shifted date falls outside DateOnly's range; the
                // age line is then left out rather than failing the render.
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// True when at least one About Me section would render. Each check mirrors a condition in
    /// RenderAboutMeCard, so changing one without the other can show an empty card or hide filled
    /// sections.
    /// </summary>
    public bool AboutMe_IsVisible
    {
        get
        {
            // Goes through BirthdayText rather than Birthday, so a missing response and a missing
            // birthday both count as nothing to show.
            if (!string.IsNullOrWhiteSpace(BirthdayText))
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(_profilePageResponse?.Address))
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(_profilePageResponse?.PhoneNumber))
            {
                return true;
            }
            // The two list checks first need a loaded response; once it is loaded, an empty list
            // counts as nothing to show.
            if (_profilePageResponse != null && _profilePageResponse.AdditionalInformation.Any())
            {
                return true;
            }
            if (_profilePageResponse != null && _profilePageResponse.StockingFillers.Any())
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Loads and shapes the page data. The IsLoading flag comes from the base page component.
    /// Because the flag is cleared at the end, a later call with it already false does nothing, and
    /// TimelineEvents is not filled a second time.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IsLoading)
        {
            // Pending local edits go up first, so the server copy GetPage takes holds them.
            await _syncHelper.EnsureSyncedAsync();
            // The response is kept for the life of the page; the loop below and every later render
            // read from this one object.
            _profilePageResponse = await _profileFacade.GetPage();

            // Each item event becomes one TimeLineEvent. The time is the short local time of
            // Created, and the event type picks both the localized word after the title and the
            // icon. Types not listed fall back to the "Event" label and a check icon, while
            // Generic gets the same label with a list icon.
            foreach (var itemEvent in _profilePageResponse.ItemEvents)
            {
                // The title goes inside a <strong> tag, so the result is a markup string; the
                // title is HTML-encoded first, so a title such as "A<b>" ends up as "A&lt;b&gt;"
                // inside the tag. A null EventDetails becomes an empty string.
                var timelineEvent = new TimeLineEvent
                {
                    Time = itemEvent.Created.ToLocalTime().ToShortTimeString(),
                    ItemId = itemEvent.ItemId,
                    EventTitle = itemEvent.EventType switch
                    {
                        ItemEventType.Generic => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Event"]}",
                        ItemEventType.Created => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Created"]}",
                        ItemEventType.Purchased => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Purchased"]}",
                        ItemEventType.Unpurchased => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Unpurchased"]}",
                        ItemEventType.Updated => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Updated"]}",
                        _ => $"<strong>{WebUtility.HtmlEncode(itemEvent.EventTitle)}</strong> {_l["Event"]}"
                    },
                    EventDetails = itemEvent.EventDetails ?? string.Empty,
                    Icon = itemEvent.EventType switch
                    {
                        ItemEventType.Generic => new FontAwesomeIcon(Icon.ListUl),
                        ItemEventType.Created => new FontAwesomeIcon(Icon.Pencil),
                        ItemEventType.Purchased => new FontAwesomeIcon(Icon.ShoppingCart),
                        ItemEventType.Unpurchased => new FontAwesomeIcon(Icon.StoreAlt),
                        ItemEventType.Updated => new FontAwesomeIcon(Icon.Edit),
                        _ => new FontAwesomeIcon(Icon.Check)
                    },
                };

                // Events are grouped under the short date string of the local Created in the
                // current culture. Items from the same day share one list, in the order ItemEvents returns
                // them. For example, two events created on the same day give one key with a list
                // of two entries.
                if (TimelineEvents.ContainsKey(itemEvent.Created.ToLocalTime().ToShortDateString()))
                {
                    TimelineEvents[itemEvent.Created.ToLocalTime().ToShortDateString()].Add(timelineEvent);
                }
                else
                {
                    // The first event for a date starts a new one-item list under that key.
                    TimelineEvents[itemEvent.Created.ToLocalTime().ToShortDateString()] = new List<TimeLineEvent>
                    {
                        timelineEvent,
                    };
                }
            }

            // Clearing the flag only after every event is grouped lets BuildRenderTree switch from
            // the loading indicator to the full page on the next render.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Runs the tooltip script after every render, not only the first, because firstRender is
    /// ignored. An early render may show only the loading indicator, so the profile image carrying
    /// data-toggle="tooltip" exists only on later renders.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await _jsRuntime.InvokeVoidAsync("jsinterop.application.toggleTooltips");
    }

    /// <summary>
    /// Passes fixed English texts and the response's PublicLink to the share provider. It is wired
    /// to the Share button, which renders only after IsLoading is cleared, and that happens after
    /// the response is stored.
    /// </summary>
    private async Task SharePublicLink()
    {
        await _shareService.ShareText(
            "BrameLin",
            "View my public link on BrameLin!",
            "BrameLin Public Link",
            _profilePageResponse.PublicLink);
    }

    /// <summary>
    /// The integer on each builder call is a sequence number Blazor uses to match frames between
    /// renders. Each number belongs to one fixed place in the code, so reusing or reordering them
    /// can make the diff update the wrong nodes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tab title is set in every state, including while loading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _l["Profile"].Value)));
        builder.CloseComponent();

        // While loading, only the title and the indicator render; the early return keeps the rest
        // of the tree, which reads _profilePageResponse, from being built.
        if (IsLoading)
        {
            // The indicator receives this page as Parent, as every Bui and Mg component on the
            // page does.
            builder.OpenComponent<MgLoadingIndicator>(3);
            builder.AddComponentParameter(4, "Parent", this);
            builder.CloseComponent();
            return;
        }

        // Only users in the Standard role see the profile; others get BuiNotAuthorized. Both
        // fragments receive the AuthenticationState and ignore it, so the content does not vary
        // with claims.
        builder.OpenComponent<AuthorizeView>(5);
        builder.AddComponentParameter(6, "Roles", "Standard");
        builder.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(_ => authorized =>
        {
            RenderContentHeader(authorized);
            // Sequence 29 sits between the header's 8 to 28 and the content's numbers from 30 on,
            // keeping the numbers in the order the helpers run.
            authorized.AddMarkupContent(29, "\r\n\r\n");
            RenderContent(authorized);
        }));
        // The NotAuthorized fragment starts at 239, after the last number RenderTimelineCard uses,
        // so it shares no number with the Authorized branch.
        builder.AddAttribute(239, "NotAuthorized", (RenderFragment<AuthenticationState>)(_ => notAuthorized =>
        {
            notAuthorized.OpenComponent<BuiNotAuthorized>(240);
            notAuthorized.AddComponentParameter(241, "Parent", this);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header row with two columns: the localized page heading, tagged PageHeading, and a
    /// breadcrumb whose only parent is Home at "/", with Profile as the current page.
    /// </summary>
    private void RenderContentHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContentHeader>(8);
        builder.AddComponentParameter(9, "Parent", this);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<BuiRow>(11);
            header.AddComponentParameter(12, "Parent", this);
            header.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<BuiColumn>(14);
                row.AddComponentParameter(15, "Parent", this);
                row.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<MgLevel1Heading>(17);
                    column.AddComponentParameter(18, "TestId", "PageHeading");
                    column.AddComponentParameter(19, "Text", _l["Profile"].Value);
                    column.AddComponentParameter(20, "Parent", this);
                    column.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(21, "\r\n");
                row.OpenComponent<BuiColumn>(22);
                row.AddComponentParameter(23, "Parent", this);
                row.AddAttribute(24, "ChildContent", (RenderFragment)(column =>
                {
                    // Built on each render so the Home key follows the current culture; the
                    // LocalizedString converts to its string value to serve as the key.
                    IDictionary<string, string> parentPages = new Dictionary<string, string>
                    {
                        [_l["Home"]] = "/",
                    };
                    column.OpenComponent<BuiBreadcrumb>(25);
                    column.AddComponentParameter(26, "ParentPages", parentPages);
                    column.AddComponentParameter(27, "CurrentPageName", _l["Profile"].Value);
                    column.AddComponentParameter(28, "Parent", this);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Full-width container with a toolbar row on top. Below it, a row is split into a Large-4
    /// column for the profile and About Me cards and a Large-8 column for the timeline; 4 and 8
    /// together make up the 12 grid columns.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiContent>(30);
        builder.AddComponentParameter(31, "Parent", this);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BuiContainer>(33);
            content.AddComponentParameter(34, "IsFullWidth", true);
            content.AddComponentParameter(35, "Parent", this);
            content.AddAttribute(36, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<BuiRow>(37);
                container.AddComponentParameter(38, "Parent", this);
                container.AddAttribute(39, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<BuiColumn>(40);
                    row.AddComponentParameter(41, "Parent", this);
                    // RenderToolbar is passed as the column's child content directly; a method
                    // taking a RenderTreeBuilder converts to a RenderFragment delegate.
                    row.AddAttribute(42, "ChildContent", (RenderFragment)RenderToolbar);
                    row.CloseComponent();
                }));
                container.CloseComponent();
                container.AddMarkupContent(68, "\r\n");
                container.OpenComponent<BuiRow>(69);
                container.AddComponentParameter(70, "Parent", this);
                container.AddAttribute(71, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<BuiColumn>(72);
                    row.AddComponentParameter(73, "SizeColumnGroupings", new List<SizeColumnGrouping> { new SizeColumnGrouping(Size.Large, 4) });
                    row.AddComponentParameter(74, "Parent", this);
                    row.AddAttribute(75, "ChildContent", (RenderFragment)(column =>
                    {
                        RenderProfileCard(column);
                        // The About Me card sits under the profile card and appears only when
                        // AboutMe_IsVisible finds at least one section to show.
                        if (AboutMe_IsVisible)
                        {
                            RenderAboutMeCard(column);
                        }
                    }));
                    row.CloseComponent();
                    row.AddMarkupContent(227, "\r\n");
                    row.OpenComponent<BuiColumn>(228);
                    row.AddComponentParameter(229, "SizeColumnGroupings", new List<SizeColumnGrouping> { new SizeColumnGrouping(Size.Large, 8) });
                    row.AddComponentParameter(230, "Parent", this);
                    row.AddAttribute(231, "ChildContent", (RenderFragment)RenderTimelineCard);
                    row.CloseComponent();
                }));
                container.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Two anchor-style primary buttons in one group, linking to /Profile/Update and /Settings,
    /// each with a fixed Id and TestId and a localized label.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiFormGroup>(43);
        builder.AddComponentParameter(44, "Parent", this);
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(formGroup =>
        {
            formGroup.OpenComponent<BuiButtonGroup>(46);
            formGroup.AddComponentParameter(47, "Parent", this);
            formGroup.AddAttribute(48, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<BuiButton>(49);
                buttons.AddComponentParameter(50, "Id", "ToolbarButton_UpdateProfile");
                buttons.AddComponentParameter(51, "TestId", "ToolbarButton_UpdateProfile_Button");
                buttons.AddComponentParameter(52, "ElementType", ElementType.Anchor);
                buttons.AddComponentParameter(53, "LinkUrl", "/Profile/Update");
                buttons.AddComponentParameter(54, "Style", Style.Primary);
                buttons.AddComponentParameter(55, "Text", _l["Update"].Value);
                buttons.AddComponentParameter(56, "Icon", new FontAwesomeIcon(Icon.UserEdit));
                buttons.AddComponentParameter(57, "Parent", this);
                buttons.CloseComponent();
                buttons.AddMarkupContent(58, "\r\n");
                buttons.OpenComponent<BuiButton>(59);
                buttons.AddComponentParameter(60, "Id", "ToolbarButton_Settings");
                buttons.AddComponentParameter(61, "TestId", "ToolbarButton_Settings_Button");
                buttons.AddComponentParameter(62, "ElementType", ElementType.Anchor);
                buttons.AddComponentParameter(63, "LinkUrl", "/Settings");
                buttons.AddComponentParameter(64, "Style", Style.Primary);
                buttons.AddComponentParameter(65, "Text", _l["Settings"].Value);
                buttons.AddComponentParameter(66, "Icon", new FontAwesomeIcon(Icon.Cog));
                buttons.AddComponentParameter(67, "Parent", this);
                buttons.CloseComponent();
            }));
            formGroup.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Left card with the picture, full name, item counts, the public link and its Share button,
    /// and a link to /Items.
    /// </summary>
    private void RenderProfileCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiCard>(76);
        builder.AddComponentParameter(77, "Parent", this);
        builder.AddAttribute(78, "BodyContent", (RenderFragment)(body =>
        {
            body.OpenElement(79, "div");
            body.AddAttribute(80, "class", "text-center");
            body.OpenElement(81, "img");
            body.AddAttribute(82, "class", "profile-user-img img-fluid img-circle");
            // With no picture URL, the blank picture from the BrameLin.UI.Shared static assets is
            // used; _content/ is the path under which Blazor serves a class library's static
            // files.
            body.AddAttribute(83, "src", _profilePageResponse?.ProfilePictureUrl ?? "_content/BrameLin.UI.Shared/custom/images/blank_profile_picture.png");
            body.AddAttribute(84, "alt", "Profile picture");
            body.AddAttribute(85, "data-toggle", "tooltip");
            body.AddAttribute(86, "title", "Go to Edit Profile to change your profile picture.");
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(87, "\r\n\r\n");
            body.OpenElement(88, "h3");
            body.AddAttribute(89, "class", "profile-username text-center");
            body.AddAttribute(90, "data-testid", "ProfileCard_FirstAndLastName");
            // Joins parts that may be null; null names become empty, so a missing response shows
            // just a single space.
            body.AddContent(91, _profilePageResponse?.FirstName + " " + _profilePageResponse?.LastName);
            body.CloseElement();
            body.AddMarkupContent(92, "\r\n\r\n");
            body.OpenElement(93, "h5");
            body.AddContent(94, _l["My Items"].Value);
            body.CloseElement();
            body.AddMarkupContent(95, "\r\n");
            body.OpenComponent<BuiListGroup>(96);
            body.AddComponentParameter(97, "IsUnbordered", true);
            body.AddComponentParameter(98, "IsFlush", true);
            body.AddComponentParameter(99, "Parent", this);
            body.AddAttribute(100, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<BuiListGroupItem>(101);
                list.AddComponentParameter(102, "Parent", this);
                list.AddAttribute(103, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(104, "strong");
                    item.AddContent(105, _l["Total"].Value);
                    item.CloseElement();
                    item.AddContent(106, " ");
                    item.OpenElement(107, "span");
                    item.AddAttribute(108, "class", "float-right");
                    // The count is passed as an object, and a null from a missing response renders
                    // as nothing.
                    item.AddContent(109, _profilePageResponse?.TotalItems);
                    item.CloseElement();
                }));
                list.CloseComponent();
                list.AddMarkupContent(110, "\r\n");
                list.OpenComponent<BuiListGroupItem>(111);
                list.AddComponentParameter(112, "Parent", this);
                list.AddAttribute(113, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(114, "strong");
                    item.AddContent(115, _l["Purchased"].Value);
                    item.CloseElement();
                    item.AddContent(116, " ");
                    item.OpenElement(117, "span");
                    item.AddAttribute(118, "class", "float-right");
                    item.AddContent(119, _profilePageResponse?.PurchasedItems);
                    item.CloseElement();
                }));
                list.CloseComponent();
                list.AddMarkupContent(120, "\r\n");
                list.OpenComponent<BuiListGroupItem>(121);
                list.AddComponentParameter(122, "Parent", this);
                list.AddAttribute(123, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(124, "strong");
                    item.AddContent(125, _l["Public Link"].Value);
                    item.CloseElement();
                    item.AddMarkupContent(126, "<br>\r\n");
                    item.OpenElement(127, "div");
                    item.OpenComponent<NavLink>(128);
                    // The link both targets and displays PublicLink, so the full address is
                    // visible.
                    item.AddComponentParameter(129, "href", _profilePageResponse?.PublicLink);
                    item.AddAttribute(130, "ChildContent", (RenderFragment)(link => link.AddContent(131, _profilePageResponse?.PublicLink)));
                    item.CloseComponent();
                    item.CloseElement();
                    item.AddMarkupContent(132, "\r\n");
                    item.OpenElement(133, "div");
                    item.AddAttribute(134, "class", "mt-2");
                    item.OpenElement(135, "button");
                    // The callback is created with this component as receiver, so Blazor
                    // re-renders this page once SharePublicLink completes.
                    item.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SharePublicLink));
                    item.AddAttribute(137, "class", "btn btn-primary");
                    item.OpenElement(138, "strong");
                    item.AddContent(139, _l["Share"].Value);
                    item.CloseElement();
                    item.CloseElement();
                    item.CloseElement();
                }));
                list.CloseComponent();
            }));
            body.CloseComponent();
            body.AddMarkupContent(140, "\r\n\r\n");
            body.OpenComponent<NavLink>(141);
            body.AddComponentParameter(142, "href", "/Items");
            // The class goes in as a NavLink parameter; NavLink passes unmatched attributes on to
            // its anchor, which makes View Items a full-width primary button.
            body.AddComponentParameter(143, "class", "btn btn-primary btn-block");
            body.AddAttribute(144, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(145, "b");
                link.AddContent(146, _l["View Items"].Value);
                link.CloseElement();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each section repeats its AboutMe_IsVisible condition, so the card shows only filled-in
    /// parts, in the order birthday, address, phone, additional information, stocking fillers.
    /// </summary>
    private void RenderAboutMeCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiCard>(147);
        builder.AddComponentParameter(148, "Title", _l["About Me"].Value);
        builder.AddComponentParameter(149, "Parent", this);
        builder.AddAttribute(150, "BodyContent", (RenderFragment)(body =>
        {
            if (!string.IsNullOrWhiteSpace(BirthdayText))
            {
                body.OpenComponent<BuiFormGroup>(151);
                body.AddComponentParameter(152, "Parent", this);
                body.AddAttribute(153, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenElement(154, "strong");
                    group.AddAttribute(155, "data-testid", "AboutMe_BirthdayHeading");
                    // The icon is fixed text and goes in as markup; the localized label goes in
                    // through AddContent and is escaped.
                    group.AddMarkupContent(156, "<i class=\"fas fa-birthday-cake mr-1\"></i> ");
                    group.AddContent(157, _l["Birthday"].Value);
                    group.CloseElement();
                    group.AddMarkupContent(158, "\r\n");
                    group.OpenElement(159, "p");
                    group.AddAttribute(160, "data-testid", "AboutMe_BirthdayText");
                    group.AddContent(161, BirthdayText);
                    // The age line is added inside the birthday paragraph only when
                    // BirthdayYearsText returned text, so a failed age calculation leaves just the
                    // date.
                    if (!string.IsNullOrWhiteSpace(BirthdayYearsText))
                    {
                        group.OpenElement(162, "p");
                        group.AddAttribute(163, "class", "text-sm");
                        group.AddAttribute(164, "data-testid", "AboutMe_BirthdayYearsOldText");
                        group.AddContent(165, BirthdayYearsText);
                        group.CloseElement();
                    }
                    group.CloseElement();
                }));
                body.CloseComponent();
            }

            if (!string.IsNullOrWhiteSpace(_profilePageResponse?.Address))
            {
                body.OpenComponent<BuiFormGroup>(166);
                body.AddComponentParameter(167, "Parent", this);
                body.AddAttribute(168, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenElement(169, "strong");
                    group.AddAttribute(170, "data-testid", "AboutMe_AddressHeading");
                    group.AddMarkupContent(171, "<i class=\"fas fa-map-marker-alt mr-1\"></i> ");
                    group.AddContent(172, _l["Address"].Value);
                    group.CloseElement();
                    group.AddMarkupContent(173, "\r\n");
                    group.OpenElement(174, "p");
                    group.AddAttribute(175, "data-testid", "AboutMe_AddressText");
                    // Added through AddContent, so any markup characters in the address are
                    // escaped and shown as text.
                    group.AddContent(176, _profilePageResponse.Address);
                    group.CloseElement();
                }));
                body.CloseComponent();
            }

            if (!string.IsNullOrWhiteSpace(_profilePageResponse?.PhoneNumber))
            {
                body.OpenComponent<BuiFormGroup>(177);
                body.AddComponentParameter(178, "Parent", this);
                body.AddAttribute(179, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenElement(180, "strong");
                    group.AddAttribute(181, "data-testid", "AboutMe_PhoneNumberHeading");
                    group.AddMarkupContent(182, "<i class=\"fas fa-phone mr-1\"></i> ");
                    group.AddContent(183, _l["Phone Number"].Value);
                    group.CloseElement();
                    group.AddMarkupContent(184, "\r\n");
                    group.OpenElement(185, "p");
                    group.AddAttribute(186, "data-testid", "AboutMe_PhoneNumberText");
                    group.OpenElement(187, "a");
                    // The number goes into a tel: link unchanged, so tapping it on a phone starts
                    // a call to exactly the stored text.
                    group.AddAttribute(188, "href", "tel:" + _profilePageResponse.PhoneNumber);
                    group.AddContent(189, _profilePageResponse.PhoneNumber);
                    group.CloseElement();
                    group.CloseElement();
                }));
                body.CloseComponent();
            }

            // Same null-and-empty check as in AboutMe_IsVisible.
            if (_profilePageResponse != null && _profilePageResponse.AdditionalInformation.Any())
            {
                body.OpenComponent<BuiFormGroup>(190);
                body.AddComponentParameter(191, "Parent", this);
                body.AddAttribute(192, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenElement(193, "strong");
                    group.AddMarkupContent(194, "<i class=\"fas fa-info mr-1\"></i> ");
                    group.AddContent(195, _l["Additional Information"].Value);
                    group.CloseElement();
                    group.AddMarkupContent(196, "\r\n");
                    group.OpenComponent<BuiListGroup>(197);
                    group.AddComponentParameter(198, "IsUnbordered", true);
                    group.AddComponentParameter(199, "IsFlush", true);
                    group.AddComponentParameter(200, "Parent", this);
                    group.AddAttribute(201, "ChildContent", (RenderFragment)(list =>
                    {
                        // Each pair renders as a list item with the key in bold above the value.
                        // Every item reuses sequence numbers 202 to 210, which Blazor allows
                        // inside a loop; with no key set, items are matched between renders by
                        // position.
                        foreach (var additionalInformation in _profilePageResponse.AdditionalInformation)
                        {
                            list.OpenComponent<BuiListGroupItem>(202);
                            list.AddComponentParameter(203, "Parent", this);
                            list.AddAttribute(204, "ChildContent", (RenderFragment)(item =>
                            {
                                item.OpenElement(205, "strong");
                                item.OpenElement(206, "p");
                                item.AddContent(207, additionalInformation.Key);
                                item.CloseElement();
                                item.CloseElement();
                                item.AddMarkupContent(208, "\r\n");
                                item.OpenElement(209, "p");
                                item.AddContent(210, additionalInformation.Value);
                                item.CloseElement();
                            }));
                            list.CloseComponent();
                        }
                    }));
                    group.CloseComponent();
                }));
                body.CloseComponent();
            }

            if (_profilePageResponse != null && _profilePageResponse.StockingFillers.Any())
            {
                body.OpenComponent<BuiFormGroup>(211);
                body.AddComponentParameter(212, "Parent", this);
                body.AddAttribute(213, "ChildContent", (RenderFragment)(group =>
                {
                    group.OpenElement(214, "strong");
                    group.AddMarkupContent(215, "<i class=\"fas fa-socks mr-1\"></i> ");
                    group.AddContent(216, _l["Stocking Fillers"].Value);
                    group.CloseElement();
                    group.AddMarkupContent(217, "\r\n");
                    group.OpenComponent<BuiListGroup>(218);
                    group.AddComponentParameter(219, "IsUnbordered", true);
                    group.AddComponentParameter(220, "IsFlush", true);
                    group.AddComponentParameter(221, "Parent", this);
                    group.AddAttribute(222, "ChildContent", (RenderFragment)(list =>
                    {
                        // One list item per stocking filler string, in the response's order.
                        foreach (var stockingFiller in _profilePageResponse.StockingFillers)
                        {
                            list.OpenComponent<BuiListGroupItem>(223);
                            list.AddComponentParameter(224, "Parent", this);
                            list.AddAttribute(225, "ChildContent", (RenderFragment)(item => item.AddContent(226, stockingFiller)));
                            list.CloseComponent();
                        }
                    }));
                    group.CloseComponent();
                }));
                body.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Right card: hands the whole TimelineEvents dictionary, already grouped and formatted during
    /// initialization, to BuiTimeline.
    /// </summary>
    private void RenderTimelineCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BuiCard>(232);
        builder.AddComponentParameter(233, "Title", _l["Timeline"].Value);
        builder.AddComponentParameter(234, "Parent", this);
        builder.AddAttribute(235, "BodyContent", (RenderFragment)(body =>
        {
            body.OpenComponent<BuiTimeline>(236);
            // The same dictionary instance filled at load time is passed on every render.
            body.AddComponentParameter(237, "TimeLineEvents", TimelineEvents);
            body.AddComponentParameter(238, "Parent", this);
            body.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
