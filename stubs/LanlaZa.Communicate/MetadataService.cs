// Stand-in for the back-end's client SDK: the metadata service (cases, updates, comments, files) and its DTOs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Dto;

namespace LanlaZa.Communicate.MetadataService.Dto
{
    public class Links { public Uri Self { get; set; } }

    public class Attachment
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public string Href { get; set; }
        public string Hash { get; set; }
    }

    public class Restoration { public string RestorationType { get; set; } public string Unn { get; set; } }

    public class ModelElement { public string MaterialDisplayName { get; set; } public List<Restoration> Restorations { get; set; } }

    public class Scan
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public string FileType { get; set; }
        public Uri Href { get; set; }
        public string Hash { get; set; }
    }

    public class Design
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public string FileType { get; set; }
        public Uri Href { get; set; }
        public string Hash { get; set; }
    }

    public class Actor
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public List<string> Roles { get; set; }
    }

    public class Comment
    {
        public Guid Id { get; set; }
        public string Author { get; set; }
        public DateTime Timestamp { get; set; }
        public string ShortComment { get; set; }
        public bool MoreTextAvailable { get; set; }
        public Uri FullCommentTextHref { get; set; }
        public List<Attachment> Attachments { get; set; }
    }

    /// <summary>What changes from version to version; Case adds what only the full case has.</summary>
    public class CaseIncrement
    {
        public Guid CaseId { get; set; }
        public int Version { get; set; }
        public DateTime UpdatedOn { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string LanlaZaOrderNo { get; set; }
        public string State { get; set; }
        public string StateFlag { get; set; }
        public List<Actor> Actors { get; set; }
        public List<ModelElement> ModelElements { get; set; }
        public List<Scan> Scans { get; set; }
        public List<Design> Designs { get; set; }
        public List<Comment> Comments { get; set; }
    }

    public class Case
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public DateTime Created { get; set; }
        public DateTime UpdatedOn { get; set; }
        public Guid CreatorId { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string LanlaZaOrderNo { get; set; }
        public string PatientName { get; set; }
        public string State { get; set; }
        public string StateFlag { get; set; }
        public Links Links { get; set; }
        public List<Attachment> Attachments { get; set; }
        public List<Actor> Actors { get; set; }
        public List<ModelElement> ModelElements { get; set; }
        public List<Scan> Scans { get; set; }
        public List<Design> Designs { get; set; }
        public List<Comment> Comments { get; set; }
    }

    public class CasesResponse { public List<Case> Cases { get; set; } }

    /// <summary>One version of a case. Href is the version's address; the text before "version" is the case's.
    /// Times are UTC; the app keeps them as DateTime.Ticks / 10^7 (whole seconds).</summary>
    public class UpdatedCase
    {
        public Guid CaseId { get; set; }
        public int Version { get; set; }
        public DateTime UpdatedTime { get; set; }
        public Uri Href { get; set; }
    }

    public enum JournalEntryType { TreatmentReview, TreatmentSimulation }

    [Serializable]
    public struct Gingiva
    {
        public string ModelHref { get; set; }
        public double[,] Transformation { get; set; }
    }

    [Serializable]
    public struct Tooth
    {
        public int Unn { get; set; }
        public string ModelHref { get; set; }
        public double[,] Transformation { get; set; }
    }

    [Serializable]
    public struct Stage
    {
        public uint Number { get; set; }
        public List<Tooth> Teeth { get; set; }
        public Gingiva? LowerGingiva { get; set; }
        public Gingiva? UpperGingiva { get; set; }
    }

    [Serializable]
    public struct JournalEntry
    {
        public Guid Id { get; set; }
        public List<Stage> Stages { get; set; }
    }
}

namespace LanlaZa.Communicate.MetadataService.Dto.Create
{
    public class Case { public string PatientFirstName { get; set; } public string PatientLastName { get; set; } }

