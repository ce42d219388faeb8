/*
 * Sign-in scenarios run through the host as whole scripts, some launched twice on one data folder
 * to see what a second start does with the state the first left. Output is split at each activity
 * line: element 0 is the text before the first dump and element i the i-th dump. The tests cover
 * the demo account with its seven-page welcome guide and a patient sign-in on the identity
 * server's page, first with a wrong password and then the right one. They also cover the refusal
 * of a clinic account, and a sign-up followed by sign-in.
 */
using System;
using System.IO;
using Xunit;

namespace Host.Tests
{
    [Collection("host")]
    public class SignInTests
    {
        /// <summary>
        /// Case folder names looked for under files/Resources.
        /// </summary>
        const string AnnasCase = "2424ed4f-0ee7-4d66-83ae-a4620263e6dc", DemoCase = "d1bd37d5-28bf-4e5d-bebc-769886ea1513";
        // Loading the 3D models fails (no DCM payload): the 3D view's error text, and its message if it came up.
        const string ModelsFailed = "Check your internet connection";
        readonly HostFixture _host;

        public SignInTests(HostFixture host) => _host = host;

        /// <summary>
        /// A newline is prepended so that a dump at the very start still splits off, leaving an
        /// empty first element.
        /// </summary>
        static string[] Screens(string output) => ("\n" + output).Split("\nactivity ");

        [Fact]
        public void DemoOpensTheCaseAndTheWelcomeGuideShowsOnce()
        {
            var data = HostFixture.NewDataFolder();

            // Dumps: main screen with guide page 1, page 2, page 7 after five more taps, and smile
            // design after closing the guide.
            var screens = Screens(_host.Run(data, "tap login_demo_button", "wait " + ModelsFailed, "wait", "tap dialog_ok_button", "screen",
                "tap ibNext", "screen", "tap ibNext", "tap ibNext", "tap ibNext", "tap ibNext", "tap ibNext", "screen",
                "tap tv_close", "tap navigation_smile_design", "wait fragment_smile_design_progress", "screen"));

            // Four dumps plus the text before the first.
            Assert.Equal(5, screens.Length);
            Assert.StartsWith("MainActivity", screens[1]);
            Assert.Contains("#navigation_3dmodel selected", screens[1]);
            Assert.Contains("#smile_design_header_text_view \"Smile Design\"", screens[1]);
            Assert.Contains("#tvPosition \"1/7\"", screens[1]);
            Assert.Contains("#tvTitle \"Welcome\"", screens[1]);
            Assert.Contains("#tvPosition \"2/7\"", screens[2]);
            Assert.Contains("#tvPosition \"7/7\"", screens[3]);
            // On the last page Next is disabled and Close appears.
            Assert.Contains("#ibNext disabled", screens[3]);
            Assert.Contains("#tv_close \"Close\"", screens[3]);
            Assert.DoesNotContain("#vpGuide", screens[4]);
            Assert.Contains("#title \"Smile Design\"", screens[4]);
            Assert.Contains("#fragment_smile_design_before_imageView", screens[4]);
            // The demo case's files were stored locally.
            Assert.True(Directory.Exists(Path.Combine(data, "files", "Resources", DemoCase)));

            // A second launch on the same data: neither the guide nor the welcome comes back.
            var next = _host.Run(data, "wait #navigation_smile_design", "wait", "screen");

            Assert.Contains("activity MainActivity", next);
            Assert.Contains("#navigation_smile_design", next);
            Assert.DoesNotContain("#vpGuide", next);
            Assert.DoesNotContain("Welcome", next);
            Assert.DoesNotContain("Updating your case failed", next);
        }

