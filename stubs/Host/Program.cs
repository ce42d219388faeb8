using System;
using System.IO;
using System.Linq;

namespace FenlaVio.Host
{
    public static class Program
    {
        /// <summary>
        /// fenlavio-host [--data DIR] [ACTION ...]: starts the app and carries out the actions given, or else the
        /// lines read from standard input.
        /// </summary>
        public static int Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "fenlavio-host");
            var actions = args.ToList();
            var at = actions.IndexOf("--data");
            if (at >= 0 && at + 1 < actions.Count)
            {
                data = actions[at + 1];
                actions.RemoveRange(at, 2);
            }
            var host = new Host(Console.Out);
            host.Start(data);
            if (actions.Count == 0)
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    host.Do(line);
            }
            foreach (var action in actions)
                host.Do(action);
            return 0;
        }
    }
}
