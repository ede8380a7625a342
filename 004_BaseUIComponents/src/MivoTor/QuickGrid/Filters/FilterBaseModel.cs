/*
 * Holds the single filter value that filter components bind to and clear.
 */
namespace Base.UI.Components.MivoTor.QuickGrid.Filters;

public abstract class FilterBaseModel<TValue>
{
    public virtual TValue Value { get; set; }
}
