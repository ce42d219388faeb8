/*
 * Immutable holder that pairs a facet model with its shader information, model type, affiliation
 * and id, plus a table of affine 4x4 matrices keyed by uint.
 */
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.Algebra;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers.Models
{
    public class DentalModel
    {
        public readonly string ModelId;
        public readonly FacetModel FacetModel;
        public readonly IShaderInfo ShaderInfo;
        public readonly Dictionary<uint, MatrixAffine4x4f> Stages;

        public readonly ModelAffiliation ModelAffiliation;
        public readonly ModelType ModelType;

        public DentalModel(string modelId, FacetModel facetModel, ModelAffiliation affiliation,
            IShaderInfo shaderInfo, ModelType modelType, Dictionary<uint, MatrixAffine4x4f> stages = null)
        {
            ModelId = modelId;
            FacetModel = facetModel;
            ShaderInfo = shaderInfo;
            ModelType = modelType;
            // A missing stages argument becomes an empty dictionary, so Stages is never null. The
            // dictionary itself stays mutable even though the field is readonly.
            Stages = stages ?? new Dictionary<uint, MatrixAffine4x4f>();
            ModelAffiliation = affiliation;
        }
    }
}
