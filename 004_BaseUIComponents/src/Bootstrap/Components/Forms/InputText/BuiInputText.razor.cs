/*
 * Renders a Blazor text input built on InputText and wrapped in MgBaseErrorBoundary, with an
 * optional label, help text and validation message around it. Id falls back to Label, so the
 * label's for attribute and the input's id match without extra setup. Edits reach CurrentValue
 * through the change binder, and also on every keystroke when UseOnInputHandler is set. Both paths
 * go through InputText, which updates the EditContext. The input's class joins form-control with
 * CssClass, the field class InputBase derives from the EditContext. The input is disabled while
 * Parent reports IsProcessing.
 */
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.Bootstrap.Components.Forms.InputText;

public class BuiInputText : Microsoft.AspNetCore.Components.Forms.InputText
{
    private string? _id;

    /// <summary>
    /// An explicit non-blank Id comes first, then the label text, so Label "Email" with no Id gives
    /// id="Email" on the input and for="Email" on the label; with neither, null is returned and
    /// Blazor leaves the attribute out.
    /// </summary>
    [Parameter]
    public string? Id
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
    [Parameter] public string? PlaceHolder { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Help { get; set; }
    [Parameter] public string? TestId { get; set; }
    [Parameter] public bool UseOnInputHandler { get; set; }
    [Parameter] public InputType? InputType { get; set; }
    [Parameter] public bool HideValidationMessage { get; set; }
    [Parameter, EditorRequired] public MgBaseComponent Parent { get; set; } = null!;

    /// <summary>
    /// Only Telephone and Password map to their own HTML types; any other value, including null,
    /// renders type="text".
    /// </summary>
    private string _inputTypeAttribute => InputType switch
    {
        Forms.InputText.InputType.Telephone => "tel",
        Forms.InputText.InputType.Password => "password",
        _ => "text"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", null);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildChildContent);
        builder.CloseComponent();
    }

    private void BuildChildContent(RenderTreeBuilder content)
    {
        if (!string.IsNullOrWhiteSpace(Label))
        {
            content.OpenElement(3, "label");
            content.AddAttribute(4, "for", Id);
            // The suffix is appended even when TestId is null, which gives "_Label".
            content.AddAttribute(5, "data-testid", TestId + "_Label");
            content.AddContent(6, Label);
            content.CloseElement();
        }

        // With UseOnInputHandler set, each input event writes CurrentValue, so the EditContext
        // learns of every keystroke. Otherwise a no-op handler is attached, so the oninput
        // attribute is present either way.
        Action<ChangeEventArgs> onInput = UseOnInputHandler
            ? e => CurrentValue = e.Value?.ToString()
            : _ => { };

        content.OpenElement(7, "input");
        content.AddAttribute(8, "class", "form-control " + CssClass);
        content.AddAttribute(9, "id", Id);
        content.AddAttribute(10, "type", _inputTypeAttribute);
        content.AddAttribute(11, "oninput", EventCallback.Factory.Create(this, onInput));
        content.AddAttribute(12, "placeholder", PlaceHolder);
        // Parent is EditorRequired, but the null-conditional keeps an unset Parent from throwing;
        // the field is then disabled by Disabled alone.
        content.AddAttribute(13, "disabled", Disabled || (Parent?.IsProcessing ?? false));
        content.AddAttribute(14, "data-testid", TestId);
        content.AddAttribute(15, "value", BindConverter.FormatValue(CurrentValue));
        // The binder takes the string from the change event and writes it to CurrentValue,
        // starting from the current value as the bound one.
        content.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => CurrentValue = value, CurrentValue));
        // Marks value as the attribute the browser edits, so the renderer keeps typed text in step
        // with CurrentValue when it re-renders.
        content.SetUpdatesAttributeName("value");
        content.CloseElement();

        if (!string.IsNullOrWhiteSpace(Help))
        {
            content.OpenElement(17, "small");
            content.AddAttribute(18, "class", "form-text text-muted");
            content.AddAttribute(19, "data-testid", TestId + "_Help");
            content.AddContent(20, Help);
            content.CloseElement();
        }

        // The inner framework ValidationMessage is bound to ValueExpression, so it lists the
        // EditContext's messages for this same field; Parent is passed through to the wrapper.
        if (!HideValidationMessage)
        {
            content.OpenComponent<BuiValidationMessage>(21);
            content.AddComponentParameter(22, "TestId", TestId + "_ValidationMessage");
            content.AddComponentParameter(23, "Parent", Parent);
            content.AddAttribute(24, "ChildContent", (RenderFragment)(messageContent =>
            {
                messageContent.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(25);
                messageContent.AddComponentParameter(26, "For", ValueExpression);
                messageContent.CloseComponent();
            }));
            content.CloseComponent();
        }
    }
}
