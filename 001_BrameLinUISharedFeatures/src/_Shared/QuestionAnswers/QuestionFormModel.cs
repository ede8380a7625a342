/*
 * Form input model: Required rejects a missing, empty or whitespace-only question.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.UI.Shared.Features._Shared.QuestionAnswers;

internal class QuestionFormModel
{
    [Required] public string? Question { get; set; }
}
