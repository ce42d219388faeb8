/*
 * Selects a case image variant: default, half blurred, or fully blurred background.
 */
namespace LanlaZa.Mobile.HttpHandling.Images
{
    public enum CaseImageType
    {
        Default,
        CaseOverviewHalfBlurred,
        CaseBackgroundFullBlurred
    }
}
