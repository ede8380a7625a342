/*
 * Form state for searching purchased items by an optional name.
 */
namespace BrameLin.UI.Shared.Features.Item.Purchased;

internal class SearchFormModel
{
    public string? Name { get; set; }
}
