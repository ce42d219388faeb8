/*
 * Case states numbered in declared order; Unknown is zero, so it is the default.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum State
    {
        Unknown,
        Scanned,
        MarginLineDesigned,
        CADDesigned,
        Deleted,
        Created
    }
}
