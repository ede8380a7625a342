using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Card.Card;

/// <summary>
/// Represents a configurable card component with optional header, body, footer, and images.
/// </summary>
/// <remarks>Use BuiCard to render Bootstrap-styled cards with flexible content sections. Content sections and
/// images are only rendered if their corresponding properties are set. Collapsible behavior can be enabled for
/// interactive cards.</remarks>
public class BuiCard : MgBaseComponent
{
	/// <summary>
	/// Scope marker that every element here carries so the component's scoped styles apply. The
	/// same value is also written literally inside the markup string for the line break under the
	/// title, so both must change together.
	/// </summary>
	private const string ScopedAttributeName = "b-gjz0uw10tc";

	/// <summary>
	/// The title of the card.
	/// </summary>
	[Parameter] public string Title { get; set; } = null;

	/// <summary>
	/// The subtitle of the card.
	/// </summary>
	[Parameter] public string SubTitle { get; set; } = null;

	/// <summary>
	/// The body content of the card.
	/// </summary>
	[Parameter] public RenderFragment BodyContent { get; set; } = null;

	/// <summary>
	/// The footer content of the card.
	/// </summary>
	[Parameter] public RenderFragment FooterContent { get; set; } = null;

	/// <summary>
	/// The top image source of the card.
	/// </summary>
	[Parameter] public string ImageTopSource { get; set; } = null;

	/// <summary>
	/// The top image alternative text of the card.
	/// </summary>
	[Parameter] public string ImageTopAlternativeText { get; set; }

	/// <summary>
	/// The bottom image source of the card.
	/// </summary>
	[Parameter] public string ImageBottomSource { get; set; } = null;

	/// <summary>
	/// The bottom image alternative text of the card.
	/// </summary>
	[Parameter] public string ImageBottomAlternativeText { get; set; }

	/// <summary>
	/// The identifier of the card element.
	/// </summary>
	[Parameter] public string Id { get; set; }

	/// <summary>
	/// Adds a data-testid attribute to the card element. Useful for end to end testing.
	/// </summary>
	[Parameter] public string TestId { get; set; }

	/// <summary>
	/// Used to apply additional classes to the body element.
	/// </summary>
	[Parameter] public string BodyClasses { get; set; } = string.Empty;

	/// <summary>
	/// Indicates whether the card is collapsable.
	/// </summary>
	[Parameter] public bool IsCollapsable { get; set; } = false;

	/// <summary>
	/// Indicates whether the collapsable card starts hidden.
	/// </summary>
	[Parameter] public bool StartCollapsed { get; set; } = false;

	/// <summary>
	/// Indicates whether the card instance have height 100%.
	/// </summary>
	[Parameter] public bool FillHeight { get; set; } = false;

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MgBaseErrorBoundary>(0);
		__builder.AddComponentParameter(1, "Parent", this);
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(3, "div");
			__builder2.AddAttribute(4, "class", "card " + (FillHeight ? "h-100" : string.Empty));
			__builder2.AddAttribute(5, "id", Id);
			__builder2.AddAttribute(6, "data-testid", TestId);
			// A name-only attribute renders as a bare attribute with no value.
			__builder2.AddAttribute(7, ScopedAttributeName);

			// Checked against null, not empty. The top image is not in the collapse target, so it
			// stays visible when the card is collapsed.
			if (ImageTopSource != null)
			{
				__builder2.OpenElement(8, "img");
				__builder2.AddAttribute(9, "src", ImageTopSource);
				__builder2.AddAttribute(10, "class", "card-img-top");
				__builder2.AddAttribute(11, "alt", ImageTopAlternativeText);
				__builder2.AddAttribute(12, "data-testid", "ImageTop");
				__builder2.AddAttribute(13, ScopedAttributeName);
				__builder2.CloseElement();
			}

