/*
 * Carries the result of syncing one case: its id, the kind of change made, the latest update time
 * seen so far, and whether its models need reloading.
 */
using System;
using LanlaZa.Mobile.Managers;

namespace LanlaZa.Mobile.HttpHandling.Cases.Subhandlers
{
    public struct CaseUpdateInfo
    {
        public DateTime UpdatedAt;
        public string CaseId;
        public CaseUpdateType UpdateType;
        public bool ShouldReloadModels;
    
        public CaseUpdateInfo(string caseId, CaseUpdateType updateType, DateTime updatedAt, bool shouldReloadModels) {
            CaseId = caseId;
            UpdateType = updateType;
            ShouldReloadModels = shouldReloadModels;
            UpdatedAt = updatedAt;
        }
    }
}
