/*
 * Two sort orders: alphabetical ascending (AToZ) or descending (ZToA).
 */
namespace BrameLin.UI.Shared.Features._Shared;

public enum SortDirection
{
    AToZ,
    ZToA
}
