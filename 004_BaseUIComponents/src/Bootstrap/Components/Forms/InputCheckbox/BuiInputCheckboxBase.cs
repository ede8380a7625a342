using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputCheckbox;

/// <summary>
/// Base parameters for checkbox inputs.
/// </summary>
public abstract class BuiInputCheckboxBase<T> : InputBase<T>
{
	/// <summary>
	/// Backing field for Id. When it is null or whitespace, Id falls back to Label, so the input id
	/// and the label's "for" still match. If both are blank, Id is null and the input gets no id or
	/// name.
	/// </summary>
	private string id;

	/// <summary>
	///  The id of the container element.
	/// </summary>
	[Parameter, EditorRequired] public string Id
	{ get => string.IsNullOrWhiteSpace(id) ? (string.IsNullOrWhiteSpace(Label) ? null : Label) : id; set => id = value; }

	/// <summary>
	/// The label of the container element.
	/// </summary>
	[Parameter, EditorRequired] public string Label { get; set; }

	/// <summary>
	/// Determines whether the checkbox is disabled.
	/// </summary>
	[Parameter] public bool Disabled { get; set; } = false;

	/// <summary>
	/// Adds a data-testid attribute to the container element. Useful for end to end testing.
	/// </summary>
	[Parameter] public string TestId { get; set; }

	/// <summary>
	/// Hides the validation message.
	/// </summary>
	[Parameter] public bool HideValidationMessage { get; set; }

	/// <summary>
	/// The parent MivoTorComponent or view model.
	/// </summary>
	[Parameter, EditorRequired] public Base.UI.Components.MivoTor.MgBaseComponent Parent { get; set; }

	/// <summary>
	/// The help text for the checkbox.
	/// </summary>
	[Parameter] public string Help { get; set; }
}
