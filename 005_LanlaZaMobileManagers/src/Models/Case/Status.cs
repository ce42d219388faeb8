/*
 * Approval statuses; Unknown is zero, so an unset status reads as Unknown.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum Status
    {
        Unknown,
        Pending,
        Approved,
        Rejected
    }
}
