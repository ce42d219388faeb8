/*
 * Sort direction; Descending is zero, so an unset order means Descending.
 */
namespace LanlaZa.Mobile.Managers
{
    public enum SortingOrder
    {
        Descending,
        Ascending,
    }
}
