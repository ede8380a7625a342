/*
 * A labelled node with an identifier and nested child items, forming a tree.
 */
namespace Base.UI.Components.MivoTor.DropdownMenu;

public class Item<TId>
{
    public TId Id { get; set; }

    public string Label { get; set; }

    public List<Item<TId>> Items { get; set; } = new List<Item<TId>>();
}
