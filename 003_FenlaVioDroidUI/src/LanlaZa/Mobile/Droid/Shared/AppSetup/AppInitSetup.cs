/*
 * Opens the app's stores at startup and hands each to its manager singleton. The user store is
 * encrypted with an AES key derived from the given string. The settings, cases and resources
 * stores sit under the app data directory, and the images store sits under the cache directory.
 * Settings fall back to the given endpoint configuration when loading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using LanlaZa.Mobile.Managers.Repositories;
using Xamarin.Essentials;

namespace LanlaZa.Mobile.Droid.Shared.AppSetup
{
    public static class AppInitSetup
    {
        /// <summary>
        /// Opens the app's stores: the signed-in user encrypted with a key made from <paramref name="key"/>,
        /// the settings (seeded from <paramref name="defaultConfiguration"/> on the first run), the cases,
        /// their model files and their images.
        /// </summary>
        public static void SetupAppOnStartup(Application app, string key, EndpointConfiguration defaultConfiguration)
        {
            var data = FileSystem.AppDataDirectory;
            var aesKey = EncryptionUtilities.CalculateAesKeyFromString(key);
            // The IV is the first 16 bytes of the derived key itself.
            var user = new EncryptedDataHandler<User>(Path.Combine(data, "User"), aesKey, aesKey.Take(16).ToArray());
            UserManager.Instance.SetupRepository(new UserRepository(user));

            var settings = new DataHandler<UserSettings>(Path.Combine(data, "Settings"));
            UserSettingsRepository settingsRepository;
            // Any exception while loading the saved settings falls back to defaults built from the
            // endpoint configuration. Those defaults are saved at once, so the next start can load
            // them.
            try
            {
                settingsRepository = new UserSettingsRepository(settings);
            }
            catch (Exception)
            {
                settingsRepository = new UserSettingsRepository(settings, new UserSettings(defaultConfiguration));
                settingsRepository.Save();
            }
            UserSettingsManager.Instance.Setup(settingsRepository);

            CaseManager.Instance.Setup(new DataHandler<List<Case>>(Path.Combine(data, "Cases")),
                new ResourceHandler(Path.Combine(data, "Resources")),
                new ImageDiskStorage(new ImageRepository(new DataHandler<byte[]>(Path.Combine(FileSystem.CacheDirectory, "Images")))));
        }
    }
}
