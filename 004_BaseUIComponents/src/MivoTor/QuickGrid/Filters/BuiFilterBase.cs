/*
 * Base class for grid filter controls. It renders a form group holding an edit form bound to
 * FilterModel, and inside it an input group with the subclass's InputComponent followed by Apply
 * and Clear buttons. Apply submits the form, so the grid refreshes only after DataAnnotations
 * validation of the model passes. Clear resets FilterModel.Value to its default and refreshes
 * without validating. A validation message for FilterModel.Value appears below the input group,
 * which is why subclass inputs hide their own message. Subclasses supply only the input fragment,
 * and it writes straight into FilterModel.Value.
 */
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Forms.InputNumber;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.Forms.ValidationMessage;
using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public abstract class BuiFilterBase<TItem, TValue>: MgBaseComponent
{
    /// <summary>
    /// The fragment must bind to FilterModel.Value so that validation, the message below and Clear
    /// all act on the same field.
    /// </summary>
    protected abstract RenderFragment InputComponent { get; }

    [Parameter]
    [EditorRequired]
    public string Label { get; set; } = default!;

    [Parameter]
    public string? PlaceHolder { get; set; } = default!;

    [Parameter]
    public string? TestId { get; set; }

    [Parameter]
    [EditorRequired]
    public BuiGrid<TItem> Grid { get; set; } = default!;

    [Parameter]
    [EditorRequired]
    public FilterBaseModel<TValue> FilterModel { get; set; } = default!;

    /// <summary>
    /// Rebuilt every time parameters are set; see OnParametersSet.
    /// </summary>
    protected EditContext FilterEditContext { get; set; }

    protected override void OnParametersSet()
    {
        // A missing model fails here, with its parameter name, before the EditContext is built
        // around it.
        ArgumentNullException.ThrowIfNull(FilterModel, nameof(FilterModel));

        // A new EditContext discards earlier validation messages and modified-field state, so they
        // reset whenever the parent sets parameters again.
        FilterEditContext = new EditContext(FilterModel);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<BuiFormGroup>(0);
        __builder.AddComponentParameter(1, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<EditForm>(3);
            __builder2.AddComponentParameter(4, "EditContext", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EditContext>(FilterEditContext));
            // EditForm calls this only when validation passes, so an invalid value never reaches
            // the grid refresh.
            __builder2.AddComponentParameter(5, "OnValidSubmit", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<EditContext>>(
                Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EditContext>((object)this, (Func<Task>)(() =>
                {
                    // Returning the refresh task lets the form await it before finishing the
                    // submit.
                    return Grid.RefreshData();
                }))
            ));
            __builder2.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)((context) => (__builder3) =>
            {
                // Makes the form check the model's data annotation attributes on submit and when
                // fields change.
                __builder3.OpenComponent<DataAnnotationsValidator>(7);
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(8, "\r\n        ");

                __builder3.OpenComponent<BuiInputGroup>(9);
                __builder3.AddComponentParameter(10, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label));
                __builder3.AddComponentParameter(11, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
                // Passed as a component parameter named style, giving the input group a minimum
                // width of 300px.
                __builder3.AddComponentParameter(12, "style", (object)"min-width: 300px;");
                __builder3.AddAttribute(13, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(14, InputComponent);
                }));
                __builder3.AddAttribute(15, "AppendContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<BuiButton>(16);
                    // Test ids are derived by suffixing TestId, so "Name" gives
                    // "Name_Apply_Button". A null TestId concatenates as empty and gives
                    // "_Apply_Button".
                    __builder4.AddComponentParameter(17, "TestId", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TestId + "_Apply_Button"));
                    // A submit-type button triggers the EditForm submit, which validates and then
                    // calls OnValidSubmit.
                    __builder4.AddComponentParameter(18, "ElementType", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ElementType>(ElementType.Submit));
                    __builder4.AddComponentParameter(19, "Style", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Style>(Style.Primary));
                    __builder4.AddComponentParameter(20, "Text", (object)"Apply");
                    // Both buttons are disabled while the inherited IsProcessing flag is set.
                    __builder4.AddComponentParameter(21, "IsDisabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsProcessing));
                    __builder4.AddComponentParameter(22, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(23, "\r\n                ");

                    __builder4.OpenComponent<BuiButton>(24);
                    __builder4.AddComponentParameter(25, "TestId", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TestId + "_Clear_Button"));
                    // A plain button does not submit the form, so Clear skips validation entirely.
                    __builder4.AddComponentParameter(26, "ElementType", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ElementType>(ElementType.Button));
                    __builder4.AddComponentParameter(27, "Style", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Style>(Style.Primary));
                    __builder4.AddComponentParameter(28, "Text", (object)"Clear");
                    __builder4.AddComponentParameter(29, "IsDisabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsProcessing));
                    __builder4.AddComponentParameter(30, "OnClickCallback", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(
                        Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>((object)this, (Func<Task>)(async () =>
                        {
                            // The default of TValue is null for string or nullable types and 0 for
                            // int, so Clear sets an empty or zero filter.
                            FilterModel.Value = default;
                            // When Grid is null, a completed task is awaited instead, so Clear
                            // still resets the value without a grid.
                            await (Grid?.RefreshData() ?? Task.CompletedTask);
                        }))
                    ));
                    __builder4.AddComponentParameter(31, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)this));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(32, "\r\n        ");

                __builder3.OpenComponent<BuiValidationMessage>(33);
                // Receives this component's own Parent, not this component, unlike the other
                // children here.
                __builder3.AddComponentParameter(34, "Parent", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MgBaseComponent>((MgBaseComponent)Parent));
                __builder3.AddAttribute(35, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<ValidationMessage<TValue>>(36);
                    // The expression targets FilterModel.Value, so this shows the messages
                    // recorded for that field in FilterEditContext.
                    __builder4.AddComponentParameter(37, "For", (object)(System.Linq.Expressions.Expression<Func<TValue>>)(() => FilterModel.Value));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
