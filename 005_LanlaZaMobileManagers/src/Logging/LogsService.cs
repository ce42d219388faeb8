/*
 * Sets up NLog to send Debug-level and higher messages to the console and to a rolling log file in
 * the app data Logs folder, and packs those files into one zip. Setup must run before logging
 * reaches these targets, because it replaces LogManager.Configuration.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Essentials;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using NLog.Targets.Wrappers;

namespace LanlaZa.Mobile.Managers.Logging
{
    public class LogsService : ILogsService
    {
        /// <summary>
        /// Lazy creates the single shared instance on first access and is thread-safe by default.
        /// </summary>
        static readonly Lazy<LogsService> _lazyLogsService = new Lazy<LogsService>(() => new LogsService());
        public static LogsService Instance => _lazyLogsService.Value;

        readonly string ZipArchiveName = "LogsArchive.zip";

        public string LogsPath => FileSystem.AppDataDirectory + "/Logs/";

        public void Setup()
        {
            if (!Directory.Exists(LogsPath))
            {
                Directory.CreateDirectory(LogsPath);
            }
            var config = new LoggingConfiguration();

            var consoleTarget = new ConsoleTarget();

            // The live file is log.log. Past 20 MB (20 * 1024 * 1024 = 20,971,520 bytes) it is
            // archived as log.<date>.log, and only the 10 newest archives are kept.
            var fileTarget = new FileTarget
            {
                FileName = Path.Combine(LogsPath, "log.log"),
                ArchiveFileName = Path.Combine(LogsPath, "log.{#}.log"),
                ArchiveNumbering = ArchiveNumberingMode.Date,
                ArchiveDateFormat = "yyyy-MM-dd HH_mm_ss",
                MaxArchiveFiles = 10,
                ArchiveAboveSize = 20 * 1024 * 1024,
                ConcurrentWrites = true,
                KeepFileOpen = false
            };

            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Debug, consoleTarget));
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Debug, fileTarget));
            LogManager.Configuration = config;
        }

        public FileInfo CreateZipArchive()
        {
            var logsDir = new DirectoryInfo(LogsPath);
            var zipArchives = logsDir.EnumerateFiles("*.zip");
            var logFiles = logsDir.EnumerateFiles("*.log");

            // Any earlier zip is deleted first, so the new archive never holds an old one and
            // Create mode does not fail on an existing file.
            if (zipArchives.Any())
            {
                foreach (FileInfo zipArchive in zipArchives)
                {
                    File.Delete(zipArchive.FullName);
                }
            }

            // Archived files also end in .log, so they are zipped together with the live file.
            if (logFiles.Any())
            {
                using (var archive = ZipFile.Open(Path.Combine(LogsPath, ZipArchiveName), ZipArchiveMode.Create))
                {
                    foreach (FileInfo logFile in logFiles)
                    {
                        archive.CreateEntryFromFile(logFile.FullName, logFile.Name);
                    }
                }
            }

            // Returns null when there were no log files, since the old zip was removed and no new
            // one was made.
            return logsDir.EnumerateFiles("*.zip").FirstOrDefault();
        }
    }
}
