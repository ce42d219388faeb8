// Stand-in for the 3D renderer library's model handler (LanlaZa.Mobile.ThreeD.Handlers.ModelHandler): it keeps the
// loaded DentalModels and each one's opacity, and a renderer flag that asks for a new frame; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.ThreeD.Handlers
{
    public class ModelHandler
    {
        private readonly Dictionary<string, DentalModel> _models = new Dictionary<string, DentalModel>();
        private readonly Dictionary<string, float> _opacities = new Dictionary<string, float>();

        public Renderer Renderer { get; } = new Renderer();
        public IReadOnlyCollection<DentalModel> Models => _models.Values;
        public IReadOnlyDictionary<string, float> Opacities => _opacities;

        public void Clear()
        {
            _models.Clear();
            _opacities.Clear();
        }

        /// <summary>
        /// A model starts at the opacity of its shader info, or 1 without one.
        /// </summary>
        public void AddModels(IEnumerable<DentalModel> models)
        {
            foreach (var model in models)
            {
                _models[model.ModelId] = model;
                _opacities[model.ModelId] = model.ShaderInfo?.Opacity ?? 1f;
            }
            Renderer.UpdateRendering = true;
        }

        public HashSet<string> ModelIDsForType(ModelType type, ModelAffiliation affiliation)
        {
            return new HashSet<string>(_models.Values.Where(m => m.ModelType == type && m.ModelAffiliation == affiliation).Select(m => m.ModelId));
        }

        public void SetOpacities(IEnumerable<string> modelIds, float opacity)
        {
            foreach (var id in modelIds)
            {
                if (_opacities.ContainsKey(id))
                {
                    _opacities[id] = opacity;
                }
            }
        }
    }

    public class Renderer
    {
        /// <summary>
        /// Set when the next frame should be drawn; Render clears it.
        /// </summary>
        public bool UpdateRendering { get; set; }
    }
}
