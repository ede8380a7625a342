/*
 * The local copy of a user's profile and settings; the nullable flags and dates may be absent, and
 * the row syncs like the other entities.
 */
namespace BrameLin.UI.Shared.Persistence.Entities;

public class User : ISyncableEntity
{
    public Guid Id { get; set; }
    public SyncStatus SyncStatus { get; set; }
    public byte[] RowVersion { get; set; } = [];

    public string? UserName { get; set; }
    public string? Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public DateTime? Created { get; set; }
    public DateTime? LastActive { get; set; }
    public bool? Archived { get; set; }
    public DateTime? ArchivedSince { get; set; }
    public DateOnly? Birthday { get; set; }
    public string? Address { get; set; }
    public string? PhoneNumber { get; set; }
    public bool? AllowPublicLink { get; set; }
    public bool? ApproveFollowers { get; set; }
    public bool? HideFromSearch { get; set; }
    public bool? HideItemUpdates { get; set; }
    public bool? HidePurchasedItems { get; set; }
    public bool? HideAge { get; set; }
    public bool? ReceiveEmailNotifications { get; set; }
    public bool? AgreeToMarketingCommunications { get; set; }
    public bool? AgreeToTermsOfUseAndPrivacyPolicy { get; set; }
    public string? ProfilePictureUrl { get; set; }
    /// <summary>
    /// Saved as JSON text by the context's converter; a stored null reads back as an empty
    /// dictionary, and changes are detected by comparing pairs.
    /// </summary>
    public Dictionary<string, string> AdditionalInformation { get; set; } = new();
    /// <summary>
    /// Mapped as a primitive collection whose column may be null.
    /// </summary>
    public List<string> StockingFillers { get; set; } = new();
}