    public class Attachment { public string FileName { get; set; } public Stream Content { get; set; } }

    public class Comment { public Guid Id { get; set; } public string Text { get; set; } public string Importance { get; set; } }
}

namespace LanlaZa.Communicate.MetadataService.Client
{
    public enum CaseType { DesignStudioCase }

    public class MetadataServiceClient
    {
        readonly HttpRequestExecutor _executor;

        public MetadataServiceClient(HttpRequestExecutor executor) => _executor = executor;

        public Task<Case> GetCaseAsync(string token, Uri caseUri, CancellationToken ct) =>
            _executor.GetJsonAsync<Case>(caseUri, token, ct);

        public Task<T> GetAsync<T>(string token, Uri uri, CancellationToken ct) => _executor.GetJsonAsync<T>(uri, token, ct);

        public Task<CasesResponse> GetCasesAsync(string token, CancellationToken ct, int page) =>
            _executor.GetJsonAsync<CasesResponse>(_executor.Resolve(Routes.Cases + "?page=" + page), token, ct);

        public Task<CasesResponse> GetCasesAsync(string token, int page) => GetCasesAsync(token, CancellationToken.None, page);

        public async Task<IEnumerable<UpdatedCase>> GetUpdatedCasesAsync(string token, DateTime from, DateTime to, CancellationToken ct) =>
            await _executor.GetJsonAsync<List<UpdatedCase>>(_executor.Resolve(
                $"{Routes.CaseUpdates}?from={Uri.EscapeDataString(Utc(from))}&to={Uri.EscapeDataString(Utc(to))}"), token, ct).ConfigureAwait(false);

        public Task<CaseIncrement> GetCaseIncrementAsync(string token, UpdatedCase updatedCase, CancellationToken ct) =>
            _executor.GetJsonAsync<CaseIncrement>(updatedCase.Href, token, ct);

        public Task<string> GetFullCommentAsync(string token, Uri fullCommentUri, CancellationToken ct) =>
            _executor.GetStringAsync(fullCommentUri, token, ct);

        public Task ApproveCaseAsync(string token, Guid caseId, CancellationToken ct) =>
            _executor.PostAsync(_executor.Resolve(Routes.Fill(Routes.Approve, caseId)), token, null, ct);

        public Task RejectCaseAsync(string token, Guid caseId, CancellationToken ct) =>
            _executor.PostAsync(_executor.Resolve(Routes.Fill(Routes.Reject, caseId)), token, null, ct);

        public Task AddCommentAsync(string token, Guid caseId, Dto.Create.Comment comment, CancellationToken ct,
            params Dto.Create.Attachment[] attachments) =>
            _executor.PostAsync(_executor.Resolve(Routes.Fill(Routes.Comments, caseId)), token,
                Multipart(Routes.CommentPart, comment, null, attachments), ct);

        public Task CreateCaseAsync(string token, Dto.Create.Case newCase, CaseType caseType, params Dto.Create.Attachment[] attachments) =>
            _executor.PostAsync(_executor.Resolve(Routes.Cases), token,
                Multipart(Routes.CasePart, newCase, caseType.ToString(), attachments), CancellationToken.None);

        public Task GetDataAsync(Uri href, string token, Stream target, Action<float> progress, CancellationToken ct) =>
            _executor.DownloadAsync(href, token, target, progress, ct);

        static string Utc(DateTime time) =>
            (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToString("o");

        static HttpContent Multipart(string name, object value, string caseType, Dto.Create.Attachment[] attachments)
        {
            var content = new MultipartFormDataContent { { HttpRequestExecutor.JsonContent(value), name } };
            if (caseType != null)
                content.Add(new StringContent(caseType), Routes.CaseTypePart);
            foreach (var attachment in attachments ?? new Dto.Create.Attachment[0])
                content.Add(new StreamContent(attachment.Content), Routes.FilePart, attachment.FileName);
            return content;
        }
    }
}
