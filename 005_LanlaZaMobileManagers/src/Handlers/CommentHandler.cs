using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using LanlaZa.Mobile.Managers.Repositories;
using LanlaZa.Mobile.Managers.Models;
using Microsoft.AppCenter.Analytics;

namespace LanlaZa.Mobile.Managers.Handlers
{
    /// <summary>
    /// Stores comments locally and then sends the queued comments one at a time. The head of the
    /// queue is popped only after it is sent or found to be obsolete.
    /// </summary>
    public class CommentHandler
    {

        public INetworkActivity NetworkActivity;

        private CaseManager _caseManager;
        private ICaseModiferHttpRequests _caseModiferHttpRequests;
        private ImageDiskStorage _imageDiskStorage;
        private PendingDataRepository _pendingDataRepository;
        private Task<Exception> _sendingCommentsTask;

        public event Action<Guid, Exception> CommentSent;
        public event Action<Exception> SendingAllCommentsDidFinish;

        /// <summary>
        /// Only one send chain runs at a time. Later calls either skip the send or wait on this
        /// task.
        /// </summary>
        private bool IsBusy => _sendingCommentsTask != null && !_sendingCommentsTask.IsCompleted;

        public CommentHandler(CaseManager caseManager, ImageDiskStorage imageDiskStorage, PendingDataRepository pendingDataRepository, ICaseModiferHttpRequests caseModiferHttpRequests)
        {
            _caseManager = caseManager;
            _imageDiskStorage = imageDiskStorage;
            _pendingDataRepository = pendingDataRepository;
            _caseModiferHttpRequests = caseModiferHttpRequests;
        }

        public void PushPendingCommentIDs(PendingComment pendingComment)
        {
            _pendingDataRepository.Add(pendingComment);
        }

        public PendingComment? PeekPendingComment()
        {
            return _pendingDataRepository.Peek();
        }

        public PendingComment? PopPendingComment()
        {
            return _pendingDataRepository.Pop();
        }

        /// <summary>
        /// Applies the state to every queued comment, not only the one at the head, and writes each
        /// case back.
        /// </summary>
        public void SetPendingCommentsToState(CommentState state)
        {
            foreach (PendingComment pendingComment in _pendingDataRepository.Data)
            {
                Case @case = _caseManager.OrderWithID(pendingComment.Id, false);
                foreach (Comment comment in @case.Comments)
                {
                    if (comment.CommentID == pendingComment.CommentID)
                    {
                        comment.CommentState = state;
                    }
                }

                _caseManager.AddOrder(@case);
            }
        }

        // Adding a comment will first store the comment and its attachments locally and then sends it (adds it to pending comments)
        public async Task AddCommentAsync(Comment comment, List<MemoryStream> images, Action wasAddedLocally)
        {
            // The comment is saved with state Sending before the callback, so the UI can show it
            // before any network call.
            await AddCommentLocallyAsync(comment, images, CommentState.Sending);
            wasAddedLocally.Invoke();
            AddCommentToPendingQueue(comment);
        }

        public Comment Comment(string caseId, Guid commentId)
        {
             Case? @case = _caseManager.TryOrderWithID(caseId, true);
            return @case?.Comments.FirstOrDefault(c => c.CommentID == commentId);
        }

        public async Task AddCommentLocallyAsync(Comment comment, List<MemoryStream> images, CommentState state)
        {
            // Comment.Id is the case id. It is needed for the attachment file names and for the
            // case lookup below.
            if (comment.Id == null)
            {
                throw new Exception("An internal error occurred (order id is missing). Please contact support.");
            }

            // Attachments are rebuilt from images, so a repeated call doesn't leave stale entries.
            comment.ClearAttachments();
            comment.CommentState = state;

            foreach (MemoryStream image in images)
            {
                // The attachment is keyed by the hash of the image content, so identical images
                // map to the same disk entry.
                string hash = AttachmentValidator.CalculateHash(image);
                var attachmentInfo = new AttachmentInfo(comment.Id, hash, AttachmentType.Thumbnail, ImageType.Png);
                await Task.Run(() => _imageDiskStorage.WriteImageToDisk(attachmentInfo, image.ToArray()));
                comment.AddAttachment(attachmentInfo);
            }

            Case @case = _caseManager.OrderWithID(comment.Id, false);
            @case.AddComment(comment);
            _caseManager.AddOrder(@case);
        }

