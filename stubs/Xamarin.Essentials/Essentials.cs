// Stand-in for Xamarin.Essentials (Preferences, MainThread, FileSystem): the served package's desktop build
// throws on these members. Only the members the app and its libraries call, plus the hooks the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string _appData, _cache;

        /// <summary>Set by the host; a folder under the temp folder until then.</summary>
        public static string AppDataDirectory
        {
            get => _appData ?? (_appData = Folder("data"));
            set => _appData = value;
        }

        public static string CacheDirectory
        {
            get => _cache ?? (_cache = Folder("cache"));
            set => _cache = value;
        }

        static string Folder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "fenlavio", name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class MainThread
    {
        /// <summary>Posts to the UI queue; set by the host that runs the queue.</summary>
        public static Action<Action> Dispatcher { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Dispatcher == null)
                action();
            else
                Dispatcher(action);
        }
    }

    /// <summary>Key/value settings kept in a JSON file in the app data folder.</summary>
    public static class Preferences
    {
        static readonly object Sync = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, DateTime value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (Sync)
                return Load().TryGetValue(key, out var value) ? JsonConvert.DeserializeObject<T>(value) : defaultValue;
        }

        static void Write<T>(string key, T value)
        {
            lock (Sync)
            {
                var all = Load();
                all[key] = JsonConvert.SerializeObject(value);
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();
    }
}
