/*
 * Maps a model type to a material shader with one switch and wraps it in a RenderInfo with 1.0 as
 * its second value. Only the scan-like group of types looks at the intraoral flag; every other
 * branch gives a fixed shader.
 */
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Utilities
{
    public static class ShaderConverter
    {
        /// <summary>
        /// How a model of the given type is drawn, fully opaque. Scans are drawn with the intraoral
        /// scan shader when <paramref name="intraoralScanShader"/> is set, else as gypsum.
        /// </summary>
        public static RenderInfo ShaderForModelType(ModelType modelType, bool intraoralScanShader)
        {
            return new RenderInfo(Shader(modelType, intraoralScanShader), 1.0f);
        }

        /// <summary>
        /// Enum values that share a shader do so through stacked case labels.
        /// </summary>
        private static MaterialShaderType Shader(ModelType modelType, bool intraoralScanShader)
        {
            switch (modelType)
            {
                case ModelType.Jaw:
                case ModelType.OrthoJaw:
                case ModelType.FullArch:
                case ModelType.GenericDoublePreparation:
                case ModelType.GenericPrePreparation:
                case ModelType.PreparationImpression:
                case ModelType.ImpSingleTray:
                case ModelType.ImpPostTripleTray:
                case ModelType.ImpAntTripleTray:
                case ModelType.WaxRim:
                case ModelType.Tissue:
                    // For example, Jaw with the flag set gives Trios and without it gives Gypsum;
                    // the flag changes nothing in any other branch.
                    return intraoralScanShader ? MaterialShaderType.Trios : MaterialShaderType.Gypsum;
                case ModelType.Gingiva:
                case ModelType.GingivaFullDenture:
                case ModelType.GingivaAnatomical:
                    return MaterialShaderType.Gingiva;
                case ModelType.Waxup:
                case ModelType.WaxupBridge:
                case ModelType.WaxupDesigned:
                    return MaterialShaderType.Waxup;
                case ModelType.Coping:
                case ModelType.AnatomicalCoping:
                    return MaterialShaderType.Coping;
                case ModelType.TelescopeCrown:
                case ModelType.PostAndCoreTelescope:
                    return MaterialShaderType.TelescopeCrown;
                case ModelType.Abutment:
                case ModelType.AbutmentAlignment:
                case ModelType.AbutmentAnatomical:
                case ModelType.AbutmentScrewRetainedCrown:
                    return MaterialShaderType.Abutment;
                case ModelType.AbutmentWaxup:
                    return MaterialShaderType.AbutmentWaxup;
                case ModelType.Posts:
                case ModelType.PostAndCoreStandard:
                case ModelType.PostAndCoreRetainedCrown:
                case ModelType.PostAndCoreAnatomical:
                case ModelType.Clasp:
                    return MaterialShaderType.Chrome;
                case ModelType.ArtificialTooth:
                    return MaterialShaderType.Tooth;
                case ModelType.Face:
                    return MaterialShaderType.Face;
                case ModelType.MarginLine:
                case ModelType.Spline:
                    return MaterialShaderType.Spline;
                case ModelType.Unknown:
                case ModelType.SurgicalGuide:
                case ModelType.Appliance:
                    // These types are named here so they get None instead of the Zirconia
                    // fallback.
                    return MaterialShaderType.None;
                default:
                    // Any value not named above ends here, including a number cast to ModelType
                    // that lies outside the enum.
                    return MaterialShaderType.Zirconia;
            }
        }
    }
}
