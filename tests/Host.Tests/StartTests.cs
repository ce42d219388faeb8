/*
 * Starts the host against a fresh data folder and reads back its screen dump. It checks that the
 * login activity and its three buttons are shown, and that the startup line was written to
 * files/Logs/log.log.
 */
using System.IO;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection share one HostFixture and never run in parallel with
    /// each other.
    /// </summary>
    [Collection("host")]
    public class StartTests
    {
        readonly HostFixture _host;

        public StartTests(HostFixture host) => _host = host;

        [Fact]
        public void StartShowsTheLoginScreenAndWritesTheLog()
        {
            var data = HostFixture.NewDataFolder();

            var screen = _host.Run(data, "screen");

            Assert.Contains("activity FenlaVioAuthActivity", screen);
            Assert.Contains("#login_button \"Log in\"", screen);
            Assert.Contains("#login_demo_button \"Try the demo\"", screen);
            Assert.Contains("#activity_login_signup_patient_button \"Create account\"", screen);
            Assert.Contains("Application Started", File.ReadAllText(Path.Combine(data, "files", "Logs", "log.log")));
        }
    }
}
