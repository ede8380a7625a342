/*
 * A Blazor component, built in code, that lets a user answer a question on an item. An EditForm
 * bound to an EditContext over AnswerFormModel is validated by DataAnnotationsValidator. On a
 * valid submit, AnswerFormSubmit checks connectivity and the text, sends a
 * CreateQuestionAnswerRequest through ItemFacade, and then notifies the parent through
 * OnAnswerSubmitted. OnInitialized must build the EditContext before the first render, because
 * BuildRenderTree passes it to the EditForm.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Forms;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using BrameLin.Shared.Features.Public.Item.Contracts.Requests;
using BrameLin.UI.Shared.Features.Public.Item;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features._Shared.QuestionAnswers.Components.AnswerForm;

/// <summary>
/// The Required attribute rejects null, empty and whitespace-only text, so OnValidSubmit fires only
/// when an answer is present.
/// </summary>
internal class AnswerFormModel
{
    [Required] public string? Answer { get; set; }
}

public class NbsAnswerForm : MgBaseComponent
{
    /// <summary>
    /// One model instance lives for the component's lifetime and is never cleared here, so
    /// submitted text remains bound to the input afterwards.
    /// </summary>
    private readonly AnswerFormModel _answerFormModel = new();
    private EditContext? _answerFormEditContext;
    [Inject] private IAlertService _alertService { get; set; } = default!;
    [Inject] private ItemFacade _itemFacade { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = default!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

    /// <summary>
    /// Both ids are checked only when a submit happens, so a missing value fails at submit time,
    /// not at render time.
    /// </summary>
    [Parameter] [EditorRequired] public Guid? ItemId { get; set; }
    [Parameter] [EditorRequired] public Guid? QuestionId { get; set; }
    [Parameter] [EditorRequired] public EventCallback OnAnswerSubmitted { get; set; }
    [Parameter] [EditorRequired] public string? ProfilePictureUrl { get; set; }

    [Parameter] public string? TestId { get; set; }

    private async Task AnswerFormSubmit()
    {
        // Throws before any alert or IsProcessing change if the parent left either id null.
        ArgumentNullException.ThrowIfNull(ItemId);
        ArgumentNullException.ThrowIfNull(QuestionId);

        // The connectivity check runs outside the try block, so the offline warning never toggles
        // IsProcessing.
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"],
                _l["You need an internet connection to answer a question."],
                AlertType.Warning);
            return;
        }

        try
        {
            IsProcessing = true;

            // Repeats the Required rule as a guard. Returning here still runs the finally block,
            // which resets IsProcessing.
            if (string.IsNullOrWhiteSpace(_answerFormModel?.Answer))
            {
                await _alertService.ShowAlert("No answer text!", "You did not enter anything to answer the question.",
                    AlertType.Warning);
                return;
            }

            var request = new CreateQuestionAnswerRequest
            {
                QuestionId = QuestionId.Value,
                ItemId = ItemId.Value,
                AnswerText = _answerFormModel.Answer
            };

            // If the facade call throws, OnAnswerSubmitted is skipped and the exception propagates
            // after the finally block clears IsProcessing.
            await _itemFacade.CreateItemQuestionAnswer(request);
            await OnAnswerSubmitted.InvokeAsync();
        }
        finally
        {
            IsProcessing = false;
        }
    }

    protected override void OnInitialized()
    {
        // The EditContext wraps the same model instance the input writes to. Field CSS classes
        // come from BootstrapFieldClassProvider rather than Blazor's default valid/invalid
        // classes.
        _answerFormEditContext = new EditContext(_answerFormModel);
        _answerFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

        base.OnInitialized();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that increase through the source. Blazor's diff
        // depends on them staying constant per call site, so new frames need new numbers rather
        // than renumbered existing ones.
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "id", "AnswerForm");
        builder.AddComponentParameter(2, nameof(EditForm.EditContext), _answerFormEditContext);
        builder.AddComponentParameter(3, nameof(EditForm.OnValidSubmit),
            EventCallback.Factory.Create<EditContext>(this, AnswerFormSubmit));
        // The EditContext argument goes unused, because the fragment reads component fields
        // directly.
        builder.AddComponentParameter(4, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(5);
            formBuilder.CloseComponent();

            formBuilder.AddMarkupContent(6, " ");

            formBuilder.OpenElement(7, "div");
            formBuilder.AddAttribute(8, "class", "card-footer mb-2");

            formBuilder.OpenElement(9, "img");
            formBuilder.AddAttribute(10, "class", "img-fluid img-circle img-sm");
            formBuilder.AddAttribute(11, "src", ProfilePictureUrl);
            formBuilder.AddAttribute(12, "alt", "Profile Picture");
            formBuilder.CloseElement();

            formBuilder.AddMarkupContent(13, " ");

            formBuilder.OpenElement(14, "div");
            formBuilder.AddAttribute(15, "class", "img-push");

            formBuilder.OpenComponent<BuiInputGroup>(16);
            formBuilder.AddComponentParameter(17, "Parent", this);
            formBuilder.AddComponentParameter(18, "ChildContent", (RenderFragment)(groupBuilder =>
            {
                groupBuilder.OpenComponent<BuiInputText>(19);
                // A null TestId concatenates as empty, so the id becomes "_AnswerInput"; with
                // TestId "Q1" it is "Q1_AnswerInput".
                groupBuilder.AddComponentParameter(20, "Id", TestId + "_AnswerInput");
                groupBuilder.AddComponentParameter(21, "TestId", TestId + "_AnswerInput");
                groupBuilder.AddComponentParameter(22, "PlaceHolder", _l["Answer the question."].Value);
                groupBuilder.AddComponentParameter(23, "HideValidationMessage", true);
                groupBuilder.AddComponentParameter(24, "Parent", this);
                // Value, ValueChanged and ValueExpression together form two-way binding.
                // ValueExpression tells validation which model field the input represents.
                groupBuilder.AddComponentParameter(25, "Value", _answerFormModel.Answer);
                groupBuilder.AddComponentParameter(26, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _answerFormModel.Answer = value));
                groupBuilder.AddComponentParameter(27, "ValueExpression",
                    (Expression<Func<string>>)(() => _answerFormModel.Answer!));
                groupBuilder.CloseComponent();
            }));
            formBuilder.AddComponentParameter(28, "AppendContent", (RenderFragment)(appendBuilder =>
            {
                appendBuilder.OpenComponent<BuiButton>(29);
                // A submit-type button submits the EditForm, which runs validation and then
                // invokes OnValidSubmit.
                appendBuilder.AddComponentParameter(30, "ElementType", ElementType.Submit);
                appendBuilder.AddComponentParameter(31, "Style", Style.Primary);
                appendBuilder.AddComponentParameter(32, "Size", Size.Small);
                appendBuilder.AddComponentParameter(33, "Text", _l["Answer"].Value);
                appendBuilder.AddComponentParameter(34, "TestId", TestId + "_AnswerButton");
                // Connectivity is read at render time, so the button's disabled state changes only
                // when this component re-renders. The offline check in AnswerFormSubmit covers the
                // gap.
                appendBuilder.AddComponentParameter(35, "IsDisabled", !_connectivityService.IsOnline);
                appendBuilder.AddComponentParameter(36, "Parent", this);
                appendBuilder.CloseComponent();
            }));
            formBuilder.CloseComponent();

            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
