/*
 * Renders the header of a public profile page. Until the sign-in check finishes it shows a loading
 * indicator, and after that it shows a row with the person's name as a heading beside a column of
 * controls. OnInitializedAsync asks the auth token service whether a valid access token exists and
 * stores the answer in _isSignedIn. BuildRenderTree reads that field to decide whether a Back
 * button appears. The Home and Back buttons go through HandleHomeNavigation and
 * HandleBackNavigation, while the help button is a plain anchor that opens in a new window.
 */
using Base.UI.Components.AdminLTE.ContentHeader;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.ButtonGroup;
using Base.UI.Components.Bootstrap.Layout.Column;
using Base.UI.Components.Bootstrap.Layout.Row;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.ConnectivityIndicator;
using Base.UI.Components.MivoTor.Headings;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Icons.FontAwesomeIcon;
using Base.UI.Localization;
using Base.UI.Services.AuthTokenService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BrameLin.UI.Shared.Localization;
using SharedResource = BrameLin.UI.Shared.Localization.SharedResource;

namespace BrameLin.UI.Shared.Features.Public.Profile.Header;
/// <summary>
/// FirstName and LastName are the only inputs, and both are shown verbatim in the heading.
/// </summary>
public class NbsHeader : MgBaseComponent
{
	[Inject] private IAuthTokenService _authTokenService { get; set; }
	[Inject] private IJSRuntime _jsRuntime { get; set; }
	[Inject] private NavigationManager _navigationManager { get; set; }
	[Inject] private IStringLocalizer<SharedResource> _l { get; set; }

	[Parameter, EditorRequired] public string FirstName { get; set; }
	[Parameter, EditorRequired] public string LastName { get; set; }

	/// <summary>
	/// Starts false and is only ever set to true, by the token check in OnInitializedAsync; it
	/// decides whether the Back button is rendered.
	/// </summary>
	private bool _isSignedIn;

	protected override async Task OnInitializedAsync()
	{
		// The check runs only while IsLoading is still set, so a component already out of the
		// loading state skips the token lookup and keeps _isSignedIn false.
		if (IsLoading)
		{
			var isSignedIn = await _authTokenService.HasValidAccessToken();
			if (isSignedIn)
				_isSignedIn = true;

			// Cleared whether or not a token was found; if HasValidAccessToken throws, this line
			// is not reached and the loading indicator stays.
			IsLoading = false;
		}
	}

	private void HandleHomeNavigation()
	{
		// Client-side navigation to the site root; forceLoad false keeps the running app instead
		// of reloading the page from the server.
		_navigationManager.NavigateTo("/", forceLoad: false);
	}

