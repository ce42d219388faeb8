/*
 * End-to-end tests drive the mobile app's managers, handlers and HTTP clients against a server
 * started in-process by ServerFixture. The fixture starts the server once for the test class,
 * points the app's singleton settings, user manager and file-system folders at fresh temp folders
 * and at the server's routes, and registers two auth flows that only record the login address.
 * Most tests first call SignIn, which posts the server's login form to get an authorization code,
 * then reset the case store, download cases and check the results against the server's State, read
 * under a lock. The managers are process-wide singletons and the login address is a static field,
 * so test parallelization is turned off for the whole assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FenlaVio.Server;
using State = FenlaVio.Server.State;
using LanlaZa.Communicate;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Data.Handlers;
using LanlaZa.Mobile.HttpHandling.Authentication;
using LanlaZa.Mobile.HttpHandling.CaseModifiers;
using LanlaZa.Mobile.HttpHandling.Cases;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.HttpHandling.Cases.Subhandlers;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.HttpHandling.Images;
using LanlaZa.Mobile.HttpHandling.Metadata;
using LanlaZa.Mobile.HttpHandling.Models;
using LanlaZa.Mobile.HttpHandling.PushNotifications;
using LanlaZa.Mobile.HttpHandling.Users;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.Managers.Repositories;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>The stand-in back-end on a free loopback port, and the app's singletons on temp folders pointed at it.</summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// Authorize expects the login response to redirect to Redirect with a code query, so these
        /// values must match what the regular Authenticator is given below.
        /// </summary>
        public const string ClientId = "fenlavio.android", Secret = "fenlavio-local-secret",
            Redirect = "https://mobileapps.example/android/fenlavio/auth", LogoutRedirect = "https://mobileapps.example/android/fenlavio/logout";

        /// <summary>The address the sign-in flow was asked to open.</summary>
        public static string LoginUri;

        /// <summary>
        /// State is the server's own store, taken from its service container; the tests read it
        /// only inside lock (State), so reads don't interleave with other code holding the same
        /// lock.
        /// </summary>
        public WebApplication App;
        public State State;

        /// <summary>
        /// Root is static and unique per test process; every NewFolder lies beneath it, so
        /// DisposeAsync can remove all of them with one recursive delete.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "server-tests", Guid.NewGuid().ToString());

        /// <summary>
        /// Each call makes a new GUID-named folder, so every repository or store starts empty;
        /// CreateDirectory also creates Root if it doesn't exist yet.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString())).FullName;

        public async Task InitializeAsync()
        {
            // The server's bound address is only known after StartAsync, so root is read from
            // App.Urls afterwards.
            App = Program.Build("0");
            await App.StartAsync();
            // Whether or not the URL ends in a slash, root ends in exactly one, so root +
            // Routes.Users has a single separator.
            var root = App.Urls.First().TrimEnd('/') + "/";
            State = App.Services.GetRequiredService<State>();
            // App code writing app data or cache files through these properties then lands under
            // Root.
            FileSystem.AppDataDirectory = NewFolder();
            FileSystem.CacheDirectory = NewFolder();
            var conf = new EndpointConfiguration(ClientId, Secret)
            {
                UserApiEndPoint = root + Routes.Users, IdentityApiEndPoint = root + Routes.Identity, MetaDataApiEndPoint = root + Routes.Metadata,
                IntegrationApiEndPoint = root + Routes.Integrations, PushNotificationSubscriptionApiEndPoint = root + Routes.Push
            };
            // The settings repository is seeded with conf, which is why tests can later read the
            // endpoints back through Settings.UserApiEndPoint and the others.
            UserSettingsManager.Instance.Setup(new UserSettingsRepository(new DataHandler<UserSettings>(NewFolder()), new UserSettings(conf)));
            UserManager.Instance.SetupRepository(new UserRepository(new DataHandler<User>(NewFolder())));
            // Each factory builds a new Flow on every call. SignIn chooses between the two flows
            // through StartLogin's asDemoUser argument; the demo test expects the flow registered
            // here to produce a demo user.
            UserManager.Instance.AddAuthFlow(true, () => new Flow(new ShowcaseAuthenticator(ShowcaseUserType.FenlaVio, "showcase-local-secret",
                root + Routes.Showcase, conf.UserApiEndPoint)));
            // The tests expect this flow to accept a patient and to refuse a clinic account with
            // UserTypeNotAllowedException.
            UserManager.Instance.AddAuthFlow(false, () => new Flow(new Authenticator(ClientId, Secret, conf.IdentityApiEndPoint, conf.UserApiEndPoint,
                Redirect, LogoutRedirect, UserType.Clinic, UserType.Lab, UserType.ClinicAndLab)));
        }

        public async Task DisposeAsync()
        {
            // The server is stopped before its temp folders are deleted.
            await App.DisposeAsync();
            Directory.Delete(Root, true);
        }

        /// <summary>Stands where the app opens a browser: it only notes the address.</summary>
        class Flow : IAuthFlow
        {
            readonly IAuthenticator _authenticator;
            /// <summary>
            /// Only StartLoginFlow records anything; the others do nothing, so a test needing
            /// re-login calls FinishReLogin itself. LoginUri is static and overwritten by each
            /// sign-in, so only one sign-in may run at a time.
            /// </summary>
            public Flow(IAuthenticator authenticator) => _authenticator = authenticator;
            public bool UnlockSupported => true;
            public IAuthenticator GetAuthenticator() => _authenticator;
            public void StartLoginFlow(string uri) => LoginUri = uri;
            public void StartReLoginFlow(string uri) { }
            public void StartExpirationFlow(string uri) { }
            public void StartLogoutFlow(string uri) { }
        }
    }

    /// <summary>
    /// All tests share one ServerFixture and the app singletons, so each test that depends on a
    /// known state signs in again and, where cases matter, resets the case store.
    /// </summary>
    public class BackEndTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The tests expect this account to sign in as a patient and to own a case with a smile
        /// design, two models and three attachments.
        /// </summary>
        const string Anna = "anna.berg@example.com", AnnaPassword = "patient-pass";
        /// <summary>
        /// Every wait on a callback is bounded by this, so a missed callback fails the test instead
        /// of hanging it.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);
        readonly State _state;

        static UserManager Users => UserManager.Instance;
        static CaseManager Cases => CaseManager.Instance;
        static UserSettingsManager Settings => UserSettingsManager.Instance;

        public BackEndTests(ServerFixture server) => _state = server.State;

        /// <summary>Signs in as the app does (the authorize page, then its code to FinishLogin); no e-mail = the demo user.</summary>
        static async Task<Exception> SignIn(string email = null, string password = null)
        {
            // Login failures are observed through the LoginError event, not a thrown exception;
            // the handler is removed in finally so later sign-ins can't write into this local.
            Exception error = null;
            EventHandler<Exception> onError = (_, e) => error = e;
            // Logging out first drops any user left by an earlier test, so the caller's assertions
            // see only this sign-in.
            Users.FinishLogout();
            Users.LoginError += onError;
            try
            {
                // StartLogin reaches Flow.StartLoginFlow, which sets LoginUri, so Authorize must
                // run after it; the demo sign-in passes a null code and skips the form.
                Users.StartLogin(asDemoUser: email == null);
                await Users.FinishLogin(AuthResponse.Success, email == null ? null : await Authorize(email, password));
            }
            finally { Users.LoginError -= onError; }
            // Only after a successful sign-in are the case endpoints fetched with the new token
            // and stored in Settings, where CaseFetcher and CasesFetchHandler read them; a failed
            // sign-in leaves the old values.
            if (error == null)
                Settings.CaseApiEndPoints = Services.CaseApiEndpoints(await Users.Token, new Uri(Settings.UserApiEndPoint));
            return error;
        }

        static async Task<string> Authorize(string email, string password)
        {
            // Redirects are disabled so the login response's Location header can be read rather
            // than followed.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The authorize page must serve a form before the same address is posted with the
            // credentials.
            Assert.Contains("<form", await browser.GetStringAsync(ServerFixture.LoginUri));
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = email, ["password"] = password });
            var location = (await browser.PostAsync(ServerFixture.LoginUri, form)).Headers.Location?.ToString();
            Assert.StartsWith(ServerFixture.Redirect + "?code=", location);
            // The code is cut from the Location query and unescaped: a Location ending in
            // "?code=ab%2Bc&state=x" yields "ab+c".
            return Uri.UnescapeDataString(Regex.Match(location, "code=([^&]+)").Groups[1].Value);
        }

        /// <summary>
        /// Replaces the case list, resource and image stores with three new empty folders, so a
        /// download isn't affected by cases stored in earlier tests.
        /// </summary>
        static void FreshCaseStore() => Cases.Setup(new DataHandler<List<Case>>(ServerFixture.NewFolder()), new ResourceHandler(ServerFixture.NewFolder()),
            new ImageDiskStorage(new ImageRepository(new DataHandler<byte[]>(ServerFixture.NewFolder()))));

        /// <summary>
        /// Needs a signed-in user, since it reads Users.User.
        /// </summary>
        static UserInfo Me => new UserInfo(Users.User.AccountID, Users.User.FullName);

        /// <summary>
        /// The token is passed as a function, so each request asks for the current token, but the
        /// endpoints are read from Settings when this is called, so it must come after SignIn.
        /// </summary>
        static CaseFetchHandler CaseFetcher() => new CaseFetchHandler(Cases, new CaseMetadataClient(), Settings.CaseApiEndPoints, () => Users.Token, Me,
            SupportedModelTypes.SupportedModelTypesForPatient);

        static async Task<Case> DownloadNewestCase(string email = Anna, string password = AnnaPassword)
        {
            // Signing in also refreshes Settings.CaseApiEndPoints, which CaseFetcher reads just
            // below.
            Assert.Null(await SignIn(email, password));
            FreshCaseStore();
            var (caseId, downloaded) = await CaseFetcher().DownloadNewestCase(() => { });
            // OrderWithID is only reached once the download reports success.
            Assert.True(downloaded);
            return Cases.OrderWithID(caseId);
        }

        CaseRec ServerCase(string id)
        {
            lock (_state)
                return _state.Cases.Single(c => c.Id.ToString() == id);
        }

        byte[] ServerFile(string id)
        {
            lock (_state)
                return _state.Cases.SelectMany(c => c.Scans.Concat(c.Designs).Concat(c.Attachments)).First(f => f.Id.ToString() == id).Data;
        }

        static Comment NewComment(string caseId, string text) => new Comment(caseId, text, Users.User.FullName, DateTime.UtcNow, CommentState.Unknown);

        [Fact]
        public async Task DemoSignInMarksTheUserAsDemo()
        {
            // No e-mail means the demo flow, so no login form is posted.
            Assert.Null(await SignIn());
            Assert.True(Users.IsAuthorized);
            Assert.True(Users.IsDemoUser);
            Assert.Equal("showcase@example.com", Users.User.Username);
        }

        [Fact]
        public async Task RegularSignInTakesAPatientAndRefusesAClinic()
        {
            Assert.Null(await SignIn(Anna, AnnaPassword));
            Assert.True(Users.IsAuthorized);
            Assert.False(Users.IsDemoUser);
            Assert.Equal((UserType.Patient, "Anna Berg"), (Users.User.UserType, Users.User.FullName));
            Assert.NotNull(Users.User.Token.RefreshToken);

            // SignIn logs out before trying, so a refused clinic sign-in leaves no authenticated
            // user, which the next assertion checks.
            Assert.IsType<UserTypeNotAllowedException>(await SignIn("clinic@example.com", "clinic-pass"));
            Assert.False(Users.IsAuthenticated);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedAndHandedToTheListener()
        {
            Assert.Null(await SignIn(Anna, AnnaPassword));
            var expired = Users.User.Token;
            // The stored token is given a past expiry and handed back through TokenWasRefreshed,
            // so the manager holds an expired token before FinishReLogin runs.
            expired.Expiration = DateTime.UtcNow.AddMinutes(-1);
            Users.TokenWasRefreshed(expired);
            await Users.FinishReLogin(AuthResponse.Success);

            var fresh = await Users.Token;

            // A different access token from awaiting Users.Token shows the expired one was
            // refreshed rather than returned as is.
            Assert.NotEqual(expired.AccessToken, fresh);
            Assert.Equal(fresh, Users.User.Token.AccessToken);
            Assert.True(Users.User.IsActiveToken);
            // The user API must accept the refreshed token.
            Assert.Equal("Anna Berg", (await UserHttpRequests.GetUserAsync(Settings.UserApiEndPoint, fresh)).FullName);
        }

        [Fact]
        public async Task RegionEndpointsPointAtEachRegionsCaseService()
        {
            Assert.Null(await SignIn(Anna, AnnaPassword));
            var services = Services.CaseApiEndpoints(await Users.Token, new Uri(Settings.UserApiEndPoint));

            // One endpoint per server region, in the server's region order, each under the
            // metadata route.
            Assert.Equal(_state.Regions.Select(r => r.Id), services.Select(s => s.RegionId));
            Assert.All(services, s => Assert.StartsWith(Settings.MetaDataApiEndPoint + "/", s.Uri));
            Assert.Contains(services, s => s.RegionId == Users.User.RegionId);
        }

        [Fact]
        public async Task NewestCaseIsFetchedThenUpdatedWithANewComment()
        {
            var @case = await DownloadNewestCase();
            Assert.Equal("Anna Berg", @case.PatientName);
            Assert.True(@case.HasSmileDesign);
            Assert.Equal(0.5, @case.TreatmentReview.Stages[0].Teeth[0].Transformation[0, 3]);

            var comment = NewComment(@case.Id, "Looks good to me.");
            // The comment is posted over HTTP without going through the local store, so UpdateCase
            // can only find it by fetching the case from the server.
            await new CaseModiferHttpRequests().AddCommentAsync(@case.Id, comment, new List<Stream>());
            var info = await CaseFetcher().UpdateCase(@case, () => { });

            Assert.Equal(CaseUpdateType.Updated, info.UpdateType);
            Assert.Contains(Cases.OrderWithID(@case.Id).Comments, c => c.CommentID == comment.CommentID && c.Text == comment.Text);
        }

        [Fact]
        public async Task CasesChangedSinceTheCutoffAreDownloaded()
        {
            Assert.Null(await SignIn(Anna, AnnaPassword));
            FreshCaseStore();
            // With the cutoff reset, every case on the server counts as changed since it.
            Settings.ResetCutoff();
            var updates = new List<CaseUpdateInfo>();
            var fetcher = new CasesFetchHandler(Cases, new CaseMetadataClient(), new CasesMetadataClient(), Settings, Settings.CaseApiEndPoints,
                () => Users.Token, Me, SupportedModelTypes.SupportedModelTypesForPatient);

            await fetcher.DownloadCases(null, updates.Add);

            var info = Assert.Single(updates);
            Assert.Equal(CaseUpdateType.Created, info.UpdateType);
            Assert.Contains(Cases.OrderWithID(info.CaseId).Comments, c => c.Text.Length > 100);
            // After the download the cutoff has moved forward from its reset value.
            Assert.True(Settings.LatestModifiedCaseTicks > 0);
        }

        [Fact]
        public async Task ModelsAreDownloadedIntoTheCase()
        {
            var @case = await DownloadNewestCase();
            var models = @case.ModelElements.Concat(@case.ScanFiles).ToList();
            var progress = new List<float>();

            using (var handler = new ModelDownloadHandler())
                await handler.DownloadModels(@case.Id, models, progress.Add, CancellationToken.None);

            Assert.Equal(2, models.Count);
            // The last progress report must be 1 to three decimal places.
            Assert.Equal(1f, progress.Last(), 3);
            foreach (var model in models)
                using (var file = Cases.Resource(model.ModelResource.Filename, @case.Id))
                using (var copy = new MemoryStream())
                {
                    file.CopyTo(copy);
                    Assert.Equal(ServerFile(model.ModelId), copy.ToArray());
                }
        }

        /// <summary>What the app's image converters and cache would do, kept in memory: a "blur" reverses the bytes.</summary>
        class Images : IImageConverters, IImageCache
        {
            /// <summary>
            /// Blurred holds each attachment's converted bytes by attachment id, and also answers
            /// BlurredImageExists.
            /// </summary>
            public readonly ConcurrentDictionary<string, byte[]> Blurred = new ConcurrentDictionary<string, byte[]>();
            /// <summary>When set, the next Resize signals Entered and waits for it.</summary>
            public TaskCompletionSource<bool> Hold;
            /// <summary>
            /// Continuations run asynchronously, so the test code awaiting Entered doesn't run
            /// inline inside Resize.
            /// </summary>
            public readonly TaskCompletionSource<bool> Entered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public async Task<byte[]> Resize(byte[] image, int max)
            {
                // Interlocked.Exchange takes Hold and clears it in one step, so only one Resize
                // call blocks even if several run at once; the rest return the image at once.
                if (Interlocked.Exchange(ref Hold, null) is TaskCompletionSource<bool> hold)
                {
                    Entered.TrySetResult(true);
                    await hold.Task;
                }
                return image;
            }
            public Task<byte[]> BlurAll(byte[] image, int max) => Task.FromResult(image.Reverse().ToArray());
            /// <summary>
            /// The members that throw fail the test if the queue takes a path other than the full
            /// blur for CaseBackgroundFullBlurred.
            /// </summary>
            public Task<byte[]> BlurUpperHalf(byte[] image, int max) => throw new NotSupportedException();
            public Task WriteBlurredImageAsync(byte[] image, AttachmentInfo a) => Task.FromResult(Blurred[a.AttachmentId] = image);
            public Task WriteCaseListImageAsync(byte[] image, AttachmentInfo a) => throw new NotSupportedException();
            public Task WriteImageAsync(byte[] image, AttachmentInfo a) => throw new NotSupportedException();
            /// <summary>
            /// No image counts as already stored, so every attachment is downloaded.
            /// </summary>
            public bool ImageExists(AttachmentInfo a) => false;
            public bool BlurredImageExists(AttachmentInfo a) => Blurred.ContainsKey(a.AttachmentId);
            public bool CaseListImageExists(AttachmentInfo a) => false;
            public void Clear() => Blurred.Clear();
        }

        [Fact]
        public async Task ImageQueueDownloadsConvertsAndCachesEachImage()
        {
            var @case = await DownloadNewestCase();
            var attachments = @case.AttachmentInfo.ToList();
            var images = new Images();
            // The callback can run on several threads, hence the concurrent queue; done is set
            // once it has one result per attachment.
            var results = new ConcurrentQueue<Exception>();
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var queue = new ImageDownloadQueue(images, images, CaseImageType.CaseBackgroundFullBlurred, (caseId, e) =>
            {
                results.Enqueue(e);
                if (results.Count == attachments.Count)
                    done.TrySetResult(true);
            });

            foreach (var attachment in attachments)
                queue.AddAttachmentToDownloadQueue(attachment);
            await done.Task.WaitAsync(Timeout);

            Assert.Equal(3, attachments.Count);
            Assert.All(results, Assert.Null);
            foreach (var attachment in attachments)
                Assert.Equal(ServerFile(attachment.AttachmentId).Reverse(), images.Blurred[attachment.AttachmentId]);

            // Loading is cancelled while an image is converted and another is queued before that ends:
            // the cancelled run reports the cancel and stops, the new run takes the queue.
            var reported = new ConcurrentQueue<(string, Exception)>();
            var bothReported = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Hold is set before the new queue gets work, so its first Resize blocks.
            var hold = images.Hold = new TaskCompletionSource<bool>();
            queue = new ImageDownloadQueue(images, images, CaseImageType.CaseBackgroundFullBlurred, (caseId, e) =>
            {
                reported.Enqueue((caseId, e));
                if (reported.Count == 2)
                    bothReported.TrySetResult(true);
            });
            queue.AddAttachmentToDownloadQueue(attachments[0]);
            // Waiting for Entered ensures the cancel arrives while the first image is being
            // converted.
            await images.Entered.Task.WaitAsync(Timeout);
            queue.CancelLoading();
            queue.AddAttachmentToDownloadQueue(attachments[1]);
            // The blocked conversion is released only after the second attachment is queued.
            hold.SetResult(true);
            await bothReported.Task.WaitAsync(Timeout);

            Assert.Single(reported, r => r.Item2 is CanceledTaskException);
            Assert.Single(reported, r => r.Item2 == null);
        }

        [Fact]
        public async Task CommentWithAttachmentIsSentThenTheCaseApprovedAndRejected()
        {
            var @case = await DownloadNewestCase();
            var handler = new CommentHandler(Cases, Cases.ImageDiskStorage,
                new PendingDataRepository(new DataHandler<List<PendingComment>>(ServerFixture.NewFolder())), new CaseModiferHttpRequests());
            var finished = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is attached before the comment is added, so a fast finish isn't missed;
            // a null result means every pending comment was sent.
            handler.SendingAllCommentsDidFinish += e => finished.TrySetResult(e);
            var comment = NewComment(@case.Id, "Please see the photo.");
            var png = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3 };

            await handler.AddCommentAsync(comment, new List<MemoryStream> { new MemoryStream(png) }, () => { });

            Assert.Null(await finished.Task.WaitAsync(Timeout));
            Assert.Equal(CommentState.Sent, handler.Comment(@case.Id, comment.CommentID).CommentState);
            // The server stores the one attached stream under a fixed name with the same bytes.
            var attachment = ServerCase(@case.Id).Comments.Single(c => c.Id == comment.CommentID).Attachments.Single();
            Assert.Equal("comment_attachment_image.png", attachment.Name);
            Assert.Equal(png, attachment.Data);

            // Each call changes the case's state flag on the server, checked right after it.
            await handler.ApproveCase(Guid.Parse(@case.Id));
            Assert.Equal("Approved", ServerCase(@case.Id).StateFlag);
            await handler.RejectCase(Guid.Parse(@case.Id));
            Assert.Equal("Rejected", ServerCase(@case.Id).StateFlag);
        }

        [Fact]
        public async Task SmileDesignCaseIsCreatedInTheUsersRegion()
        {
            Assert.Null(await SignIn());
            // The file name contains a space, and the server is expected to store the photo as
            // smile_design.jpg.
            var photo = Path.Combine(ServerFixture.NewFolder(), "smile photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });

            using (var handler = new CaseCreationHandler())
                await handler.CreateSmileDesignCase("Mia", "Holm", await Users.Token, new List<Uri> { new Uri(photo) });

            // An empty store makes the newest downloaded case the one just created.
            FreshCaseStore();
            var (caseId, _) = await CaseFetcher().DownloadNewestCase(() => { });
            var created = Cases.OrderWithID(caseId);
            Assert.Equal(("Mia", "Holm"), (created.PatientFirstName, created.PatientLastName));
            Assert.Equal("smile_design.jpg", Assert.Single(created.AttachmentInfo).FileName);
            // The case must live at the case service of the signed-in user's region.
            Assert.Equal(Settings.CaseApiEndPoints.Single(s => s.RegionId == Users.User.RegionId).Uri, created.Href.AbsoluteUri);
        }

        [Fact]
        public async Task DeviceIsRegisteredForPush()
        {
            Assert.Null(await SignIn(Anna, AnnaPassword));
            Exception error = null;

            await DeviceTokenRequestsHandler.RegisterToken("fcm-device-token", e => error = e);

            Assert.Null(error);
            Assert.True(Settings.IsFirebaseRegistered);
            lock (_state)
            {
                // Both the device pairing and the push subscription must be stored for the
                // signed-in account.
                Assert.Contains(_state.Pairings, p => p.User.ToString() == Users.User.AccountID && p.ThirdPartyToken == "fcm-device-token" && p.ThirdPartyId == "Firebase");
                Assert.Contains(_state.Subscriptions, s => s.RecipientEndpoint == Settings.IntegrationApiEndPoint && s.UserId == Users.User.AccountID);
            }
        }

        [Fact]
        public async Task RegisteredUserCanSignIn()
        {
            // Registration needs no sign-in; the client uses only the user API endpoint from
            // Settings.
            var client = new UserApiClient(new ApiServerClient(new Uri(Settings.UserApiEndPoint)));

            // RegisterUser is synchronous, so it runs on the thread pool and is awaited.
            await Task.Run(() => client.RegisterUser("new.patient@example.com", "new-patient-pass", "482913"));

            Assert.Null(await SignIn("new.patient@example.com", "new-patient-pass"));
            Assert.Equal(("new.patient@example.com", UserType.Patient), (Users.User.Username, Users.User.UserType));
        }

        [Fact]
        public async Task BadTokenUnknownCaseAndDuplicateCommentAreRefused()
        {
            var bad = Assert.Throws<HttpRequestException>(() => Services.CaseApiEndpoints("not-a-token", new Uri(Settings.UserApiEndPoint)));
            // The status code is read from the exception's Data, where the app's HTTP clients put
            // it.
            Assert.Equal(401, bad.Data["StatusCode"]);

            var @case = await DownloadNewestCase();
            var token = await Users.Token;
            var missing = await Assert.ThrowsAsync<HttpRequestException>(() =>
                new CaseMetadataClient().GetCaseAsync(new Uri(@case.Href, "cases/" + Guid.NewGuid() + "/"), token));
            Assert.Equal(404, missing.Data["StatusCode"]);

            var requests = new CaseModiferHttpRequests();
            var comment = NewComment(@case.Id, "Sent twice.");
            await requests.AddCommentAsync(@case.Id, comment, new List<Stream>());
            // Posting the same CommentID a second time is refused with an "already exists"
            // message.
            var duplicate = await Assert.ThrowsAsync<HttpRequestException>(() => requests.AddCommentAsync(@case.Id, comment, new List<Stream>()));
            Assert.Contains("already exists", duplicate.Message);
        }
    }
}
