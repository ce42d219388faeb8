/*
 * Enumerates the spline display modes None, Jaw and Element.
 */
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.HttpHandling.Cases.Converters
{
    public enum SplineDisplayType
    {
        None,
        Jaw,
        Element
    }
}
