/*
 * Defines which ModelType values the app supports for two kinds of user. The lab and clinic set
 * has 47 types, and the patient set has 17, all of which also appear in the lab and clinic set.
 * Each getter builds a fresh HashSet on every access, so a caller can change its copy without
 * affecting other callers, but each read allocates a new set.
 */
using System.Collections.Generic;

namespace LanlaZa.Mobile.Managers.Models
{
    public static class SupportedModelTypes
    {
        /// <summary>
        /// The broad set. It includes preparation, impression, wax-up, abutment, post-and-core,
        /// guide and spline types, as well as the Crown and Gingiva types that
        /// JournalEntryExtensions produces.
        /// </summary>
        public static HashSet<ModelType> SupportedModelTypesForLabClinic
        {
            get
            {
                return new HashSet<ModelType>()
                {
                    ModelType.Jaw,
                    ModelType.OrthoJaw,
                    ModelType.GenericDoublePreparation,
                    ModelType.GenericPrePreparation,
                    ModelType.FullArch,
                    ModelType.Waxup,
                    ModelType.WaxupBridge,
                    ModelType.PreparationImpression,
                    ModelType.ImpSingleTray,
                    ModelType.ImpPostTripleTray,
                    ModelType.ImpAntTripleTray,
                    ModelType.Posts,
                    ModelType.WaxRim,
                    ModelType.AbutmentAlignment,
                    ModelType.Crown,
                    ModelType.Coping,
                    ModelType.TelescopeCrown,
                    ModelType.Abutment,
                    ModelType.WaxupDesigned,
                    ModelType.Inlay,
                    ModelType.Onlay,
                    ModelType.Veneer,
                    ModelType.AbutmentWaxup,
                    ModelType.Pontic,
                    ModelType.CrownPontic,
                    ModelType.AnatomicalCoping,
                    ModelType.AnatomicalPontic,
                    ModelType.TemporaryVPrepCrown,
                    ModelType.TemporaryVPrepCrownPontic,
                    ModelType.TemporaryCrownPontic,
                    ModelType.AbutmentAnatomical,
                    ModelType.AbutmentScrewRetainedCrown,
                    ModelType.PostAndCoreStandard, 
                    ModelType.PostAndCoreRetainedCrown,
                    ModelType.PostAndCoreAnatomical,
                    ModelType.PostAndCoreTelescope,
                    ModelType.Gingiva,
                    ModelType.GingivaFullDenture,
                    ModelType.GingivaAnatomical,
                    ModelType.SurgicalGuide,
                    ModelType.Appliance,
                    ModelType.Tissue,
                    ModelType.ArtificialTooth,
                    ModelType.Clasp,
                    ModelType.MarginLine,
                    ModelType.Face,
                    ModelType.Spline
                };
            }
        }

        /// <summary>
        /// A narrower subset limited to jaws, tooth restorations, gingiva and face. Both Crown and
        /// Gingiva remain in it, so the journal models built in JournalEntryExtensions fall within
        /// both sets.
        /// </summary>
        public static HashSet<ModelType> SupportedModelTypesForPatient
        {
            get
            {
                return new HashSet<ModelType>()
                {
                    ModelType.Jaw,
                    ModelType.OrthoJaw,
                    ModelType.FullArch,
                    ModelType.Crown,
                    ModelType.Coping,
                    ModelType.TelescopeCrown,
                    ModelType.Inlay,
                    ModelType.Onlay,
                    ModelType.Veneer,
                    ModelType.Pontic,
                    ModelType.CrownPontic,
                    ModelType.AnatomicalCoping,
                    ModelType.AnatomicalPontic,
                    ModelType.Gingiva,
                    ModelType.GingivaFullDenture,
                    ModelType.GingivaAnatomical,
                    ModelType.Face
                };
            }
        }
    }
}
