namespace Base.UI.Components.MivoTor.DropdownMenu;

/// <summary>
/// A hierarchical dropdown menu component that displays nested menu items with
/// configurable indentation levels and callback support for item selection.
/// Supports recursive rendering of nested items and highlighting of selected items.
/// </summary>
/// <typeparam name="TItemId">The unique identifier type for menu items (e.g., string, int, Guid).</typeparam>
/// <remarks>
/// <para>
/// <strong>Architecture:</strong> The dropdown uses a two-level component structure:
/// - MgDropdownMenu: Manages the root menu state and callback routing
/// - MenuItem: Renders individual menu items and handles nested recursion
/// </para>
/// <para>
/// <strong>State Management:</strong> Selected item state is owned by the parent and
/// tracked to highlight the currently active item. Each MenuItem performs equality
/// comparison using the Equals method to determine if it should be highlighted.
/// </para>
/// <para>
/// <strong>Callback Propagation:</strong> Click events from nested items are routed
/// through the parent's OnClick handler, which updates the selected item and invokes
/// the OnClickCallback with the selected item's ID. This ensures a single callback
/// contract regardless of item nesting depth.
/// </para>
/// </remarks>
public partial class MgDropdownMenu<TItemId> : MgBaseComponent
{
    /// <summary>
    /// Gets or sets the unique HTML ID for the dropdown menu container element.
    /// Defaults to "MgDropdownMenu" if not specified. Specify it to ensure
    /// uniqueness when multiple dropdown menus appear on the same page.
    /// </summary>
    [Parameter, EditorRequired]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the data-testid attribute value for the dropdown menu container,
    /// enabling automated testing tools (Playwright, Selenium) to locate the component.
    /// </summary>
    [Parameter]
    public string TestId { get; set; }

    /// <summary>
    /// Gets or sets the hierarchical list of menu items to render in the dropdown.
    /// Each item is recursively rendered by the nested MenuItem component, with support
    /// for unlimited nesting depth. Empty lists result in no rendered items.
    /// </summary>
    [Parameter, EditorRequired]
    public List<Item<TItemId>> Items { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked when a menu item is clicked.
    /// The callback receives the TItemId of the clicked item via the EventCallback parameter.
    /// This single callback handles clicks from all nesting levels.
    /// </summary>
    [Parameter]
    public EventCallback<TItemId> OnClickCallback { get; set; }

    /// <summary>
    /// Gets or sets the currently selected item ID. This value is used by MenuItem components
    /// to determine which item should be highlighted with the "active" CSS class.
    /// Updated automatically when OnClick is invoked with a new item ID.
    /// </summary>
    private TItemId SelectedItem { get; set; }

    /// <summary>
    /// Handles click events from menu items and updates the selected state.
    /// After updating selection, invokes the OnClickCallback with the clicked item ID,
    /// allowing parent components to respond to selection changes.
    /// </summary>
    /// <param name="itemId">The unique identifier of the clicked/selected menu item.</param>
    /// <returns>A Task that completes after the callback has been invoked.</returns>
    public async Task OnClick(TItemId itemId)
    {
        // Clicking the already selected item stores the same id again, so a click never clears a
        // selection. The value is set before the callback is awaited, so a failing callback still
        // leaves the new item recorded.
        SelectedItem = itemId;
        // With no handler bound, InvokeAsync completes without doing anything. Each MenuItem
        // receives this method as its callback. Blazor therefore re-renders this component after
        // any click and passes the new SelectedItem down to every level, including nested ones.
        await OnClickCallback.InvokeAsync(itemId);
    }
}
