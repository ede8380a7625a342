/*
 * Carries the data that fills the profile update page. It holds the editable fields of
 * UpdateProfileRequest plus read-only account data: email, picture URL, item counts, public link
 * and a history of item events.
 */
using BrameLin.Shared.Features._Shared;

namespace BrameLin.Shared.Features.Profile.Contracts.Responses;

public record UpdateProfilePageResponse
{
    public Guid Id { get; set; }
    public required string UserName { get; set; }
    public required string FirstName { get; set; }
    public required string LastName { get; set; }
    public required string EmailAddress { get; set; }
    public string? PhoneNumber { get; set; }
    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? ProfilePictureUrl { get; set; }
    public required int TotalItems { get; set; }
    public required int PurchasedItems { get; set; }
    public string? PublicLink { get; set; }
    public List<ItemEvent> ItemEvents { get; set; } = [];
    /// <summary>
    /// Dictionary keys here mirror the request's Item values, so each Item can appear only once,
    /// unlike the request's list of entries.
    /// </summary>
    public Dictionary<string, string> AdditionalInformation { get; set; } = [];
    public List<string> StockingFillers { get; set; } = [];
    
    /// <summary>
    /// Each event links to an item through ItemId and carries display text for the page.
    /// </summary>
    public record ItemEvent
    {
        public required DateTime Created { get; set; }
        public required ItemEventType EventType { get; set; }
        public required Guid ItemId { get; set; }
        public required string EventTitle { get; set; }
        public required string EventDetails { get; set; }
    }
}
