/*
 * The bound model of the item edit form; only Name is validated, with a localized message when it
 * is empty or blank.
 */
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Details;

internal class ItemDetailsFormModel
{
    [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_name_for_the_item_is_required_))]
    public string? Name { get; set; }

    public string? Details { get; set; }

    /// <summary>
    /// Images and Links hold one entry per address and may be empty.
    /// </summary>
    public List<LinkDto> Images { get; set; } = [];

    public List<LinkDto> Links { get; set; } = [];

    /// <summary>
    /// Ids of the selected tags.
    /// </summary>
    public List<Guid> Tags { get; set; } = [];

    public bool? IsPrivate { get; set; }

    public bool? AllowMultiplePurchases { get; set; }

    public class LinkDto
    {
        public string? Link { get; set; }
    }
}
