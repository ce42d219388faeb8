/*
 * Showcase user kinds; Communicate is zero, so it is the default.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ShowcaseUserType
    {
        Communicate,
        FenlaVio
    }
}
