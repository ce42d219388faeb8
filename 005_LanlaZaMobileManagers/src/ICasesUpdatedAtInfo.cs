/*
 * Holds the latest modified case time as a long tick count and a read-only cutoff date.
 */
using System;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Managers
{
    public interface ICasesUpdatedAtInfo
    {
        long LatestModifiedCaseTicks { get; set; }

        DateTime CutoffDate { get; }
    }
}
