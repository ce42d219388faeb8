/*
 * Cutoff ranges numbered in declared order, from OneWeek as zero to TwoYears as four.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum CutOffDate
    {
        OneWeek,
        TwoWeeks,
        OneMonth,
        TwoMonths,
        TwoYears
    }
}
