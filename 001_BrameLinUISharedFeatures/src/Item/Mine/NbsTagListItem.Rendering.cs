/*
 * Renders one editable tag row. While IsLoading is set, only a loading indicator is shown.
 * Otherwise an EditForm is bound to _tagFormEditContext, and a valid submit runs Save. Clicking
 * the outer row div calls SelectTag, and the div gets the "active" class while the tag is
 * Selected. Inside the row are a name input bound two-way to TagListItem.Name, an item-count
 * badge, and Save and Delete buttons. The two inner divs stop click propagation, so typing in the
 * input or pressing a button does not also toggle selection. The form branch relies on
 * OnParametersSet building _tagFormEditContext before it clears IsLoading.
 */
#pragma warning disable 1591

namespace BrameLin.UI.Shared.Features.Item.Mine
{
    using System;
    using Microsoft.AspNetCore.Components;
    using System.Net.Http;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using BrameLin.UI.Shared.Features.Item.Mine;
    using System.ComponentModel.DataAnnotations;
    using BrameLin.UI.Shared.Localization;
    using Base.UI.Components.Bootstrap.Components.Alert;
    using Base.UI.Components.Bootstrap.Components.ButtonGroup;
    using Base.UI.Components.Bootstrap.Components.Button;
    using Base.UI.Components.Bootstrap.Components.Card;
    using Base.UI.Components.Bootstrap.Components.Forms.FormGroup;
    using Base.UI.Components.Bootstrap.Components.Forms.InputText;
    using Base.UI.Components.Bootstrap.Components.Badge;

