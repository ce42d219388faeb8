/*
 * Exposes a logs location, a setup call, and creation of a zip archive returned as a FileInfo.
 */
using System.IO;

namespace LanlaZa.Mobile.Managers.Logging
{
    public interface ILogsService
    {
        string LogsPath { get; }

        void Setup();

        FileInfo CreateZipArchive();
    }
}
