/*
 * Holds one tag row's state: its Id, a name that validation requires (with a localized message),
 * the item count shown in the badge, and the selection flag that row clicks toggle.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Mine
{
    public class TagListItem
    {
        public Guid Id { get; set; }

        [Required(ErrorMessageResourceName = nameof(SharedResource.The_tag_name_is_required_), ErrorMessageResourceType = typeof(SharedResource))]
        public string Name { get; set; } = null!;

        public int ItemCount { get; set; }
        public bool Selected { get; set; }
    }
}
