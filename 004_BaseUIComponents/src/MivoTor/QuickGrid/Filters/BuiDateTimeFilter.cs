/*
 * Date and time filter for a grid column that renders a BuiInputDateTime bound two ways to the
 * filter model's nullable DateTime value, with validation messages hidden and focus requested on
 * display.
 */
using System.Linq.Expressions;
using Base.UI.Components.Bootstrap.Components.Forms.InputDateTime;
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public class BuiDateTimeFilter<TItem> : BuiFilterBase<TItem, DateTime?>
{
    protected override RenderFragment InputComponent => builder =>
                                                        {
                                                            // The three value attributes make up the binding:
                                                            // changes are stored directly in FilterModel.Value,
                                                            // and the expression tells the input which field it
                                                            // edits. This filter is handed over as Parent;
                                                            // sequence numbers stay constant, as render tree
                                                            // diffing expects.
                                                            builder.OpenComponent<BuiInputDateTime>(0);
                                                            builder.AddAttribute(1, "autofocus", true);
                                                            builder.AddAttribute(2, "Value", FilterModel.Value);
                                                            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => FilterModel.Value = value));
                                                            builder.AddAttribute(4, "ValueExpression", (Expression<Func<DateTime?>>)(() => FilterModel.Value));
                                                            builder.AddAttribute(5, "HideValidationMessage", true);
                                                            builder.AddAttribute(6, "Parent", this);
                                                            builder.AddAttribute(7, "TestId", TestId);
                                                            builder.CloseComponent();
                                                        };
}