        // Update state of that comment to either sending, sent or not sent
        public void UpdateCommentState(string caseId, Guid commentId, CommentState state)
        {
            Case @case = _caseManager.OrderWithID(caseId, false);
            foreach (Comment comment in @case.Comments)
            {
                if (comment.CommentID == commentId)
                {
                    comment.CommentState = state;

                    // Update case modified timestamp if the comment is sent
                    if (state == CommentState.Sent)
                        @case.Modified = comment.TimeStamp;
                }
            }

            _caseManager.AddOrder(@case);
        }

        public async Task AddCommentToPendingQueue(Comment comment)
        {
            PendingComment pendingComment = new PendingComment
            {
                Id = comment.Id,
                CommentID = comment.CommentID
            };
            // First add the comment to pending comments to make sure it is in queue to be sent
            PushPendingCommentIDs(pendingComment);

            // Kick off the sending commments
            await SendPendingComments();
        }

        /// <summary>
        /// Returns the upload error of the chain started here, or null when it sent every comment
        /// or no chain was started.
        /// </summary>
        public async Task<Exception> SendPendingComments()
        {
            // If a chain is already running, the new item is picked up by that chain when it
            // advances.
            if (!IsBusy && _pendingDataRepository.Count > 0)
            {
                // Matched by the Decrement in DidFinish, which runs when the queue empties or a
                // send fails.
                NetworkActivity?.Increment();

                // Start sending the comments
                _sendingCommentsTask = ConsumeNextPendingComment();

                // Wait until the case manager finishes the addOrder request. We do not need to await on this function from outer scope, but we need to know if upload succeeded.
                return await _sendingCommentsTask;
            }
            return null;
        }

        public async Task ApproveCase(Guid caseId)
        {
            await UpdateCaseState(() => _caseModiferHttpRequests.ApproveCaseAsync(caseId));
        }

        public async Task RejectCase(Guid caseId)
        {
            await UpdateCaseState(() => _caseModiferHttpRequests.RejectCaseAsync(caseId));
        }

        public void CancelDataRequests()
        {
            _caseModiferHttpRequests?.Cancel();
        }

        public void ClearPendingCommentQueue()
        {
            CancelDataRequests();
            _pendingDataRepository.Clear();
        }

        async Task UpdateCaseState(Func<Task> stateUpdateAction)
        {
            // Comments must reach the server before approve or reject. If a comment fails to
            // upload, its exception is rethrown and the state change is not sent.
            if (IsBusy)
            {
                Exception commentUploadException = await _sendingCommentsTask;

                if (commentUploadException == null)
                    await stateUpdateAction.Invoke();
                else
                    // First check if all comments have been added and if there is no error the call updateCaseState
                    throw commentUploadException;
            }
            else
            {
                // Start sending comments
                Exception commentUploadException = await SendPendingComments();
                if (commentUploadException != null)
                    throw commentUploadException;

                // Then call update case state
                await stateUpdateAction.Invoke();
            }
        }

        async Task<Exception> ConsumeNextPendingComment()
        {
            // On an empty queue, the chain finishes and reports no error.
            if (_pendingDataRepository.Count > 0)
            {
                PendingComment pendingComment = PeekPendingComment().Value;
                Comment comment = Comment(pendingComment.Id, pendingComment.CommentID);
                
                // Items whose comment or case no longer exists are dropped and the next item is
                // tried, so they can't block the queue.
                if (comment == null || !CaseManager.Instance.TryOrderWithID(comment.Id, false).HasValue)
                {
                    PopPendingComment();
                    return await ConsumeNextPendingComment();
                }   

                SetPendingCommentsToState(CommentState.Sending);

                return await SendPendingCommentsHttpRequest(comment);
            }
            else
            {
                DidFinish(null);
                return null;
            }
        }

