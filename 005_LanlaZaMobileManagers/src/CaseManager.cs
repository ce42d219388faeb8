/*
 * Keeps the case list in memory behind one lock, loads it from the store in Setup, and writes the
 * whole list back under the name "Cases" after every add or delete. Lookups by id walk the list in
 * order and skip hidden cases unless told otherwise. The resource methods pass straight to the
 * resource handler and take no lock. The sync date lives in the user settings as UTC ticks rather
 * than in the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers
{
    /// <summary>
    /// Singleton holding the user's cases, their downloaded model files and their images. Setup must
    /// run first. The cases are kept in one store entry and listed newest first.
    /// </summary>
    public sealed class CaseManager : ICaseManager
    {
        private const string FILENAME = "Cases";

        /// <summary>
        /// Lazy's default mode builds the instance once, even when threads race for it.
        /// </summary>
        private static readonly Lazy<CaseManager> _lazyCaseManager = new Lazy<CaseManager>(() => new CaseManager());
        public static CaseManager Instance => _lazyCaseManager.Value;

        private readonly object _readWriteLock = new object();
        private IDataHandler<List<Case>> _store;
        private ResourceHandler _resourceHandler;
        /// <summary>
        /// Stays empty until Setup runs, so Cases and the lookups give nothing before then.
        /// AddOrder, DeleteCase and Reset need the store and handlers that Setup sets.
        /// </summary>
        private List<Case> _cases = new List<Case>();

        public ImageDiskStorage ImageDiskStorage { get; private set; }

        public void Setup(IDataHandler<List<Case>> store, ResourceHandler resourceHandler, ImageDiskStorage imageDiskStorage)
        {
            lock (_readWriteLock)
            {
                _store = store;
                _resourceHandler = resourceHandler;
                ImageDiskStorage = imageDiskStorage;
                // A store with no entry, read as null, starts an empty list.
                _cases = store.Read(FILENAME) ?? new List<Case>();
            }
        }

        /// <summary>
        /// The visible cases, newest Modified first.
        /// </summary>
        public List<Case> Cases
        {
            get
            {
                lock (_readWriteLock)
                {
                    // The copy lets callers hold and change the result without touching _cases or
                    // the lock; the Case objects themselves are shared. Sort uses Case's own
                    // comparison.
                    var cases = _cases.Where(c => !c.IsHidden).ToList();
                    cases.Sort();
                    return cases;
                }
            }
        }

        public Case OrderWithID(string id, bool includeHidden = false)
        {
            // A hidden case counts as missing unless includeHidden is true, so an unknown id and a
            // hidden one both throw here.
            return TryOrderWithID(id, includeHidden) ?? throw new KeyNotFoundException($"No case with id {id}");
        }

        public Case? TryOrderWithID(string id, bool includeHidden = false)
        {
            lock (_readWriteLock)
            {
                // The first match in list order wins.
                foreach (var @case in _cases)
                    if (@case.Id == id && (includeHidden || !@case.IsHidden))
                        return @case;
                return null;
            }
        }

        /// <summary>
        /// Adds the case, or replaces the stored case with the same id, and saves.
        /// </summary>
        public void AddOrder(Case order)
        {
            lock (_readWriteLock)
            {
                // Dropping every case with this id first keeps at most one case per id. The new
                // one goes to the end, which does no harm because Cases sorts its copy.
                _cases.RemoveAll(c => c.Id == order.Id);
                _cases.Add(order);
                // The full list is rewritten on each change, not just the one case.
                _store.Write(FILENAME, _cases);
            }
        }

        public void DeleteCase(string caseId)
        {
            lock (_readWriteLock)
            {
                // An unknown id removes nothing, yet the list is still written.
                _cases.RemoveAll(c => c.Id == caseId);
                _store.Write(FILENAME, _cases);
            }
        }

        /// <summary>
        /// Empties the cases, their model files and the image cache.
        /// </summary>
        public void Reset()
        {
            lock (_readWriteLock)
            {
                // Reset leaves the sync date in the user settings alone.
                _cases = new List<Case>();
                _store.Clear();
                _resourceHandler.DeleteAllResources();
                ImageDiskStorage.DeleteFromDisk();
            }
        }

        public DateTime LatestOrderListSyncDate
        {
            // The settings hold ticks; zero gives DateTime.MinValue marked UTC.
            get => new DateTime(UserSettingsManager.Instance.LatestCaseListSyncTicks, DateTimeKind.Utc);
            // A Local or Unspecified value is converted from local time first. A value already
            // marked Utc is stored with its own ticks.
            set => UserSettingsManager.Instance.LatestCaseListSyncTicks = value.ToUniversalTime().Ticks;
        }

        /// <summary>
        /// These resource calls run outside _readWriteLock.
        /// </summary>
        public void DeleteResources(string caseId) => _resourceHandler.DeleteResources(caseId);

        public void AddResourceToCase(string tempFilePath, string fileName, string caseId) =>
            _resourceHandler.MoveResourceToDestination(tempFilePath, fileName, caseId);

        public bool ResourceExists(string fileName, string caseId) => _resourceHandler.ResourceExists(fileName, caseId);

        public FileStream Resource(string fileName, string caseId) => _resourceHandler.Resource(fileName, caseId);

        public void DeleteResource(string fileName, string caseId) => _resourceHandler.DeleteResource(fileName, caseId);

        /// <summary>
        /// The models whose file is not downloaded yet.
        /// </summary>
        public List<ModelInfo> FilterModelsNonCached(string caseId, HashSet<ModelInfo> models)
        {
            // Each model costs one ResourceExists check; an empty set gives an empty list.
            return models.Where(m => !ResourceExists(m.ModelResource.Filename, caseId)).ToList();
        }
    }
}
