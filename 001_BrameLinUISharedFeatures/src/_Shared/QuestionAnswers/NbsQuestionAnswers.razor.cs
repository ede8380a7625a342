/*
 * Holds the state, injected services, parameters and data shapes behind the question-and-answer
 * section, plus the handler for asking a question. OnInitialized must run first, because it builds
 * the EditContext over the question model that the ask form renders against. On submit the handler
 * checks connectivity, sign-in and text. It then posts the question through the item facade,
 * notifies the host and clears the input.
 */
using System.ComponentModel.DataAnnotations;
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
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using BrameLin.Shared.Features.Public.Item.Contracts.Requests;
using BrameLin.UI.Shared.Features._Shared.QuestionAnswers.Components.AnswerForm;
using BrameLin.UI.Shared.Features._Shared.QuestionAnswers.Components.QuestionAnswer;
using BrameLin.UI.Shared.Features.Public.Item;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features._Shared.QuestionAnswers
{
    public partial class NbsQuestionAnswers : MgBaseComponent
    {
        /// <summary>
        /// Single instance bound to the ask input; the EditContext wraps this same object, so it
        /// must not be replaced.
        /// </summary>
        private readonly QuestionFormModel _questionFormModel = new();

        // Validation's going to work like this, we're going to use the model where we bind our input.
        private EditContext _questionFormEditContext = default!;

        [Inject] private IAlertService _alertService { get; set; } = default!;

        [Inject] private ItemFacade _itemFacade { get; set; } = default!;

        [Inject] private NavigationManager _navigationManager { get; set; } = default!;

        [Inject] private IStringLocalizer<SharedResource> _l { get; set; } = default!;
        [Inject] private IConnectivityService _connectivityService { get; set; } = default!;

        /// <summary>
        /// Nullable: only true is treated as signed in; null behaves like signed out.
        /// </summary>
        [Parameter] [EditorRequired] public bool? IsSignedIn { get; set; }

        /// <summary>
        /// The item owner. Its Id is compared with AppUserModel's Id to decide who may answer and
        /// who may ask.
        /// </summary>
        [Parameter] [EditorRequired] public ItemUserDto ItemUser { get; set; } = default!;

        [Parameter] [EditorRequired] public ItemDto Item { get; set; } = default!;

        [Parameter] [EditorRequired] public AppUserModel? AppUserModel { get; set; } = default!;

        [Parameter] [EditorRequired] public Guid? ItemId { get; set; } = default!;

        /// <summary>
        /// Used only to build the return URL after sign-in.
        /// </summary>
        [Parameter] [EditorRequired] public string UserName { get; set; } = default!;

        /// <summary>
        /// Raised after a question is created, answered or removed; the host is expected to reload
        /// Item.
        /// </summary>
        [Parameter] [EditorRequired] public EventCallback QuestionAnswersUpdated { get; set; } = default!;

        [Parameter] public string? TestId { get; set; } = default!;

        /// <summary>
        /// Checks run in this order: ItemId, connectivity, sign-in, empty text. Each failing check
        /// alerts and returns without calling the facade.
        /// </summary>
        private async Task QuestionFormSubmit()
        {
            // Throws before any alert or navigation if ItemId was not supplied.
            ArgumentNullException.ThrowIfNull(ItemId);

            if (!_connectivityService.IsOnline)
            {
                await _alertService.ShowAlert(
                    _l["No connection"],
                    _l["You need an internet connection to ask a question."],
                    AlertType.Error);

                return;
            }

            // The finally resets IsProcessing on every path out of the try, including the early
            // returns and a facade exception.
            try
            {
                IsProcessing = true;

                if (IsSignedIn != true)
                {
                    await _alertService.ShowAlert(
                        "Not signed in!",
                        "You are not signed in. You will be redirected to the sign in page. After signing in you will be able to ask a question.",
                        AlertType.Warning);

                    // Make sure we have a returnUrl if they're signed in while we go off to Account
                    _navigationManager.NavigateTo($"/SignIn?ReturnUrl=Public/{UserName}/{ItemId}");

                    // Stops here; navigation away replaces any attempt to submit.
                    return;
                }

                // Whitespace-only input such as "   " is rejected the same as empty.
                if (string.IsNullOrWhiteSpace(_questionFormModel.Question))
                {
                    await _alertService.ShowAlert(
                        "No question text!",
                        "You did not enter anything to ask.",
                        AlertType.Error);

                    return;
                }

                var request = new CreateQuestionRequest
                {
                    ItemId = ItemId ?? throw new InvalidOperationException("ItemId is not set."),
                    QuestionText = _questionFormModel.Question
                };

                // If this throws, the notify and clear steps are skipped, so the typed question
                // stays in the input.
                await _itemFacade.CreateItemQuestion(request);

                await QuestionAnswersUpdated.InvokeAsync();

                // Cleared only after a successful post, which empties the bound input on the next
                // render.
                _questionFormModel.Question = null;
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// The EditContext must exist before the first render, since BuildRenderTree hands it to
        /// the EditForm.
        /// </summary>
        protected override void OnInitialized()
        {
            _questionFormEditContext = new EditContext(_questionFormModel);
            _questionFormEditContext.SetFieldCssClassProvider(new BootstrapFieldClassProvider());

            base.OnInitialized();
        }

        public record ItemUserDto
        {
            public required Guid Id { get; set; } = default!;
            public required string FirstName { get; set; } = default!;
            public required string LastName { get; set; } = default!;
        }

        public record ItemDto
        {
            public required string Name { get; set; } = default!;
            public string? Details { get; set; } = default!;
            public required bool HasBeenPurchased { get; set; } = default!;
            public List<string> Images { get; set; } = [];
            public List<string> Links { get; set; } = [];
            public List<QuestionDto> Questions { get; init; } = [];

            public record QuestionDto
            {
                public required Guid Id { get; set; } = default!;
                public required DateTime Created { get; set; } = default!;
                public required string Text { get; set; } = default!;
                public string? UserProfilePictureUrl { get; set; } = default!;
                /// <summary>
                /// Null means unanswered; this decides between the answer row and the owner's
                /// answer form.
                /// </summary>
                public AnswerDto? Answer { get; set; } = default!;

                public record AnswerDto
                {
                    public required DateTime Created { get; set; } = default!;
                    public required string Text { get; set; } = default!;
                    public string? UserProfilePictureUrl { get; set; } = default!;
                }
            }
        }
    }
}
