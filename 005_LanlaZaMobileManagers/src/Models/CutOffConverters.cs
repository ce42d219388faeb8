/*
 * Maps the five CutOffDate values to and from the integers 0 through 4, with TwoWeeks and 1 as the
 * fallback in each direction for anything else.
 */
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers.Models
{
    public static class CutOffConverters
    {
        public static CutOffDate IntToCutoffDate(int cutoff)
        {
            switch (cutoff)
            {
                case 0:
                    return CutOffDate.OneWeek;
                case 1:
                    return CutOffDate.TwoWeeks;
                case 2:
                    return CutOffDate.OneMonth;
                case 3:
                    return CutOffDate.TwoMonths;
                case 4:
                    return CutOffDate.TwoYears;
                // Any integer outside 0–4 lands here, so 9 converts to TwoWeeks and back to 1.
                default:
                    return CutOffDate.TwoWeeks;
            }
        }

        public static int CutoffDateToInt(CutOffDate cutoff)
        {
            switch (cutoff)
            {
                case CutOffDate.OneWeek:
                    return 0;
                case CutOffDate.TwoWeeks:
                    return 1;
                case CutOffDate.OneMonth:
                    return 2;
                case CutOffDate.TwoMonths:
                    return 3;
                case CutOffDate.TwoYears:
                    return 4;
                default:
                    return 1;
            }
        }
    }
}
