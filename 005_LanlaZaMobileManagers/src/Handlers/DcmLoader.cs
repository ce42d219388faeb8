/*
 * Loads the 3D models of a case from resource files on disk into DentalModel objects, reporting
 * progress and honouring cancellation. LoadFacetModelsFromDisk walks the model list and has
 * CreateFacetModel parse each existing resource through the injected IDcmHandler. It can then add
 * one extra spline model built from margin lines found in the loaded models. Resource lookup,
 * reading and deletion go through CaseManager.Instance, so that shared instance must be ready
 * before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.DcmHandler;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public class DcmLoader
    {
        readonly IDcmHandler _dcmHandler;

        public DcmLoader(IDcmHandler dcmHandler)
        {
            _dcmHandler = dcmHandler;
        }

        public async Task<HashSet<DentalModel>> LoadFacetModelsFromDisk(IEnumerable<ModelInfo> modelInfo, string caseId, bool showMarginLines, Action<float> progressBlock, CancellationToken cancellationToken)
        {
            var dentalModels = new HashSet<DentalModel>();

            int modelsLoadedCount = 0;
            // The total counts every entry, including ones whose file is missing or fails to
            // parse, so progress may end below 1. With 4 entries where the first file is absent,
            // the second entry reports 1 / 4 = 0.25. With no entries the loop never runs, so
            // nothing divides by zero.
            int modelsCount = modelInfo.Count();
            // Parse models on a different thread. Make sure you await before returning.
            foreach (ModelInfo info in modelInfo)
            {
                // Entries whose resource file is not on disk are skipped without error.
                if (CaseManager.Instance.ResourceExists(info.ModelResource.Filename, caseId))
                {
                    try
                    {
                        FacetModel facetModel = await CreateFacetModel(info.ModelResource, caseId, cancellationToken);

                        var model = new DentalModel(info.ModelId, facetModel, info.ModelAffiliation, info.ShaderInfo, info.ModelType, info.ModelTransformationStates);

                        dentalModels.Add(model);

                        modelsLoadedCount++;

                        var progress = (float)modelsLoadedCount / modelsCount;

                        // Progress is not reported once cancellation is requested; the check at
                        // the end of the loop then stops it.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            progressBlock(progress);
                        }
                    }
                    catch (System.Xml.Schema.XmlSchemaException)
                    {
                        // Just skip loading model
                        continue;
                    }
                }

                // Runs after every entry, loaded or skipped, and throws
                // OperationCanceledException, discarding the models loaded so far.
                cancellationToken.ThrowIfCancellationRequested();
            }

            if (showMarginLines)
            {
                AppendDentalModelsWithMarginLines(dentalModels);
            }

            return dentalModels;
        }

        internal void AppendDentalModelsWithMarginLines(HashSet<DentalModel> dentalModels)
        {
            var jawMarginLines = new HashSet<Spline>();

            var elementMarginLines = new HashSet<Spline>();
            foreach (DentalModel dentalModel in dentalModels)
            {
                elementMarginLines.UnionWith(ElementMarginLines(dentalModel));
                jawMarginLines.UnionWith(JawMarginLines(dentalModel));
            }

            if (!jawMarginLines.Any() && !elementMarginLines.Any())
            {
                return;
            }

            // Element margin lines win over jaw ones. When any non-jaw model has a spline named
            // preplinecrv, jaw margin lines are dropped, so at most one margin-line model is
            // added.
            if (elementMarginLines.Any())
            {
                dentalModels.Add(CreateDentalModelFromMarginLines(elementMarginLines));
            }
            else if (jawMarginLines.Any())
            {
                dentalModels.Add(CreateDentalModelFromMarginLines(jawMarginLines));
            }
        }

        private DentalModel CreateDentalModelFromMarginLines(HashSet<Spline> splines)
        {
            FacetModel marginLinesFacetModel = SplineModel.CreateOrUpdateSplinesFacetModel(splines);
            var renderInfo = new RenderInfo(MaterialShaderType.Spline, 1.0f);
            // Every margin-line model gets the fixed id margin_line and UpperLower affiliation,
            // whichever jaws its splines came from.
            return new DentalModel("margin_line", marginLinesFacetModel, ModelAffiliation.UpperLower, renderInfo, ModelType.MarginLine);
        }

        HashSet<Spline> JawMarginLines(DentalModel dentalModel)
        {
            ModelType modelType = dentalModel.ModelType;
            FacetModel facetModel = dentalModel.FacetModel;
            var marginLines = new HashSet<Spline>();
            if (modelType == ModelType.Jaw)
            {
                foreach (Spline spline in facetModel.Splines)
                {
                    string splineName = spline.Name.ToLower();
                    // Matching ignores case. A spline counts if its name contains marginline_ and
                    // its Misc matches 1, or if its name contains preplinecrv anywhere.
                    if ((splineName.Contains("marginline_") && spline.Misc is 1) || splineName.Contains("preplinecrv"))
                    {
                        marginLines.Add(spline);
                    }
                }
            }
            return marginLines;
        }

        HashSet<Spline> ElementMarginLines(DentalModel dentalModel)
        {
            ModelType modelType = dentalModel.ModelType;
            FacetModel facetModel = dentalModel.FacetModel;
            var marginLines = new HashSet<Spline>();
            if (modelType != ModelType.Jaw)
            {
                foreach (Spline spline in facetModel.Splines)
                {
                    // Here the name must equal preplinecrv exactly, ignoring case, unlike the
                    // looser Contains test used for jaws.
                    if (spline.Name.ToLower().Equals("preplinecrv"))
                    {
                        marginLines.Add(spline);
                    }
                }
            }
            return marginLines;
        }

        async Task<FacetModel> CreateFacetModel(ModelResource res, string caseId, CancellationToken cancellationToken)
        {
            var model = new FacetModel(0, 0);
            try
            {
                using (FileStream stream = CaseManager.Instance.Resource(res.Filename, caseId))
                {
                    try
                    {
                        // A TextureLoadingException is swallowed, and the model is still returned
                        // with whatever was loaded into it.
                        await _dcmHandler.LoadModelFromStream(model, stream);
                    }
                    catch (TextureLoadingException)
                    {
                        // When running on simulator it may throw TextureLoadingException for some models - this can be ignored
                    }
                }
                return model;
            }
            catch (Exception e)
            {
                // Any other failure deletes the resource file before rethrowing, including the
                // XmlSchemaException that the caller skips on. A later load then sees the file as
                // missing instead of failing on it again.
                CaseManager.Instance.DeleteResource(res.Filename, caseId);
                throw e;
            }
        }
    }
}
