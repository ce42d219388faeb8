/*
 * Tells whether a status came from the current user or someone else.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum StatusInitiator
    {
        Me,
        Other
    }
}
