/*
 * Attaches patient-journal data to a case. Each method looks among the case DTO's attachments for
 * one JSON file named after a JournalEntryType value, downloads it as a JournalEntry with the
 * given token, and stores it on the case. When no such attachment exists, the case is returned
 * unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.Managers.Models.Case;
using Case = LanlaZa.Mobile.Managers.Models.Case.Case;

namespace LanlaZa.Mobile.HttpHandling.Cases.Subhandlers
{
    public static class PatientJournalFetchHandler
    {
        /// <summary>
        /// File type and name are matched ignoring case. SingleOrDefault throws if two attachments
        /// match, and returns null if none do.
        /// </summary>
        public static async Task<Case> UpdateCaseWithTreatmentReviewData(Case @case, Communicate.MetadataService.Dto.Case caseDto, ICaseMetadataClient metadataClient, string token)
        {
            static bool predicate(Attachment a) => a.FileType.Equals("json", StringComparison.InvariantCultureIgnoreCase)
                                                                                && a.Name.Equals(JournalEntryType.TreatmentReview.ToString(), StringComparison.InvariantCultureIgnoreCase);

            var treatmentReviewDto = caseDto.Attachments.SingleOrDefault(predicate);

            if (treatmentReviewDto == null) return @case;

            var uri = new Uri(treatmentReviewDto.Href, UriKind.Absolute);
            var treatmentReview = await metadataClient.GetDtoAsync<JournalEntry>(token, uri);
            @case.TreatmentReview = treatmentReview;

            return @case;
        }

        /// <summary>
        /// Works like the review method, but matches the TreatmentSimulation name and sets
        /// TreatmentSimulation.
        /// </summary>
        public static async Task<Case> UpdateCaseWithTreatmentSimulatorData(Case @case, Communicate.MetadataService.Dto.Case caseDto, ICaseMetadataClient metadataClient, string token)
        {
            static bool predicate(Attachment a) => a.FileType.Equals("json", StringComparison.InvariantCultureIgnoreCase)
                                                 && a.Name.Equals(JournalEntryType.TreatmentSimulation.ToString(), StringComparison.InvariantCultureIgnoreCase);

            var treatmentSimulationDto = caseDto.Attachments.SingleOrDefault(predicate);

            if (treatmentSimulationDto == null) return @case;

            var uri = new Uri(treatmentSimulationDto.Href, UriKind.Absolute);
            var treatmentSimulation = await metadataClient.GetDtoAsync<JournalEntry>(token, uri);
            @case.TreatmentSimulation = treatmentSimulation;

            return @case;
        }

    }
}
