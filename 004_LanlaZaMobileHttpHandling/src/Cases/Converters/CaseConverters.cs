/*
 * Converts metadata-service case DTOs into the app's local Case model and applies later changes
 * onto an existing Case. ConvertCaseToBasicCase builds a new Case and runs the private and
 * internal Update helpers over it: image attachments, patient names, actors, state and status, and
 * materials. The fetch handlers call UpdateWithComment, UpdateWithScans and UpdateWithModels
 * afterwards, and again for each increment. UpdateAttachments must run before any
 * UpdateWithComment call, because each comment removes its own attachments from the case-level
 * set. Each helper takes the case by ref and writes into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using Case = LanlaZa.Mobile.Managers.Models.Case.Case;
using Comment = LanlaZa.Communicate.MetadataService.Dto.Comment;

namespace LanlaZa.Mobile.HttpHandling.Cases.Converters
{
    static class CaseConverters
    {
        /// <summary>
        /// The Href keeps the self link only up to the first "cases/" (case-insensitive) and drops
        /// that segment and the rest; a link ending "api/cases/42" gives a base ending "api/". If
        /// the link has no "cases/", IndexOf returns -1 and Substring throws. Modified starts equal
        /// to Created, and callers may overwrite it later.
        /// </summary>
        internal static Case ConvertCaseToBasicCase(Communicate.MetadataService.Dto.Case caseDto, string userId)
        {
            var caseIndex = caseDto.Links.Self.ToString();
            Case newCase = new Case(caseDto.Id.ToString())
            {
                IsRead = true,
                Created = caseDto.Created,
                Modified = caseDto.Created,
                CreatorAccountID = caseDto.CreatorId,
                Href = new Uri(caseIndex.Substring(0, caseIndex.IndexOf("cases/", StringComparison.OrdinalIgnoreCase)))
            };

            // Delivery date and order number are copied only when present, so the Case keeps its
            // own default otherwise.
            if (caseDto.DeliveryDate.HasValue)
                newCase.DeliveryDate = caseDto.DeliveryDate.Value;
            if (caseDto.LanlaZaOrderNo != null)
                newCase.CaseNumber = caseDto.LanlaZaOrderNo;

            // Attachments are set here first, so that comments applied later can take their own
            // attachments out of this set.
            UpdateAttachments(ref newCase, caseDto);
            UpdateCollaborators(ref newCase, caseDto);
            UpdateActorsOnCase(ref newCase, caseDto.Actors);
            UpdateStateAndStatus(ref newCase, caseDto.State, caseDto.StateFlag, userId);
            UpdateMaterialsAndCaseTypes(ref newCase, caseDto.ModelElements);

            return newCase;
        }

        /// <summary>
        /// Builds a local comment with state Sent from the DTO. commentText is passed in separately
        /// so the caller can give the full text in place of the short one. Each of the comment's
        /// attachments is moved from the case-level attachment set to the comment, matched by id.
        /// </summary>
        internal static void UpdateWithComment(ref Case caseToUpdate, Comment comment, string commentText)
        {
            var commentConverted = new Managers.Models.Comments.Comment(caseToUpdate.Id,
                                                              comment.Id,
                                                              commentText,
                                                              comment.Author,
                                                              comment.Timestamp,
                                                              CommentState.Sent);

            foreach (var attachmentDto in comment.Attachments)
            {
                var attachmentInfo = new AttachmentInfo(attachmentDto.Id.ToString(),
                                                        AttachmentType.Attachment,
                                                        new Uri(attachmentDto.Href, UriKind.Absolute),
                                                        attachmentDto.Hash,
                                                        attachmentDto.Name,
                                                        caseToUpdate.Id);
                commentConverted.AddAttachment(attachmentInfo);
                // Removing by id keeps an attachment from showing both on the case and on a
                // comment; ids not in the set are ignored.
                caseToUpdate.AttachmentInfo.RemoveWhere(element => element.AttachmentId == attachmentDto.Id.ToString());
            }

            caseToUpdate.AddComment(commentConverted);
        }

        /// <summary>
        /// Each restoration becomes "&lt;RestorationType&gt; &lt;Unn&gt;", for example "Crown 11",
        /// and all of them are joined with ", ". Materials with a null display name are skipped.
        /// When the list is empty, both fields keep their old values. A non-empty list always
        /// overwrites them, even with "" when no element has restorations. A null list throws, so
        /// callers check for it.
        /// </summary>
        internal static void UpdateMaterialsAndCaseTypes(ref Case caseToUpdate, List<ModelElement> modelElements)
        {
            List<string> materialsList = new List<string>();
            List<string> caseTypeList = new List<string>();
            foreach (var modelElem in modelElements)
            {
                if(modelElem.MaterialDisplayName != null)
                    materialsList.Add(modelElem.MaterialDisplayName);
                caseTypeList.AddRange(modelElem.Restorations.Select(rest => $"{rest.RestorationType} {rest.Unn}"));
            }

            if (modelElements.Count > 0)
            {
                caseToUpdate.CaseTypeID = string.Join(", ", caseTypeList);
                caseToUpdate.Material = string.Join(", ", materialsList);
            }
        }

        /// <summary>
        /// Unknown state and unknown status are never written, so an unrecognised string leaves the
        /// old value in place. For example, "Designed" with flag "Approved" sets CADDesigned and
        /// Approved and adds one history entry. When both are unknown, nothing changes and no
        /// history entry is added.
        /// </summary>
        internal static void UpdateStateAndStatus(ref Case @case, string stateString, string statusString, string userId)
        {
            var state = GetStateFromString(stateString);
            // A case in the Created state is always treated as Pending, whatever status flag it
            // carries.
            var status = state == State.Created ? Status.Pending : GetStatusFromString(statusString);

            if (state != State.Unknown)
            {
                @case.State = state;
            }

            if (status != Status.Unknown)
            {
                @case.Status = status;
            }

            if (state != State.Unknown || status != Status.Unknown)
            {
                @case.UpdateStateHistory(false, status, userId);
            }
        }

        /// <summary>
        /// Returns true only when at least one scan passed both filters; ScanFiles is then replaced
        /// as a whole. A null list, or no matching scans, leaves ScanFiles untouched and returns
        /// false. Callers use that result to decide whether models must be reloaded.
        /// </summary>
        internal static bool UpdateWithScans(ref Case caseToUpdate, HashSet<ModelType> supportedModelTypes, List<Scan> scansFromIncrements, List<ModelElement> modelElemsFromIncrements)
        {
            var scanModels = new HashSet<ModelInfo>();

            if (scansFromIncrements != null)
            {
                foreach (var scan in scansFromIncrements)
                {
                    (var modelType, var affiliation) = ModelElementConverter.ModelTypeForTypeClass(scan.Type, modelElemsFromIncrements);

                    // A scan is kept only if its model type is in the supported set and its file
                    // type is "dcm" in any letter case.
                    if (!supportedModelTypes.Contains(modelType)) continue;
                    if (scan.FileType.ToLower() != "dcm") continue;

                    // The resource is named after the scan id with a ".dcm" extension and points
                    // at the absolute download URI with its hash.
                    var resource = new ModelResource($"{scan.Id}.dcm", scan.Href.AbsoluteUri, scan.Hash);
                    // The intraoral shader flag is always true here, so shader type and opacity
                    // come from the model type alone.
                    bool intraoralScanShader = true;
                    var shaderType = LanlaZa.Mobile.Utilities.ShaderConverter.ShaderForModelType(modelType, intraoralScanShader).ShaderType;
                    var opacity = LanlaZa.Mobile.Utilities.ShaderConverter.ShaderForModelType(modelType, intraoralScanShader).Opacity;
                    var renderInfo = new RenderInfo(shaderType, opacity);
                    var modelInfo = new ModelInfo(scan.Id.ToString(), resource, renderInfo, modelType, affiliation);
                    scanModels.Add(modelInfo);
                }

                if (scanModels.Any())
                {
                    caseToUpdate.ScanFiles = scanModels;
                }
            }

            return scanModels.Any();
        }

        /// <summary>
        /// Works like UpdateWithScans, but for design files, and replaces ModelElements. It returns
        /// true only when at least one design passed the supported-type and "dcm" filters.
        /// </summary>
        internal static bool UpdateWithModels(ref Case caseToUpdate, HashSet<ModelType> supportedModelTypes, List<ModelElement> modelElemsFromIncrements, List<Design> designsFromIncrements)
        {
            var modelItems = new HashSet<ModelInfo>();

            if (designsFromIncrements != null)
            {
                foreach (var design in designsFromIncrements)
                {
                    (var modelType, var affiliation) = ModelElementConverter.ModelTypeForTypeClass(design.Type, modelElemsFromIncrements);

                    if (!supportedModelTypes.Contains(modelType)) continue;
                    if (design.FileType.ToLower() != "dcm") continue;

                    var resource = new ModelResource($"{design.Id}.dcm", design.Href.AbsoluteUri, design.Hash);
                    bool intraoralScanShader = true;
                    var shaderType = LanlaZa.Mobile.Utilities.ShaderConverter.ShaderForModelType(modelType, intraoralScanShader).ShaderType;
                    var opacity = LanlaZa.Mobile.Utilities.ShaderConverter.ShaderForModelType(modelType, intraoralScanShader).Opacity;
                    var renderInfo = new RenderInfo(shaderType, opacity);
                    var modelInfo = new ModelInfo(design.Id.ToString(), resource, renderInfo, modelType, affiliation);
                    modelItems.Add(modelInfo);
                }

                if (modelItems.Any())
                {
                    caseToUpdate.ModelElements = modelItems;
                }
            }

            return modelItems.Any();
        }

        /// <summary>
        /// Splits PatientName at its last space: "A B C" gives first names "A B" and last name "C".
        /// With no space, LastIndexOf is -1, so the last name is the whole string and the first
        /// names are "". A trailing space gives an empty last name.
        /// </summary>
        static void UpdateCollaborators(ref Case @case, Communicate.MetadataService.Dto.Case caseDto)
        {
            var patientSurName = caseDto.PatientName.Substring(caseDto.PatientName.LastIndexOf(' ') + 1);
            var spaceIndex = caseDto.PatientName.LastIndexOf(' ');
            var patientFirstNames = "";
            if (spaceIndex >= 0)
            {
                patientFirstNames = caseDto.PatientName.Remove(spaceIndex);
            }
            @case.PatientFirstName = patientFirstNames;
            @case.PatientLastName = patientSurName;
        }

        /// <summary>
        /// Replaces the case's attachment set with the image attachments only. File types are
        /// compared exactly and case-sensitively against "image", "png", "jpg" and "jpeg". Other
        /// files, such as JSON journal entries, are left out.
        /// </summary>
        static void UpdateAttachments(ref Case @case, Communicate.MetadataService.Dto.Case caseDto)
        {
            var attachmentInfo = new SortedSet<AttachmentInfo>();
            foreach (var attachment in caseDto.Attachments)
            {
                if (attachment.FileType == "image" || attachment.FileType == "png" || attachment.FileType == "jpg" || attachment.FileType == "jpeg")
                {
                    var imageAttach = new AttachmentInfo(attachment.Id.ToString(),
                        AttachmentType.Attachment,
                        new Uri(attachment.Href, UriKind.Absolute),
                        attachment.Hash,
                        attachment.Name,
                        caseDto.Id.ToString());

                    attachmentInfo.Add(imageAttach);
                }
            }
            @case.AttachmentInfo = attachmentInfo;
        }

        /// <summary>
        /// Server state strings map to local states; "Designed" maps to CADDesigned, and anything
        /// unrecognised, null included, gives Unknown.
        /// </summary>
        static State GetStateFromString(string state)
        {
            switch (state)
            {
                case "Scanned": return State.Scanned;
                case "MarginLineDesigned": return State.MarginLineDesigned;
                case "Designed": return State.CADDesigned;
                case "Deleted": return State.Deleted;
                case "Created": return State.Created;
                default: return State.Unknown;
            }
        }
        static Status GetStatusFromString(string state)
        {
            switch (state)
            {
                case "Approved": return Status.Approved;
                case "Rejected": return Status.Rejected;
                // Sent, Received and Created all map to the single local status Pending.
                case "Sent":
                case "Received":
                case "Created":
                    return Status.Pending;
                default: return Status.Unknown;
            }
        }

        /// <summary>
        /// Role strings that are not recognised are ignored, and an actor with no recognised role
        /// is not added. Matching actors are added to the case's existing Actors collection, and
        /// nothing already in it is removed.
        /// </summary>
        internal static void UpdateActorsOnCase(ref Case caseToUpdate, List<Actor> actorsDto)
        {
            foreach (var actor in actorsDto)
            {
                var actorRoles = new HashSet<ActorRole>();
                foreach (var role in actor.Roles)
                {
                    switch (role)
                    {
                        case "Scanner": actorRoles.Add(ActorRole.Scanner); break;
                        case "Designer": actorRoles.Add(ActorRole.Designer); break;
                        case "Doctor": actorRoles.Add(ActorRole.Doctor); break;
                        case "Manufacturer": actorRoles.Add(ActorRole.Manufacturer); break;
                        case "Viewer": actorRoles.Add(ActorRole.Viewer); break;
                    }
                }
                if (actorRoles.Any())
                {
                    var newActor = new CaseActor(actor.Id.ToString(), actor.Name, actor.Email, actorRoles);
                    caseToUpdate.Actors.Add(newActor);
                }
            }
        }
    }

}
