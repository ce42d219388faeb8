/*
 * Synchronizes the whole case list incrementally across all regional endpoints. DownloadCases
 * reads a cutoff time and collects every updated-case record newer than it from each region. It
 * then groups the records by case and processes the groups newest first: unknown cases are fetched
 * in full, and known ones get their increments applied. Each group's result goes to the caller's
 * callback. A running latest update time is carried from case to case and stored as the next
 * cutoff. A one-slot semaphore serializes runs, and a fresh cancellation source per run is shared
 * by the client calls and CancelDownloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.HttpHandling.Cases.Converters;
using LanlaZa.Mobile.HttpHandling.Cases.Subhandlers;
using clientDto = LanlaZa.Communicate.MetadataService.Dto;
using static LanlaZa.Mobile.HttpHandling.Cases.Subhandlers.CaseFetchBaseHandler;

namespace LanlaZa.Mobile.HttpHandling.Cases
{

    public class CasesFetchHandler : CaseFetchBaseHandler
    {
        readonly ICasesUpdatedAtInfo _casesUpdatedAt;
        readonly ICasesMetadataClient _casesMetadataClient;

        /// <summary>
        /// Stored ticks hold whole seconds, so they are scaled back up; zero or less means no saved
        /// sync, and CutoffDate is used instead. Example: a stored 12 gives 12 × 10,000,000 =
        /// 120,000,000 ticks.
        /// </summary>
        DateTime LatestCaseCutoffDateUTC
        {
            get
            {
                // For ticks to DateTime conversion notes, see LanlaZa.Communicate.MetadataService.Dto.UpdatedCase;
                return _casesUpdatedAt.LatestModifiedCaseTicks <= 0 ? _casesUpdatedAt.CutoffDate : new DateTime(_casesUpdatedAt.LatestModifiedCaseTicks * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            }
        }

        public bool InProgress { get; private set; }

        CancellationTokenSource _casesCancellationTokenSource = new CancellationTokenSource();

        readonly SemaphoreSlim _semaphoreSlimForCases = new SemaphoreSlim(1, 1);

        public CasesFetchHandler(ICaseManager caseManager,
            ICaseMetadataClient caseMetadataClient,
            ICasesMetadataClient casesMetadataClient,
            ICasesUpdatedAtInfo casesUpdatedAt,
            List<DataService> caseApiEndpoints,
            Func<Task<string>> tokenHandler,
            UserInfo user,
            HashSet<ModelType> supportedModelTypes)
        : base(caseManager, caseMetadataClient, caseApiEndpoints, tokenHandler, user, supportedModelTypes)
        {
            _casesUpdatedAt = casesUpdatedAt;
            _casesMetadataClient = casesMetadataClient;
        }

        public bool LoadingCanceled => _casesCancellationTokenSource.IsCancellationRequested;

        public async Task DownloadCases(Action didStart, Action<CaseUpdateInfo> caseUpdated)
        {
            try
            {
                await _semaphoreSlimForCases.WaitAsync().ConfigureAwait(false);
                InProgress = true;
                _casesCancellationTokenSource = new CancellationTokenSource();
                didStart?.Invoke();
                // Read once so every region is queried from the same cutoff and the running
                // maximum starts there.
                var latestModifiedCaseDate = LatestCaseCutoffDateUTC;
                var updatedCases = await CollectUpdatedCasesFromAllRegions(latestModifiedCaseDate).ConfigureAwait(false);

                await CreateOrUpdateCases(latestModifiedCaseDate, updatedCases, caseUpdated).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                InProgress = false;
                _semaphoreSlimForCases.Release();
            }
        }

        public void CancelDownloads()
        {
            InProgress = false;
            _casesCancellationTokenSource.Cancel();
        }

        private async Task<ICollection<clientDto.UpdatedCase>> CollectUpdatedCasesFromAllRegions(DateTime latestModifiedCaseDate)
        {
            var updatedCases = new List<clientDto.UpdatedCase>();
            foreach (var service in CaseApiEndPoints)
            {
                // A token is requested for each region rather than once for the whole loop.
                var token = await Token();
                var caseUpdatesInRegion = await _casesMetadataClient.GetUpdatedCasesAsync(
                    new Uri(service.Uri, UriKind.Absolute), token,
                    latestModifiedCaseDate, _casesCancellationTokenSource);
                // Records from all regions go into one list, so updates for the same case from
                // several regions fall into one group later.
                updatedCases.AddRange(caseUpdatesInRegion);
            }

            return updatedCases;
        }

        /// <param name="lastUpdatedAt">UTC</param>
        /// <param name="updates"></param>
        private async Task<DateTime> CreateOrUpdateCases(DateTime lastUpdatedAt, IEnumerable<clientDto.UpdatedCase> updates, Action<CaseUpdateInfo> caseUpdatedAction)
        {
            // Starting from the cutoff means an empty update list saves the same cutoff back.
            var casesInfo = new CaseUpdateInfo { UpdatedAt = lastUpdatedAt };
            // Groups are sorted by each group's latest UpdatedTime, newest first. Example: case A
            // was updated at 09:00 and 11:00 and case B at 10:00, so A is processed before B.
            var casesOrderedByUpdatedAt = updates.GroupBy(i => i.CaseId).OrderByDescending(g => g.OrderBy(c => c.UpdatedTime).Last().UpdatedTime);

            foreach (var caseGroup in casesOrderedByUpdatedAt)
            {
                // We want to abort if the view closes.
                if (_casesCancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                // Each call receives the previous result's UpdatedAt and returns the later of that
                // value and its own, so the value only moves forward.
                casesInfo = await CreateOrUpdateCase(caseGroup, casesInfo.UpdatedAt);
                caseUpdatedAction?.Invoke(casesInfo);
            }
            // Not saved after a cancelled loop: the cases left are older than the ones done, so a
            // cutoff taken from those would skip them.
            if (!_casesCancellationTokenSource.IsCancellationRequested)
                SetGlobalUpdateTime(casesInfo.UpdatedAt);

            return casesInfo.UpdatedAt;
        }

        async Task<CaseUpdateInfo> CreateOrUpdateCase(IGrouping<Guid, clientDto.UpdatedCase> caseGroup, DateTime lastUpdatedAt)
        {
            var caseId = caseGroup.Key.ToString();
            var updatedWithFullCase = false;

            // Sorted by version in ascending order so increments are applied oldest first.
            var updates = caseGroup.OrderBy(c => c.Version).ToList();
            // If the case is not found locally, it is new on this device and is built from the
            // full server case.
            var caseImmutable = CaseManager.TryOrderWithID(caseId);
            CaseUpdateType updateType;
            if (caseImmutable == null)
            {
                (lastUpdatedAt, updateType, updatedWithFullCase) = await CreateNewCaseFromScratch(updates, lastUpdatedAt);
            }
            else
            {
                var updateInfo = await UpdateCaseFromIncrements(caseImmutable.Value, updates, _casesCancellationTokenSource);
                var updatedAt = updateInfo.UpdatedAt;
                updateType = updateInfo.CaseUpdateType;
                updatedWithFullCase = updateInfo.ShouldReloadModels;
                lastUpdatedAt = GetLaterDate(lastUpdatedAt, updatedAt);
            }

            return new CaseUpdateInfo(caseId, updateType, lastUpdatedAt, updatedWithFullCase);
        }

        async Task<(DateTime UpdatedAt, CaseUpdateType CaseUpdateType, bool ShouldReloadModels)> CreateNewCaseFromScratch(IReadOnlyList<clientDto.UpdatedCase> updates, DateTime lastUpdatedAt)
        {
            // Create case
            var token = await Token();
            // The case URL is the first record's Href cut at the first occurrence of "version".
            // Example: .../cases/abc/version/3 becomes .../cases/abc/. If the text is absent,
            // IndexOf gives -1 and Remove throws ArgumentOutOfRangeException.
            var fetchCaseUrl = updates.First().Href.AbsoluteUri;
            var i = fetchCaseUrl.IndexOf("version");
            var caseUrl = fetchCaseUrl.Remove(i);
            var fullCase = await CaseMetadataClient.GetCaseAsync(new Uri(caseUrl), token, _casesCancellationTokenSource);

            // Failed or Deleted cases are not created and leave the running update time unchanged.
            if (fullCase.State != "Failed" && fullCase.State != "Deleted")
            {
                // The mapping is done by the base class, and its result says whether new models
                // were loaded.
                var loadedNewModels = await MapToFullCase(fullCase, token, _casesCancellationTokenSource);
                return (UpdatedAt: GetLaterDate(lastUpdatedAt, fullCase.UpdatedOn), CaseUpdateType.Created, ShouldReloadModels: loadedNewModels);
            }
            else
            {
                return (UpdatedAt: lastUpdatedAt, CaseUpdateType: CaseUpdateType.Ignored, ShouldReloadModels: false);
            }
        }

        /// <summary>
        /// Stores the cutoff as whole seconds: dividing ticks by TicksPerSecond drops the
        /// sub-second part, so 123,456,789 ticks are saved as 12. LatestOrderListSyncDate gets the
        /// current UTC time, not a case time.
        /// </summary>
        void SetGlobalUpdateTime(DateTime latestModifiedCaseDate)
        {
            // For ticks to DateTime conversion notes, see LanlaZa.Communicate.MetadataService.Dto.UpdatedCase;
            _casesUpdatedAt.LatestModifiedCaseTicks = latestModifiedCaseDate.Ticks / TimeSpan.TicksPerSecond;
            CaseManager.LatestOrderListSyncDate = DateTime.UtcNow;
        }

        DateTime GetLaterDate(DateTime t1, DateTime t2)
        {
            // On equal ticks t1 is returned, and DateTimeKind is not compared.
            return t1.Ticks < t2.Ticks ? t2 : t1;
        }
    }
}
