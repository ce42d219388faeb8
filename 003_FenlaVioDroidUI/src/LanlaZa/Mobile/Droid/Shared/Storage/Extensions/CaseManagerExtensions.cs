/*
 * Each call wraps the case manager's image disk storage in a new ImageCache.
 */
using LanlaZa.Mobile.Managers;

namespace LanlaZa.Mobile.Droid.Shared.Storage.Extensions
{
    public static class CaseManagerExtensions
    {
        public static ImageCache ImageCache(this CaseManager caseManager) => new ImageCache(caseManager.ImageDiskStorage);
    }
}
