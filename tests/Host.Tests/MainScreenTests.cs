/*
 * End-to-end scenarios for the main screen: each drives the host with a script of actions and
 * splits what it prints into one chunk per MainActivity dump. The Gate class listens to the
 * server's diagnostic events and holds a chosen request open until the host posts its next
 * sign-in. This lets a test see loading states, and stop or restart the server while a fetch is
 * pending. Other tests check the smile design slider and zoom, model download progress and the
 * screenshot share sheet, partly through files the host leaves in its data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Host.Tests
{
    [Collection("host")]
    public class MainScreenTests
    {
        /// <summary>
        /// Go is the browser sign-in whose POST to connect/authorize lets a held request continue.
        /// </summary>
        const string Go = "browser-login nobody@example.com x";
        /// <summary>
        /// Signs in, waits for the 3D model error and closes its message, closes one more view,
        /// then opens the smile design tab and waits for its progress bar.
        /// </summary>
        static readonly string[] SignIn = { "tap login_button", "browser-login anna.berg@example.com patient-pass",
            "wait Check your internet connection", "wait", "tap dialog_ok_button", "tap ib_close", "tap navigation_smile_design", "wait smile_design_progress" };
        readonly HostFixture _host;

        public MainScreenTests(HostFixture host) => _host = host;

        static string T(string text) => "#subtitle \"" + string.Join("\u200A", text.ToCharArray()) + "\"";
        static string D(string text) => "#description \"" + text + "\"";
        /// <summary>
        /// Drops the text before the first MainActivity dump, so element i is the i-th dump.
        /// </summary>
        static string[] Screens(string output) => output.Split("activity MainActivity")[1..];
        static void Has(string screen, params string[] parts) => Assert.All(parts, p => Assert.Contains(p, screen));

        [Fact]
        public async Task CaseLoadingNoCaseServerStoppedReloadAndPullToRefresh()
        {
            var port = new Uri(_host.Address).Port.ToString();
            // Holds the cases metadata request; the initial load, the pull to refresh and the
            // reload each reach it once, and the Go between them releases it.
            using var gate = new Gate(_host, p => p == "/metadata/eu/cases");
            var run = Task.Run(() => _host.Run(HostFixture.NewDataFolder(), "tap activity_login_signup_patient_button", "tap continue_button",
                "type fragment_signup_signup_username_clearLogin nocase@x.example", "type fragment_signup_signup_password_clearLogin 739204",
                "tap fragment_signup_action_button", "type password_clear_password Str0ng-pass!", "type repeat_password_text_view Str0ng-pass!",
                "tap login_action_button", "wait (in background)", "browser-login nocase@x.example Str0ng-pass!",
                "wait Waiting for data", "screen", Go, "wait try again later", "screen",
                "pull refresh_view", "wait Waiting for data", "screen", Go, "wait try again later",
                "tap buttonReload", "wait Check your internet", "screen", "tap dialog_ok_button", "tap buttonReload", "wait try again later", "screen"));
            // Three arrivals; the third is the reload's request, still held.
            for (var i = 0; i < 3; i++)
                Assert.True(gate.Arrived.Wait(120_000));
            // The reload's fetch is held while the server stops and comes back; then its answer is lost
            var stopping = _host.StopServer();
            // Retries the same port every 100 ms while the old listener still holds it;
            // IOException is swallowed for up to 300 tries, about 30 seconds, then rethrown.
            for (var i = 0; ; i++)
                try { await _host.StartServer(port); break; }
                catch (IOException) when (i < 300) { await Task.Delay(100); }
            // Aborts the held reload connection, so the app gets no answer for it.
            gate.Held.Abort();
            // Dispose wakes the thread blocked in OnNext and unsubscribes, which lets the old
            // server's stop finish.
            gate.Dispose();
            await stopping;
            var s = Screens(await run);

            // Five dumps: loading, no case, loading after the pull, the reload failure with its
            // dialog, and no case after the second reload.
            Has(s[0], T("Loading case"), D("Waiting for data..."));
            Has(s[1], T("Your files are not available yet"), D("Please try again later."));
            Has(s[2], T("Loading case"));
            Has(s[3], T("Something went wrong"), D("Check your internet connection and try again."), "#buttonReload \"Reload\"",
                "#dialog_title \"Updating your case failed\"");
            Has(s[4], T("Your files are not available yet"));
        }

        [Fact]
        public void SmileDesignPhotosSliderMaskPinchAndDoubleTapZoom()
        {
            var data = HostFixture.NewDataFolder();
            // The number appended to Photo is the x up to which the 64 by 48 image is drawn.
            const string Mask = "#fragment_smile_design_image_mask ", Before = "#fragment_smile_design_before_imageView ", Photo = "image=64x48 drawn x=0-";

            // Dumps at the start, after sliding to 2500 of 10000, after a 2x pinch and after a
            // double tap.
            var s = Screens(_host.Run(data, SignIn.Concat(new[] { "screen", "slide fragment_smile_design_progress 2500", "screen",
                "pinch fragment_smile_design_image_container 2", "screen", "doubletap fragment_smile_design_image_container", "screen" }).ToArray()));

            // At the start the mask is drawn to 540, half of the 1080 width.
            Has(s[0], Before + Photo + "1080", Mask + Photo + "540");
            // At 2500 of 10000 the mask reaches 270, a quarter of 1080.
            Has(s[1], "#fragment_smile_design_progress progress=2500/10000", Mask + Photo + "270");
            Has(s[2], Before + "scale=2 " + Photo + "1080", Mask + "scale=2 " + Photo + "270");
            // The double tap resets the zoom, so no scale is printed.
            Assert.DoesNotContain("scale=", s[3]);
            // The image cache must hold three files with exactly one ending in _blurred; Order
            // sorts false before true.
            Assert.Equal(new[] { false, false, true }, Directory.GetFiles(Path.Combine(data, "cache", "Images")).Select(f => f.EndsWith("_blurred")).Order());
        }

        [Fact]
        public void ModelsDownloadWithProgressThenLoadErrorMessage()
        {
            var data = HostFixture.NewDataFolder();
            // The patient's case is read from the server's state to learn which file ids the app
            // must download.
            var anna = _host.Server.Services.GetRequiredService<FenlaVio.Server.State>().Cases.First(c => c.Owner.StartsWith("anna"));
            var models = anna.Scans.Concat(anna.Designs).Select(f => f.Id.ToString()).ToList();
            var n = 0;
            string[] s;
            // Only model requests bump n, so just the second one is held; the download stays open
            // until Go lets the host reach and print the asserted progress.
            using (new Gate(_host, p => models.Any(p.EndsWith) && ++n == 2))
                s = Screens(_host.Run(data, SignIn[0], SignIn[1], "wait loading_indicator progress=25/100", "screen", Go, SignIn[2], SignIn[3], "screen"));

            Has(s[0], T("Loading case"), D("Downloading case files..."));
            Has(s[1], T("Something went wrong"));
            // The message comes up when the 3D view was shown as loading failed (the app's own rule).
            if (s[1].Contains("#dialog_title"))
                Has(s[1], "#dialog_title \"Loading the 3D models failed\"", "type initializer for 'Ciphers.ResourceBlob' threw");
            // Every scan and design file is stored as a .dcm under Resources by case id, even
            // though loading them fails.
            Assert.All(models, m => Assert.True(File.Exists(Path.Combine(data, "files", "Resources", anna.Id.ToString(), m + ".dcm"))));
        }

        [Fact]
        public void ScreenshotShareSheetSharesJpegWithTextCloseDeletesIt()
        {
            // Each shared action prints what the share sheet holds: once after sharing, once after
            // closing.
            var output = _host.Run(HostFixture.NewDataFolder(), SignIn.Concat(new[] { "tap navigation_keycard_image", "wait shareImageFragment_image",
                "screen", "tap shareImageFragment_shareButton", "shared", "tap shareImageFragment_closeButton", "shared", "screen" }).ToArray());
            var s = Screens(output);

            Assert.Contains("#shareImageFragment_image image=1080x", s[0]);
            // The share carries the fixed text and a content URI to mySmile.jpeg with its byte
            // count.
            Assert.Matches(@"shared image/jpeg: text ""Here is a preview of my new smile!"", stream content://\S+/mySmile\.jpeg \(\d+ bytes\)", output);
            Assert.Contains("mySmile.jpeg (file deleted)", output);
            Assert.DoesNotContain("shareImageFragment", s[1]);
        }

        /// <summary>Holds the answer to a matching request (the first after each sign-in post) until the next (Go).</summary>
        sealed class Gate : IObserver<KeyValuePair<string, object>>, IDisposable
        {
            /// <summary>
            /// Chooses, by request path, which request to hold.
            /// </summary>
            readonly Func<string, bool> _match;
            readonly IDisposable _sub;
            /// <summary>
            /// True until a request is held and set again by every authorize post, so at most one
            /// request is held per sign-in.
            /// </summary>
            bool _armed = true;
            /// <summary>
            /// Counts authorize posts, plus one for Dispose; a held request waits until this number
            /// changes.
            /// </summary>
            int _posts;
            /// <summary>
            /// Released once per held request, so the test can wait for each.
            /// </summary>
            public readonly SemaphoreSlim Arrived = new(0);
            /// <summary>
            /// Context of the last held request, so the test can abort it.
            /// </summary>
            public HttpContext Held;

            public Gate(HostFixture host, Func<string, bool> match)
            {
                _match = match;
                // The server's DiagnosticListener delivers every hosting event, including request
                // start with its HttpContext.
                _sub = host.Server.Services.GetRequiredService<DiagnosticListener>().Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                // Only request-start events that carry a context matter; all others return at
                // once.
                if (!e.Key.EndsWith("HttpRequestIn.Start") || e.Value is not HttpContext c)
                    return;
                // The lock guards the counters and is the monitor that held requests wait on.
                lock (this)
                    if (c.Request.Method == "POST" && c.Request.Path.Value.EndsWith("/connect/authorize"))
                    {
                        (_posts, _armed) = (_posts + 1, true);
                        // Wakes held requests; each sees that _posts changed and leaves its wait.
                        Monitor.PulseAll(this);
                    }
                    else if (_armed && _match(c.Request.Path.Value))
                    {
                        (_armed, Held) = (false, c);
                        Arrived.Release();
                        // Blocks the server thread inside the event, so the request goes no
                        // further until a post or Dispose bumps _posts; Monitor.Wait frees the
                        // lock meanwhile, so those can get in.
                        for (var posts = _posts; posts == _posts;)
                            Monitor.Wait(this);
                    }
            }

            public void Dispose()
            {
                lock (this)
                {
                    (_posts, _armed) = (_posts + 1, false);
                    Monitor.PulseAll(this);
                }
                _sub.Dispose();
            }

            public void OnError(Exception e) { }
            public void OnCompleted() { }
        }
    }
}
