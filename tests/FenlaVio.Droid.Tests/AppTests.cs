/*
 * Runs UI tests of the Android app against a back-end server started inside the test process. A
 * shared fixture builds the server on a free port, publishes its address in FENLAVIO_SERVER,
 * points the app folders at a new temporary folder and starts the app once on the device. The
 * tests then find views by id, tap, type and wait, and read dialog messages. Each test starts by
 * waiting for the login screen, and the sign-up test goes back to it at the end, so both tests can
 * share the one started app. Each test ends by checking that the device recorded no errors.
 */
using System;
using System.IO;
using System.Linq;
using Android.Testing;
using Android.Views;
using Android.Widget;
using Xunit;

namespace FenlaVio.Droid.Tests
{
    /// <summary>
    /// Starts the back-end stand-in on a free loopback port and the app once on the device stand-in,
    /// pointed at it (FENLAVIO_SERVER) and with empty app folders (a first run).
    /// </summary>
    public sealed class StartedApp : IDisposable
    {
        readonly Microsoft.AspNetCore.Builder.WebApplication _server = FenlaVio.Server.Program.Build("0");

        public StartedApp()
        {
            _server.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("FENLAVIO_SERVER", _server.Urls.First());
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder
            // and no preferences file from an earlier run is found.
            var folder = Path.Combine(Path.GetTempPath(), "fenlavio-ui-" + Guid.NewGuid().ToString("N"));
            Xamarin.Essentials.FileSystem.AppDataDirectory = Directory.CreateDirectory(Path.Combine(folder, "data")).FullName;
            Xamarin.Essentials.FileSystem.CacheDirectory = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
            // The address and both folders are set before this call, so they are already in place
            // when the app starts.
            Device.Start(typeof(MyApplication));
        }

        /// <summary>
        /// xUnit disposes the collection fixture after every test in the collection has run. At
        /// that point only the server is stopped.
        /// </summary>
        public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
    }

    /// <summary>The login screen and the sign-up screens' input checks, driven through the screens.</summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<StartedApp> { }

    /// <summary>
    /// Tying the class to the "app" collection makes xUnit create StartedApp once and share it, so
    /// the tests run against one app and not in parallel.
    /// </summary>
    [Collection("app")]
    public class AppTests
    {
        /// <summary>
        /// If no view has that id, or the view is not a TextView, reading Text throws and the test
        /// fails.
        /// </summary>
        static string Text(string id) => Device.Run(() => ((TextView)Device.FindView(id)).Text);

        /// <summary>
        /// A view that exists and is shown but is disabled counts as not shown.
        /// </summary>
        static bool Shown(string id) => Device.Run(() => Device.FindView(id) is View v && v.IsShown && v.Enabled);

        /// <summary>Taps the button and returns the message of the dialog that came up, closing it.</summary>
        static string TapForMessage(string button)
        {
            Device.Tap(button);
            // Device.Screen() is the failure message, so a timeout reports what was on screen.
            Assert.True(Device.WaitFor(() => Device.FindView("dialog_message")?.IsShown == true), Device.Screen());
            var message = Text("dialog_message");
            // The dialog is closed so that the next tap reaches the screen beneath it.
            Device.Tap("dialog_ok_button");
            return message;
        }

        [Fact]
        public void StartShowsTheLoginScreen()
        {
            // The app starts asynchronously, so the test waits for the sign-up button before
            // checking anything.
            Assert.True(Device.WaitFor(() => Shown("activity_login_signup_patient_button")), Device.Screen());
            Assert.Equal("FenlaVioAuthActivity", Device.CurrentActivity.GetType().Name);
            Assert.Same(Device.CurrentActivity, MyApplication.Instance.CurrentActivity);
            Assert.True(Shown("login_button") && Shown("login_demo_button"), Device.Screen());
            Assert.Equal("Log in", Text("login_button"));
            Assert.Equal("Try the demo", Text("login_demo_button"));
            Assert.Equal("Create account", Text("activity_login_signup_patient_button"));
            Assert.Empty(Device.Errors);
        }

        [Fact]
        public void SignupChecksTheEmailAndThePasswordRules()
        {
            Assert.True(Device.WaitFor(() => Shown("activity_login_signup_patient_button")), Device.Screen());
            Device.Tap("activity_login_signup_patient_button");
            Device.Tap("continue_button");
            Assert.True(Device.WaitFor(() => Shown("fragment_signup_action_button")), Device.Screen());

            // This address has no top-level domain, so the e-mail check rejects it with a dialog.
            Device.Type("fragment_signup_signup_username_clearLogin", "new.patient@example");
            Assert.Equal("Please enter a valid email address.", TapForMessage("fragment_signup_action_button"));

            Device.Type("fragment_signup_signup_username_clearLogin", "new.patient@example.com");
            Device.Type("fragment_signup_signup_password_clearLogin", "482913");
            // With a well-formed address and the second field filled in, the action moves on to
            // the screen that has login_action_button.
            Device.Tap("fragment_signup_action_button");
            Assert.True(Device.WaitFor(() => Shown("login_action_button")), Device.Screen());

            Device.Type("password_clear_password", "abc");
            // Three characters fail the minimum length of 4.
            Assert.Equal("The password must be at least 4 characters long.", TapForMessage("login_action_button"));
            Device.Type("password_clear_password", "abcdefgh");
            // Eight lowercase letters pass the length check but fail the next rule; only the start
            // of that message is compared.
            Assert.StartsWith("The password must have at least 8 characters", TapForMessage("login_action_button"));
            Device.Type("password_clear_password", "Abcdefg1");
            // "Abcdefg1" passes both rules, so the mismatch with "Abcdefg2" is the check that gets
            // reached.
            Device.Type("repeat_password_text_view", "Abcdefg2");
            Assert.Equal("The passwords do not match.", TapForMessage("login_action_button"));

            // Two Back presses return to the login screen, leaving the shared app where the other
            // test expects it.
            Device.Back();
            Device.Back();
            Assert.True(Device.WaitFor(() => Shown("login_button") && Shown("activity_login_signup_patient_button")), Device.Screen());
            Assert.Empty(Device.Errors);
        }
    }
}
