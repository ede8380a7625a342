/*
 * Carries the fields a client sends to update a user's profile and settings, with data annotations
 * so model validation can reject missing text fields or a malformed email.
 */
using System.ComponentModel.DataAnnotations;

namespace BrameLin.Shared.Features.Sync.Contracts.User.Requests;

public record UpdateRequest
{
    [Required]
    public required string UserName { get; set; }

    [Required]
    [EmailAddress]
    public required string Email { get; set; }

    [Required]
    public required string FirstName { get; set; }

    [Required]
    public required string LastName { get; set; }

    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? PhoneNumber { get; set; }

    /// <summary>
    /// [Required] only rejects null, so it never fails on a non-nullable bool, and false passes as
    /// a valid value.
    /// </summary>
    [Required]
    public required bool AllowPublicLink { get; set; }

    [Required]
    public required bool ApproveFollowers { get; set; }

    [Required]
    public required bool HideFromSearch { get; set; }

    [Required]
    public required bool HideItemUpdates { get; set; }

    [Required]
    public required bool HidePurchasedItems { get; set; }

    [Required]
    public required bool HideAge { get; set; }

    [Required]
    public required bool ReceiveEmailNotifications { get; set; }

    [Required]
    public required bool AgreeToMarketingCommunications { get; set; }

    public bool? Archived { get; set; }

    public string? ProfilePictureUrl { get; set; }

    /// <summary>
    /// Both collections start empty, so leaving them out gives an empty dictionary or list rather
    /// than null.
    /// </summary>
    public Dictionary<string, string> AdditionalInformation { get; set; } = [];
    public List<string> StockingFillers { get; set; } = [];
}
