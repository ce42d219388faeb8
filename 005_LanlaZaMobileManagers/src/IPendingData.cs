/*
 * Declares a queue of outgoing comments that can be sent later, with events raised per comment,
 * keyed by Guid, and once sending finishes. Either event can carry an exception. It also declares
 * approve, reject and cancel calls.
 */
using System;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.Managers
{
    public interface IPendingData
    {
        event Action<Guid, Exception> CommentSent;

        event Action<Exception> SendingAllCommentsDidFinish;

        Task AddCommentToPendingQueue(Comment comment);

        Task SendPendingComments();

        Task ApproveCase(Guid caseId);

        Task RejectCase(Guid caseId);

        void Cancel();
    }
}
