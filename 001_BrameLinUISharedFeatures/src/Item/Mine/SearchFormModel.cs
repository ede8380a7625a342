/*
 * A form model that holds an optional name to search by.
 */
namespace BrameLin.UI.Shared.Features.Item.Mine;

internal class SearchFormModel
{
    public string? Name { get; set; }
}
