/*
 * Sends approve, reject and add-comment requests for a case to the metadata service, one at a
 * time. Each method waits on a shared single-slot semaphore, creates a fresh cancellation source,
 * resolves the case's Href through CaseManager, builds a MetadataServiceClient over the shared
 * HttpClient and passes the current user token from UserManager. Cancel acts on the most recently
 * created source, which belongs to the running or last request. AddCommentAsync swallows
 * cancellation; approve and reject let every exception reach the caller after the semaphore is
 * released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Communicate.MetadataService.Dto.Create;
using LanlaZa.Communicate.Http;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models.Comments;
using System.Net.Http;

namespace LanlaZa.Mobile.HttpHandling.CaseModifiers
{
    public class CaseModiferHttpRequests : ICaseModiferHttpRequests
    {
        /// <summary>
        /// Serializes all three operations so only one request, and one cancellation source, is
        /// active at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient(90);
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public async Task ApproveCaseAsync(Guid caseId)
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                // A new source per call means a Cancel issued earlier does not cancel this
                // request.
                _cancellationTokenSource = new CancellationTokenSource();

               var caseUri = CaseManager.Instance.OrderWithID(caseId.ToString()).Href;
                var client = new MetadataServiceClient(new HttpRequestExecutor(caseUri, _httpClient));
                await client.ApproveCaseAsync(await UserManager.Instance.Token, caseId, _cancellationTokenSource.Token);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        public async Task RejectCaseAsync(Guid caseId)
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                _cancellationTokenSource = new CancellationTokenSource();
                var caseUri = CaseManager.Instance.OrderWithID(caseId.ToString()).Href;
                var client = new MetadataServiceClient(new HttpRequestExecutor(caseUri, _httpClient));
                await client.RejectCaseAsync(await UserManager.Instance.Token, caseId, _cancellationTokenSource.Token);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        
        public async Task AddCommentAsync(string caseId, Managers.Models.Comments.Comment comment, List<Stream> attachmentStreams)
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                _cancellationTokenSource = new CancellationTokenSource();

                var serverComment = new LanlaZa.Communicate.MetadataService.Dto.Create.Comment
                {
                    Id = comment.CommentID,
                    Text = comment.Text,
                    Importance = comment.Importance.ToString()
                };

                var client = new MetadataServiceClient(new HttpRequestExecutor(CaseManager.Instance.OrderWithID(caseId).Href, _httpClient));
                // Sized to the stream count; an empty list sends an empty attachment array.
                var attachments = new Attachment[attachmentStreams.Count];
                for (int i = 0; i < attachmentStreams.Count; i++)
                {
                    var serverAttachment = new Attachment
                    {
                        FileName = "comment_attachment_image.png",
                        Content = attachmentStreams[i]
                    };
                    attachments[i] = serverAttachment;
                }
                await client.AddCommentAsync(await UserManager.Instance.Token, new Guid(caseId),
                    serverComment, _cancellationTokenSource.Token, attachments);
            }
            catch (Exception e) when (e.IsCancelationType())
            {
                // A cancelled upload ends quietly; other exceptions propagate after the finally
                // block runs.
                return;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Called with no request running, this cancels the previous source, which the next call
        /// replaces.
        /// </summary>
        public void Cancel()
        {
            _cancellationTokenSource.Cancel();
        }
    }
}
