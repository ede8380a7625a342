/*
 * Shows a list of tag buttons whose selection is owned by the parent. The parent passes Tags and
 * SelectedTags in and receives the new selection through SelectedTagsChanged. OnParametersSet
 * rebuilds private TagModel copies from those parameters. Each NbsTag child reports toggles
 * through the _tagSelected callback, which updates the matching copy and sends the parent the ids
 * of every selected tag. Because the copies are rebuilt on each parameter set, a toggle lasts only
 * if the parent passes the updated selection back in SelectedTags.
 */
using Base.UI.Components.Bootstrap.Components.ListGroup;
using Base.UI.Components.MivoTor;
using Base.UI.Components.MivoTor.LoadingIndicator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using BrameLin.Shared.Features.Public.Profile.Contracts.Responses;
using BrameLin.UI.Shared.Features.Public.Profile.Items.Tags.Tag;

namespace BrameLin.UI.Shared.Features.Public.Profile.Items.Tags;
public class NbsTags : MgBaseComponent
{
	[Parameter, EditorRequired] public EventCallback<List<Guid>> SelectedTagsChanged { get; set; }

    private EventCallback<(Guid Id, bool Selected)> _tagSelected;

    protected override void OnInitialized()
    {
        // Created once at initialization and shared by every child, so each click looks up its tag
        // by id in whatever _tags holds at that moment.
        _tagSelected = EventCallback.Factory.Create<(Guid Id, bool Selected)>(this, async tuple =>
        {
            // First throws InvalidOperationException if the id is no longer in _tags, for example
            // after Tags changed between render and click.
            _tags.First(t => t.Id == tuple.Id).Selected = tuple.Selected;
            // Sends the full selection in Tags order, not just the change; e.g. with tags A, B, C
            // and B selected, clicking A sends [A, B].
            await SelectedTagsChanged.InvokeAsync(_tags.Where(t => t.Selected).Select(t => t.Id).ToList());
        });
    }

	[Parameter, EditorRequired]
    public IEnumerable<ProfilePageResponse.Tag> Tags { get; set; } = [];
	[Parameter, EditorRequired] public IEnumerable<Guid> SelectedTags { get; set; } = [];

	/// <summary>
	/// Mutable working copy of Tags; the Selected flags here are what the toggle callback reports.
	/// </summary>
	private List<TagModel> _tags = [];

    private class TagModel
	{
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int ItemCount { get; set; }
        public bool Selected { get; set; }
    }

	protected override void OnParametersSet()
	{
        // Replaces every model, discarding toggles not yet reflected back in SelectedTags; an
        // empty Tags gives an empty list.
        _tags = Tags.Select(t => new TagModel
        {
            Id = t.Id,
            Name = t.Name,
            ItemCount = t.ItemCount,
            Selected = SelectedTags.Contains(t.Id)
        }).ToList();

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

        builder.OpenComponent<BuiListGroup>(2);
        builder.AddComponentParameter(3, "Parent", this);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var tag in _tags)
            {
                content.OpenComponent<NbsTag>(5);
                content.AddComponentParameter(6, "Id", tag.Id);
                content.AddComponentParameter(7, "Name", tag.Name);
                content.AddComponentParameter(8, "ItemCount", tag.ItemCount);
                content.AddComponentParameter(9, "Selected", tag.Selected);
                // Wraps the shared callback with this component as receiver, so this component
                // re-renders after a child's toggle.
                content.AddComponentParameter(10, "TagSelected", EventCallback.Factory.Create<(Guid, bool)>(this, _tagSelected));
                content.AddComponentParameter(11, "Parent", this);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
