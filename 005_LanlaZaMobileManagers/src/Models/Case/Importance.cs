/*
 * Importance levels numbered 0, 1 and 2, so Low < Medium < High compares in that order.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum Importance
    {
        Low,
        Medium,
        High
    }
}
