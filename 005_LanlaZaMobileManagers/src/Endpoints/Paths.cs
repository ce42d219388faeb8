/*
 * Builds a unique file path in the app cache directory by appending a fresh GUID string, with no
 * extension and without creating the file.
 */
using System;
using System.IO;
using Xamarin.Essentials;

namespace LanlaZa.Mobile.Managers.Endpoints
{
    public static class Paths
    {
        public static string GenerateTempFileLocation()
        {
            return Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString());
        }
    }
}
