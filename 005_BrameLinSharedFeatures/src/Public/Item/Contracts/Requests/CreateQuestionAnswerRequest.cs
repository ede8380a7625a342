/*
 * Holds the request for answering a question on an item; all three values must be set at
 * construction, and the Required attribute rejects a null or empty AnswerText.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Public.Item.Contracts.Requests;

public record CreateQuestionAnswerRequest
{
    [Required]
    public required Guid QuestionId { get; set; }
    
    [Required]
    public required Guid ItemId { get; set; }
    [Required]
    public required string AnswerText { get; set; }
} 
