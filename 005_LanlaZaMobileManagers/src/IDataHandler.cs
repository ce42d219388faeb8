/*
 * Generic storage contract that keys a single T per string id, with exists, read, write, delete
 * and clear.
 */
namespace LanlaZa.Mobile.Managers
{
    public interface IDataHandler<T>
    {
        bool Exists(string id);

        T Read(string id);

        void Write(string id, T data);

        void Delete(string id);

        void Clear();
    }
}
