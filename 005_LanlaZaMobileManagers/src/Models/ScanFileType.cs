/*
 * Scan file formats; Unknown is zero, so it is the default.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ScanFileType
    {
        Unknown,
        Dcm,
        Stl,
    }
}
