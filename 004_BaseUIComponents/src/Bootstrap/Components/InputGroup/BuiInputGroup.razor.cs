/*
 * Renders a Bootstrap input-group div with an optional label above it and optional prepend and
 * append wrappers around ChildContent, all inside MgBaseErrorBoundary with itself as Parent. Id
 * falls back to Label, so the label's for attribute points at the group div.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.InputGroup;

public class BuiInputGroup : MgBaseComponent
{
    private string? _id;

    /// <summary>
    /// A non-blank explicit Id comes first, then the label text; with neither, null is returned and
    /// no id is rendered.
    /// </summary>
    [Parameter]
    public new string? Id
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_id))
                return _id;

            if (!string.IsNullOrWhiteSpace(Label))
                return Label;

            return null;
        }
        set => _id = value;
    }

    [Parameter] public string? Label { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public RenderFragment? PrependContent { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? AppendContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            if (!string.IsNullOrWhiteSpace(Label))
            {
                content.OpenElement(3, "label");
                content.AddAttribute(4, "for", Id);
                content.AddAttribute(5, "data-testid", TestId + "_Label");
                content.AddContent(6, Label);
                content.CloseElement();
            }

            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "input-group");
            content.AddAttribute(9, "id", Id);
            content.AddAttribute(10, "data-testid", TestId);
            // AdditionalAttributes are splatted after id, class and data-testid, so under Blazor's
            // rule that the later attribute of a name wins, a class given here replaces
            // input-group.
            content.AddMultipleAttributes(11, AdditionalAttributes);

            // The prepend and append wrapper divs are emitted only when content is given, so a
            // group without them has no empty wrappers.
            if (PrependContent != null)
            {
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "input-group-prepend");
                content.AddContent(14, PrependContent);
                content.CloseElement();
            }

            content.AddContent(15, ChildContent);

            if (AppendContent != null)
            {
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "input-group-append");
                content.AddContent(18, AppendContent);
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
