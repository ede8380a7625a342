/*
 * Renders a checkbox bound to a nullable boolean through InputBase, wrapped in an error boundary,
 * then adds an optional label, help text and validation message. When no Id is set, the inherited
 * Id getter falls back to Label, so the label's for attribute still matches the input. Text from
 * the browser is parsed with bool.TryParse, so only true or false strings succeed, in any letter
 * case.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;

/// <summary>
/// A nullable checkbox input component, render a nominal checkbox into a div container.
/// </summary>
public class BuiInputCheckboxNullable : BuiInputCheckboxBase<bool?>
{
	/// <inheritdoc/>
	protected override bool TryParseValueFromString(string value, out bool? result, [NotNullWhen(false)] out string validationErrorMessage)
	{
		if (bool.TryParse(value, out bool booleanResult))
		{
			result = booleanResult;
			validationErrorMessage = null;
			return true;
		}
		else
		{
			result = null;
			// DisplayName wins over the bound field name; parsing "maybe" for a field Accepted
			// with no DisplayName gives "The Accepted field must be a valid boolean."
			validationErrorMessage = $"The {DisplayName ?? FieldIdentifier.FieldName} field must be a valid boolean.";
			return false;
		}
	}

	/// <inheritdoc/>
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MgBaseErrorBoundary>(0);
		// This class derives from InputBase, not MgBaseComponent, so it cannot pass itself and the
		// boundary gets a null Parent.
		__builder.AddComponentParameter(1, "Parent", default(MgBaseComponent));
		__builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
		{
			__builder2.OpenElement(3, "div");
			__builder2.AddAttribute(4, "class", "icheck-primary");
			__builder2.OpenElement(5, "input");
			__builder2.AddAttribute(6, "type", "checkbox");
			__builder2.AddAttribute(7, "class", CssClass);
			__builder2.AddAttribute(8, "id", Id);
			__builder2.AddAttribute(9, "name", Id);
			// With a null Parent the null-conditional yields null, which is not true, so only
			// Disabled decides.
			__builder2.AddAttribute(10, "disabled", Disabled || Parent?.IsProcessing == true);
			__builder2.AddAttribute(11, "data-testid", TestId);
			__builder2.AddAttribute(12, "checked", BindConverter.FormatValue(CurrentValue));
			// Writing CurrentValue goes through InputBase, which updates the bound value and
			// notifies the edit context.
			__builder2.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, __value => CurrentValue = __value, CurrentValue));
			__builder2.SetUpdatesAttributeName("checked");
			__builder2.CloseElement();

			if (!string.IsNullOrWhiteSpace(Label))
			{
				__builder2.OpenElement(14, "label");
				__builder2.AddAttribute(15, "for", Id);
				// With a null TestId the concatenation gives just "_Label".
				__builder2.AddAttribute(16, "data-testid", TestId + "_Label");
				__builder2.AddContent(17, Label);
				__builder2.CloseElement();
			}

			__builder2.CloseElement();

			if (!string.IsNullOrWhiteSpace(Help))
			{
				__builder2.OpenElement(18, "small");
				__builder2.AddAttribute(19, "class", "form-text text-muted");
				__builder2.AddAttribute(20, "data-testid", TestId + "_Help");
				__builder2.AddContent(21, Help);
				__builder2.CloseElement();
			}

			if (!HideValidationMessage)
			{
				__builder2.OpenComponent<BuiValidationMessage>(22);
				__builder2.AddComponentParameter(23, "TestId", TestId + "_ValidationMessage");
				__builder2.AddComponentParameter(24, "Parent", Parent);
				__builder2.AddAttribute(25, "ChildContent", (RenderFragment)(__builder3 =>
				{
					__builder3.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<bool?>>(26);
					// Reusing ValueExpression makes the message show errors for the same field the
					// checkbox edits.
					__builder3.AddComponentParameter(27, "For", ValueExpression);
					__builder3.CloseComponent();
				}));
				__builder2.CloseComponent();
			}
		}));
		__builder.CloseComponent();
	}
}
