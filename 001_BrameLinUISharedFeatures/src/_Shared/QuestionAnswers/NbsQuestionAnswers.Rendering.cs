/*
 * Renders the question-and-answer section for an item, a form for asking a new question, or both.
 * When the viewer is signed in and the item has questions, each question becomes a card row
 * holding the question. Under it goes the answer, or an answer form if the viewer's Id matches the
 * item owner's. Otherwise a "no questions" message is shown. The ask form appears for anyone not
 * signed in or not the owner; its input is bound to the shared question model, and a valid submit
 * goes to QuestionFormSubmit. Child callbacks and the submit path raise QuestionAnswersUpdated so
 * the host can refresh Item.
 */
using System.ComponentModel.DataAnnotations;
using Base.Shared.Services;
using Base.UI.Components.Bootstrap.Components.Button;
using Base.UI.Components.Bootstrap.Components.Forms.InputText;
using Base.UI.Components.Bootstrap.Components.InputGroup;
using Base.UI.Components.Bootstrap.Utilities.Colors;
using Base.UI.Components.MivoTor;
using Base.UI.Services.AlertService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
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
    public partial class NbsQuestionAnswers
    {
        /// <summary>
        /// The integer passed to each builder call is a sequence number fixed to its position in
        /// this method, so Blazor's diff can match frames between renders; inside the loop every
        /// iteration reuses the same numbers. They must stay constants.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Only a literal true counts as signed in; a null IsSignedIn falls to the message
            // branch, as does a signed-out viewer even when questions exist.
            if (IsSignedIn == true && Item?.Questions.Any() == true)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "data-testid", TestId);
                for (int i = 0; i < Item?.Questions.Count; i++)
                {
                    // Takes a copy of the loop variable so the parameters built in this iteration
                    // keep that iteration's value.
                    var scopedIndex = i;
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "card-footer card-comments mb-2");

                    __builder.OpenComponent<NbsQuestionAnswer>(4);
                    __builder.AddComponentParameter(5, "ProfilePictureUrl", RuntimeHelpers.TypeCheck<string>(Item.Questions[scopedIndex].UserProfilePictureUrl));
                    // Labels rows by position, not by author: index 0 shows as the localized
                    // "Question" followed by 1, index 1 as "Question 2".
                    __builder.AddComponentParameter(6, "UserName", RuntimeHelpers.TypeCheck<string>($"{_l["Question"]} {scopedIndex + 1}"));
                    __builder.AddComponentParameter(7, "Created", RuntimeHelpers.TypeCheck<DateTime?>(Item.Questions[scopedIndex].Created));
                    __builder.AddComponentParameter(8, "QuestionAnswerText", RuntimeHelpers.TypeCheck<string>(Item.Questions[scopedIndex].Text));
                    // Every question row is offered for removal; the child does the removal and
                    // then fires OnRemoveQuestion.
                    __builder.AddComponentParameter(9, "CanRemoveQuestion", RuntimeHelpers.TypeCheck<bool?>(true));
                    __builder.AddComponentParameter(10, "ItemQuestionId", RuntimeHelpers.TypeCheck<Guid?>(Item.Questions[scopedIndex].Id));
                    // Removal only re-raises QuestionAnswersUpdated so the host can reload the
                    // item.
                    __builder.AddComponentParameter(11, "OnRemoveQuestion", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, async () =>
                    {
                        await QuestionAnswersUpdated.InvokeAsync();
                    })));
                    // Test ids use the zero-based index, unlike the displayed label: TestId "QA"
                    // at index 2 gives "QA_Question_2".
                    __builder.AddComponentParameter(12, "TestId", RuntimeHelpers.TypeCheck<string>($"{TestId}_Question_{scopedIndex}"));
                    __builder.AddComponentParameter(13, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                    __builder.CloseComponent();

                    // A non-null Answer means the question is answered, so the answer row is shown
                    // instead of any form.
                    if (Item.Questions[scopedIndex].Answer is not null)
                    {
                        __builder.OpenComponent<NbsQuestionAnswer>(14);
                        __builder.AddComponentParameter(15, "ProfilePictureUrl", RuntimeHelpers.TypeCheck<string>(Item.Questions[scopedIndex].Answer!.UserProfilePictureUrl));
                        // Answers are shown under the item owner's name, first and last name
                        // joined with a space, not under a name from the answer itself.
                        __builder.AddComponentParameter(16, "UserName", RuntimeHelpers.TypeCheck<string>(ItemUser?.FirstName + " " + ItemUser?.LastName));
                        __builder.AddComponentParameter(17, "Created", RuntimeHelpers.TypeCheck<DateTime?>(Item.Questions[scopedIndex].Answer?.Created));
                        __builder.AddComponentParameter(18, "QuestionAnswerText", RuntimeHelpers.TypeCheck<string>(Item.Questions[scopedIndex].Answer!.Text));
                        __builder.AddComponentParameter(19, "CanRemoveQuestion", RuntimeHelpers.TypeCheck<bool?>(false));
                        __builder.AddComponentParameter(20, "TestId", RuntimeHelpers.TypeCheck<string>($"{TestId}_Answer_{scopedIndex}"));
                        __builder.AddComponentParameter(21, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                        __builder.CloseComponent();
                    }
                    else if ((AppUserModel?.Id) == (ItemUser?.Id))
                    {
                        __builder.OpenComponent<NbsAnswerForm>(22);
                        __builder.AddComponentParameter(23, "ItemId", RuntimeHelpers.TypeCheck<Guid?>(ItemId));
                        __builder.AddComponentParameter(24, "QuestionId", RuntimeHelpers.TypeCheck<Guid?>(Item.Questions[scopedIndex].Id));
                        // After an answer is posted the host is told to refresh, which turns this
                        // form into an answer row.
                        __builder.AddComponentParameter(25, "OnAnswerSubmitted", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, async () =>
                        {
                            await QuestionAnswersUpdated.InvokeAsync();
                        })));
                        __builder.AddComponentParameter(26, "ProfilePictureUrl", RuntimeHelpers.TypeCheck<string>(AppUserModel?.ProfilePictureUrl));
                        // Shares the "_Answer_" test id with the answer row; a row never renders
                        // both, since the branches exclude each other.
                        __builder.AddComponentParameter(27, "TestId", RuntimeHelpers.TypeCheck<string>($"{TestId}_Answer_{scopedIndex}"));
                        __builder.AddComponentParameter(28, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                        __builder.CloseComponent();
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(29, "p");
                __builder.AddAttribute(30, "data-testid", "NoQuestions_Message");
                __builder.AddContent(31, _l["There are no questions."]);
                __builder.CloseElement();
            }
            // The owner, when signed in, never sees the ask form. Signed-out viewers do see it;
            // submitting sends them to sign in.
            if (IsSignedIn != true || (AppUserModel?.Id != ItemUser?.Id))
            {
                __builder.OpenComponent<EditForm>(32);
                __builder.AddComponentParameter(33, "id", "QuestionForm");
                // The EditContext is created once in OnInitialized over _questionFormModel, so
                // validation state survives re-renders. OnValidSubmit fires only after the
                // DataAnnotationsValidator below passes.
                __builder.AddComponentParameter(34, "EditContext", RuntimeHelpers.TypeCheck<EditContext>(_questionFormEditContext));
                __builder.AddComponentParameter(35, "OnValidSubmit", RuntimeHelpers.TypeCheck<EventCallback<EditContext>>(EventCallback.Factory.Create<EditContext>(this, QuestionFormSubmit)));
                __builder.AddAttribute(36, "ChildContent", (RenderFragment<EditContext>)((context) => (__builder2) =>
                {
                    __builder2.OpenComponent<DataAnnotationsValidator>(37);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(38, "\r\n            ");
                    __builder2.OpenElement(39, "div");
                    __builder2.AddAttribute(40, "class", "card-footer mb-2");
                    __builder2.OpenElement(41, "img");
                    __builder2.AddAttribute(42, "class", "img-fluid img-circle img-sm");
                    __builder2.AddAttribute(43, "alt", "Profile Picture");
                    // Falls back to the bundled blank picture when there is no user or no picture
                    // URL.
                    __builder2.AddAttribute(44, "src", AppUserModel?.ProfilePictureUrl ?? "_content/BrameLin.UI.Shared/custom/images/blank_profile_picture.png");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(45, "\r\n                ");
                    __builder2.OpenElement(46, "div");
                    __builder2.AddAttribute(47, "class", "img-push");
                    __builder2.OpenComponent<BuiInputGroup>(48);
                    __builder2.AddComponentParameter(49, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                    __builder2.AddAttribute(50, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<BuiInputText>(51);
                        __builder3.AddComponentParameter(52, "Id", "AskQuestion_Input");
                        __builder3.AddComponentParameter(53, "TestId", "AskQuestion_Input");
                        // Builds the prompt from two localized fragments around the owner's name.
                        __builder3.AddComponentParameter(54, "PlaceHolder", RuntimeHelpers.TypeCheck<string>($"{_l["Ask"]} {ItemUser?.FirstName} {ItemUser?.LastName} {_l["a question about this item."]}"));
                        // Field messages are suppressed; field validity is shown only through the
                        // Bootstrap classes set on the EditContext.
                        __builder3.AddComponentParameter(55, "HideValidationMessage", RuntimeHelpers.TypeCheck<bool>(true));
                        __builder3.AddComponentParameter(56, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                        // Value, ValueChanged and ValueExpression together make a two-way binding:
                        // typing writes back into _questionFormModel.Question, and the expression
                        // lets the EditContext identify the field for validation.
                        __builder3.AddComponentParameter(57, "Value", RuntimeHelpers.TypeCheck<string>((string)(_questionFormModel.Question)));
                        __builder3.AddComponentParameter(58, "ValueChanged", RuntimeHelpers.TypeCheck<EventCallback<string>>(EventCallback.Factory.Create<string>((object)this, RuntimeHelpers.CreateInferredEventCallback<string>((object)this, (System.Action<string>)((__value) => _questionFormModel.Question = __value), (string)(_questionFormModel.Question)))));
                        __builder3.AddComponentParameter(59, "ValueExpression", RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<string>>>((System.Linq.Expressions.Expression<Func<string>>)(() => _questionFormModel.Question)));
                        __builder3.CloseComponent();
                    }));
                    __builder2.AddAttribute(60, "AppendContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<BuiButton>(61);
                        __builder3.AddComponentParameter(62, "TestId", "AskQuestion_Submit_Button");
                        __builder3.AddComponentParameter(63, "ElementType", RuntimeHelpers.TypeCheck<ElementType>(ElementType.Submit));
                        __builder3.AddComponentParameter(64, "Style", RuntimeHelpers.TypeCheck<Style>(Style.Primary));
                        __builder3.AddComponentParameter(65, "Size", RuntimeHelpers.TypeCheck<Size>(Size.Small));
                        __builder3.AddComponentParameter(66, "Text", RuntimeHelpers.TypeCheck<string>((string)(_l["Ask"])));
                        // Disabled while offline; QuestionFormSubmit repeats the check with an
                        // alert in case the state changes after rendering.
                        __builder3.AddComponentParameter(67, "IsDisabled", RuntimeHelpers.TypeCheck<bool>(!_connectivityService.IsOnline));
                        __builder3.AddComponentParameter(68, "Parent", RuntimeHelpers.TypeCheck<MgBaseComponent>(this));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
        }
    }
}