    public partial class NbsTagListItem : global::Base.UI.Components.MivoTor.MgBaseComponent
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each frame gets a fixed integer sequence number at its call site. Blazor's diffing
        /// matches frames between renders by these numbers, so they must stay literal constants and
        /// unique within this method rather than being computed or reused.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // IsLoading comes from the base component, and OnParametersSet clears it only after
            // the EditContext exists, so the else branch never gets a null context from that path.
            if ((IsLoading))
            {
                __builder.OpenComponent<global::Base.UI.Components.MivoTor.LoadingIndicator.MgLoadingIndicator>(0);
                // Every child component in this row receives this component as its Parent.
                __builder.AddComponentParameter(1, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(2);
                // The form is given an EditContext instead of a Model, and that context wraps the
                // same TagListItem instance the inputs write into.
                __builder.AddComponentParameter(3, "EditContext", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.Forms.EditContext>(_tagFormEditContext));
                // OnValidSubmit fires only after the validators report no errors. Save is
                // therefore reached through the form only when the [Required] rule on Name passes,
                // which means an empty or whitespace-only name never gets there.
                __builder.AddComponentParameter(4, "OnValidSubmit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.EditContext>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>(this, Save)));
                // The EditContext handed to ChildContent as context is not used; the content reads
                // the component's own fields.
                __builder.AddAttribute(5, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                    // The DataAnnotationsValidator hooks the data annotation attributes on
                    // TagListItem, such as [Required] on Name, into the EditContext so that submit
                    // checks them.
                    __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(6);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(7, "\r\n        ");
                    __builder2.OpenElement(8, "div");
                    // The base classes end with a space so the optional class can be appended. For
                    // example, Selected true gives "... list-group-item-action active". Selected
                    // false or a null TagListItem gives the base list followed by an empty string.
                    __builder2.AddAttribute(9, "class", "list-group-item d-flex justify-content-between align-items-center list-group-item-action " + (
                    (TagListItem?.Selected ?? false) ? "active" : string.Empty
                ));
                    // A click anywhere in the row outside the two stop-propagation divs calls
                    // SelectTag, which flips Selected and re-renders with or without "active".
                    __builder2.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SelectTag)));
                    // The test id embeds the tag Id. With a null TagListItem it becomes just
                    // "Tag_Div_".
                    __builder2.AddAttribute(11, "data-testid", 
                                    $"Tag_Div_{TagListItem?.Id}"
                    );
                    __builder2.OpenElement(12, "div");
                    // Stopping propagation here keeps clicks in the input and badge from bubbling
                    // to the row's onclick, so editing the name does not toggle selection.
                    __builder2.AddEventStopPropagationAttribute(13, "onclick", true);
                    __builder2.OpenComponent<global::Base.UI.Components.Bootstrap.Components.Forms.InputText.BuiInputText>(14);
                    __builder2.AddComponentParameter(15, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"Tag_Input_{TagListItem?.Id}"));
                    __builder2.AddComponentParameter(16, "TestId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"Tag_Input_{TagListItem?.Id}"));
                    __builder2.AddComponentParameter(17, "Label", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_l["Name"]));
                    __builder2.AddComponentParameter(18, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                    // Unlike the test ids, Value and the binding below dereference TagListItem
                    // without a null check. They rely on OnParametersSet having thrown already if
                    // the parameter was null.
                    __builder2.AddComponentParameter(19, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TagListItem.Name));
                    // Each change is written directly into TagListItem.Name on the instance the
                    // parent passed in. The parent's object therefore holds the edited name even
                    // before Save runs, and even if the save fails.
                    __builder2.AddComponentParameter(20, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => TagListItem.Name = __value, TagListItem.Name))));
                    // ValueExpression tells the input which model field it is bound to. The
                    // EditContext uses this to attach validation state and the CSS classes from
                    // the field class provider to Name.
                    __builder2.AddComponentParameter(21, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => TagListItem.Name));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(22, "\r\n                ");
                    __builder2.OpenComponent<global::Base.UI.Components.Bootstrap.Components.Badge.BuiBadge>(23);
                    __builder2.AddComponentParameter(24, "TestId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"Tag_Badge_{TagListItem?.Id}"));
                    // The singular label is used only when the count is exactly 1. For example, 1
                    // gives "1 Item", while 3 gives "3 Items" and 0 gives "0 Items". A null
                    // TagListItem falls through to "0 Items".
                    __builder2.AddComponentParameter(25, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TagListItem?.ItemCount == 1 ? $"{TagListItem.ItemCount} {_l["Item"]}" : $"{TagListItem?.ItemCount ?? 0} {_l["Items"]}"));
                    __builder2.AddComponentParameter(26, "Style", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.Bootstrap.Utilities.Colors.Style>(Base.UI.Components.Bootstrap.Utilities.Colors.Style.Primary));
                    __builder2.AddComponentParameter(27, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(28, "\r\n            ");
                    __builder2.OpenElement(29, "div");
                    // The button area also stops click propagation, so pressing Save or Delete
                    // does not flip the row's selection.
                    __builder2.AddEventStopPropagationAttribute(30, "onclick", true);
                    __builder2.OpenComponent<global::Base.UI.Components.Bootstrap.Components.Forms.FormGroup.BuiFormGroup>(31);
                    __builder2.AddComponentParameter(32, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                    __builder2.AddAttribute(33, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenComponent<global::Base.UI.Components.Bootstrap.Components.ButtonGroup.BuiButtonGroup>(34);
                        __builder3.AddComponentParameter(35, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                        __builder3.AddAttribute(36, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.OpenComponent<global::Base.UI.Components.Bootstrap.Components.Button.BuiButton>(37);
                            __builder4.AddComponentParameter(38, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"SaveTag_Button_{TagListItem?.Id}"));
                            __builder4.AddComponentParameter(39, "TestId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"SaveTag_Button_{TagListItem?.Id}"));
                            __builder4.AddComponentParameter(40, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_l["Save"]));
                            // As a submit-type button, Save has no click callback of its own. It
                            // submits the surrounding EditForm, which validates first and then
                            // calls Save through OnValidSubmit.
                            __builder4.AddComponentParameter(41, "ElementType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.Bootstrap.Components.Button.ElementType>(Base.UI.Components.Bootstrap.Components.Button.ElementType.Submit));
                            __builder4.AddComponentParameter(42, "Style", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.Bootstrap.Utilities.Colors.Style>(Base.UI.Components.Bootstrap.Utilities.Colors.Style.Primary));
                            __builder4.AddComponentParameter(43, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(44, "\r\n\r\n                        ");
                            __builder4.OpenComponent<global::Base.UI.Components.Bootstrap.Components.Button.BuiButton>(45);
                            __builder4.AddComponentParameter(46, "Id", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"DeleteTag_Button_{TagListItem?.Id}"));
                            __builder4.AddComponentParameter(47, "TestId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>($"DeleteTag_Button_{TagListItem?.Id}"));
                            __builder4.AddComponentParameter(48, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_l["Delete"]));
                            // The Danger style marks Delete apart from the Primary Save button.
                            __builder4.AddComponentParameter(49, "Style", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.Bootstrap.Utilities.Colors.Style>(Base.UI.Components.Bootstrap.Utilities.Colors.Style.Danger));
                            // Delete is wired as a click callback, not a submit, so it runs
                            // without form validation. That lets a tag with an invalid name still
                            // be deleted. The parameterless Delete method is adapted to
                            // EventCallback<string>, and the string argument is ignored.
                            __builder4.AddComponentParameter(50, "OnClickCallback", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Delete)));
                            __builder4.AddComponentParameter(51, "Parent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(this));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                // This closes the EditForm opened at the start of the else branch, balancing the
                // Open and Close calls that the render tree requires.
                __builder.CloseComponent();
            }
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
