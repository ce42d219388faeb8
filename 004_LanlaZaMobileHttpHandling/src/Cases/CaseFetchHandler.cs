/*
 * Keeps the case manager holding a single case, the newest one found across all regional
 * endpoints, or applies incremental server updates to a given case. DownloadNewestCase and
 * UpdateCase each wait on a one-slot semaphore, so only one of them runs at a time. Each sets
 * InProgress and starts a fresh cancellation source, which CancelDownloads and the client calls
 * share. Each clears InProgress and releases the slot in finally. A download replaces the local
 * case only when the server's newest case has a different id or a higher version. The new case is
 * converted to a full case with scans, models and patient journal data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using clientDto = LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.HttpHandling.Cases.Converters;
using LanlaZa.Mobile.HttpHandling.Cases.Subhandlers;
using static LanlaZa.Mobile.HttpHandling.Cases.Subhandlers.CaseFetchBaseHandler;

namespace LanlaZa.Mobile.HttpHandling.Cases
{
    public class CaseFetchHandler : CaseFetchBaseHandler
    {
        /// <summary>
        /// Replaced at the start of each call, so CancelDownloads cancels only the request that is
        /// running or the most recent one.
        /// </summary>
        CancellationTokenSource _caseCancellationTokenSource = new CancellationTokenSource();
        readonly SemaphoreSlim _semaphoreSlimForCase = new SemaphoreSlim(1, 1);

        public bool InProgress { get; private set; }

        public CaseFetchHandler(ICaseManager caseManager,
            ICaseMetadataClient caseMetadataClient,
            List<DataService> caseApiEndpoints,
            Func<Task<string>> tokenHandler,
            UserInfo user,
            HashSet<ModelType> supportedModelTypes)
        : base(caseManager, caseMetadataClient, caseApiEndpoints, tokenHandler, user, supportedModelTypes) { }

        /// <summary>
        /// Returns CaseID of the downloaded case
        /// </summary>
        /// <returns></returns>
        public async Task<(string CaseID, bool DownloadedCase)> DownloadNewestCase(Action didStart)
        {
            try
            {
                await _semaphoreSlimForCase.WaitAsync().ConfigureAwait(false);
                InProgress = true;
                _caseCancellationTokenSource = new CancellationTokenSource();
                // didStart runs only after the semaphore is acquired, so the caller learns when
                // work actually begins rather than when it was queued.
                didStart.Invoke();

                var newestCase = await GetNewestCaseConsideringAllRegions();
                if (newestCase == null)
                {
                    // When no region returns a case, local cases are cleared and the result
                    // carries a null id.
                    CaseManager.Reset();
                    return (CaseID: null, DownloadedCase: false);
                }

                var localCase = CaseManager.Cases.FirstOrDefault();

                // Compares against the first local case. Example: the server id equals the local
                // id and the server has version 3 against local version 2, so the case is
                // re-downloaded. With versions 2 and 2, the local case is kept and DownloadedCase
                // is false.
                if (newestCase.Id.ToString() != localCase.Id || newestCase.Version > localCase.Version)
                {
                    // Reset comes before AddOrder so the manager ends up holding only the new
                    // case.
                    CaseManager.Reset();
                    var @case = await ConvertCaseToFullCase(newestCase);
                    CaseManager.AddOrder(@case);
                    return (CaseID: @case.Id, DownloadedCase: true);
                }
                else
                {
                    return (CaseID: localCase.Id, DownloadedCase: false);
                }
            }
            finally
            {
                InProgress = false;
                _semaphoreSlimForCase.Release();
            }
        }

        public async Task<CaseUpdateInfo> UpdateCase(Case caseToUpdate, Action didStart)
        {
            try
            {
                await _semaphoreSlimForCase.WaitAsync().ConfigureAwait(false);
                InProgress = true;
                _caseCancellationTokenSource = new CancellationTokenSource();
                didStart.Invoke();

                var token = await Token();
                var updatedCases = await CaseMetadataClient
                    .GetUpdatesForCaseAsync(caseToUpdate, token, _caseCancellationTokenSource)
                    .ConfigureAwait(false);
                return await GetIncrementsFromCaseUpdatesSingleCase(caseToUpdate, updatedCases).ConfigureAwait(false);
            }
            finally
            {
                InProgress = false;
                _semaphoreSlimForCase.Release();
            }
        }

        public void CancelDownloads()
        {
            InProgress = false;
            // Clears InProgress at once; the running call's finally clears it again and releases
            // the semaphore after its awaited request stops.
            _caseCancellationTokenSource.Cancel();
        }
        
        /// <summary>
        /// Connect is a multi-region API. Each region has a server that serves up cases for that region only.
        /// This method finds the newest case when we fetch from all regions,
        /// which makes sure that each user will have access to more possible cases.
        /// </summary>
        /// <returns></returns>
        private async Task<clientDto.Case> GetNewestCaseConsideringAllRegions()
        {
            var token = await Token().ConfigureAwait(false);
            clientDto.Case newestCase = null;
            // Regions are queried one after another with the same token, and a region that returns
            // null is skipped.
            foreach (var endPoint in CaseApiEndPoints)
            {
                var uri = new Uri(endPoint.Uri, UriKind.Absolute);
                var caseFromRegion = await CaseMetadataClient
                    .GetNewestCaseAsync(uri, token, _caseCancellationTokenSource)
                    .ConfigureAwait(false);

                if (caseFromRegion != null)
                {
                    // Keeps the case with the later UpdatedOn, and on a tie the earlier region's
                    // case stays. Example: region A at 10:00 and region B at 10:05 gives B.
                    newestCase = newestCase == null
                        || caseFromRegion.UpdatedOn > newestCase.UpdatedOn
                            ? caseFromRegion
                            : newestCase;
                }
            }
            return newestCase;
        }

        public async Task<Case> ConvertCaseToFullCase(clientDto.Case caseDto)
        {
            var @case = CaseConverters.ConvertCaseToBasicCase(caseDto, User.UserId);
            @case.Version = caseDto.Version;

            // Both converters take the case by ref and may replace it. Each returns whether scans
            // or models changed.
            var updatedWithScans = CaseConverters.UpdateWithScans(ref @case, SupportedModelTypes, caseDto.Scans, caseDto.ModelElements);
            var updatedWithModels = CaseConverters.UpdateWithModels(ref @case,
                SupportedModelTypes, caseDto.ModelElements, caseDto.Designs);

            // Update local files if the models or/and scan(s) change
            if (updatedWithScans || updatedWithModels)
            {
                // Removes the case's stored local resources so stale scan or model files are not
                // reused.
                CaseManager.DeleteResources(@case.Id);
            }

            @case = await UpdateWithPatientJournal(@case, caseDto);

            return @case;
        }

        private async Task<Case> UpdateWithPatientJournal(Case @case, clientDto.Case caseDto)
        {
            var token = await Token().ConfigureAwait(false);
             
            // Treatment review data is applied first, then simulator data; each call returns the
            // case that is passed to the next.
            @case = await PatientJournalFetchHandler.UpdateCaseWithTreatmentReviewData(@case, caseDto, CaseMetadataClient, token);
            @case = await PatientJournalFetchHandler.UpdateCaseWithTreatmentSimulatorData(@case, caseDto, CaseMetadataClient, token);

            return @case;
        }

        async Task<CaseUpdateInfo> GetIncrementsFromCaseUpdatesSingleCase(Case caseImmutable, IEnumerable<clientDto.UpdatedCase> updates)
        {
            // Increment handling is done by the base class; this method only wraps its result
            // together with the case id.
            var (updatedAt, caseUpdateType, shouldReloadModels) = await UpdateCaseFromIncrements(caseImmutable, updates, _caseCancellationTokenSource);
            return new CaseUpdateInfo(caseImmutable.Id, caseUpdateType, updatedAt, shouldReloadModels);
        }
    }
}