			// A collapsible card always gets a header. Without a Title that header is empty and
			// has no toggle button.
			if (!string.IsNullOrEmpty(Title) || IsCollapsable)
			{
				__builder2.OpenElement(14, "div");
				__builder2.AddAttribute(15, "class", "card-header");
				__builder2.AddAttribute(16, ScopedAttributeName);

				if (!string.IsNullOrEmpty(Title))
				{
					if (IsCollapsable)
					{
						__builder2.OpenElement(17, "button");
						__builder2.AddAttribute(18, "class", "btn btn-link btn-block text-left");
						__builder2.AddAttribute(19, "type", "button");
						__builder2.AddAttribute(20, "data-toggle", "collapse");
						// Selectors are built from Id. For example, Id "Orders" targets
						// "#Orders_BodyContent, #Orders_FooterContent, #Orders_ImageBottom". Id
						// must be set and unique on the page for the toggle to hit only this card.
						// Sections that are not rendered simply match nothing.
						__builder2.AddAttribute(21, "data-target", $"#{Id}_BodyContent, #{Id}_FooterContent, #{Id}_ImageBottom");
						__builder2.AddAttribute(22, ScopedAttributeName);

						__builder2.OpenElement(23, "h3");
						__builder2.AddAttribute(24, "class", "card-title");
						__builder2.AddAttribute(25, "data-testid", "CardTitle");
						__builder2.AddAttribute(26, ScopedAttributeName);
						__builder2.AddContent(27, Title);
						__builder2.CloseElement();

						__builder2.CloseElement();
					}
					else
					{
						__builder2.OpenElement(28, "h3");
						__builder2.AddAttribute(29, "class", "card-title");
						__builder2.AddAttribute(30, "data-testid", "CardTitle");
						__builder2.AddAttribute(31, ScopedAttributeName);
						__builder2.AddContent(32, Title);
						__builder2.CloseElement();
					}

					if (!string.IsNullOrEmpty(SubTitle))
					{
						// The subtitle only appears under a non-empty Title.
						__builder2.AddMarkupContent(33, "<br b-gjz0uw10tc>\r\n                    ");
						__builder2.OpenElement(34, "h4");
						__builder2.AddAttribute(35, "class", "card-title card-subtitle");
						__builder2.AddAttribute(36, "data-testid", "CardSubTitle");
						__builder2.AddAttribute(37, ScopedAttributeName);
						__builder2.AddContent(38, SubTitle);
						__builder2.CloseElement();
					}
				}

				__builder2.CloseElement();
			}

			if (BodyContent != null)
			{
				__builder2.OpenElement(39, "div");
				__builder2.AddAttribute(40, "id", Id + "_BodyContent");
				// The body always carries "collapse". "show" is added unless StartCollapsed, so
				// StartCollapsed hides body, footer and bottom image even when IsCollapsable is
				// false.
				__builder2.AddAttribute(41, "class", "card-body " + BodyClasses + " collapse " + (StartCollapsed ? string.Empty : "show"));
				__builder2.AddAttribute(42, "data-testid", "CardBody");
				__builder2.AddAttribute(43, ScopedAttributeName);
				__builder2.AddContent(44, BodyContent);
				__builder2.CloseElement();
			}

			if (FooterContent != null)
			{
				__builder2.OpenElement(45, "div");
				__builder2.AddAttribute(46, "id", Id + "_FooterContent");
				__builder2.AddAttribute(47, "class", "card-footer collapse " + (StartCollapsed ? string.Empty : "show"));
				__builder2.AddAttribute(48, "data-testid", "CardFooter");
				__builder2.AddAttribute(49, ScopedAttributeName);
				__builder2.AddContent(50, FooterContent);
				__builder2.CloseElement();
			}

			if (ImageBottomSource != null)
			{
				__builder2.OpenElement(51, "img");
				// This id must keep the "_ImageBottom" suffix that the header button's data-target
				// uses.
				__builder2.AddAttribute(52, "id", Id + "_ImageBottom");
				__builder2.AddAttribute(53, "src", ImageBottomSource);
				__builder2.AddAttribute(54, "class", "card-img-bottom collapse " + (StartCollapsed ? string.Empty : "show"));
				__builder2.AddAttribute(55, "alt", ImageBottomAlternativeText);
				__builder2.AddAttribute(56, "data-testid", "ImageBotton");
				__builder2.AddAttribute(57, ScopedAttributeName);
				__builder2.CloseElement();
			}

			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
