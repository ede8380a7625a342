/*
 * Record for one user's profile: identity fields, the follow flags IsFollowing, ApproveFollowers
 * and IsApproved, an optional AboutMe block, and that user's items and tags. Items refer to tags
 * only by Guid, in Item.Tags, and list buyers by user Guid in PurchasedByUserIds.
 */
namespace BrameLin.Shared.Features.Public.Profile.Contracts.Responses;

public record ProfilePageResponse
{
    public required Guid UserId { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public bool IsFollowing { get; set; }
    public bool ApproveFollowers { get; set; }
    public bool IsApproved { get; set; }
    /// <summary>
    /// May be null, so readers must check it before reaching Birthday, Address or the lists inside.
    /// </summary>
    public AboutMeNested? AboutMe { get; set; }
    public required List<Item> Items { get; set; } = [];
    public required List<Tag> Tags { get; set; } = [];

    public record AboutMeNested
    {
        public DateOnly? Birthday { get; set; }
        public string? Address { get; set; }
        public string? PhoneNumber { get; set; }
        public Dictionary<string, string> AdditionalInformation { get; set; } = [];
        public List<string> StockingFillers { get; set; } = [];
    }

    public record Item
    {
        public required Guid Id { get; set; }
        public required Guid UserId { get; set; }
        public required string Name { get; set; }
        public string? Details { get; set; }
        public List<Guid> PurchasedByUserIds { get; set; } = [];
        public List<Guid> Tags { get; set; } = [];
        /// <summary>
        /// Both flags are nullable, so a missing value stays distinct from false.
        /// </summary>
        public bool? IsPrivate { get; set; }
        public bool? AllowMultiplePurchases { get; set; }
    }

    public record Tag
    {
        public required Guid Id { get; set; }
        public required string Name { get; set; }
        public int ItemCount { get; set; }
    }
}
