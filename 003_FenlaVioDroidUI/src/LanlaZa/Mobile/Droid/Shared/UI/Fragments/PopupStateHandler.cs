/*
 * Keeps a process-wide list of fragments registered as open; add and remove lock the list itself,
 * so calls from different threads don't interleave.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;

namespace LanlaZa.Mobile.Droid.Shared.UI.Fragments
{
    /// <summary>The sheets that are open.</summary>
    public static class PopupStateHandler
    {
        private static readonly List<Fragment> Popups = new List<Fragment>();

        public static void AddPopup(Fragment popup)
        {
            lock (Popups)
                Popups.Add(popup);
        }

        public static void RemovePopup(Fragment popup)
        {
            lock (Popups)
                Popups.Remove(popup);
        }
    }
}
