/*
 * The tag picker's rows, each with a tag's id, name and whether it is selected.
 */
namespace BrameLin.UI.Shared.Features.Item.Details;

internal class TagsFormModel
{
    public List<TagItem> Items { get; } = [];
}

internal class TagItem
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsSelected { get; set; }
}
