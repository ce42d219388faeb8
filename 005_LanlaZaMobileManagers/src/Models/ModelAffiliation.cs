/*
 * Which jaw a model belongs to; Upper is zero, so it is the default value.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ModelAffiliation
    {
        Upper,
        Lower,
        UpperLower,
        NA,
        FullArch
    }
}
