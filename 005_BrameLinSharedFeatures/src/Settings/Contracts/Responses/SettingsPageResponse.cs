/*
 * Settings page data: the required email address plus the same eight flags, under the same names,
 * as UpdateSettingsRequest.
 */
namespace BrameLin.Shared.Features.Settings.Contracts.Responses;

public record SettingsPageResponse
{
    public required string EmailAddress { get; set; }
    public bool AllowPublicLink { get; set; }
    public bool ApproveFollowers { get; set; }
    public bool HideFromSearch { get; set; }
    public bool ItemUpdates { get; set; }
    public bool HidePurchasedItems { get; set; }
    public bool HideAge { get; set; }
    public bool ReceiveEmailNotifications { get; set; }
    public bool AgreeToMarketingCommunications { get; set; }
}
