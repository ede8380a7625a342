/*
 * Supplies a BuiInputText as the filter input, bound two-way to FilterModel.Value, a string.
 */
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public class BuiTextFilter<TItem>: BuiFilterBase<TItem, string>
{
    protected override RenderFragment InputComponent => builder =>
    {
        builder.OpenComponent<BuiInputText>(0);
        builder.AddAttribute(1, "PlaceHolder", this.PlaceHolder);
        builder.AddAttribute(2, "Value", this.FilterModel.Value);
        // Each edit writes into the model right away; the grid refreshes only when Apply submits
        // the form.
        builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => FilterModel.Value = value));
        builder.AddAttribute(4, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => FilterModel.Value));
        // Hidden because the base class renders the message below the input group.
        builder.AddAttribute(5, "HideValidationMessage", true);
        builder.AddAttribute(6, "Parent", this);
        builder.AddAttribute(7, "TestId", TestId);
        builder.AddAttribute(8, "autofocus", true);
        builder.CloseComponent();
    };
}
