/*
 * Carries what a profile page shows in one record: identity and contact fields, item counts, a
 * public link, extra key-value details, and nested item-event entries.
 */
using BrameLin.Shared.Features._Shared;

namespace BrameLin.Shared.Features.Profile.Contracts.Responses;

public record ProfilePageResponse
{
    public required Guid Id { get; set; }

    public required string UserName { get; set; }

    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required string EmailAddress { get; set; }
    public required string PhoneNumber { get; set; }
    /// <summary>
    /// Required only forces the initializer to name it; null is still allowed for an unknown
    /// birthday.
    /// </summary>
    public required DateOnly? Birthday { get; set; }
    public required string Address { get; set; }
    public required string ProfilePictureUrl { get; set; }

    // Stats
    public required int TotalItems { get; set; }
    public required int PurchasedItems { get; set; }

    // Links
    public required string PublicLink { get; set; }

    /// <summary>
    /// Record equality compares this dictionary and the lists below by reference, not by content.
    /// </summary>
    public required Dictionary<string, string> AdditionalInformation { get; set; }

    // Personalized Information
    public required List<string> StockingFillers { get; set; }

    public required List<ItemEvent> ItemEvents { get; set; }

    /// <summary>
    /// Each entry links back to its item through ItemId.
    /// </summary>
    public record ItemEvent
    {
        public required Guid ItemId { get; set; }
        public required string EventTitle { get; set; }
        public required ItemEventType EventType { get; set; }
        public required DateTime Created { get; set; }
        public required string EventDetails { get; set; }
    }
}
