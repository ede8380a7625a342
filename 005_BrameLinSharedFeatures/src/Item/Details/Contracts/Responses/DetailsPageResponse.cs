/*
 * Shapes an item's details page as nested records: the item with its owner, links, images and
 * questions, plus a page-level tag list. The item's own Tags holds only ids, while the page-level
 * Tags list pairs each id with a name.
 */
using System;
using System.Collections.Generic;

namespace BrameLin.Shared.Features.Item.Details.Contracts.Responses;

public record DetailsPageResponse
{
    public required ItemDto Item { get; set; }
    public required List<Tag> Tags { get; set; }

    public record ItemDto
    {
        public required string Name { get; set; }
        public required string Details { get; set; }
        /// <summary>
        /// These init-only lists start empty when an initializer leaves them out.
        /// </summary>
        public List<string> Images { get; init; } = [];
        public List<string> Links { get; init; } = [];
        public List<Guid> Tags { get; init; } = [];
        /// <summary>
        /// Nullable, so null stays distinct from an explicit false.
        /// </summary>
        public bool? IsPrivate { get; set; }
        public bool? AllowMultiplePurchases { get; set; }
        /// <summary>
        /// Settable, unlike the init-only lists above, and also starts empty.
        /// </summary>
        public List<Guid> PurchasedByUserIds { get; set; } = [];
        public required UserDto User { get; set; }
        public List<Question> Questions { get; init; } = [];

        public record UserDto
        {
            public required Guid Id { get; set; }
            public required string FirstName { get; set; }
            public required string LastName { get; set; }
            public bool HideItemUpdates { get; set; }
        }

        public record Question
        {
            public required Guid Id { get; set; }
            public required DateTime Created { get; set; }
            public required string Text { get; set; }
            public string? UserProfilePictureUrl { get; set; }
            /// <summary>
            /// Null when the question carries no answer.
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

    public record Tag
    {
        public required Guid Id { get; set; }
        public required string Name { get; set; }
    }
}
