/*
 * Gives an entity a read-only string identifier.
 */
namespace LanlaZa.Mobile.Managers
{
    public interface IEntity
    {
        string Id { get; }
    }
}
