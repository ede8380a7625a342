/*
 * Page-size selector state whose ItemsPerPage parameter raises ItemsPerPageChanged whenever a
 * different value is set.
 */
using Microsoft.AspNetCore.Components;

namespace Base.UI.Components.MivoTor.QuickGrid;

public partial class BuiGridPagination : MgBaseComponent
{
    private int _itemsPerPage;

    [Parameter]
    public int ItemsPerPage
    {
        get => _itemsPerPage;
        set
        {
            // Setting the current value again returns early, so repeated parameter sets raise no
            // event; the callback is started but not awaited.
            if(_itemsPerPage.Equals(value))
                return;

            _itemsPerPage = value;
            ItemsPerPageChanged.InvokeAsync(value);
        }
    }

    [Parameter]
    public List<int> Options { get; set; }

    [Parameter]
    public EventCallback<int> ItemsPerPageChanged { get; set; }

    [Parameter]
    public string TestId { get; set; }
}
