/*
 * Tests the manager layer over files in fresh temp folders. It covers encrypted and plain
 * persistence of user state, settings and cases, equality rules of model types, resource and image
 * storage, the comment send queue with approve and reject, log zipping, idle re-login, comment
 * placement in state history, action state, cutoff conversions and the pending comment queue. The
 * managers are singletons that each test reconfigures with new folders. The assembly attribute
 * turns off parallel runs, so no two tests set them up at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Logging;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.Managers.Repositories;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanlaZa.Mobile.Managers.Tests
{
    public class ManagersTests
    {
        /// <summary>
        /// Each call makes a new directory under a Guid, so tests never see each other's files.
        /// </summary>
        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "managers-tests", Guid.NewGuid().ToString())).FullName;

        static ImageDiskStorage NewImageStorage() => new ImageDiskStorage(new ImageRepository(new DataHandler<byte[]>(NewFolder())));

        /// <summary>
        /// Reconfigures the shared singleton; passing a folder already used reloads what was stored
        /// there, which is how the tests simulate a restart.
        /// </summary>
        static CaseManager SetupCaseManager(string caseFolder = null)
        {
            var manager = CaseManager.Instance;
            manager.Setup(new DataHandler<List<Case>>(caseFolder ?? NewFolder()), new ResourceHandler(NewFolder()), NewImageStorage());
            return manager;
        }

        /// <summary>
        /// Gives the case one doctor actor and one state history entry with Pending status, which
        /// the tests on comment placement and action state build on.
        /// </summary>
        static Case NewCase(string id, DateTime modified, string doctorId = "doctor")
        {
            var @case = new Case(id) { Modified = modified, State = State.CADDesigned, Status = Status.Pending };
            @case.Actors.Add(new CaseActor(doctorId, "Dr", "dr@example.org", new HashSet<ActorRole> { ActorRole.Doctor }));
            @case.UpdateStateHistory(false, Status.Pending, doctorId);
            return @case;
        }

        [Fact]
        public void SignInStateIsKeptAcrossRestart()
        {
            var folder = NewFolder();
            // The key is derived from a string, and the IV is 16 bytes, one AES block.
            var key = EncryptionUtilities.CalculateAesKeyFromString("device-key");
            var iv = new byte[16];
            UserManager.Instance.SetupRepository(new UserRepository(new EncryptedDataHandler<User>(folder, key, iv)));

            // Authenticating then authenticated, then a token refresh with an expiry of 3600
            // seconds, each step persisted.
            UserManager.Instance.UserAuthenticating();
            UserManager.Instance.UserAuthenticated();
            UserManager.Instance.TokenWasRefreshed(new Token("access", "id", "Bearer", "refresh", 3600, "https://identity"));

            // A second repository over the same folder sees the state after the last step:
            // authenticated, no longer authenticating, token active.
            var restored = new UserRepository(new EncryptedDataHandler<User>(folder, key, iv)).Data;
            Assert.True(restored.IsAuthenticated);
            Assert.False(restored.IsAuthenticating);
            Assert.Equal("refresh", restored.Token.RefreshToken);
            Assert.True(restored.IsActiveToken);
            // The refresh token is not written to the UserData file in readable form.
            Assert.DoesNotContain("refresh", File.ReadAllText(Path.Combine(folder, "UserData")));

            var encrypted = EncryptedDataHandler<User>.Encrypt(restored, key, iv);
            // Encrypt and Decrypt work on a stream without files, and the stream is rewound before
            // it is read back.
            encrypted.Position = 0;
            Assert.Equal("refresh", EncryptedDataHandler<User>.Decrypt(encrypted, key, iv).Token.RefreshToken);
        }

        [Fact]
        public void SettingsAreKeptAndUpdated()
        {
            var folder = NewFolder();
            var conf = new EndpointConfiguration("client", "secret");
            UserSettingsManager.Instance.Setup(new UserSettingsRepository(new DataHandler<UserSettings>(folder), new UserSettings(conf)));

            conf.UserApiEndPoint = "http://localhost:5080/users";
            conf.CaseApiEndPoints.Add(new DataService());
            // Update stores the changed endpoint configuration, and setting Cutoff stores the new
            // value as well.
            UserSettingsManager.Instance.Update(conf);
            UserSettingsManager.Instance.Cutoff = CutOffDate.OneWeek;

            // Built without defaults, the repository returns what is on disk.
            var restored = new UserSettingsRepository(new DataHandler<UserSettings>(folder)).Data;
            Assert.Equal("http://localhost:5080/users", restored.UserApiEndPoint);
            Assert.Single(restored.CaseApiEndPoints);
            Assert.Equal(CutOffDate.OneWeek, restored.Cutoff);
            // An empty folder with no defaults to fall back on makes the repository constructor
            // throw.
            Assert.Throws<Exception>(() => new UserSettingsRepository(new DataHandler<UserSettings>(NewFolder())));
        }

        [Fact]
        public void CasesAreStoredReplacedListedNewestFirstAndReset()
        {
            var folder = NewFolder();
            var manager = SetupCaseManager(folder);
            var older = NewCase("a", new DateTime(2026, 1, 1));
            manager.AddOrder(older);
            manager.AddOrder(NewCase("b", new DateTime(2026, 2, 1)));
            manager.AddOrder(new Case("hidden") { IsHidden = true });
            // Cases are listed newest Modified first, and the hidden case is left out.
            Assert.Equal(new[] { "b", "a" }, manager.Cases.Select(c => c.Id));

            older.Modified = new DateTime(2026, 3, 1);
            // Adding a case with an existing id replaces it; after the reload the later Modified
            // puts "a" first.
            manager.AddOrder(older);
            SetupCaseManager(folder);
            Assert.Equal(new[] { "a", "b" }, manager.Cases.Select(c => c.Id));
            // TryOrderWithID skips hidden cases and returns null, while includeHidden finds them;
            // OrderWithID throws for an unknown id.
            Assert.Null(manager.TryOrderWithID("hidden"));
            Assert.Equal("hidden", manager.OrderWithID("hidden", includeHidden: true).Id);
            Assert.Throws<KeyNotFoundException>(() => manager.OrderWithID("missing"));

            manager.LatestOrderListSyncDate = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
            // Reset clears the stored cases too, so a reload with the same folder finds none.
            manager.Reset();
            Assert.Empty(manager.Cases);
            SetupCaseManager(folder);
            Assert.Empty(manager.Cases);
        }

        [Fact]
        public void EqualValuesHashAlikeAndDifferentCasesAndActorsAreNotEqual()
        {
            AttachmentInfo Attachment() => new AttachmentInfo("a1", AttachmentType.SmileDesign, new Uri("http://x/a1.jpg"), "h", "a1.jpg", "case1");
            var attachment = Attachment();
            // The pause lets any creation-time value differ between the two instances; they must
            // still collapse to one set entry.
            Thread.Sleep(2);
            Assert.Single(new HashSet<AttachmentInfo> { attachment, Attachment() });

            ModelInfo Model(string id, float opacity, ModelAffiliation jaw) =>
                new ModelInfo(id, new ModelResource("m.dcm", "http://x/m", "h"), new RenderInfo(MaterialShaderType.Trios, opacity), ModelType.Jaw, jaw);
            // Ids that differ only in letter case, with different opacity and jaw, still count as
            // one model.
            Assert.Single(new HashSet<ModelInfo> { Model("m1", 1, ModelAffiliation.Upper), Model("M1", 0.5f, ModelAffiliation.Lower) });

            CaseActor Actor(string id, string name) => new CaseActor(id, name, "a@example.org", new HashSet<ActorRole>());
            Assert.NotEqual(Actor("1", "Ann"), Actor("2", "Bob"));
            // Actors with the same id and names that differ only in case count as one; a different
            // id and name count as two.
            Assert.Single(new HashSet<CaseActor> { Actor("1", "Ann"), Actor("1", "ANN") });

            Assert.NotEqual(new Case("a"), new Case("b"));
            var stored = NewCase("a", new DateTime(2026, 1, 1));
            var copy = stored;
            (copy.Actors, copy.ModelElements, copy.PatientFirstName) = (new HashSet<CaseActor>(stored.Actors), new HashSet<ModelInfo>(), "ANN");
            stored.PatientFirstName = "Ann";
            Assert.Equal(stored, copy);
            Assert.Single(new HashSet<Case> { stored, copy });
        }

        [Fact]
        public void DownloadedModelIsAddedToItsCaseAndFiltered()
        {
            var manager = SetupCaseManager();
            var download = Path.GetTempFileName();
            File.WriteAllText(download, "model");
            ModelInfo Model(string name) => new ModelInfo(name, new ModelResource(name + ".dcm", "http://x/" + name, "h"), new RenderInfo(MaterialShaderType.Trios, 1), ModelType.Jaw, ModelAffiliation.Upper);

            // Stores the downloaded file under the given name for the case.
            manager.AddResourceToCase(download, "m1.dcm", "case1");

            Assert.True(manager.ResourceExists("m1.dcm", "case1"));
            // Only models whose resource file is not stored for the case are returned, here m2.
            Assert.Equal(new[] { "m2" }, manager.FilterModelsNonCached("case1", new HashSet<ModelInfo> { Model("m1"), Model("m2") }).Select(m => m.ModelId));
            using (var reader = new StreamReader(manager.Resource("m1.dcm", "case1")))
                Assert.Equal("model", reader.ReadToEnd());
            // Removes every stored resource of the case.
            manager.DeleteResources("case1");
            Assert.False(manager.ResourceExists("m1.dcm", "case1"));
        }

        [Fact]
        public void ImagesAreStoredUnderTheirThreeKeys()
        {
            var storage = NewImageStorage();
            var first = new AttachmentInfo("case1", "ABC", AttachmentType.SmileDesign, ImageType.Jpeg);
            // Same hash as the first in other letter case, but a different case id.
            var sameHashOtherCase = new AttachmentInfo("case2", "abc", AttachmentType.SmileDesign, ImageType.Jpeg);

            storage.WriteImageToDisk(first, new byte[] { 1 });
            storage.WriteBlurredImageToDisk(first, new byte[] { 2 });
            storage.WriteCaseListImageToDisk(first, new byte[] { 3 });

            Assert.Equal(new byte[] { 1 }, storage.ImageFromDisk(first));
            // Blurred and case-list images are found through the other case and the lower-case
            // hash, so they are shared per hash regardless of case.
            Assert.Equal(new byte[] { 2 }, storage.BlurredImageFromDisk(sameHashOtherCase));
            Assert.Equal(new byte[] { 3 }, storage.CaseListImageFromDisk(sameHashOtherCase));
            // The full image is not found for the other case, so it is kept per case.
            Assert.False(storage.ImageExistsOnDisk(sameHashOtherCase));
            // Deletes every stored image, of all three kinds.
            storage.DeleteFromDisk();
            Assert.False(storage.BlurredImageExistsOnDisk(first));
        }

        class FakeCaseRequests : ICaseModiferHttpRequests
        {
            /// <summary>
            /// Each request in call order, with the comment text and the number of attachment
            /// streams.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public Exception Failure;
            /// <summary>With a Failure, only the comment with this text fails (all when null).</summary>
            public string FailingText;

            public Task AddCommentAsync(string caseId, Comment comment, List<Stream> attachmentStreams)
            {
                Calls.Add($"comment {comment.Text} {attachmentStreams.Count}");
                // Fails only when a Failure is set and either no FailingText is given or the text
                // matches it.
                return Failure == null || FailingText != null && FailingText != comment.Text ? Task.CompletedTask : Task.FromException(Failure);
            }

            public Task ApproveCaseAsync(Guid caseId) { Calls.Add("approve"); return Task.CompletedTask; }

            public Task RejectCaseAsync(Guid caseId) { Calls.Add("reject"); return Task.CompletedTask; }

            public void Cancel() => Calls.Add("cancel");
        }

        /// <summary>
        /// Stores the case in a fresh manager and gives the handler the manager's image storage and
        /// an empty pending queue in its own folder.
        /// </summary>
        static (CommentHandler, FakeCaseRequests, PendingDataRepository) NewCommentHandler(string caseId)
        {
            var manager = SetupCaseManager();
            manager.AddOrder(NewCase(caseId, DateTime.UtcNow.AddDays(-1)));
            var requests = new FakeCaseRequests();
            var pending = new PendingDataRepository(new DataHandler<List<PendingComment>>(NewFolder()));
            return (new CommentHandler(manager, manager.ImageDiskStorage, pending, requests), requests, pending);
        }

        [Fact]
        public async Task CommentIsStoredThenSentWithItsAttachment()
        {
            var caseId = Guid.NewGuid().ToString();
            var (handler, requests, pending) = NewCommentHandler(caseId);
            var comment = new Comment(caseId, "hello", "me", DateTime.UtcNow, CommentState.Unknown);
            var addedLocally = false;
            var finished = new TaskCompletionSource<Exception>();
            // The test waits on this event, with a timeout, rather than assuming sending ended
            // when AddCommentAsync returned; null means no error.
            handler.SendingAllCommentsDidFinish += e => finished.TrySetResult(e);

            // The callback reports that the comment was stored locally.
            await handler.AddCommentAsync(comment, new List<MemoryStream> { new MemoryStream(new byte[] { 1, 2, 3 }) }, () => addedLocally = true);

            Assert.Null(await finished.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.True(addedLocally);
            Assert.Equal(new[] { "comment hello 1" }, requests.Calls);
            // A sent comment leaves the pending queue and is marked Sent on the case.
            Assert.Equal(0, pending.Count);
            Assert.Equal(CommentState.Sent, handler.Comment(caseId, comment.CommentID).CommentState);
        }

        [Fact]
        public async Task FailedCommentStaysQueuedAndDuplicateIsDropped()
        {
            var caseId = Guid.NewGuid().ToString();
            var (handler, requests, pending) = NewCommentHandler(caseId);
            requests.Failure = new Exception("offline");
            var comment = new Comment(caseId, "hello", "me", DateTime.UtcNow, CommentState.Unknown);
            var later = new Comment(caseId, "later", "me", DateTime.UtcNow, CommentState.Unknown);
            var finished = new TaskCompletionSource<Exception>();

            await handler.AddCommentAsync(comment, new List<MemoryStream>(), () => { });
            // The failed send leaves the comment queued and marked NotSent.
            Assert.Equal(1, pending.Count);
            Assert.Equal(CommentState.NotSent, handler.Comment(caseId, comment.CommentID).CommentState);
            // The later comment is queued behind the first.
            await handler.AddCommentAsync(later, new List<MemoryStream>(), () => { });

            // The duplicate counts as sent and the chain goes on with the later comment.
            (requests.Failure, requests.FailingText) = (new Exception("Comment already exists"), "hello");
            handler.SendingAllCommentsDidFinish += e => finished.TrySetResult(e);
            await handler.SendPendingComments();
            // Both leave the queue, the duplicate counted as sent.
            Assert.Equal(0, pending.Count);
            Assert.Equal((CommentState.Sent, CommentState.Sent), (handler.Comment(caseId, comment.CommentID).CommentState, handler.Comment(caseId, later.CommentID).CommentState));
            // The finish event has already fired by the time SendPendingComments returns.
            Assert.True(finished.Task.IsCompletedSuccessfully);
        }

        [Fact]
        public async Task ApproveAndRejectFollowPendingComments()
        {
            var caseId = Guid.NewGuid().ToString();
            var (handler, requests, pending) = NewCommentHandler(caseId);
            requests.Failure = new Exception("offline");
            await handler.AddCommentAsync(new Comment(caseId, "first", "me", DateTime.UtcNow, CommentState.Unknown), new List<MemoryStream>(), () => { });
            // A queued comment that fails again, or a later one that fails after it, stops the approval.
            await Assert.ThrowsAsync<Exception>(() => handler.ApproveCase(Guid.Parse(caseId)));
            await handler.AddCommentAsync(new Comment(caseId, "second", "me", DateTime.UtcNow, CommentState.Unknown), new List<MemoryStream>(), () => { });
            requests.FailingText = "second";
            await Assert.ThrowsAsync<Exception>(() => handler.ApproveCase(Guid.Parse(caseId)));
            requests.Failure = null;

            await handler.ApproveCase(Guid.Parse(caseId));
            await handler.RejectCase(Guid.Parse(caseId));

            // The calls trace as follows: "first" is sent on add and on the first approval; adding
            // "second" retries "first", which fails again; the second approval sends "first" and
            // then fails on "second"; the last approval sends "second" and then approves. Reject
            // finds the queue empty.
            Assert.Equal(new[] { "comment first 0", "comment first 0", "comment first 0", "comment first 0", "comment second 0", "comment second 0",
                "approve", "reject" }, requests.Calls);
            Assert.Equal(0, pending.Count);
        }

        [Fact]
        public void LogsArePackedIntoOneZip()
        {
            FileSystem.AppDataDirectory = NewFolder();
            // Logs are written under the app data folder set just above.
            LogsService.Instance.Setup();
            NLog.LogManager.GetCurrentClassLogger().Info("logged line");
            NLog.LogManager.Flush();

            var zip = LogsService.Instance.CreateZipArchive();
            // A second call gives the same archive name, LogsArchive.zip.
            var again = LogsService.Instance.CreateZipArchive();

            Assert.Equal("LogsArchive.zip", again.Name);
            using (var archive = ZipFile.OpenRead(zip.FullName))
                Assert.Equal(new[] { "log.log" }, archive.Entries.Select(e => e.Name));
        }

        class FakeFlow : IAuthFlow, IAuthenticator
        {
            public readonly ManualResetEventSlim ReLoginStarted = new ManualResetEventSlim();
            public bool UnlockSupported => true;
            public IAuthenticator GetAuthenticator() => this;
            public void StartLoginFlow(string uri) { }
            /// <summary>
            /// Signals the test thread when re-login starts, as it may start on another thread.
            /// </summary>
            public void StartReLoginFlow(string uri) => ReLoginStarted.Set();
            public void StartExpirationFlow(string uri) { }
            public void StartLogoutFlow(string uri) { }
            public string AuthorizationFlowEndpoint => "authorize";
            public string LogoutFlowEndpoint => "logout";
            public Task SetupAsync(string code, Action authorizationFlowNeededAction) => Task.CompletedTask;
            public void SetupCached(Token token, Action authorizationFlowNeededAction) { }
            public Task<string> GetToken() => Task.FromResult("token");
            public IAuthenticatorListener AuthenticatorListener { get; set; }
            public bool IsInitialized => true;
        }

        [Fact]
        public void IdleSessionPastTheTimeoutStartsReLogin()
        {
            FileSystem.AppDataDirectory = NewFolder();
            var flow = new FakeFlow();
            var user = UserManager.Instance;
            user.SetupRepository(new UserRepository(new DataHandler<User>(NewFolder())));
            user.AddAuthFlow(false, () => flow);
            user.UserAuthenticated();
            // The last interaction lies 16 minutes back; coming to the foreground below must start
            // re-login.
            Preferences.Set("LastInteractionTime", DateTime.UtcNow.AddMinutes(-16));

            user.InBackground = false;

            Assert.True(flow.ReLoginStarted.Wait(TimeSpan.FromSeconds(10)));
            // Puts the shared singleton back into the background.
            user.InBackground = true;
        }

        [Fact]
        public void CommentsArePlacedOnTheNewestPointNotAfterThem()
        {
            var @case = NewCase("c", new DateTime(2026, 1, 10));
            // Adding a comment to a case with no state history throws.
            Assert.Throws<Exception>(() => new Case("empty").AddComment(new Comment("empty", "x", "me", DateTime.UtcNow, CommentState.Sent)));
            @case.Status = Status.Approved;
            @case.Modified = new DateTime(2026, 1, 20);
            // Approval at the later Modified adds a second, newer history point.
            @case.StateHistory.UpdateWithCaseState(ref @case, false, "doctor");

            @case.AddComment(new Comment("c", "before all", "me", new DateTime(2026, 1, 1), CommentState.Sent));
            @case.AddComment(new Comment("c", "between", "me", new DateTime(2026, 1, 15), CommentState.Sent));
            @case.AddComment(new Comment("c", "latest", "me", new DateTime(2026, 1, 25), CommentState.Sent));

            var history = @case.StateHistory.History;
            // The newest point gets only the comment dated after it. The comment between the two
            // points and the one before every point both land on the older point.
            Assert.Equal(new[] { "latest" }, history[0].Comments.Select(c => c.Text));
            Assert.Equal(new[] { "before all", "between" }, history[1].Comments.Select(c => c.Text).OrderBy(t => t));
        }

        [Fact]
        public void ActionStateAndInitiatorFollowRolesAndStatus()
        {
            var @case = NewCase("c", DateTime.UtcNow);
            // Pending status with the doctor as last changer: the doctor must design and is the
            // initiator, while someone not on the case has no action.
            Assert.Equal(ActionState.Design, @case.CurrentActionState("doctor"));
            Assert.Equal(StatusInitiator.Me, @case.Initiator("doctor"));
            Assert.Equal(ActionState.None, @case.CurrentActionState("stranger"));
            Assert.Equal(StatusInitiator.Other, @case.Initiator("stranger"));

            @case.Status = Status.Approved;
            // Approved without a new history entry: the doctor has no action left and the
            // initiator counts as Other.
            Assert.Equal(ActionState.None, @case.CurrentActionState("doctor"));
            Assert.Equal(StatusInitiator.Other, @case.Initiator("doctor"));
        }

        [Fact]
        public void CutOffDatesConvertBothWaysWithTwoWeeksAsDefault()
        {
            foreach (CutOffDate cutoff in Enum.GetValues(typeof(CutOffDate)))
                Assert.Equal(cutoff, CutOffConverters.IntToCutoffDate(CutOffConverters.CutoffDateToInt(cutoff)));
            // An int no value maps to falls back to TwoWeeks.
            Assert.Equal(CutOffDate.TwoWeeks, CutOffConverters.IntToCutoffDate(99));

            UserSettingsManager.Instance.Setup(new UserSettingsRepository(new DataHandler<UserSettings>(NewFolder()), new UserSettings("c", "s")));
            UserSettingsManager.Instance.LatestCaseListSyncTicks = 5;
            UserSettingsManager.Instance.Cutoff = CutOffDate.OneMonth;
            // Changing the cutoff resets the case-list sync ticks to zero, so the next sync starts
            // over.
            Assert.Equal(0, UserSettingsManager.Instance.LatestCaseListSyncTicks);
            // CutoffDate is one month before now in UTC, with one minute of slack for the test's
            // run time.
            Assert.InRange(UserSettingsManager.Instance.CutoffDate, DateTime.UtcNow.AddMonths(-1).AddMinutes(-1), DateTime.UtcNow.AddMonths(-1));
        }

        [Fact]
        public void PendingCommentsLeaveInTheOrderTheyCameAndSurviveARestart()
        {
            var folder = NewFolder();
            var repository = new PendingDataRepository(new DataHandler<List<PendingComment>>(folder));
            var first = new PendingComment { Id = "a", CommentID = Guid.NewGuid() };
            repository.Add(first);
            repository.Add(new PendingComment { Id = "b", CommentID = Guid.NewGuid() });

            // A repository built anew over the folder still holds both comments, so each Add is
            // persisted.
            var restored = new PendingDataRepository(new DataHandler<List<PendingComment>>(folder));
            Assert.Equal(first.CommentID, restored.Pop().Value.CommentID);
            // Peek returns the head without removing it.
            Assert.Equal("b", restored.Peek().Value.Id);
            Assert.Equal("b", restored.Pop().Value.Id);
            // Pop on an empty queue returns null, not an exception.
            Assert.Null(restored.Pop());
        }
    }
}
