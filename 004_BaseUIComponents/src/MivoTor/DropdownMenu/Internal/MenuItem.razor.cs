namespace Base.UI.Components.MivoTor.DropdownMenu.Internal;

/// <summary>
/// An internal component that renders a single menu item within a dropdown menu hierarchy,
/// managing expand/collapse toggle state and recursive rendering of nested child items.
/// </summary>
/// <typeparam name="TItemId">The unique identifier type for menu items.</typeparam>
/// <remarks>
/// <para>
/// <strong>Hierarchical Rendering:</strong> MenuItem recursively renders child items
/// within its collapse container, creating an expandable tree structure. The Level
/// parameter controls indentation, with each nested level incrementing by 1.
/// </para>
/// <para>
/// <strong>Toggle State:</strong> The _isOpen field manages the expand/collapse state
/// of nested items. Every click toggles the item open/closed before invoking the
/// callback; for items without children the toggle has no visible effect.
/// </para>
/// <para>
/// <strong>State Comparison:</strong> SelectedItem parameter is compared using Equals
/// to determine if this item should be highlighted. The highlighting occurs even for
/// deeply nested items, providing visual feedback for the active selection.
/// </para>
/// </remarks>
public partial class MenuItem<TItemId> : MgBaseComponent
{
    /// <summary>
    /// Controls the expand/collapse state of this item's nested child items.
    /// True when child items are visible, false when collapsed.
    /// </summary>
    private bool _isOpen;

    /// <summary>
    /// Gets or sets the menu item data including label, ID, and optional child items.
    /// Required for rendering; if null, renders an error message instead of the item.
    /// </summary>
    [Parameter, EditorRequired]
    public Item<TItemId> Item { get; set; }

    /// <summary>
    /// Gets or sets the indentation level for nested rendering. Level 1 has base indentation,
    /// Level 2 has indentation * 2, Level 3 has indentation * 3, and so on. Defaults to 1.
    /// Used with CSS padding-left to visually indicate hierarchy depth.
    /// </summary>
    [Parameter]
    public int Level { get; set; } = 1;

    /// <summary>
    /// Gets or sets the currently selected item ID from the parent MgDropdownMenu.
    /// This item's ID is compared against this value to determine highlight state.
    /// Updated automatically when any menu item is clicked.
    /// </summary>
    [Parameter]
    public TItemId SelectedItem { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked when this item is clicked.
    /// Propagated to all nested MenuItem components, ensuring consistent callback handling
    /// regardless of item nesting depth.
    /// </summary>
    [Parameter]
    public EventCallback<TItemId> OnClickCallback { get; set; }

    /// <summary>
    /// Gets or sets the data-testid attribute value for this item element, used by
    /// automated testing frameworks to locate and verify menu item interactions.
    /// Typically includes the item ID (e.g., "{TestId}_Item{ItemId}").
    /// </summary>
    [Parameter]
    public string TestId { get; set; }

    /// <summary>
    /// Handles click events on this menu item.
    /// Toggles the expand/collapse state of the item.
    /// Subsequently invokes the OnClickCallback to notify parent components of the selection.
    /// </summary>
    /// <param name="itemId">The unique identifier of the clicked item.</param>
    /// <returns>A Task that completes after state updates and callback invocation.</returns>
    /// <exception cref="ArgumentNullException">If itemId is null.</exception>
    public async Task OnClick(TItemId itemId)
    {
        // A null id stops the click before anything changes, so the item neither toggles nor
        // reports. Only reference or nullable id types can reach this.
        ArgumentNullException.ThrowIfNull(itemId);
        // Every click flips the open state, including on leaf items where no child list shows it.
        // Clicking an open parent collapses it and still selects it. The state belongs to this
        // instance and is not reset when another item is chosen, so several branches can stay
        // open.
        _isOpen = !_isOpen;
        // Children receive this same callback rather than one routed through this item. A nested
        // click therefore goes straight to the root menu and never toggles its ancestors.
        await OnClickCallback.InvokeAsync(itemId);
    }
}