	private async Task HandleBackNavigation()
	{
		try
		{
			// With more than one history entry the script steps back; otherwise, for example on a
			// page opened directly in a new tab with history length 1, it goes to the root, so
			// Back always has a target.
			await _jsRuntime.InvokeVoidAsync("eval", @"
                if (window.history.length > 1) {
                    window.history.back();
                } else {
                    window.location.href = '/';
                }
                ");
		}
		catch
		{
			// Fallback to home navigation if JavaScript interop fails
			_navigationManager.NavigateTo("/", forceLoad: false);
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Sequence numbers in this tree are fixed literals so the renderer can match frames
		// between renders; keep each one unique and unchanged when editing.
		if (IsLoading)
		{
			builder.OpenComponent<MgLoadingIndicator>(0);
			builder.AddComponentParameter(1, "Parent", this);
			builder.CloseComponent();
			return;
		}

		builder.OpenComponent<BuiContentHeader>(2);
		builder.AddComponentParameter(3, "Parent", this);
		builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(header =>
		{
			header.OpenComponent<BuiRow>(5);
			header.AddComponentParameter(6, "Parent", this);
			header.AddComponentParameter(7, "ChildContent", (RenderFragment)(row =>
			{
				row.OpenComponent<BuiColumn>(8);
				row.AddComponentParameter(9, "Parent", this);
				row.AddComponentParameter(10, "ChildContent", (RenderFragment)(column =>
				{
					column.OpenComponent<MgLevel1Heading>(11);
					column.AddComponentParameter(12, "TestId", "PageHeader");
					// The localized text is appended directly after LastName with no separator, so
					// any space or apostrophe must come from the resource value; e.g. FirstName
					// "Jo" and LastName "Doe" give "Jo Doe" followed immediately by that text.
					column.AddComponentParameter(13, "Text", $"{FirstName} {LastName}{_l["s Public Page"]}");
					column.AddComponentParameter(14, "Parent", this);
					column.CloseComponent();
				}));
				row.CloseComponent();

				row.OpenComponent<BuiColumn>(16);
				row.AddComponentParameter(17, "Parent", this);
				row.AddComponentParameter(18, "ChildContent", (RenderFragment)(column =>
				{
					column.OpenElement(19, "div");
					column.AddAttribute(20, "class", "text-right pr-2 public-header-controls");

					column.OpenElement(22, "div");
					column.AddAttribute(23, "class", "d-flex align-items-center w-100 mb-1 public-header-top-row");
					column.OpenComponent<MgConnectivityIndicator>(25);
					column.AddComponentParameter(26, "Parent", null);
					column.CloseComponent();
					column.OpenElement(28, "div");
					column.AddAttribute(29, "class", "ml-auto flex-shrink-0 public-header-culture-wrap");
					column.OpenComponent<CultureSelector>(31);
					column.AddComponentParameter(32, "Variant", "public");
					column.AddComponentParameter(33, "Parent", this);
					column.CloseComponent();
					column.CloseElement();
					column.CloseElement();

					column.OpenComponent<BuiButtonGroup>(35);
					column.AddComponentParameter(36, "Parent", this);
					column.AddComponentParameter(37, "ChildContent", (RenderFragment)(buttons =>
					{
						// Back appears only for signed-in visitors; anonymous visitors get just
						// Home and help.
						if (_isSignedIn)
						{
							buttons.OpenComponent<BuiButton>(38);
							buttons.AddComponentParameter(39, "ElementType", ElementType.Button);
							buttons.AddComponentParameter(40, "Style", Style.Secondary);
							buttons.AddComponentParameter(41, "Icon", new FontAwesomeIcon(Icon.ArrowLeft));
							buttons.AddComponentParameter(42, "Text", (string)_l["Back"]);
							// The callback is typed to string to match the button's
							// OnClickCallback, but both navigation handlers ignore the argument.
							buttons.AddComponentParameter(43, "OnClickCallback", EventCallback.Factory.Create<string>(this, HandleBackNavigation));
							buttons.AddComponentParameter(44, "Parent", this);
							buttons.CloseComponent();
						}

						buttons.OpenComponent<BuiButton>(45);
						buttons.AddComponentParameter(46, "ElementType", ElementType.Button);
						buttons.AddComponentParameter(47, "Style", Style.Secondary);
						buttons.AddComponentParameter(48, "Icon", new FontAwesomeIcon(Icon.House));
						buttons.AddComponentParameter(49, "Text", (string)_l["Home"]);
						buttons.AddComponentParameter(50, "OnClickCallback", EventCallback.Factory.Create<string>(this, HandleHomeNavigation));
						buttons.AddComponentParameter(51, "Parent", this);
						buttons.CloseComponent();

						buttons.OpenComponent<BuiButton>(53);
						// Rendered as an anchor rather than a button, so it links out without a
						// click handler and opens in a new window.
						buttons.AddComponentParameter(54, "ElementType", ElementType.Anchor);
						buttons.AddComponentParameter(55, "LinkUrl", "https://www.producthelp.example/help/");
						buttons.AddComponentParameter(56, "Style", Style.Secondary);
						buttons.AddComponentParameter(57, "Icon", new FontAwesomeIcon(Icon.QuestionCircle));
						buttons.AddComponentParameter(58, "Text", (string)_l["Need Help?"]);
						buttons.AddComponentParameter(59, "OpenInNewWindow", true);
						buttons.AddComponentParameter(60, "Parent", this);
						buttons.CloseComponent();
					}));
					column.CloseComponent();

					column.CloseElement();
				}));
				row.CloseComponent();
			}));
			header.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
