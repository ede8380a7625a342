/*
 * Renders a single tag as a list-group button with a pill showing how many items carry it.
 * Clicking flips a local copy of the selection and reports the tag id with the new value through
 * TagSelected. The next parameter set resets that copy from Selected.
 */
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrameLin.UI.Shared.Features.Public.Profile.Items.Tags.Tag;
public class NbsTag : MgBaseComponent
{
	[Parameter, EditorRequired] public EventCallback<(Guid, bool)> TagSelected { get; set; }
	[Parameter, EditorRequired] public Guid Id { get; set; }
	[Parameter, EditorRequired] public string Name { get; set; }
	[Parameter, EditorRequired] public int ItemCount { get; set; }
	[Parameter] public bool Selected { get; set; }

	private bool _selected;

	protected override void OnParametersSet()
	{
		// Re-copied on every parameter set, so the parent's value overrides any local toggle.
		_selected = Selected;
		IsLoading = false;
	}

    private async Task SelectTag()
    {
        // Flips from the local copy, so two clicks before the parent responds send true and then
        // false.
        _selected = !_selected;
        await TagSelected.InvokeAsync((Id, _selected));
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

		builder.OpenComponent<BuiButton>(2);
		builder.AddComponentParameter(3, "TestId", $"Tag_Button_{Id}");
		builder.AddComponentParameter(4, "Text", Name);
		builder.AddComponentParameter(5, "OnClickCallback", EventCallback.Factory.Create<string>(this, SelectTag));
		// The active class follows the Selected parameter, not _selected, so the highlight changes
		// when the parent renders again with the new value; unselected tags get an empty class
		// entry.
		builder.AddComponentParameter(6, "AdditionalClasses", new[]
		{
			"list-group-item", "d-flex", "justify-content-between", "align-items-center", "list-group-item-action",
			Selected ? "active" : string.Empty
		});
		builder.AddComponentParameter(7, "Parent", this);
		builder.AddComponentParameter(8, "AfterTextContent", (RenderFragment)(content =>
		{
			content.OpenElement(9, "span");
			content.AddAttribute(10, "class", "badge badge-primary badge-pill");
			// The singular is used only for exactly 1: a count of 1 gives "1 item", while 0 or 3
			// give "0 items" or "3 items"; this text is not localized.
			content.AddContent(11, ItemCount == 1 ? $"{ItemCount} item" : $"{ItemCount} items");
			content.CloseElement();
		}));
		builder.CloseComponent();
	}
}
