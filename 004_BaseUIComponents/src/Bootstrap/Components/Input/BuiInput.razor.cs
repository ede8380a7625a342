/*
 * Renders one typed HTML input whose text is converted to and from the generic Value. Reads go
 * through FormattedValue, which formats dates and numbers in the fixed shapes HTML inputs use. The
 * change binder writes back through the same property, which parses by InputType and assigns
 * Value. Assigning a different Value raises ValueChanged, which lets a parent bind two ways.
 * Checkboxes skip the text path and bind their checked state directly.
 */
using Base.UI.Components.MivoTor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace Base.UI.Components.Bootstrap.Components.Input;

public class BuiInput<T> : MgBaseComponent
{
    private T? _value;

    /// <summary>
    /// The setter uses the default equality comparer, so assigning an equal value raises nothing. A
    /// change invokes ValueChanged without awaiting it, both when a parent sets the parameter and
    /// when the input edits it.
    /// </summary>
    [Parameter]
    public T? Value
    {
        get => _value;
        set
        {
            if (!EqualityComparer<T>.Default.Equals(_value, value))
            {
                _value = value;
                ValueChanged.InvokeAsync(value);
            }
        }
    }

    [Parameter] public EventCallback<T?> ValueChanged { get; set; }
    [Parameter] public InputType InputType { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool AutoFocus { get; set; }
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Any InputType not listed falls back to "text".
    /// </summary>
    private string TypeString =>
        InputType switch
        {
            InputType.Text => "text",
            InputType.Password => "password",
            InputType.Email => "email",
            InputType.Number => "number",
            InputType.Tel => "tel",
            InputType.Url => "url",
            InputType.Search => "search",
            InputType.Date => "date",
            InputType.Time => "time",
            InputType.DateTimeLocal => "datetime-local",
            InputType.Month => "month",
            InputType.Week => "week",
            InputType.Color => "color",
            InputType.File => "file",
            InputType.Checkbox => "checkbox",
            _ => "text"
        };

    /// <summary>
    /// Date expects T to be DateOnly and DateTimeLocal expects DateTime; for another T the as-cast
    /// yields null and the input shows empty. Numbers use the invariant culture, so 1.5 renders as
    /// "1.5" even where the local decimal separator is a comma.
    /// </summary>
    private string? FormattedValue
    {
        get
        {
            if (Value == null)
                return null;

            return InputType switch
            {
                InputType.Date => (Value as DateOnly?)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                InputType.DateTimeLocal => (Value as DateTime?)?.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture),
                InputType.Number => (Value as IFormattable)?.ToString(null, CultureInfo.InvariantCulture),
                _ => Value.ToString()
            };
        }
        set
        {
            // An empty or null string resets Value to default, e.g. null for int? or 0 for int.
            if (string.IsNullOrEmpty(value))
            {
                Value = default;
                return;
            }

            if (InputType == InputType.Date && DateOnly.TryParse(value, out var date))
            {
                Value = (T?)(object)date;
            }
            else if (InputType == InputType.DateTimeLocal && DateTime.TryParse(value, out var dateTime))
            {
                Value = (T?)(object)dateTime;
            }
            else if (InputType == InputType.Number)
            {
                // Converts to T's underlying type, so for int? the text "42" becomes 42, while
                // "4.2" fails the int conversion and Value falls back to default.
                try
                {
                    var underlyingType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    var convertedValue = Convert.ChangeType(value, underlyingType, CultureInfo.InvariantCulture);
                    Value = (T?)convertedValue;
                }
                catch
                {
                    Value = default;
                }
            }
            else
            {
                // Other types assign the raw string, which fits when T is string.
                Value = (T?)(object)value;
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MgBaseErrorBoundary>(0);
        builder.AddComponentParameter(1, "Parent", this);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "input");
            content.AddAttribute(4, "class", "form-control");
            content.AddAttribute(5, "type", TypeString);
            // Blazor renders boolean attributes such as required, disabled and autofocus only when
            // true.
            content.AddAttribute(6, "required", Required);
            content.AddAttribute(7, "disabled", Disabled);
            content.AddAttribute(8, "autofocus", AutoFocus);
            content.AddAttribute(9, "placeholder", Placeholder);
            content.AddAttribute(10, "value", BindConverter.FormatValue(FormattedValue));
            // The binder writes through FormattedValue, so the parsing above runs on every change
            // event. A checkbox's change event sends its checked state, which becomes the value.
            content.AddAttribute(11, "onchange", InputType == InputType.Checkbox
                ? EventCallback.Factory.CreateBinder(this, isChecked => Value = (T?)(object)isChecked, Value is true)
                : EventCallback.Factory.CreateBinder(this, value => FormattedValue = value, FormattedValue));
            // A checkbox shows a true value as checked.
            content.AddAttribute(12, "checked", InputType == InputType.Checkbox && Value is true);
            // A checkbox's live state is its checked attribute and other inputs' is their value,
            // so the renderer is told which one the browser changes.
            content.SetUpdatesAttributeName(InputType == InputType.Checkbox ? "checked" : "value");
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
