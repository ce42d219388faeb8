/*
 * Declares case-level reads against the metadata service: a case or its newest version by URI, the
 * update list for a local case, the increment for one update, a full comment's text and any DTO by
 * URI. Every method takes a token string and an optional cancellation source that defaults to
 * null.
 */
using LanlaZa.Communicate.MetadataService.Dto;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.HttpHandling.Cases.Clients
{
    public interface ICaseMetadataClient
    {
        Task<LanlaZa.Communicate.MetadataService.Dto.Case> GetCaseAsync(Uri absolutePath, string token, CancellationTokenSource cancellationSource = null);
        /// <summary>
        /// Takes the mobile model Case while GetCaseAsync returns the service DTO Case; both are
        /// fully qualified because both imported namespaces define that name.
        /// </summary>
        Task<IEnumerable<UpdatedCase>> GetUpdatesForCaseAsync(LanlaZa.Mobile.Managers.Models.Case.Case caseToUpdate,
            string token, CancellationTokenSource cancellationSource = null);
        Task<CaseIncrement> GetCaseIncrementAsync(string token, UpdatedCase updatedCase, 
            CancellationTokenSource cancellationSource = null);
        Task<string> GetFullCommentAsync(string token, Uri absolutePath, CancellationTokenSource cancellationSource = null);
        Task<LanlaZa.Communicate.MetadataService.Dto.Case> GetNewestCaseAsync(Uri absolutePath, string token, CancellationTokenSource cancellationSource = null);
        Task<T> GetDtoAsync<T>(string token, Uri absolutePath, CancellationTokenSource cancellationSource = null);
    }
}
