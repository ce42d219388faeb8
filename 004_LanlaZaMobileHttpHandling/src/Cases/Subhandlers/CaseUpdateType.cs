/*
 * Classifies a case change as created, deleted, updated or ignored; Created is the zero default.
 */
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.HttpHandling.Cases.Subhandlers
{
    public enum CaseUpdateType
    {
        Created,
        Deleted,
        Updated,
        Ignored
    }
}
