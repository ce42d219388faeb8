/*
 * Server selection; Production is zero, so it is the default.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ServerChoice
    {
        Production,
        Development,
        Custom
    }
}
