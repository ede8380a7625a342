/*
 * Eight on/off settings sent together. Each bool defaults to false, so any field the sender leaves
 * out arrives as false.
 */
namespace BrameLin.Shared.Features.Settings.Contracts.Requests;

public record UpdateSettingsRequest
{
    public bool AllowPublicLink { get; set; }
    public bool ApproveFollowers { get; set; }
    public bool HideFromSearch { get; set; }
    public bool ItemUpdates { get; set; }
    public bool HidePurchasedItems { get; set; }
    public bool HideAge { get; set; }
    public bool ReceiveEmailNotifications { get; set; }
    public bool AgreeToMarketingCommunications { get; set; }
}
