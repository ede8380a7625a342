/*
 * Mutable form state for creating an item. Name is nullable so an empty form can bind, and its
 * required-error text comes from SharedResource localization.
 */
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Item.Mine;

internal class CreateItemFormModel
{
    [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.A_name_for_the_item_is_required_))]
    public string? Name { get; set; }

    public bool IsPrivate { get; set; }

    public bool AllowMultiplePurchases { get; set; }
}
