/*
 * Renders a single comment entry under a question: avatar, user name, a local timestamp, the text
 * and, when allowed, a remove link. Clicking the link runs RemoveQuestion, which requires
 * connectivity and a confirmation prompt, deletes through ItemFacade and then notifies the parent
 * via OnRemoveQuestion. The link is emitted only when CanRemoveQuestion is true.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Base.Shared.Services;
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

namespace BrameLin.UI.Shared.Features._Shared.QuestionAnswers.Components.QuestionAnswer;

public class NbsQuestionAnswer : MgBaseComponent
{
    [Parameter] [EditorRequired] public string? ProfilePictureUrl { get; set; }
    [Parameter] [EditorRequired] public string? UserName { get; set; }
    [Parameter] [EditorRequired] public DateTime? Created { get; set; }

    [Parameter] public string? QuestionAnswerTestId { get; set; }
    [Parameter] [EditorRequired] public string? QuestionAnswerText { get; set; }
    /// <summary>
    /// Nullable flag: null is treated as false, so the remove link stays hidden.
    /// </summary>
    [Parameter] [EditorRequired] public bool? CanRemoveQuestion { get; set; }
    /// <summary>
    /// Needed only for removal, and RemoveQuestion throws if it is null.
    /// </summary>
    [Parameter] public Guid? ItemQuestionId { get; set; }

    [Parameter] public string? TestId { get; set; }

    [Parameter] public EventCallback OnRemoveQuestion { get; set; }
    [Inject] private IAlertService _alertService { get; set; } = default!;
    [Inject] private ItemFacade _itemFacade { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = default!;
    [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

    private async Task RemoveQuestion()
    {
        ArgumentNullException.ThrowIfNull(ItemQuestionId);

        // The offline check precedes the confirmation prompt, so the user is never asked to
        // confirm a delete that cannot be sent.
        if (!_connectivityService.IsOnline)
        {
            await _alertService.ShowAlert(_l["No connection"],
                _l["You need an internet connection to delete a question."],
                AlertType.Warning);
            return;
        }

        try
        {
            IsProcessing = true;

            var shouldDelete = await _alertService.ShowPrompt(
                _l["Delete Question"],
                _l["Are you sure you want to delete this question?"],
                _l["Yes"],
                _l["No"],
                AlertType.Question);

            // Declining the prompt returns through the finally block, resetting IsProcessing
            // without calling the facade or the parent.
            if (!shouldDelete) return;

            // If deletion throws, OnRemoveQuestion is not invoked and the exception propagates.
            await _itemFacade.DeleteItemQuestion(ItemQuestionId.Value);
            await OnRemoveQuestion.InvokeAsync();
        }
        finally
        {
            IsProcessing = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-comment");

        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "class", "img-circle img-sm");
        builder.AddAttribute(4, "src", ProfilePictureUrl);
        builder.AddAttribute(5, "alt", "Profile Picture");
        builder.CloseElement();

        builder.AddMarkupContent(6, " ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "comment-text");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "data-testid", TestId + "_UserNameText");
        builder.AddAttribute(11, "class", "username");
        builder.AddContent(12, UserName);
        builder.AddMarkupContent(13, " ");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "text-muted float-right");
        // ToLocalTime treats an Unspecified Kind as UTC. When Created is null, both parts are null
        // and the content is a single space. Date and time formats follow the current culture.
        builder.AddContent(16,
            Created?.ToLocalTime().ToShortDateString() + " " + Created?.ToLocalTime().ToShortTimeString());
        // Closes the timestamp span, which sits inside the username span.
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(17, " ");

        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "data-testid", TestId + "_AnswerText");
        builder.AddContent(20, QuestionAnswerText);
        builder.CloseElement();

        // When the flag is false, sequence numbers 21 to 25 are skipped, which Blazor's diffing
        // allows for conditional blocks.
        if (CanRemoveQuestion.GetValueOrDefault())
        {
            builder.OpenElement(21, "a");
            builder.AddAttribute(22, "data-testid", TestId + "_RemoveQuestionLink");
            builder.AddAttribute(23, "href", "javascript:void(0)");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveQuestion));
            // Raw markup is used for the icon because it is a fixed string with no user data.
            builder.AddMarkupContent(25, "<span class=\"float-right\"><i class=\"fas fa-times\"></i></span>");
            builder.CloseElement();
        }

        // Closes the comment-text div, then the card-comment div.
        builder.CloseElement();
        builder.CloseElement();
    }
}
