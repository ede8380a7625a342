using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Card.Link;

/// <summary>
/// Represents a UI component that renders an anchor (hyperlink) element with specified URL and link text.
/// </summary>
/// <remarks>Use this component to display styled hyperlinks that navigate to external or internal resources.
/// The URL and text parameters must be provided for the link to be rendered. This component is typically used within
/// Blazor layouts or page markup to provide navigation options.</remarks>
public class BuiLink : MgBaseComponent
{
	/// <summary>
	/// The link element.
	/// </summary>
	[Parameter, EditorRequired] public string Url { get; set; }

	/// <summary>
	/// The text element.
	/// </summary>
	[Parameter, EditorRequired] public string Text { get; set; }

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MgBaseErrorBoundary>(0);
		// The error boundary receives this link as its Parent.
		__builder.AddComponentParameter(1, "Parent", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(3, "a");
			// Url is written to href unchanged. A null Url leaves the anchor without an href.
			__builder2.AddAttribute(4, "href", Url);
			__builder2.AddAttribute(5, "class", "card-link");
			// Text is encoded as text, so markup in it is not parsed.
			__builder2.AddContent(6, Text);
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
