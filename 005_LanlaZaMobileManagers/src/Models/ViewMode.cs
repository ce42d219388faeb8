/*
 * Layout widths; Unknown is zero, so it is the default.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ViewMode
    {
        Unknown,
        Narrow,
        Wide
    }
}
