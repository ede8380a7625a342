/*
 * Supplies a BuiInputNumber for TValue as the filter input, bound two-way to FilterModel.Value.
 * Minimum, Maximum and Step are passed through unchanged, nulls included.
 */
using Base.UI.Components.Bootstrap.Components.Forms.InputNumber;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public class BuiNumberFilter<TItem, TValue>: BuiFilterBase<TItem, TValue>
{
    [Parameter]
    public double? Minimum { get; set; }

    [Parameter]
    public double? Maximum { get; set; }

    [Parameter]
    public double? Step { get; set; }

    protected override RenderFragment InputComponent => builder =>
    {
        builder.OpenComponent<BuiInputNumber<TValue>>(0);
        builder.AddAttribute(1, "autofocus", true);
        builder.AddAttribute(2, "PlaceHolder", PlaceHolder);
        builder.AddAttribute(3, "Value", FilterModel.Value);
        // Each change is written straight into the model, which Apply then validates before
        // refreshing the grid.
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<TValue>(this, value => FilterModel.Value = value));
        builder.AddAttribute(5, "ValueExpression", (System.Linq.Expressions.Expression<Func<TValue>>)(() => FilterModel.Value));
        // Hidden because the base class renders the message for this field below the input group.
        builder.AddAttribute(6, "HideValidationMessage", true);
        builder.AddAttribute(7, "Parent", this);
        builder.AddAttribute(8, "TestId", TestId);
        builder.AddAttribute(9, "Minimum", Minimum);
        builder.AddAttribute(10, "Maximum", Maximum);
        builder.AddAttribute(11, "Step", Step);
        builder.CloseComponent();
    };
}
