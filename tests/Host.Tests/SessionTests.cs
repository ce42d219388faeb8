/*
 * Session scenarios that need the test to act between host steps. Steps keeps one host process
 * alive, feeds it batches of actions and reads the output up to a marker after each batch. Between
 * batches the tests backdate the last interaction time in the host's preferences file, change a
 * case in the server's state, or inspect the files the app keeps. Together they cover the idle
 * lock screen, logout and its cancel, opening an updated case from a notification, and sending the
 * app to background with back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Host.Tests
{
    [Collection("host")]
    public class SessionTests
    {
        /// <summary>
        /// CaseId is the case the signed-in patient owns; it is updated on the server and named in
        /// the notification.
        /// </summary>
        const string Anna = "browser-login anna.berg@example.com patient-pass", CaseId = "2424ed4f-0ee7-4d66-83ae-a4620263e6dc";
        // Loading the 3D models fails (no DCM payload); its message, if shown, is closed.
        static readonly string[] Settled = { "wait Check your internet connection", "wait", "tap dialog_ok_button" };
        readonly HostFixture _host;

        public SessionTests(HostFixture host) => _host = host;

        /// <summary>
        /// Taps log in, signs in on the identity page and settles the 3D model error before the
        /// given actions.
        /// </summary>
        static string[] SignedIn(params string[] then) => new[] { "tap login_button", Anna }.Concat(Settled).Concat(then).ToArray();

        /// <summary>
        /// The demo login needs no browser step, so Settled follows the demo tap directly.
        /// </summary>
        static string[] Demo(params string[] then) => Settled.Prepend("tap login_demo_button").Concat(then).ToArray();

        /// <summary>
        /// What the host prints when it opens an identity page; path "authorize" gives "browser:
        /// &lt;address&gt;/identity/connect/authorize?".
        /// </summary>
        string Page(string path) => $"browser: {_host.Address}/identity/connect/{path}?";

        [Fact]
        public void IdleTimeoutLocksTheMainScreenUntilReLogin()
        {
            var data = HostFixture.NewDataFolder();
            using (var app = new Steps(_host, data))
            {
                app.Do(SignedIn("tap menu_button", "background"));
                // Backdating by 20 minutes makes the next foreground start a re-login, as the
                // asserts below require.
                Interaction(data, DateTime.UtcNow.AddMinutes(-20));
                // The open question holds the focus: only the idle timeout starts the re-login.
                Assert.Contains(Page("authorize"), app.Do("foreground", "wait FenlaVioAuthActivity (in background)"));
                // After signing in again, the main screen comes back under a lock screen.
                var locked = app.Do(Anna, "screen");
                Assert.Contains("activity MainActivity\n", locked);
                Assert.Contains("FrameLayout #lock_screen", locked);
                // Cancelling the logout question that the menu tap opened removes the lock.
                var unlocked = app.Do("tap dialog_cancel_button", "screen");
                Assert.DoesNotContain("#lock_screen", unlocked);
                Assert.Contains("#navigation_smile_design", unlocked);
            }
            var demo = HostFixture.NewDataFolder();
            using (var app = new Steps(_host, demo))
            {
                // The demo session is backdated the same way, but it must neither lock nor open
                // the browser.
                app.Do(Demo("background"));
                Interaction(demo, DateTime.UtcNow.AddMinutes(-20));
                var again = app.Do("foreground", "screen");
                Assert.StartsWith("activity MainActivity\n", again);
                Assert.DoesNotContain("browser:", again);
                // Foregrounding the demo also writes a fresh interaction time.
                Assert.True(Interaction(demo) > DateTime.UtcNow.AddMinutes(-2));
            }
        }

        [Fact]
        public void LogoutCancelKeepsTheSessionLogOutEndsIt()
        {
            var data = HostFixture.NewDataFolder();
            using var app = new Steps(_host, data);
            app.Do(SignedIn());
            Assert.Contains("Are you sure you want to log out?", app.Do("tap menu_button", "screen"));
            var kept = app.Do("tap dialog_cancel_button", "screen");
            Assert.StartsWith("activity MainActivity\n", kept);
            // Cancel leaves the case data on disk; confirming the logout below removes it.
            Assert.NotEmpty(Files(data));
            var login = app.Do("tap menu_button", "tap dialog_ok_button", "screen");
            Assert.Contains(Page("endsession"), login);
            Assert.Contains("#login_button \"Log in\"", login);
            Assert.Empty(Files(data));
        }

        [Fact]
        public void NotificationBringsTheUpdatedCaseAfterUnlock()
        {
            var data = HostFixture.NewDataFolder();
            // The stored cases file; its bytes are compared before and after the notification.
            var cases = Path.Combine(data, "files", "Cases", "Cases");
            using var app = new Steps(_host, data);
            app.Do(SignedIn("background"));
            var before = File.ReadAllBytes(cases);
            // The clinic updates the case, then its notification is tapped.
            var state = (FenlaVio.Server.State)_host.Server.Services.GetService(typeof(FenlaVio.Server.State));
            // Adds a new version to the case under the state's lock, as a clinic update would.
            lock (state)
                state.Cases.First(c => c.Id == Guid.Parse(CaseId)).AddVersion(DateTime.UtcNow);
            // With a stored session, a notification for the case first opens the authorize page.
            Assert.Contains(Page("authorize"), app.Do("notify " + CaseId));
            var main = app.Do(Anna, "wait", "screen");
            Assert.Contains("\nactivity MainActivity\n", main);
            Assert.DoesNotContain("#lock_screen", main);
            Assert.Contains("#navigation_smile_design", main);
            // The cases file changed, so the updated case was fetched.
            Assert.NotEqual(before, File.ReadAllBytes(cases));
        }

        [Fact]
        public void BackOnTheMainScreenMovesTheAppToBackground()
        {
            using var app = new Steps(_host, HostFixture.NewDataFolder());
            app.Do(Demo());
            // The first back closes the welcome guide; the second sends the app to background.
            var guideClosed = app.Do("back", "screen");
            Assert.StartsWith("activity MainActivity\n", guideClosed);
            Assert.DoesNotContain("#vpGuide", guideClosed);
            Assert.StartsWith("activity MainActivity (in background)\n", app.Do("back", "screen"));
            var again = app.Do("foreground", "screen");
            Assert.StartsWith("activity MainActivity\n", again);
            Assert.Contains("#navigation_smile_design", again);
        }

        /// <summary>
        /// Only case and resource files count; any other file under files is ignored.
        /// </summary>
        static string[] Files(string data) => Directory.GetFiles(Path.Combine(data, "files"), "*", SearchOption.AllDirectories)
            .Where(f => f.Contains("Cases") || f.Contains("Resources")).ToArray();

        /// <summary>The last interaction in the app's preferences; set as if the user left then.</summary>
        static DateTime Interaction(string data, DateTime? set = null)
        {
            // The time is a JSON string nested inside a string map, so it is serialized twice.
            var file = Path.Combine(data, "files", "preferences.json");
            var prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
            if (set != null)
                File.WriteAllText(file, JsonSerializer.Serialize(new Dictionary<string, string>(prefs) { ["LastInteractionTime"] = JsonSerializer.Serialize(set) }));
            // Returns the value read before any write, converted to UTC, so a set call yields the
            // old time.
            return JsonSerializer.Deserialize<DateTime>(prefs["LastInteractionTime"]).ToUniversalTime();
        }

        /// <summary>The host fed step by step, so that a test can act in between.</summary>
        sealed class Steps : IDisposable
        {
            readonly Process _process;
            readonly StringBuilder _out = new StringBuilder();
            int _step;

            public Steps(HostFixture host, string data)
            {
                // Standard error is not redirected here, unlike HostFixture.Run.
                var start = new ProcessStartInfo("dotnet", new[] { HostFixture.HostDll, "--data", data }) { RedirectStandardInput = true, RedirectStandardOutput = true };
                start.Environment["FENLAVIO_SERVER"] = host.Address;
                _process = Process.Start(start);
                // Output lines are appended under the lock that Do also takes.
                _process.OutputDataReceived += (s, e) => { lock (_out) _out.Append(e.Data).Append('\n'); };
                _process.BeginOutputReadLine();
            }

            /// <summary>What the host printed for the actions (an unknown one marks their end).</summary>
            public string Do(params string[] actions)
            {
                // Step numbers make each marker unique; the third call waits for "! unknown
                // action: step-3".
                var mark = "! unknown action: step-" + ++_step + "\n";
                // The marker action follows the real ones, and the host answers it with an
                // unknown-action line, so everything before that line belongs to this batch.
                _process.StandardInput.WriteLine(string.Join("\n", actions.Append("step-" + _step)));
                // Polls every 50 ms for up to four minutes.
                for (var end = DateTime.UtcNow.AddMinutes(4); DateTime.UtcNow < end; Thread.Sleep(50))
                    lock (_out)
                    {
                        var at = _out.ToString().IndexOf(mark);
                        if (at < 0)
                            continue;
                        var text = _out.ToString(0, at);
                        // Removes the batch and its marker, so the next Do starts from fresh
                        // output.
                        _out.Remove(0, at + mark.Length);
                        // Any app error printed during the batch fails the test.
                        Assert.DoesNotContain("! app error", text);
                        return text;
                    }
                throw new TimeoutException(string.Join(", ", actions));
            }

            public void Dispose()
            {
                // Closing stdin lets the host end; after a minute it is killed.
                _process.StandardInput.Close();
                if (!_process.WaitForExit(60_000))
                    _process.Kill(true);
                _process.Dispose();
            }
        }
    }
}
