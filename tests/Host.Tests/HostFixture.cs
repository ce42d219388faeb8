/*
 * Shared xUnit fixture that starts the in-process web server on port 0, records the address it
 * actually bound, and runs the built host program as a child dotnet process. The child is pointed
 * at that address through an environment variable. Each run gets its own data folder under a
 * per-fixture temp root, which is deleted when the fixture is disposed. StopServer and StartServer
 * let a test take the server down and bring it back while a host run is in progress. Test
 * parallelization is off for the whole assembly, so runs do not overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Host.Tests
{
    /// <summary>The stand-in back-end on a free loopback port, and the host program (stubs/Host) run as a user runs it.</summary>
    public sealed class HostFixture : IAsyncLifetime
    {
        static readonly string Repo = FindRepo();
        /// <summary>
        /// Picks the most recently written FenlaVio.Host.dll anywhere under the host's bin folder,
        /// so the configuration built last is run; First throws if none exists.
        /// </summary>
        internal static readonly string HostDll = Directory.GetFiles(Path.Combine(Repo, "stubs", "Host", "bin"), "FenlaVio.Host.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        /// <summary>
        /// A new Guid per fixture keeps data folders apart from those of other runs.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "host-tests", Guid.NewGuid().ToString());

        public WebApplication Server;
        public string Address;

        public static string NewDataFolder() => Path.Combine(Root, Guid.NewGuid().ToString());

        /// <summary>
        /// Port "0" lets the OS choose a free port; the real one is read back after start.
        /// </summary>
        public async Task InitializeAsync() => await StartServer("0");

        public async Task StartServer(string port)
        {
            Server = FenlaVio.Server.Program.Build(port);
            await Server.StartAsync();
            // The first bound URL, without its trailing slash, is the base that tests append paths
            // to.
            Address = Server.Urls.First().TrimEnd('/');
        }

        public async Task StopServer() => await Server.StopAsync();

        public async Task DisposeAsync()
        {
            await Server.DisposeAsync();
            // The check covers a fixture in which no test created a data folder.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        /// <summary>Starts the app in the host with its data in <paramref name="data"/>, feeds it the actions and
        /// returns what the host printed.</summary>
        public string Run(string data, params string[] actions)
        {
            // All three streams are redirected, so actions can be piped in and both outputs
            // captured.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(HostDll);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            start.Environment["FENLAVIO_SERVER"] = Address;
            using (var host = Process.Start(start))
            {
                // Both outputs are drained in the background before any input is written, so a
                // full pipe cannot stall the child while actions are sent.
                var output = host.StandardOutput.ReadToEndAsync();
                var errors = host.StandardError.ReadToEndAsync();
                foreach (var action in actions)
                    host.StandardInput.WriteLine(action);
                // Closing stdin tells the host there are no more actions.
                host.StandardInput.Close();
                // Waits up to four minutes, then kills the whole process tree.
                if (!host.WaitForExit(240_000))
                    host.Kill(true);
                // Lines tagged INFO or DEBUG are dropped so assertions see only the host's own
                // output; standard error is appended at the end.
                return string.Join("\n", output.Result.Split('\n').Where(l => !l.Contains("|INFO|") && !l.Contains("|DEBUG|"))) + errors.Result;
            }
        }

        static string FindRepo()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test's output folder until the solution file is found.
            while (!File.Exists(Path.Combine(dir.FullName, "FenlaVio.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
