/*
 * Holds the request for asking a question about an item, with the item identified by ItemId and a
 * QuestionText that the Required attribute rejects when null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Public.Item.Contracts.Requests;

public record CreateQuestionRequest
{
    [Required]
    public required Guid ItemId { get; set; }
    
    [Required]
    public required string QuestionText { get; set; }
}
