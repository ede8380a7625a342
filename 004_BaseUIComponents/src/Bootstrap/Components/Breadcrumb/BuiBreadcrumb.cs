/*
 * Renders an ol breadcrumb trail floated right, with one linked item per ParentPages entry in the
 * dictionary's enumeration order, followed by an active, unlinked item for CurrentPageName. All
 * markup goes through an MgBaseErrorBoundary with this component as Parent.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Breadcrumb;

/// <summary>
/// Breadcrumb can be used standalone.
/// </summary>
public class BuiBreadcrumb: MgBaseComponent
{
    /// <summary>
    /// Each key is both the link text and the data-testid suffix, and each value is the href, e.g.
    /// "Home" → "/" renders a link to "/" with data-testid "Breadcrumb_Home".
    /// </summary>
    [Parameter]
    public IDictionary<string, string> ParentPages { get; init; }
    
    [Parameter]
    [EditorRequired]
    public string CurrentPageName { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "ol");
        builder.AddAttribute(4, "class", "breadcrumb float-right");
        // A null ParentPages yields only the current-page item.
        if (ParentPages != null)
        {
            foreach (KeyValuePair<string, string> page in ParentPages)
            {
                builder.OpenElement(5, "li");
                builder.AddAttribute(6, "class", "breadcrumb-item");
                builder.AddAttribute(7, "data-testid", "Breadcrumb_" + page.Key);
                builder.OpenElement(8, "a");
                builder.AddAttribute(9, "href", page.Value);
                builder.AddContent(10, page.Key);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // A blank or whitespace CurrentPageName adds no active item, so the list may render empty.
        if (!string.IsNullOrWhiteSpace(CurrentPageName))
        {
            builder.OpenElement(11, "li");
            builder.AddAttribute(12, "class", "breadcrumb-item active");
            builder.AddAttribute(13, "data-testid", "Breadcrumb_" + CurrentPageName);
            builder.AddContent(14, CurrentPageName);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
