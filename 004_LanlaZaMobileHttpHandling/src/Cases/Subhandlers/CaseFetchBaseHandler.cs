/*
 * Shared base for case-fetching handlers: it turns metadata-service data into local Case objects
 * and stores them through ICaseManager. MapToFullCase builds a case from a full DTO.
 * UpdateCaseFromIncrements fetches and applies each server increment that is newer than the local
 * version. Both paths first download the full text of long comments, then apply comments, then
 * scans and designs. Each one ends with SetRead and then AddOrder. A fresh access token comes from
 * the Token delegate for each increment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.HttpHandling.Cases.Converters;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using Case = LanlaZa.Mobile.Managers.Models.Case.Case;

namespace LanlaZa.Mobile.HttpHandling.Cases.Subhandlers
{
    public class CaseFetchBaseHandler
    {
        public readonly ICaseManager CaseManager;
        protected readonly ICaseMetadataClient CaseMetadataClient;

        protected readonly HashSet<ModelType> SupportedModelTypes;
        protected readonly Func<Task<string>> Token;
        protected readonly List<DataService> CaseApiEndPoints;
        protected readonly UserInfo User;

        protected CaseFetchBaseHandler(ICaseManager caseManager, ICaseMetadataClient caseMetadataClient,
            List<DataService> caseApiEndPoints, Func<Task<string>> token, UserInfo userInfo, HashSet<ModelType> supportedModelTypes)
        {
            CaseManager = caseManager;
            SupportedModelTypes = supportedModelTypes;
            Token = token;
            CaseApiEndPoints = caseApiEndPoints;
            User = userInfo;
            CaseMetadataClient = caseMetadataClient;
        }

        /// <summary>
        /// Applies increments in the order given, skipping any whose version is not above the
        /// case's current version. Local version 3 with updates 2, 4, 5 applies 4 then 5. If 5
        /// comes before 4, then 4 is skipped. "Failed" increments are skipped. A "Deleted"
        /// increment deletes the case and returns at once, with no AddOrder even if earlier
        /// increments were applied.
        /// </summary>
        protected async Task<(DateTime UpdatedAt, CaseUpdateType CaseUpdateType, bool ShouldReloadModels)> UpdateCaseFromIncrements(Case caseToUpdate,
            IEnumerable<UpdatedCase> caseUpdates, CancellationTokenSource cancellationSource)
        {
            var isModelUpdated = false;
            var caseUpdateType = CaseUpdateType.Ignored;
            foreach (var caseUpdate in caseUpdates)
            {
                if (caseToUpdate.Version < caseUpdate.Version)
                {
                    var token = await Token();
                    var caseIncrement = await CaseMetadataClient.GetCaseIncrementAsync(token, caseUpdate, cancellationSource);
                    var updatedServerTime = caseUpdate.UpdatedTime;

                    if (caseIncrement.State == "Failed")
                    {
                        continue;
                    }

                    if (caseIncrement.State == "Deleted")
                    {
                        CaseManager.DeleteCase(caseIncrement.CaseId.ToString());
                        return (updatedServerTime, CaseUpdateType.Deleted, false);
                    }

                    var fullComments = await FullCommentsForIncrement(caseIncrement.Comments, token, cancellationSource);
                    isModelUpdated |= UpdateCaseFromIncrement(ref caseToUpdate, caseIncrement, fullComments, updatedServerTime);
                    caseUpdateType = CaseUpdateType.Updated;
                }
            }

            // When any scans or designs were replaced, cached resources for the case are deleted,
            // and the returned flag tells the caller to reload models.
            if (isModelUpdated)
            {
                CaseManager.DeleteResources(caseToUpdate.Id);
            }

            if (caseUpdateType == CaseUpdateType.Updated)
            {
                CaseManager.AddOrder(caseToUpdate);
            }

            // The time returned is that of the last applied increment; when none was applied it is
            // the case's existing value.
            return (caseToUpdate.UpdatedServerTime, caseUpdateType, isModelUpdated);
        }

        /// <summary>
        /// The case is marked unread only when the first comment in its list exists and its author
        /// differs from the user's full name, ignoring case. With no comments it stays read.
        /// </summary>
        protected void SetRead(ref Case @case)
        {
            @case.IsRead = true;
            var latestComment = @case.Comments.FirstOrDefault();
            if (latestComment != null && latestComment.Author.ToLower() != User.FullName.ToLower())
            {
                @case.IsRead = false;
            }
        }

        /// <summary>
        /// The Version is set before the check on the next line, so a version-1 increment makes the
        /// created server time equal to this increment's time. Materials are updated only when
        /// model elements are present. Actors are added to the existing list. Returns true when
        /// scans or designs were replaced.
        /// </summary>
        private bool UpdateCaseFromIncrement(ref Case caseToUpdate, CaseIncrement caseIncrementDto,
            Dictionary<string, string> comments, DateTime updatedServerTime)
        {
            caseToUpdate.UpdatedServerTime = updatedServerTime;
            caseToUpdate.Modified = caseIncrementDto.UpdatedOn;
            if (caseIncrementDto.DeliveryDate.HasValue) caseToUpdate.DeliveryDate = caseIncrementDto.DeliveryDate.Value;
            if (caseIncrementDto.LanlaZaOrderNo != null) caseToUpdate.CaseNumber = caseIncrementDto.LanlaZaOrderNo;
            if (caseIncrementDto.ModelElements != null)
                CaseConverters.UpdateMaterialsAndCaseTypes(ref caseToUpdate, caseIncrementDto.ModelElements);

            caseToUpdate.Id = caseIncrementDto.CaseId.ToString();
            CaseConverters.UpdateActorsOnCase(ref caseToUpdate, caseIncrementDto.Actors);
            CaseConverters.UpdateStateAndStatus(ref caseToUpdate, caseIncrementDto.State, caseIncrementDto.StateFlag,
                User.UserId);
            caseToUpdate.Version = caseIncrementDto.Version;
            if (caseToUpdate.Version == 1) caseToUpdate.CreatedServerTime = caseToUpdate.UpdatedServerTime;
            UpdateWithComments(ref caseToUpdate, caseIncrementDto.Comments, comments);
            var scansUpdated = CaseConverters.UpdateWithScans(ref caseToUpdate, SupportedModelTypes,
                caseIncrementDto.Scans, caseIncrementDto.ModelElements);
            var modelsUpdated = CaseConverters.UpdateWithModels(ref caseToUpdate, SupportedModelTypes,
                caseIncrementDto.ModelElements, caseIncrementDto.Designs);
            return scansUpdated || modelsUpdated;
        }

        /// <summary>
        /// Modified and Version are overwritten after conversion, because ConvertCaseToBasicCase
        /// sets Modified to the creation time. The case is always stored. The result only reports
        /// whether any supported scan or design was found.
        /// </summary>
        protected async Task<bool> MapToFullCase(Communicate.MetadataService.Dto.Case @case, string token,
            CancellationTokenSource cancellationSourc)
        {
            var caseToUpdate = CaseConverters.ConvertCaseToBasicCase(@case, User.UserId);
            caseToUpdate.Modified = @case.UpdatedOn;
            caseToUpdate.Version = @case.Version;

            var fullComments = await FullCommentsForIncrement(@case.Comments, token, cancellationSourc);
            UpdateWithComments(ref caseToUpdate, @case.Comments, fullComments);

            var scansUpdated = CaseConverters.UpdateWithScans(ref caseToUpdate, SupportedModelTypes, @case.Scans,
                @case.ModelElements);
            var modelsUpdated = CaseConverters.UpdateWithModels(ref caseToUpdate, SupportedModelTypes,
                @case.ModelElements, @case.Designs);
            CaseManager.AddOrder(caseToUpdate);

            return scansUpdated || modelsUpdated;
        }

        /// <summary>
        /// Fetches full text, one comment at a time, only for comments flagged MoreTextAvailable.
        /// The result is keyed by comment id. If an id repeats, its text is still fetched, but the
        /// first text is kept.
        /// </summary>
        private async Task<Dictionary<string, string>> FullCommentsForIncrement(IReadOnlyList<Comment> comments, string token,
            CancellationTokenSource cancellationTokenSource)
        {
            var fullComments = new Dictionary<string, string>();
            foreach (var comment in comments)
            {
                if (comment.MoreTextAvailable)
                {
                    var fullComment =
                        await CaseMetadataClient.GetFullCommentAsync(token, comment.FullCommentTextHref,
                            cancellationTokenSource);
                    if (!fullComments.ContainsKey(comment.Id.ToString())) fullComments.Add(comment.Id.ToString(), fullComment);
                }
            }

            return fullComments;
        }

        /// <summary>
        /// Uses the fetched full text when one exists for the comment id, otherwise the short text.
        /// Read state is recomputed only after all comments are added.
        /// </summary>
        private void UpdateWithComments(ref Case caseToUpdate, List<Comment> commentsFromIncrementDto,
            Dictionary<string, string> fullText)
        {
            foreach (var comment in commentsFromIncrementDto)
            {
                var commentText = fullText.ContainsKey(comment.Id.ToString())
                    ? fullText[comment.Id.ToString()]
                    : comment.ShortComment;
                CaseConverters.UpdateWithComment(ref caseToUpdate, comment, commentText);
            }

            SetRead(ref caseToUpdate);
        }
    }
}
