/*
 * Drives case download and update against an in-memory metadata service and checks how server
 * records become local cases. FakeMetadata answers each request by looking up its URI in Data,
 * serves the Updates list and records the cutoff it was asked from. The static constructor points
 * the shared UserSettingsManager and CaseManager singletons at one temp folder, so stored cases
 * persist between tests, and each test uses fresh Guids to keep them apart. Download seeds a full
 * record plus one update, runs the case-list sync and reads the stored case back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanlaZa.Communicate.MetadataService.Dto;
using LanlaZa.Mobile.HttpHandling.Cases;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.HttpHandling.Cases.Subhandlers;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.HttpHandling.Users;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.Managers.Repositories;
using Newtonsoft.Json;
using Xunit;
using static LanlaZa.Mobile.Managers.Models.ModelAffiliation;
using Case = LanlaZa.Mobile.Managers.Models.Case.Case;
using CaseDto = LanlaZa.Communicate.MetadataService.Dto.Case;
using Comment = LanlaZa.Communicate.MetadataService.Dto.Comment;
using Cts = System.Threading.CancellationTokenSource;
using DataService = LanlaZa.Mobile.Managers.Models.User.DataService;

namespace LanlaZa.Mobile.HttpHandling.Tests;

// The metadata service: answers with what the test put in.
sealed class FakeMetadata : ICaseMetadataClient, ICasesMetadataClient
{
    /// <summary>
    /// Keyed by request URI; a request for a URI not put in here makes the lookup throw and fails
    /// the test.
    /// </summary>
    public readonly Dictionary<Uri, object> Data = new Dictionary<Uri, object>();
    public List<UpdatedCase> Updates = new List<UpdatedCase>();
    public DateTime UpdatedSince;

    /// <summary>
    /// The stored object must already have the requested type, since it is only cast, not
    /// converted.
    /// </summary>
    Task<T> Get<T>(Uri uri) => Task.FromResult((T)Data[uri]);
    public Task<CaseDto> GetCaseAsync(Uri uri, string t, Cts c = null) => Get<CaseDto>(uri);
    /// <summary>
    /// Only updates whose CaseId string equals the local case's Id are returned for that case.
    /// </summary>
    public Task<IEnumerable<UpdatedCase>> GetUpdatesForCaseAsync(Case @case, string t, Cts c = null) =>
        Task.FromResult(Updates.Where(u => u.CaseId.ToString() == @case.Id));
    public Task<CaseIncrement> GetCaseIncrementAsync(string t, UpdatedCase u, Cts c = null) => Get<CaseIncrement>(u.Href);
    public Task<string> GetFullCommentAsync(string t, Uri uri, Cts c = null) => Get<string>(uri);
    public Task<CaseDto> GetNewestCaseAsync(Uri uri, string t, Cts c = null) => null;
    public Task<T> GetDtoAsync<T>(string t, Uri uri, Cts c = null) => Get<T>(uri);
    public Task<IEnumerable<UpdatedCase>> GetUpdatedCasesAsync(Uri uri, string t, DateTime from, Cts c)
    {
        // Kept so a test can check the exact cutoff the sync asked from.
        UpdatedSince = from;
        return Task.FromResult<IEnumerable<UpdatedCase>>(Updates);
    }
    public Task<IEnumerable<CaseDto>> GetCasesAsync(Uri uri, string t) => null;
}

/// <summary>
/// Fixed, distinct texts, so each assertion shows which branch of LocalizedMessage was taken.
/// </summary>
sealed class ErrorStrings : ILocalizedHttpErrorStrings
{
    public string NoInternetLocalizedString => "no internet";
    public string AuthenticationFailedString => "authentication failed";
    public string IncorrectUsernameOrPasswordString => "wrong password";
    public string ServerRequestTimeoutLocalizedString => "timeout";
    public string CanceledLocalizedString => "canceled";
    public string RequestFailedLocalizedString => "request failed";
}

public class HttpHandlingTests
{
    /// <summary>
    /// A new Guid per run keeps stored settings, cases and images from earlier runs out of these
    /// tests.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "fenlavio-http-" + Guid.NewGuid());
    static readonly Uri Root = new Uri("http://127.0.0.1/metadata/eu/");
    /// <summary>
    /// Every time in the tests is an offset from this UTC instant; increments land at T0 plus their
    /// version in hours.
    /// </summary>
    static readonly DateTime T0 = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Used both as the signed-in user's id and as the case actor's id, so every case includes the
    /// current user.
    /// </summary>
    static readonly Guid Me = Guid.NewGuid();
    static readonly UserInfo User = new UserInfo(Me.ToString(), "Dr Dee");
    static readonly Func<Task<string>> Token = () => Task.FromResult("token");
    /// <summary>
    /// Every ModelType value, passed where a test wants no model type filtered out.
    /// </summary>
    static readonly HashSet<ModelType> AllTypes = new HashSet<ModelType>((ModelType[])Enum.GetValues(typeof(ModelType)));
    readonly FakeMetadata _server = new FakeMetadata();

    /// <summary>
    /// Runs once for the class, so all tests share the same singleton setup and folders.
    /// </summary>
    static HttpHandlingTests()
    {
        UserSettingsManager.Instance.Setup(new UserSettingsRepository(new DataHandler<UserSettings>(Dir + "/settings"), new UserSettings("app", "secret")));
        CaseManager.Instance.Setup(new DataHandler<List<Case>>(Dir + "/cases"), new ResourceHandler(Dir + "/files"),
            new ImageDiskStorage(new ImageRepository(new DataHandler<byte[]>(Dir + "/images"))));
    }

    /// <summary>
    /// Builds a minimal full record with empty collections, so the conversion code has nothing null
    /// to step over. Its self link equals At(dto, ""), the key Download stores the record under.
    /// </summary>
    static CaseDto NewCase(string state = "Scanned", string flag = "Sent")
    {
        var id = Guid.NewGuid();
        return new CaseDto
        {
            Id = id, Version = 1, Created = T0, UpdatedOn = T0.AddMinutes(5), PatientName = "Ann Marie Lee", State = state, StateFlag = flag,
            Links = new Links { Self = new Uri(Root, $"cases/{id}/") }, Attachments = new List<Attachment>(), ModelElements = new List<ModelElement>(),
            Scans = new List<Scan>(), Designs = new List<Design>(), Comments = new List<Comment>(),
            Actors = new List<Actor> { new Actor { Id = Me, Name = "Dr Dee", Email = "dee@example.com", Roles = new List<string> { "Doctor" } } }
        };
    }

    /// <summary>
    /// One crown restoration on tooth 24; the tests expect this to place jaw-independent designs in
    /// the lower jaw and to yield the case type "Crown 24".
    /// </summary>
    static ModelElement Tooth24 => new ModelElement { Restorations = new List<Restoration> { new Restoration { RestorationType = "Crown", Unn = "24" } } };

    static Uri At(CaseDto dto, string rest) => new Uri(Root, $"cases/{dto.Id}/{rest}");

    /// <summary>
    /// Version v is stamped at T0 plus v hours, and its Href is both the update's link and the key
    /// of its increment in Data.
    /// </summary>
    static UpdatedCase Update(CaseDto dto, int v) => new UpdatedCase { CaseId = dto.Id, Version = v, UpdatedTime = T0.AddHours(v), Href = At(dto, "versions/" + v) };

    static Comment NewComment(string text, int minutes) => new Comment
        { Id = Guid.NewGuid(), Author = "Lab Lou", Timestamp = T0.AddMinutes(minutes), ShortComment = text, Attachments = new List<Attachment>() };

    static Attachment Image(string name, string type = "jpg") =>
        new Attachment { Id = Guid.NewGuid(), Name = name, FileType = type, Href = Root.AbsoluteUri + name, Hash = name };

    static Design Design(string type, string file = "dcm") => new Design { Id = Guid.NewGuid(), Type = type, FileType = file, Href = new Uri(Root, "files/" + Guid.NewGuid()) };

    /// <summary>
    /// One data service at Root, with the same fake serving both client interfaces and the
    /// patient's supported model types as filter.
    /// </summary>
    CasesFetchHandler Cases() => new CasesFetchHandler(CaseManager.Instance, _server, _server, UserSettingsManager.Instance,
        new List<DataService> { new DataService { RegionId = Guid.NewGuid(), Uri = Root.AbsoluteUri } }, Token, User, SupportedModelTypes.SupportedModelTypesForPatient);

    /// <summary>
    /// Takes no data services, so only the conversion and single-case update paths are used; the
    /// model type filter defaults to the patient's.
    /// </summary>
    CaseFetchHandler OneCase(HashSet<ModelType> types = null) => new CaseFetchHandler(CaseManager.Instance, _server, new List<DataService>(), Token, User, types ?? SupportedModelTypes.SupportedModelTypesForPatient);

    // The case-list sync creates the case from its full record.
    async Task<Case> Download(CaseDto dto)
    {
        // One update at version 1 for a case not stored locally makes the sync fetch the record
        // whole from its self link.
        _server.Data[At(dto, "")] = dto;
        _server.Updates = new List<UpdatedCase> { Update(dto, 1) };
        await Cases().DownloadCases(null, null);
        // OrderWithID throws for an unknown id, so a case that failed to download fails the test
        // here.
        return CaseManager.Instance.OrderWithID(dto.Id.ToString());
    }

    [Theory]
    [InlineData("Designed", "Approved", State.CADDesigned, Status.Approved)]
    [InlineData("Scanned", "Received", State.Scanned, Status.Pending)]
    [InlineData("Created", "Rejected", State.Created, Status.Pending)]
    public async Task CaseTakesStateStatusPatientAndRoot(string state, string flag, State expectedState, Status expectedStatus)
    {
        var local = await Download(NewCase(state, flag));

        Assert.Equal((expectedState, expectedStatus), (local.State, local.Status));
        // The three-word patient name splits into the first two words as first name and the last
        // word as last name. The local Href is the service root, not the case's own link.
        Assert.Equal(("Ann Marie", "Lee", Root), (local.PatientFirstName, local.PatientLastName, local.Href));
    }

    [Fact]
    public async Task CommentsArriveSentWithFullTextAndTheirImages()
    {
        var dto = NewCase();
        var photo = Image("photo.png", "png");
        var cut = NewComment("cut...", 20);
        (cut.MoreTextAvailable, cut.FullCommentTextHref) = (true, At(dto, $"comments/{cut.Id}/text"));
        cut.Attachments.Add(photo);
        dto.Attachments.Add(photo);
        dto.Comments.AddRange(new[] { NewComment("short", 10), cut });
        _server.Data[cut.FullCommentTextHref] = "the whole text";

        var local = await Download(dto);

        // The comment at 20 minutes comes before the one at 10, so comments are listed newest
        // first, and the cut one carries the fetched text.
        Assert.Equal(new[] { "the whole text", "short" }, local.Comments.Select(c => c.Text));
        Assert.All(local.Comments, c => Assert.Equal(CommentState.Sent, c.CommentState));
        Assert.Equal(photo.Id.ToString(), Assert.Single(local.Comments.First().Attachments).AttachmentId);
        // The photo is listed on the case as well, but once it belongs to a comment it is not kept
        // in the case's AttachmentInfo.
        Assert.Empty(local.AttachmentInfo);
        Assert.False(local.IsRead);
    }

    [Fact]
    public async Task ImageAttachmentsAndSmileDesignPairAreKept()
    {
        var dto = NewCase();
        // Four attachments are given: the smile design photo, a file of type "image", a PDF and a
        // sim- prefixed JPEG.
        dto.Attachments.AddRange(new[] { Image("PatientEngagement.SmileDesign.Photo.jpg"), Image("x", "image"), Image("report.pdf", "pdf"),
            Image("sim-BB2FBDF8-5832-48E6-8372-A7D0ADE427D8.jpeg", "jpeg") });

        var local = await Download(dto);

        // Three of the four are kept, all typed Attachment, and the smile design name also sets
        // HasSmileDesign.
        Assert.Equal(3, local.AttachmentInfo.Count);
        Assert.All(local.AttachmentInfo, a => Assert.Equal(AttachmentType.Attachment, a.AttachmentType));
        Assert.True(local.HasSmileDesign);
        // The thumbnail is the bare "x" image rather than the smile design photo or the sim-
        // image.
        Assert.Equal("x", local.OverviewThumbnail().FileName);
    }

    [Fact]
    public async Task OnlyDcmModelsOfSupportedTypesAreKept()
    {
        var dto = NewCase();
        dto.ModelElements.Add(Tooth24);
        // Scans: an upper jaw in DCM and a lower jaw in STL.
        dto.Scans.AddRange(new[] { ("UpperJaw", "dcm"), ("LowerJaw", "stl") }.Select(s => new Scan { Id = Guid.NewGuid(), Type = s.Item1, FileType = s.Item2, Href = new Uri(Root, "files/" + s.Item1) }));
        // Designs: a crown with an upper-case "DCM" type, a DCM waxup and an STL veneer.
        dto.Designs.AddRange(new[] { Design("Crown", "DCM"), Design("Waxup"), Design("Veneer", "stl") });

        var local = await OneCase().ConvertCaseToFullCase(dto);

        // Only the DCM scan is kept, stored under its scan id with a .dcm extension.
        var jaw = Assert.Single(local.ScanFiles);
        Assert.Equal((ModelType.Jaw, Upper, dto.Scans[0].Id + ".dcm"), (jaw.ModelType, jaw.ModelAffiliation, jaw.ModelResource.Filename));
        // The upper-case DCM crown is kept, so the file type match ignores case; the waxup is
        // dropped even though it is DCM.
        var crown = Assert.Single(local.ModelElements);
        Assert.Equal((ModelType.Crown, Lower, dto.Designs[0].Href.AbsoluteUri), (crown.ModelType, crown.ModelAffiliation, crown.ModelResource.Href));
        Assert.Equal("Crown 24", local.CaseTypeID);
    }

    [Fact]
    public async Task ModelTypesMapFromServerTypeClasses()
    {
        // Type classes are the declared names but for these and the app-only types after Spline; tooth 24 is in the lower jaw.
        var notServerNames = new[] { ModelType.Unknown, ModelType.Jaw, ModelType.OrthoJaw, ModelType.GenericDoublePreparation,
            ModelType.GenericPrePreparation, ModelType.WaxupDesigned, ModelType.GingivaAnatomical, ModelType.Spline }.Concat(AllTypes.Where(t => t > ModelType.Spline));
        // By default each server type name is the enum name, and the model sits in the lower jaw
        // because of tooth 24.
        var expected = AllTypes.Except(notServerNames).ToDictionary(t => t.ToString(), t => (t, Lower));
        // These pairs override or add to the default mapping. The lower-case "crown" maps to
        // Unknown, so type names are matched with case.
        foreach (var (name, type, jaw) in new[] { ("GenericDoublePrep", ModelType.GenericDoublePreparation, Lower), ("GenericPrePrep", ModelType.GenericPrePreparation, Lower),
            ("AntagonistModel", ModelType.Jaw, Upper), ("PreparationModel", ModelType.Jaw, Lower), ("UpperJaw", ModelType.Jaw, Upper), ("LowerJaw", ModelType.Jaw, Lower),
            ("FullArch", ModelType.FullArch, UpperLower), ("Face", ModelType.Face, NA), ("crown", ModelType.Unknown, NA) })
            expected[name] = (type, jaw);
        var dto = NewCase();
        dto.ModelElements.Add(Tooth24);
        dto.Designs.AddRange(expected.Keys.Select(name => Design(name)));

        // All types are allowed here, so every design must come back and be mapped.
        var local = await OneCase(AllTypes).ConvertCaseToFullCase(dto);

        // Maps each local model back to the server type of the design whose Id equals its ModelId.
        var mapped = local.ModelElements.ToDictionary(m => dto.Designs.Single(d => d.Id.ToString() == m.ModelId).Type, m => (m.ModelType, m.ModelAffiliation));
        // Both sides are sorted by key, so dictionary order plays no part.
        Assert.Equal(expected.OrderBy(p => p.Key), mapped.OrderBy(p => p.Key));
    }

    [Fact]
    public async Task IncrementsApplyInVersionOrder()
    {
        var dto = NewCase();
        await Download(dto);
        // The initial update is cleared, so only versions 3 and 2 are served, listed out of order.
        _server.Updates = new List<UpdatedCase>();
        foreach (var v in new[] { 3, 2 })
        {
            var update = Update(dto, v);
            _server.Updates.Add(update);
            // Version 3 approves and version 2 only sends, so the final status shows which
            // increment was applied last.
            _server.Data[update.Href] = new CaseIncrement { CaseId = dto.Id, Version = v, UpdatedOn = T0.AddHours(v), State = "Designed",
                StateFlag = v == 3 ? "Approved" : "Sent", Actors = new List<Actor>(), Comments = new List<Comment> { NewComment("v" + v, 60 * v) } };
        }
        var infos = new List<CaseUpdateInfo>();

        // The case already exists locally, so the sync fetches and applies increments instead of
        // the whole record.
        await Cases().DownloadCases(null, infos.Add);

        var local = CaseManager.Instance.OrderWithID(dto.Id.ToString());
        // Both increments together yield a single Updated report for the case.
        Assert.Equal(CaseUpdateType.Updated, Assert.Single(infos).UpdateType);
        // Version 3, Approved and T0+3h can only result when the increments are applied in
        // ascending version order, whatever order the list gives.
        Assert.Equal((3, State.CADDesigned, Status.Approved, T0.AddHours(3)), (local.Version, local.State, local.Status, local.UpdatedServerTime));
        // The comments from both increments are merged, newest first.
        Assert.Equal(new[] { "v3", "v2" }, local.Comments.Select(c => c.Text));
    }

    [Fact]
    public async Task SyncAsksFromTheStoredCutoffAndACancelledOneKeepsIt()
    {
        var (newer, older) = (NewCase(), NewCase());
        (newer.Version, newer.UpdatedOn) = (2, T0.AddHours(2));
        _server.Data[At(newer, "")] = newer;
        _server.Data[At(older, "")] = older;
        _server.Updates = new List<UpdatedCase> { Update(newer, 2), Update(older, 1) };
        // Stored as whole seconds: ticks are 100 ns each, so dividing by 10,000,000 turns T0 minus
        // one day into seconds since year 1.
        var cutoff = UserSettingsManager.Instance.LatestModifiedCaseTicks = T0.AddDays(-1).Ticks / 10_000_000;
        var fetcher = Cases();
        // The stored cutoff is UTC, whatever the device's time zone.
        Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
        // Clears the cached local zone, so the TZ change takes effect for TimeZoneInfo.Local.
        TimeZoneInfo.ClearCachedData();
        try
        {
            // The user leaves after the newest case is done.
            await fetcher.DownloadCases(null, info => fetcher.CancelDownloads());
        }
        finally
        {
            // TZ is restored in finally, so later tests run in the usual zone even if the sync
            // throws.
            Environment.SetEnvironmentVariable("TZ", null);
            TimeZoneInfo.ClearCachedData();
        }

        // The request still starts at T0 minus exactly one day in UTC, not shifted by the Berlin
        // offset.
        Assert.Equal(T0.AddDays(-1), _server.UpdatedSince);
        Assert.NotNull(CaseManager.Instance.TryOrderWithID(newer.Id.ToString()));
        // The newer case is first in Updates and is done before the cancel; the older one is never
        // fetched.
        Assert.Null(CaseManager.Instance.TryOrderWithID(older.Id.ToString()));
        // A cancelled run leaves the stored cutoff unchanged, so nothing after it is skipped next
        // time.
        Assert.Equal(cutoff, UserSettingsManager.Instance.LatestModifiedCaseTicks);
        // A fresh handler asks from the same cutoff and now picks up the older case.
        await Cases().DownloadCases(null, null);
        Assert.NotNull(CaseManager.Instance.TryOrderWithID(older.Id.ToString()));
    }

    [Fact]
    public async Task DeletedIncrementRemovesTheCase()
    {
        var dto = NewCase();
        var local = await Download(dto);
        var update = Update(dto, 2);
        _server.Updates = new List<UpdatedCase> { update };
        // An increment with State "Deleted" carries no other data.
        _server.Data[update.Href] = new CaseIncrement { CaseId = dto.Id, Version = 2, State = "Deleted" };

        // UpdateCase handles a single case directly; the no-op action is passed only because the
        // call requires one.
        var info = await OneCase().UpdateCase(local, () => { });

        Assert.Equal((dto.Id.ToString(), CaseUpdateType.Deleted), (info.CaseId, info.UpdateType));
        // The deleted case is removed from the local store, not just marked.
        Assert.Null(CaseManager.Instance.TryOrderWithID(dto.Id.ToString()));
    }

    [Fact]
    public void ErrorTextNamesTheKnownFailures()
    {
        void Is(string text, Exception e) => Assert.Equal(text, e.LocalizedMessage(new ErrorStrings()));
        Is("canceled", new TaskCanceledException());
        Is("timeout", new WebException("late", WebExceptionStatus.Timeout));
        // The authentication failure is found inside the AggregateException and reported as a
        // wrong password.
        Is("wrong password", new AggregateException(new AuthenticationException("no")));
        // A TokenException with invalid_grant counts as failed authentication, not as a wrong
        // password.
        Is("authentication failed", new TokenException("invalid_grant"));
        // A SocketException as the inner exception of an HttpRequestException counts as no
        // internet.
        Is("no internet", new HttpRequestException("down", new SocketException()));
        Is("no internet", new NoInternetException());
        Is("request failed", new RequestFailedException());
        // A JSON body in the message has its Message field shown instead of the raw text.
        Is("Case not found", new HttpRequestException("{\"Message\": \"Case not found\"}"));
        // Any other exception keeps its own message.
        Is("plain", new Exception("plain"));
    }

    [Theory]
    [InlineData(UserType.Patient, "lab", "Patient")]
    [InlineData(UserType.ClinicAndLab, "Lab", "clinic")]
    [InlineData(UserType.Lab, "lab")]
    [InlineData(UserType.Clinic, "CLINIC")]
    [InlineData(UserType.Unknown, "viewer")]
    public async Task UserTypeFollowsRoles(UserType expected, params string[] roles)
    {
        // Binding to port 0 lets the OS pick a free port; the probe is stopped so that
        // HttpListener can take the port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();

        // The request is started but not awaited, so the listener below can accept it.
        var request = UserHttpRequests.GetUserAsync(address + "users/", "token");
        var context = await listener.GetContextAsync();
        var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id = Me, name = "Ann", email = "ann@example.com", region = new { id = Me }, roles }));
        context.Response.OutputStream.Write(body, 0, body.Length);
        // Closing the response ends the body, which lets the pending request complete.
        context.Response.Close();

        Assert.Equal(expected, (await request).UserType);
    }
}
