/*
 * Renders one item of a public profile as a card wrapped in a link to that item's page under the
 * owner's user name. OnParametersSet checks both required parameters before clearing IsLoading, so
 * bad input throws instead of rendering. The card body shows a localized Purchased or Not
 * Purchased label, depending on whether anyone has bought the item.
 */
using Base.UI.Components.Bootstrap.Components.Card.Card;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Public.Profile.Items.Item;
public class NbsItem : MgBaseComponent
{
	[Inject] private IStringLocalizer<SharedResource> _l { get; set; }

	[Parameter, EditorRequired] public string UserName { get; set; }
	[Parameter, EditorRequired] public ProfilePageResponse.Item Item { get; set; }
    protected override void OnParametersSet()
    {
		// Throws ArgumentException for a null, empty or whitespace UserName and
		// ArgumentNullException for a null Item, before IsLoading is cleared.
		ArgumentException.ThrowIfNullOrWhiteSpace(UserName);
		ArgumentNullException.ThrowIfNull(Item);
		IsLoading = false;
    }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (IsLoading)
		{
			builder.OpenComponent<MgLoadingIndicator>(0);
			builder.AddComponentParameter(1, "Parent", this);
			builder.CloseComponent();
			return;
		}

		builder.OpenComponent<NavLink>(2);
		// E.g. UserName "jo" gives /Public/jo/ followed by the item id; the user name is inserted
		// as given, without escaping.
		builder.AddComponentParameter(3, "href", $"/Public/{UserName}/{Item.Id}");
		builder.AddComponentParameter(4, "data-testid", $"Item_Link_{Item.Id}");
		builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(link =>
		{
			link.OpenComponent<BuiCard>(6);
			link.AddComponentParameter(7, "Title", Item.Name);
			link.AddComponentParameter(8, "Parent", this);
			link.AddComponentParameter(9, "BodyContent", (RenderFragment)(body =>
			{
				// Any purchaser id counts as purchased and an empty list shows Not Purchased; the
				// early return keeps the two labels mutually exclusive.
				if (Item.PurchasedByUserIds.Any())
				{
					body.OpenElement(10, "span");
					body.AddContent(11, (string)_l["Purchased"]);
					body.CloseElement();
					return;
				}

				body.OpenElement(12, "span");
				body.AddContent(13, (string)_l["Not Purchased"]);
				body.CloseElement();
			}));
			link.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
