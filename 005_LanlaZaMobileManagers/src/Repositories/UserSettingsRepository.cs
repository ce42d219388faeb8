/*
 * Holds the single UserSettings object under the "Settings" key, either loaded from the handler or
 * supplied by the caller, and writes it back on Save.
 */
using System;
using LanlaZa.Mobile.Managers.Models;

namespace LanlaZa.Mobile.Managers.Repositories
{
    public class UserSettingsRepository
    {
        private const string FILENAME = "Settings";

        public UserSettings Data { get; private set; }

        private readonly IDataHandler<UserSettings> _dataHandler;
        private readonly object _readWriteLock = new object();

        public UserSettingsRepository(IDataHandler<UserSettings> dataHandler)
        {
            _dataHandler = dataHandler;
            // Construction throws when the handler returns no stored settings, so a repository
            // built this way always starts with non-null Data.
            if (!TryLoadPersistantData())
            {
                throw new Exception("Cannot load cached data from disk");
            }
        }

        public UserSettingsRepository(IDataHandler<UserSettings> dataHandler, UserSettings userSettings)
        {
            _dataHandler = dataHandler;
            // Takes the given settings as they are, without reading or writing storage. Nothing is
            // persisted until Save is called.
            Data = userSettings;
        }

        private bool TryLoadPersistantData()
        {
            var settings = _dataHandler.Read(FILENAME);
            if (settings == null)
            {
                return false;
            }
            Data = settings;
            return true;
        }

        public void Save()
        {
            lock (_readWriteLock)
            {
                _dataHandler.Write(FILENAME, Data);
            }
        }

        public void Clear()
        {
            lock (_readWriteLock)
            {
                _dataHandler.Clear();
                // Data has a private setter set only here and during loading, so after Clear it
                // stays null for the rest of this instance's life.
                Data = null;
            }
        }
    }
}
