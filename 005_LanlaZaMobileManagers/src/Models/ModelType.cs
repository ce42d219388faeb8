/*
 * Model kinds with implicit values, so each member's number equals its position: Unknown is 0,
 * MarginLine 46 and Spline 47.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ModelType
    {
        Unknown,
        Jaw,
        OrthoJaw,
        GenericDoublePreparation,
        GenericPrePreparation,
        FullArch,
        Waxup,
        WaxupBridge,
        PreparationImpression,
        ImpSingleTray,
        ImpPostTripleTray,
        ImpAntTripleTray,
        Posts,
        WaxRim,
        AbutmentAlignment,
        Crown,
        Coping,
        TelescopeCrown,
        Abutment,
        WaxupDesigned,
        Inlay,
        Onlay,
        Veneer,
        AbutmentWaxup,
        Pontic,
        CrownPontic,
        AnatomicalCoping,
        AnatomicalPontic,
        TemporaryVPrepCrown,
        TemporaryVPrepCrownPontic,
        TemporaryCrownPontic,
        AbutmentAnatomical,
        AbutmentScrewRetainedCrown,
        PostAndCoreStandard,
        PostAndCoreRetainedCrown,
        PostAndCoreAnatomical,
        PostAndCoreTelescope,
        Gingiva,
        GingivaFullDenture,
        GingivaAnatomical,
        SurgicalGuide,
        Appliance,
        Tissue,
        ArtificialTooth,
        Clasp,
        Face,
        MarginLine,
        /// <summary>
        /// New entries go at the end.
        /// </summary>
        Spline,
        /// <summary>
        /// The values continue after Spline: Constructed is 48 through ToothStructure at 51.
        /// Inserting a member earlier would shift every later number, for example Face from 45 to
        /// 46.
        /// </summary>
        Constructed,
        Scan,
        Nirq,
        ToothStructure
    }
}
