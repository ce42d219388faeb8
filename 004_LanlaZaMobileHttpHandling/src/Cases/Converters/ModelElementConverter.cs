/*
 * Translates model metadata from the metadata service into the app's ModelType and jaw
 * ModelAffiliation, and extracts a tooth number. Each element-based helper looks only at the first
 * restoration of the first model element, reads its Unn string and parses it as an int. Any gap
 * along that path, a null Unn or a failed parse gives a fallback of -1 or NA. The affiliation
 * helpers split at 16, with up to 16 meaning Upper and above 16 meaning Lower, and the antagonist
 * helper swaps the two. ModelTypeForTypeClass matches the type-class name and either fixes the
 * affiliation itself or delegates to one of those helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.HttpHandling.Cases.Converters
{
    static class ModelElementConverter
    {
        /// <summary>
        /// Returns the parsed Unn of the first restoration of the first element. It returns -1 when
        /// the list or its restorations are null or empty, when the Unn is null, or when the Unn
        /// does not parse. Later elements and restorations are never read.
        /// </summary>
        internal static int GetUNNFromModelElements(List<ModelElement> modelElements)
        {
            // The null and count checks short-circuit from left to right, so First() is only
            // called on non-empty lists and cannot throw here.
            if (modelElements == null || modelElements.Count == 0 || modelElements.First().Restorations == null || modelElements.First().Restorations.Count == 0)
            {
                return -1;
            }

            var unn = modelElements.First().Restorations.First().Unn;
            if (unn == null)
            {
                return -1;
            }

            int val = 0;
            // TryParse uses the integer style with the current culture. So " 30 " and "+30" parse
            // to 30, while "30a" or a value beyond int range fails and falls through to -1.
            if (int.TryParse(unn, out val))
            {
                return val;
            }

            // An Unn that is literally "-1" also parses to -1, so callers cannot tell it apart
            // from the failure result.
            return -1;
        }

        /// <summary>
        /// For the same input this always returns the opposite jaw to
        /// GetAffiliationFromModelElements. It gives NA in the same cases: no restoration,
        /// null Unn, or an Unn that is not an integer.
        /// </summary>
        internal static ModelAffiliation GetAntagonistAffiliationFromModelElements(List<ModelElement> modelElements)
        {
            // This is the same guard as in GetUNNFromModelElements, so both methods reach their
            // fallback for the same missing inputs.
            if (modelElements == null || modelElements.Count == 0 || modelElements.First().Restorations == null || modelElements.First().Restorations.Count == 0)
            {
                return ModelAffiliation.NA;
            }

            var unn = modelElements.First().Restorations.First().Unn;
            if (unn == null)
            {
                return ModelAffiliation.NA;
            }

            int val = 0;
            if (int.TryParse(unn, out val))
            {
                // The mapping is swapped here: 17 gives Upper and 16 gives Lower. Zero and
                // negative values also land on Lower.
                if (val > 16)
                {
                    return ModelAffiliation.Upper;
                }

                return ModelAffiliation.Lower;
            }

            return ModelAffiliation.NA;
        }

         /// <summary>
         /// Maps the first restoration's Unn to a jaw. Integers up to 16 give Upper and integers
         /// above 16 give Lower. A missing, null or non-integer Unn gives NA.
         /// </summary>
         internal static ModelAffiliation GetAffiliationFromModelElements(List<ModelElement> modelElements)
        {
            if (modelElements == null || modelElements.Count == 0 || modelElements.First().Restorations == null || modelElements.First().Restorations.Count == 0)
            {
                return ModelAffiliation.NA;
            }

            var unn = modelElements.First().Restorations.First().Unn;
            if (unn == null)
            {
                return ModelAffiliation.NA;
            }

            int val = 0;
            if (int.TryParse(unn, out val))
            {
                // The boundary is inclusive for Upper: 16 gives Upper and 17 gives Lower. Zero and
                // negative numbers also give Upper, since only values above 16 count as Lower.
                if (val > 16)
                {
                    return ModelAffiliation.Lower;
                }

                return ModelAffiliation.Upper;
            }

            return ModelAffiliation.NA;
        }

        /// <summary>
        /// Maps a type-class name to its model type and affiliation using case-sensitive ordinal
        /// string comparison. Names are checked in order and the first match is returned; each name
        /// appears once, so the order does not change results. Names that match nothing give
        /// (Unknown, NA), for example "crown" in lower case.
        /// </summary>
        internal static (ModelType modelType, ModelAffiliation modelAffilation) ModelTypeForTypeClass(string typeClass, List<ModelElement> modelElements)
        {
            // typeClass must not be null, because this first Equals call would throw
            // NullReferenceException. Antagonist models share the Jaw type but take the jaw
            // opposite the restoration; for example, Unn "5" gives (Jaw, Lower).
            if (typeClass.Equals("Antagonist") || typeClass.Equals("AntagonistModel"))
            {
                return (ModelType.Jaw, GetAntagonistAffiliationFromModelElements(modelElements));
            }

            // A preparation sits on the restoration's own jaw, so Unn "5" gives (Jaw, Upper),
            // mirroring the antagonist case above.
            if (typeClass.Equals("Preparation") || typeClass.Equals("PreparationModel"))
            {
                return (ModelType.Jaw, GetAffiliationFromModelElements(modelElements));
            }

            // The jaw is named in the type class itself, so the model elements are not read for
            // UpperJaw or LowerJaw.
            if (typeClass.Equals("UpperJaw"))
            {
                return (ModelType.Jaw, ModelAffiliation.Upper);
            }

            if (typeClass.Equals("LowerJaw"))
            {
                return (ModelType.Jaw, ModelAffiliation.Lower);
            }

            // The type-class name is shortened here, while the enum member is spelled
            // GenericDoublePreparation.
            if (typeClass.Equals("GenericDoublePrep"))
            {
                return (ModelType.GenericDoublePreparation, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("GenericPrePrep"))
            {
                return (ModelType.GenericPrePreparation, GetAffiliationFromModelElements(modelElements));
            }

            // A full arch covers both jaws, so it gets UpperLower without looking at the elements.
            if (typeClass.Equals("FullArch"))
            {
                return (ModelType.FullArch, ModelAffiliation.UpperLower);
            }

            // From here through MarginLine, each name maps to the ModelType of the same name, with
            // the affiliation taken from the first restoration's Unn. An element list with no
            // restorations therefore yields NA, for example (Crown, NA).
            if (typeClass.Equals("Waxup"))
            {
                return (ModelType.Waxup, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("WaxupBridge"))
            {
                return (ModelType.WaxupBridge, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("PreparationImpression"))
            {
                return (ModelType.PreparationImpression, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("ImpSingleTray"))
            {
                return (ModelType.ImpSingleTray, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("ImpPostTripleTray"))
            {
                return (ModelType.ImpPostTripleTray, GetAffiliationFromModelElements(modelElements));

            }

            if (typeClass.Equals("ImpAntTripleTray"))
            {
                return (ModelType.ImpAntTripleTray, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Posts"))
            {
                return (ModelType.Posts, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("WaxRim"))
            {
                return (ModelType.WaxRim, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AbutmentAlignment"))
            {
                return (ModelType.AbutmentAlignment, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Crown"))
            {
                return (ModelType.Crown, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Coping"))
            {
                return (ModelType.Coping, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("TelescopeCrown"))
            {
                return (ModelType.TelescopeCrown, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Abutment"))
            {
                return (ModelType.Abutment, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Inlay"))
            {
                return (ModelType.Inlay, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Onlay"))
            {
                return (ModelType.Onlay, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Veneer"))
            {
                return (ModelType.Veneer, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AbutmentWaxup"))
            {
                return (ModelType.AbutmentWaxup, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Pontic"))
            {
                return (ModelType.Pontic, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("CrownPontic"))
            {
                return (ModelType.CrownPontic, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AnatomicalCoping"))
            {
                return (ModelType.AnatomicalCoping, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AnatomicalPontic"))
            {
                return (ModelType.AnatomicalPontic, GetAffiliationFromModelElements(modelElements));
            }

            // Names that share a prefix, such as TemporaryVPrepCrown and
            // TemporaryVPrepCrownPontic, do not collide, because Equals compares whole strings
            // rather than prefixes.
            if (typeClass.Equals("TemporaryVPrepCrown"))
            {
                return (ModelType.TemporaryVPrepCrown, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("TemporaryVPrepCrownPontic"))
            {
                return (ModelType.TemporaryVPrepCrownPontic, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("TemporaryCrownPontic"))
            {
                return (ModelType.TemporaryCrownPontic, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AbutmentAnatomical"))
            {
                return (ModelType.AbutmentAnatomical, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("AbutmentScrewRetainedCrown"))
            {
                return (ModelType.AbutmentScrewRetainedCrown, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("PostAndCoreStandard"))
            {
                return (ModelType.PostAndCoreStandard, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("PostAndCoreRetainedCrown"))
            {
                return (ModelType.PostAndCoreRetainedCrown, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("PostAndCoreAnatomical"))
            {
                return (ModelType.PostAndCoreAnatomical, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("PostAndCoreTelescope"))
            {
                return (ModelType.PostAndCoreTelescope, GetAffiliationFromModelElements(modelElements));
            }

            // Gingiva and GingivaFullDenture follow the same rule. A gingiva whose elements carry
            // no restorations therefore gets NA rather than a jaw.
            if (typeClass.Equals("Gingiva"))
            {
                return (ModelType.Gingiva, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("GingivaFullDenture"))
            {
                return (ModelType.GingivaFullDenture, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("SurgicalGuide"))
            {
                return (ModelType.SurgicalGuide, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Appliance"))
            {
                return (ModelType.Appliance, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Tissue"))
            {
                return (ModelType.Tissue, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("ArtificialTooth"))
            {
                return (ModelType.ArtificialTooth, GetAffiliationFromModelElements(modelElements));
            }

            if (typeClass.Equals("Clasp"))
            {
                return (ModelType.Clasp, GetAffiliationFromModelElements(modelElements));
            }

            // MarginLine is the last element-based name. After it only Face and the fallback
            // remain, and neither of them reads the elements.
            if (typeClass.Equals("MarginLine"))
            {
                return (ModelType.MarginLine, GetAffiliationFromModelElements(modelElements));
            }

            // Face is not tied to a jaw and always yields the NA affiliation.
            if (typeClass.Equals("Face"))
            {
                return (ModelType.Face, ModelAffiliation.NA);
            }

            // This is the fallback for any unlisted name, including an empty string. The elements
            // are not inspected, so even a valid Unn gives NA here.
            return (ModelType.Unknown, ModelAffiliation.NA);
        }
    }
}
