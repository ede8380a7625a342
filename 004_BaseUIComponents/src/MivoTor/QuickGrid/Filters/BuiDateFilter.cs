/*
 * Date filter for a grid column that renders a BuiInputDate bound two ways to the filter model's
 * nullable DateOnly value, with validation messages hidden and focus requested on display.
 */
using System.Linq.Expressions;
using Base.UI.Components.Bootstrap.Components.Forms.InputDate;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public class BuiDateFilter<TItem> : BuiFilterBase<TItem, DateOnly?>
{
    protected override RenderFragment InputComponent => builder =>
                                                        {
                                                            // Value, ValueChanged and ValueExpression form the
                                                            // binding: edits write straight back to
                                                            // FilterModel.Value, and the expression identifies
                                                            // that field to the input. The filter passes itself
                                                            // as Parent; the sequence numbers are fixed
                                                            // constants, as render tree diffing expects.
                                                            builder.OpenComponent<BuiInputDate>(0);
                                                            builder.AddAttribute(1, "autofocus", true);
                                                            builder.AddAttribute(2, "Value", FilterModel.Value);
                                                            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => FilterModel.Value = value));
                                                            builder.AddAttribute(4, "ValueExpression", (Expression<Func<DateOnly?>>)(() => FilterModel.Value));
                                                            builder.AddAttribute(5, "HideValidationMessage", true);
                                                            builder.AddAttribute(6, "Parent", this);
                                                            builder.AddAttribute(7, "TestId", TestId);
                                                            builder.CloseComponent();
                                                        };
}
