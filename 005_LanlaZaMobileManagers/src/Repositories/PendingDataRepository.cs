/*
 * Persistent first-in, first-out queue of pending comments, held in memory and written in full
 * under the "PendingData" key. The constructor loads any saved list. Add appends at the tail and
 * Pop removes from the head, and both persist before returning. Clear wipes the handler's storage
 * and starts an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.Managers.Repositories
{
    public class PendingDataRepository
    {
        private const string FILENAME = "PendingData";
        public List<PendingComment> Data { get; private set; }
        private readonly IDataHandler<List<PendingComment>> _dataHandler;
        /// <summary>
        /// Shared by Add, Pop, Save and Clear. Save takes it again from inside Add and Pop, which
        /// works because a C# lock is re-entrant for the same thread.
        /// </summary>
        private readonly object _readWriteLock = new object();

        public PendingDataRepository(IDataHandler<List<PendingComment>> dataHandler)
        {
            _dataHandler = dataHandler;
            var pendingComments = _dataHandler.Read(FILENAME);
            Data = pendingComments != null ? pendingComments : new List<PendingComment>();
        }

        public void Add(PendingComment comment)
        {
            lock (_readWriteLock)
            {
                Data.Add(comment);
                Save();
            }
        }

        public PendingComment? Peek()
        {
            return Data.Any() ? (PendingComment?)Data[0] : null;
        }

        public PendingComment? Pop()
        {
            lock (_readWriteLock)
            {
                PendingComment? c = Data.Any() ? (PendingComment?)Data[0] : null;
                if (c != null)
                    Data.RemoveAt(0);

                // Runs even when the queue was empty, rewriting the unchanged list.
                Save();

                return c;
            }
        }

        public int Count => Data.Count;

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
                Data = new List<PendingComment>();
            }
        }
    }
}