        /// <summary>
        /// Returns null when this comment (sent or a duplicate) and the later ones in the chain were
        /// sent. Otherwise it returns the exception, and the failed item stays queued for a later
        /// retry.
        /// </summary>
        async Task<Exception> SendPendingCommentsHttpRequest(Comment comment)
        {
            // First update the case state to sending for the added comment
            UpdateCommentState(comment.Id, comment.CommentID, CommentState.Sending);

            var attachments = new List<Stream>();
            foreach (AttachmentInfo attachmentInfo in comment.Attachments)
            {
                // Get the stream from disk for each attachment
                Stream attachmentStream = await _imageDiskStorage.ImageStreamFromDiskAsync(attachmentInfo);
                // Attachments missing from disk are skipped, and the comment is still sent with
                // the rest.
                if (attachmentStream != null)
                {
                    attachments.Add(attachmentStream);
                }
            }

            string commentWithAttachmentsString = attachments.Count > 0 ? "Comment with attachments" : "Comment without attachments";

            try
            {
                // Load it to Mobile metaservice

                await _caseModiferHttpRequests.AddCommentAsync(comment.Id, comment, attachments);

                Exception laterCommentException = await PendingCommentSentWithSuccess(comment);

                Analytics.TrackEvent(commentWithAttachmentsString + " was successfully sent", new Dictionary<string, string> { { "When", DateTime.UtcNow.ToString("yyyy-MMMM-dd dddd HH:mm:ss tt zz") } });
                return laterCommentException;
            }
            catch (Exception e) when (e.Message.Contains("already exists") || (e.InnerException != null && e.InnerException.Message.Contains("already exists")))
            {
                Analytics.TrackEvent(commentWithAttachmentsString + " was failed to send, error type : " + e.GetType().Name + ", error message: " + e.InnerException?.Message, new Dictionary<string, string> { { "When", DateTime.UtcNow.ToString("yyyy-MMMM-dd dddd HH:mm:ss tt zz") } });
                // The server holds it already: it counts as sent and the chain goes on.
                return await PendingCommentSentWithSuccess(comment);
            }

            catch (Exception e)
            {
                PendingCommentSentWithFailure(comment, e);
                Analytics.TrackEvent(commentWithAttachmentsString + " was failed to send, error type : " + e.GetType().Name, new Dictionary<string, string> { { "When", DateTime.UtcNow.ToString("yyyy-MMMM-dd dddd HH:mm:ss tt zz") } });
                return e;
            }
            finally
            {

                // The streams were opened here, so they are closed whatever the outcome.
                foreach (Stream attachment in attachments)
                {
                    attachment.Dispose();
                }
            }
        }

        void DidFinish(Exception exception)
        {
            NetworkActivity?.Decrement();
            SendingAllCommentsDidFinish?.Invoke(exception);
        }

        /// <summary>
        /// Pops first, then recurses, so the chain goes on with the next queued comment inside the
        /// same task; returns the error of a later comment, or null.
        /// </summary>
        async Task<Exception> PendingCommentSentWithSuccess(Comment comment)
        {
            PopPendingComment();
            UpdateCommentState(comment.Id, comment.CommentID, CommentState.Sent);
            CommentSent?.Invoke(new Guid(comment.Id), null);
            return await ConsumeNextPendingComment();
        }

        /// <summary>
        /// A failure marks all queued comments NotSent and ends the chain. Remaining items wait for
        /// the next SendPendingComments.
        /// </summary>
        void PendingCommentSentWithFailure(Comment comment, Exception e)
        {
            SetPendingCommentsToState(CommentState.NotSent);
            CommentSent?.Invoke(new Guid(comment.Id), e);
            DidFinish(e);
        }
    }
}
