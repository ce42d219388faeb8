/*
 * Keeps the current User in memory, loaded from the "UserData" key at construction and rewritten
 * there on every Save. WriteTransaction gives callers a read-modify-save step over it.
 */
using LanlaZa.Mobile.DataStructures;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.Managers.Repositories
{
    public class UserRepository
    {
        private const string FILENAME = "UserData";
        public User Data { get; private set; }
        private readonly IDataHandler<User> _dataHandler;
        private readonly object _readWriteLock = new object();

        public UserRepository(IDataHandler<User> dataHandler)
        {
            _dataHandler = dataHandler;
            Data = _dataHandler.Read(FILENAME);
        }

        public void Save(User data)
        {
            lock (_readWriteLock)
            {
                Data = data;
                _dataHandler.Write(FILENAME, Data);
            }
        }

        public void Clear()
        {
            lock (_readWriteLock)
            {
                _dataHandler.Clear();
                Data = default(User);
            }
        }
    }

    public static class UserRepositoryExtension
    {
        public delegate void Transaction<T>(ref T item);
        /// <summary>
        /// Copies Data into a local and lets the delegate change or replace it by reference. It
        /// then stores the result with Save, which takes the repository lock only for the final
        /// write.
        /// </summary>
        public static void WriteTransaction(this UserRepository repository, Transaction<User> transaction)
        {
            var user = repository.Data;
            transaction(ref user);
            repository.Save(user);
        }
    }
}
