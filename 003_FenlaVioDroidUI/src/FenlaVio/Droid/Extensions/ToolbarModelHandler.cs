/*
 * Keeps a set of model ids for each toolbar type, so an id added twice for one type is stored
 * once. A type with no ids has no entry at all rather than an empty set.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenlaVio.Droid.Extensions
{
    /// <summary>
    /// Maps each toolbar type to the ids of the models it shows; one id may be under several types.
    /// </summary>
    public class ToolbarModelHandler
    {
        private readonly Dictionary<ToolbarType, HashSet<string>> _modelIds = new Dictionary<ToolbarType, HashSet<string>>();

        public void Clear()
        {
            _modelIds.Clear();
        }

        /// <summary>
        /// True only after AddModelId has added at least one id for the type; Clear resets it.
        /// </summary>
        public bool HasToolbarType(ToolbarType type)
        {
            return _modelIds.ContainsKey(type);
        }

        public void AddModelId(string modelId, List<ToolbarType> types)
        {
            foreach (var type in types)
            {
                if (!_modelIds.TryGetValue(type, out var ids))
                {
                    ids = _modelIds[type] = new HashSet<string>();
                }
                ids.Add(modelId);
            }
        }

        public IEnumerable<string> ModelIdsForType(ToolbarType type)
        {
            return _modelIds.TryGetValue(type, out var ids) ? ids : Enumerable.Empty<string>();
        }

        /// <summary>
        /// An id found under several of the given types is returned once because of Distinct; a
        /// type with no entry contributes nothing.
        /// </summary>
        public IEnumerable<string> ModelIdsForTypes(HashSet<ToolbarType> types)
        {
            return types.SelectMany(ModelIdsForType).Distinct();
        }
    }
}
