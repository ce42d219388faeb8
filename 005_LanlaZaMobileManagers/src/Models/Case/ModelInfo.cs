/*
 * Value types describing the 3D models shown for a case. ModelResource names a file, its address
 * and its hash; ModelInfo adds an id, a shader, keyed transforms, affiliation, type and a
 * margin-line flag; RenderInfo is one shader description. Equality ignores case on strings and
 * ModelInfo's hash follows its Equals, which matters because Case keeps ModelInfo values in
 * HashSets and merges them in RestorationModelInfo. ModelInfo is ordered by ModelId alone.
 * SliderModelInfo only carries an id, a type and an affiliation.
 */
using System;
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.Algebra;

namespace LanlaZa.Mobile.Managers.Models.Case
{
    /// <summary>
    /// Equality and the hash ignore case on all three strings.
    /// </summary>
    [Serializable]
    public struct ModelResource : IEquatable<ModelResource>
    {
        public readonly string Filename;
        public readonly string Href;
        public readonly string Hash;

        public ModelResource(string filename, string href, string hash)
        {
            Filename = filename;
            Href = href;
            Hash = hash;
        }

        /// <summary>
        /// Ignores this and compares the two arguments; the one-argument Equals passes this as x.
        /// </summary>
        public bool Equals(ModelResource x, ModelResource y)
        {
            return string.Equals(x.Filename, y.Filename, StringComparison.InvariantCultureIgnoreCase)
                   && string.Equals(x.Href, y.Href, StringComparison.InvariantCultureIgnoreCase) 
                   && string.Equals(x.Hash, y.Hash, StringComparison.InvariantCultureIgnoreCase);

        }

        public bool Equals(ModelResource other)
        {
            return Equals(this, other);
        }

        public override int GetHashCode()
        {
            var ignoreCase = StringComparer.InvariantCultureIgnoreCase;
            return ((unchecked(17 * 23) + ignoreCase.GetHashCode(Filename)) * 23 + ignoreCase.GetHashCode(Href)) * 23 + ignoreCase.GetHashCode(Hash);
        }
    }

    public struct SliderModelInfo
    {
        public readonly string ModelId;
        public readonly ModelAffiliation ModelAffiliation ;
        public readonly ModelType ModelType;


        public SliderModelInfo(string modelId ,ModelType modelType, ModelAffiliation affiliation )
        {
            ModelId = modelId;
            ModelAffiliation = affiliation;
            ModelType = modelType;

        }
    }

    [Serializable]
    public struct ModelInfo : IEquatable<ModelInfo>, IComparable<ModelInfo>, IComparer<ModelInfo>
    {
        public readonly string ModelId;
        public readonly ModelResource ModelResource;
        private readonly IShaderInfo _shaderInfo;
        public IShaderInfo ShaderInfo => _shaderInfo;
        /// <summary>
        /// The field is readonly but the dictionary is not. Copies of a ModelInfo share it, and
        /// adding or removing entries changes Equals and the hash, so change it only while the
        /// value is out of any HashSet.
        /// </summary>
        public readonly Dictionary<uint, MatrixAffine4x4f> ModelTransformationStates;
        public readonly ModelAffiliation ModelAffiliation ;
        public readonly ModelType ModelType;
        private bool _showMarginLines;
        public bool ShowMarginLines
        {
            get => _showMarginLines;
            set => _showMarginLines = value;
        }

        public ModelInfo(string modelId, ModelResource modelResource, IShaderInfo shaderInfo, ModelType modelType, ModelAffiliation affiliation)
        {
            ModelId = modelId;
            ModelAffiliation = affiliation;
            ModelResource = modelResource;
            _shaderInfo = shaderInfo;
            ModelType = modelType;
            ModelTransformationStates = new Dictionary<uint, MatrixAffine4x4f>();
            _showMarginLines = false;
            ShowMarginLines = false;
        }

        /// <summary>
        /// The cheap id, Href and type checks run first; only then are the whole resource (file
        /// name, Href and hash), the shaders and the transform counts compared. Counts, not
        /// entries, are compared, so two models with one transform each are equal whatever the
        /// matrices. Two null dictionaries also match, and a null ShaderInfo on x throws.
        /// </summary>
        public bool Equals(ModelInfo x, ModelInfo y)
        {
            if (   string.Equals(x.ModelId, y.ModelId, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(x.ModelResource.Href, y.ModelResource.Href, StringComparison.InvariantCultureIgnoreCase)
                && x.ModelType == y.ModelType)
            {
                return x.ModelResource.Equals(y.ModelResource) &&
                       x.ShaderInfo.Equals(y.ShaderInfo) &&
                       x.ModelTransformationStates?.Count == y.ModelTransformationStates?.Count;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is ModelInfo modelInfo)
            {
                return Equals(this, modelInfo);
            }

            return false;
        }

        public bool Equals(ModelInfo other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Ordinal and case-sensitive, unlike Equals: ids "abc" and "ABC" compare non-zero though
        /// Equals may call the models equal.
        /// </summary>
        public int Compare(ModelInfo x, ModelInfo y)
        {
            return string.Compare(x.ModelId, y.ModelId, StringComparison.Ordinal);
        }

        public int CompareTo(ModelInfo other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            // Only what Equals compares, as it compares it: the id and Href ignoring case, the
            // shader (its type), the number of stored transforms and the model type.
            var ignoreCase = StringComparer.InvariantCultureIgnoreCase;
            return ((((unchecked(17 * 23) + ignoreCase.GetHashCode(ModelId)) * 23 + ignoreCase.GetHashCode(ModelResource.Href)) * 23 +
                   ShaderInfo.GetHashCode()) * 23 + (ModelTransformationStates?.Count ?? 0)) * 23
                    + ModelType.GetHashCode();
        }
    }


    [Serializable]
    public struct RenderInfo : IShaderInfo, IEquatable<IShaderInfo>
    {
        public float Opacity { get; set; }
        public MaterialShaderType ShaderType { get; }

        public RenderInfo(MaterialShaderType shaderType ,float opacity)
        {
            ShaderType = shaderType;
            Opacity = opacity;
        }

        /// <summary>
        /// Equality and the hash use the shader type only; two RenderInfos that differ only in
        /// opacity are equal.
        /// </summary>
        public bool Equals(IShaderInfo x, IShaderInfo y)
        {
            return x.ShaderType == y.ShaderType;
        }

        /// <summary>
        /// Compares this with other by ShaderType; other may be any IShaderInfo, not only a
        /// RenderInfo.
        /// </summary>
        public bool Equals(IShaderInfo other)
        {
            return Equals(this, other);
        }

        public override int GetHashCode()
        {
            return unchecked(17 * 23) + ShaderType.GetHashCode();
        }

    }
}
