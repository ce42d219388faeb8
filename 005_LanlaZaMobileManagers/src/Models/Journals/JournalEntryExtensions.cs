/*
 * Turns a JournalEntry into rendering data. Sorted reorders the stages by Number and each stage's
 * teeth by Unn, and both ModelInfo and Resources call it first. ModelInfo builds one entry per
 * tooth, shared across all stages and holding one transformation per stage number, plus one entry
 * for each gingiva in each stage. Resources lists a ModelResource for the same models, using the
 * same id scheme.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers.Models.Journals
{
    public static class JournalEntryExtensions
    {
        /// <summary>
        /// Sorts the passed journal in place and returns that same instance. Stages is replaced by
        /// a new sorted list.
        /// </summary>
        public static JournalEntry Sorted(this JournalEntry journal)
        {
            journal.Stages = journal.Stages.OrderBy(s => s.Number).ToList();
            for (var i = 0; i < journal.Stages.Count; i++)
            {
                // Writing the result back keeps the teeth sorting whether Stage is a class or a
                // struct.
                journal.Stages[i] = journal.Stages[i].Sorted();
            }
            return journal;
        }

        public static Stage Sorted(this Stage stage)
        {
            stage.Teeth = stage.Teeth.OrderBy(t => t.Unn).ToList();
            return stage;
        }

        /// <summary>
        /// Gingiva ids include the stage number, so each stage adds its own gingiva entries. Tooth
        /// ids do not, so a tooth seen in several stages becomes a single entry.
        /// </summary>
        public static HashSet<ModelInfo> ModelInfo(this JournalEntry journal)
        {
            var infos = new HashSet<ModelInfo>();
            foreach (var stage in journal.Sorted().Stages)
            {
                UpdateWithGingiva(stage, infos);
                UpdateWithTeeth(stage, infos);                
            }
            return infos;
        }

        /// <summary>
        /// Because tooth ids carry no stage number, the same tooth id appears once per stage that
        /// contains it, each time with that stage's ModelHref. The result is therefore not unique
        /// by id, unlike the set from ModelInfo.
        /// </summary>
        public static List<ModelResource> Resources(this JournalEntry journal)
        {
            var resources = new List<ModelResource>();
            foreach (var s in journal.Sorted().Stages)
            {
                var lowerGingiva = s.LowerGingiva;
                var upperGingiva = s.UpperGingiva;
                if (lowerGingiva != null)
                {
                    var resource = new ModelResource(
                        IdForGingiva(ModelAffiliation.Lower, s.Number) ?? "",
                        lowerGingiva.Value.ModelHref, "");
                    resources.Add(resource);
                }

                if (upperGingiva != null)
                {
                    var resource = new ModelResource(
                        IdForGingiva(ModelAffiliation.Upper, s.Number) ?? "",
                        upperGingiva.Value.ModelHref, "");
                    resources.Add(resource);
                }

                foreach (var tooth in s.Teeth)
                {
                    var resource = new ModelResource(IdForTooth(tooth) ?? "", tooth.ModelHref, "");
                    resources.Add(resource);
                }
            }

            return resources;
        }

        private static string IdForTooth(LanlaZa.Communicate.MetadataService.Dto.Tooth toothInfo)
        {
            // For example, a tooth with Unn 8 gets the id Tooth_8 in every stage.
            return $"Tooth_{toothInfo.Unn}";
        }

        private static string IdForGingiva(ModelAffiliation affiliation, uint stageNumber)
        {
            // Joins the affiliation's string form, the text Gingiva_ and the stage number, so
            // lower and upper gingiva of each stage get distinct ids.
            return $"{affiliation.ToString()}Gingiva_{stageNumber}";
        }

        private static void UpdateWithTeeth(LanlaZa.Communicate.MetadataService.Dto.Stage stage,
            HashSet<ModelInfo> modelInfo)
        {
            foreach (var toothInfo in stage.Teeth)
            {
                var transformation = ExtractTransformation(toothInfo.Transformation);

                string assetFilePath = toothInfo.ModelHref;
                
                string modelId = IdForTooth(toothInfo);
                var modelResource = new ModelResource(modelId, assetFilePath, "");
                var renderInfo = new RenderInfo(MaterialShaderType.Tooth, 1.0f);
                // An Unn of 16 or less counts as upper, and anything above counts as lower. For
                // example, 16 gives Upper and 17 gives Lower.
                var affiliation = (toothInfo.Unn <= 16) ? ModelAffiliation.Upper : ModelAffiliation.Lower;
                var partialInfo = new ModelInfo(modelId, modelResource, renderInfo, ModelType.Crown, affiliation);
                
                // If an earlier stage already added this tooth, only this stage's transformation
                // is added to the existing entry, and partialInfo is discarded. Because stages are
                // sorted first, transformations arrive in ascending stage order.
                if (modelInfo.Any(arg => arg.ModelId == partialInfo.ModelId))
                {
                    modelInfo.First(arg => arg.ModelId == partialInfo.ModelId).ModelTransformationStates.Add(stage.Number, transformation);
                }
                else
                {
                    partialInfo.ModelTransformationStates.Add(stage.Number, transformation);
                    modelInfo.Add(partialInfo);
                }
            }
        }

        /// <summary>
        /// Each of the four columns becomes a Vector3f built from rows 0 to 2 and narrowed from
        /// double to float. Any further row is ignored. The array needs at least four columns and
        /// three rows, or indexing throws.
        /// </summary>
        private static DataStructures.Algebra.MatrixAffine4x4f ExtractTransformation(double[,] transformation)
        {
            var col0 = transformation.GetCol<double>(0);
            var col1 = transformation.GetCol<double>(1);
            var col2 = transformation.GetCol<double>(2);
            var col3 = transformation.GetCol<double>(3);
            return new DataStructures.Algebra.MatrixAffine4x4f(
                new DataStructures.Algebra.Vector3f((float) col0[0], (float) col0[1], (float) col0[2]),
                new DataStructures.Algebra.Vector3f((float) col1[0], (float) col1[1], (float) col1[2]),
                new DataStructures.Algebra.Vector3f((float) col2[0], (float) col2[1], (float) col2[2]),
                new DataStructures.Algebra.Vector3f((float) col3[0], (float) col3[1], (float) col3[2]));
        }

        private static void UpdateWithGingiva(LanlaZa.Communicate.MetadataService.Dto.Stage stage,
            HashSet<ModelInfo> modelInfo)
        {
            var lower = stage.LowerGingiva;
            var upper = stage.UpperGingiva;
            // LowerGingiva and UpperGingiva are nullable, so a stage may have either, both or
            // neither. Each one present yields a new ModelInfo with a single transformation for
            // this stage.
            if (lower != null)
            {
                string assetFilePath = lower.Value.ModelHref;
                string modelId = IdForGingiva(ModelAffiliation.Lower, stage.Number);
                var modelResource = new ModelResource(modelId, assetFilePath, "");
                var renderInfo = new RenderInfo(MaterialShaderType.Trios, 1.0f);
                var affiliation = ModelAffiliation.Lower;
                var info = new ModelInfo(modelId, modelResource, renderInfo, ModelType.Gingiva, affiliation);
                var transformation = ExtractTransformation(lower.Value.Transformation);
                info.ModelTransformationStates.Add(stage.Number, transformation);
                modelInfo.Add(info);
            }

            if (upper != null)
            {
                string assetFilePath = upper.Value.ModelHref;
                string modelId = IdForGingiva(ModelAffiliation.Upper, stage.Number);
                var modelResource = new ModelResource(modelId, assetFilePath, "");
                var renderInfo = new RenderInfo(MaterialShaderType.Trios, 1.0f);
                var affiliation = ModelAffiliation.Upper;
                var info = new ModelInfo(modelId, modelResource, renderInfo, ModelType.Gingiva, affiliation);
                var transformation = ExtractTransformation(upper.Value.Transformation);
                info.ModelTransformationStates.Add(stage.Number, transformation);
                modelInfo.Add(info);
            }
        }

        /// <summary>
        /// Copies one column across every row, using GetLength(0) as the row count.
        /// </summary>
        private static T[] GetCol<T>(this T[,] matrix, int col)
        {
            var numRows = matrix.GetLength(0);
            var colVector = new T[numRows];
            for (var i = 0; i < numRows; i++)
            {
                colVector[i] = matrix[i, col];
            }

            return colVector;
        }
    }
}
