/*
 * Declares the server calls that change a case: posting a comment with attachment streams,
 * approving, rejecting, and a synchronous Cancel. AddCommentAsync takes the case id as a string,
 * while approve and reject take a Guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public interface ICaseModiferHttpRequests
    {
        Task AddCommentAsync(string caseId, Comment comment, List<Stream> attachmentStreams);

        Task ApproveCaseAsync(Guid caseId);

        Task RejectCaseAsync(Guid caseId);

        void Cancel();
    }
}
