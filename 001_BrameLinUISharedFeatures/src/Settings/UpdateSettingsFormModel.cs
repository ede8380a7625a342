/*
 * Holds eight boolean settings flags as a plain mutable form model, with no validation or
 * behavior. Each flag is false until it is set.
 */
namespace BrameLin.UI.Shared.Features.Settings
{
    public class UpdateSettingsFormModel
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
}
