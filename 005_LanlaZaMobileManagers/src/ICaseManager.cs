/*
 * Declares a store of cases: lookup by id with an option to include hidden ones, adding, deleting
 * a case or only its resources, a reset, and a read-write date for the last list sync.
 * TryOrderWithID returns Case?, so it can report a missing case, while OrderWithID cannot.
 */
using System;
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers
{
    public interface ICaseManager
    {
        Case OrderWithID(string id, bool includeHidden = false);

        Case? TryOrderWithID(string id, bool includeHidden = false);

        void AddOrder(Case order);

        List<Case> Cases { get; }

        void Reset();
        void DeleteCase(string caseId);
        void DeleteResources(string caseId);
        DateTime LatestOrderListSyncDate { get; set; }
    }
}