        [Fact]
        public void PatientSignsInOnTheIdentityServersPage()
        {
            var data = HostFixture.NewDataFolder();

            // The wrong password brings the page back; the right one returns to the app with a
            // code.
            var output = _host.Run(data, "tap login_button", "screen", "browser-login anna.berg@example.com wrong-pass", "screen",
                "browser-login anna.berg@example.com patient-pass", "wait " + ModelsFailed, "screen");

            var screens = Screens(output);
            // Element 0 holds the browser line printed for the log-in tap, before the first dump.
            Assert.Contains("browser: " + _host.Address + "/identity/connect/authorize?client_id=fenlavio.android", screens[0]);
            Assert.StartsWith("FenlaVioAuthActivity (in background)", screens[1]);
            Assert.Contains("browser: the sign-in page is shown again", screens[1]);
            Assert.StartsWith("FenlaVioAuthActivity (in background)", screens[2]);
            Assert.Contains("browser: back to the app with https://mobileapps.example/android/fenlavio/auth?code=", screens[2]);
            Assert.StartsWith("MainActivity", screens[3]);
            Assert.Contains("#navigation_3dmodel selected", screens[3]);
            Assert.Contains("#navigation_smile_design", screens[3]);
            Assert.True(Directory.Exists(Path.Combine(data, "files", "Resources", AnnasCase)));
            // Signing in as the patient stores only that case, not the demo one.
            Assert.False(Directory.Exists(Path.Combine(data, "files", "Resources", DemoCase)));

            // The next start unlocks the stored session on the identity server's page first.
            var next = _host.Run(data, "browser-login anna.berg@example.com patient-pass", "wait Check your internet connection", "screen");
            Assert.Contains("browser: " + _host.Address + "/identity/connect/authorize?", next);
            Assert.Contains("activity MainActivity", next);
            Assert.DoesNotContain("Updating your case failed", next);
        }

        [Fact]
        public void ClinicUserIsRefusedAndSignedOut()
        {
            var data = HostFixture.NewDataFolder();

            // The clinic account signs in, gets the patients-only error, and after OK is back on
            // the log-in screen.
            var output = _host.Run(data, "tap login_button", "browser-login clinic@example.com clinic-pass",
                "wait patients only", "screen", "tap dialog_ok_button", "wait", "screen");

            var screens = Screens(output);
            // Two dumps plus the text before them.
            Assert.Equal(3, screens.Length);
            Assert.StartsWith("FenlaVioAuthActivity\n", screens[1]);
            Assert.Contains("#dialog_title \"Login failed\"", screens[1]);
            Assert.Contains("#dialog_message \"This app is for patients only. Please use a patient account.\"", screens[1]);
            Assert.StartsWith("FenlaVioAuthActivity\n", screens[2]);
            Assert.Contains("#login_button \"Log in\"", screens[2]);
            Assert.DoesNotContain("dialog", screens[2]);

            // A second launch keeps no session from the refused sign-in.
            var next = _host.Run(data, "wait", "screen");

            Assert.Contains("activity FenlaVioAuthActivity\n", next);
            Assert.Contains("#login_button \"Log in\"", next);
            Assert.DoesNotContain("MainActivity", next);
        }

        [Fact]
        public void SignUpRegistersTheUserWhoThenSignsIn()
        {
            // A new address on each run, so the registration is new even on a reused server.
            var email = "new." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

            // First tries the address without ".com" to get the invalid email message, then the
            // full address with a PIN.
            var output = _host.Run(HostFixture.NewDataFolder(), "tap activity_login_signup_patient_button", "screen", "tap continue_button",
                "type fragment_signup_signup_username_clearLogin " + email.Replace(".com", ""), "tap fragment_signup_action_button", "wait valid email", "screen",
                "tap dialog_ok_button", "type fragment_signup_signup_username_clearLogin " + email,
                "type fragment_signup_signup_password_clearLogin 105836", "tap fragment_signup_action_button", "wait Choose a password", "screen",
                "type password_clear_password Abcdefg1", "type repeat_password_text_view Abcdefg1", "tap login_action_button",
                "wait Account created", "screen", "wait (in background)", "browser-login " + email + " Abcdefg1",
                "wait Please try again later.", "screen");

            var screens = Screens(output);
            // Five dumps plus the text before the first.
            Assert.Equal(6, screens.Length);
            Assert.Contains("\"To create an account you need your email address and the PIN or sender ID from your dental practice.\"", screens[1]);
            Assert.Contains("#continue_button \"Continue\"", screens[1]);
            Assert.Contains("#dialog_message \"Please enter a valid email address.\"", screens[2]);
            Assert.Contains("#title_text_view \"Choose a password\"", screens[3]);
            Assert.Contains("#dialog_title \"Account created\"", screens[4]);
            Assert.Contains("browser: " + _host.Address + "/identity/connect/authorize?", output);
            Assert.Contains("browser: back to the app with https://mobileapps.example/android/fenlavio/auth?code=", output);
            Assert.StartsWith("MainActivity", screens[5]);
            // Hair spaces are removed from the subtitle before matching.
            Assert.Contains("#subtitle \"Your files are not available yet\"", screens[5].Replace("\u200A", ""));
            // No line starting with "! ", the host's mark for errors and unknown actions, may
            // appear.
            Assert.DoesNotContain("\n! ", output);
        }
    }
}
