using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Card.Paragraph;

/// <summary>
/// Represents a UI component that renders paragraph text inside a div container.
/// </summary>
/// <remarks>Use this component to display formatted paragraph content as part of a Blazor application's layout.
/// The component uses the specified text parameter to generate the paragraph output and can be further styled or
/// composed with other components as needed.</remarks>
public class BuiParagraph : MgBaseComponent
{
	/// <summary>
	/// The text element.
	/// </summary>
	[Parameter] public string Text { get; set; }

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// The error boundary receives this paragraph as its Parent.
		__builder.OpenComponent<MgBaseErrorBoundary>(0);
		__builder.AddComponentParameter(1, "Parent", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(3, "p");
			__builder2.AddAttribute(4, "class", "card-text");
			// Text is added as text, not markup, so any HTML in it shows literally. A null Text
			// gives an empty paragraph.
			__builder2.AddContent(5, Text);
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
