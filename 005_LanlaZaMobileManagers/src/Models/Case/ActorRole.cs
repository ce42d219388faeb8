/*
 * Roles an actor can hold on a case, numbered zero to four in declared order.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum ActorRole
    {
        Scanner,
        Designer,
        Doctor,
        Manufacturer,
        Viewer
    }
}
