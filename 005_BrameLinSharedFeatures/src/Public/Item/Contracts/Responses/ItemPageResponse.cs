/*
 * Shapes the data returned for an item page: a user's id and name, plus the item's name, optional
 * details, purchaser ids, image and link strings, and questions. Each question holds at most one
 * answer, which carries no id or user id of its own.
 */
namespace BrameLin.Shared.Features.Public.Item.Contracts.Responses;

public record ItemPageResponse
{
    public required UserDto User { get; set; }

    public required ItemDto Item { get; set; }

    public record UserDto
    {
        public required Guid Id { get; set; }
        
        public required string FirstName { get; set; }
        
        public required string LastName { get; set; }
    }

    public record ItemDto
    {
        public required string Name { get; set; }
        
        public string? Details { get; set; }

        /// <summary>
        /// These lists default to empty, so readers get an empty list rather than null unless null
        /// is assigned.
        /// </summary>
        public List<Guid> PurchasedByUserIds { get; set; } = [];
    
        public List<string> Images { get; set; } = [];
    
        public List<string> Links { get; set; } = [];
    
        /// <summary>
        /// Init-only, unlike its siblings: the list can be replaced only in an object initializer,
        /// but its contents stay mutable.
        /// </summary>
        public List<QuestionDto> Questions { get; init; } = [];
    }

    public record QuestionDto
    {
        public required Guid Id { get; set; }
        
        public required Guid UserId { get; set; }
    
        public required DateTime Created { get; set; }
    
        public required string Text { get; set; }
        
        public string? UserProfilePictureUrl { get; set; }
        
        /// <summary>
        /// Nullable, so consumers must handle a question without an answer.
        /// </summary>
        public AnswerDto? Answer { get; set; }
        
        public record AnswerDto
        {
            public required DateTime Created { get; set; }
    
            public required string Text { get; set; }
            
            public string? UserProfilePictureUrl { get; set; }
        }
    }
}
