using System.Collections.Generic;
using System.Linq;
using Base.UI.Components.Bootstrap.Utilities.Spacing;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.FormGroup;

/// <summary>
/// Represents a form group component for Blazor applications that combines Bootstrap styling with optional extensibility
/// through additional classes, identifiers, and test hooks.
/// </summary>
/// <remarks>Use BuiFormGroup to wrap input controls and labels, providing a consistent layout and styling for
/// forms. The component supports additional CSS classes, unique identifiers, spacing utilities, and test identifiers,
/// making it suitable for both general and automated testing scenarios. All parameters are optional except for child
/// content, allowing flexible integration into various form structures.</remarks>
public class BuiFormGroup : MgBaseComponent
{
	/// <summary>
	/// The id of the form group element.
	/// </summary>
	[Parameter] public string Id { get; set; }

	/// <summary>
	/// Used to apply additional classes to the form group element.
	/// </summary>
	[Parameter] public IEnumerable<string> AdditionalClasses { get; set; } = [];

	/// <summary>
	/// The inner content of the form group element.
	/// </summary>
	[Parameter] public RenderFragment ChildContent { get; set; }

	/// <summary>
	/// Adds a data-testid attribute to the form group element. Useful for end to end testing.
	/// </summary>
	[Parameter] public string TestId { get; set; }

	/// <summary>
	/// Spacings of the form group element.
	/// </summary>
	[Parameter] public List<Base.UI.Components.Bootstrap.Utilities.Spacing.Spacing> Spacings { get; set; }

	/// <summary>
	/// The CSS classes of the form group element.
	/// </summary>
	private string Classes
	{
		// Builds "form-group", then AdditionalClasses, then spacing classes, joined by spaces. For
		// example, AdditionalClasses ["row"] and one spacing with class "mt-2" give "form-group
		// row mt-2".
		get
		{
			// AdditionalClasses must not be null. Spreading a null sequence throws, and the []
			// default only covers an unset parameter.
			List<string> classes =
			[
				"form-group",
				.. AdditionalClasses
			];
			// A null Spacings adds nothing. Duplicate classes are kept as given.
			if (Spacings != null) classes.AddRange(Spacings.Select(spacing => spacing.Class));

			return string.Join(' ', classes);
		}
	}

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MgBaseErrorBoundary>(0);
		__builder.AddComponentParameter(1, "Parent", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(3, "div");
			__builder2.AddAttribute(4, "id", Id);
			__builder2.AddAttribute(5, "data-testId", TestId);
			__builder2.AddAttribute(6, "class", Classes);
			// A null ChildContent renders an empty div.
			__builder2.AddContent(7, ChildContent);
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
