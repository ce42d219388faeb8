/*
 * Stores one value of type T per file, named by id, inside a single directory, using
 * BinaryFormatter. Write replaces a file's content, Read turns a missing or empty file into
 * default(T), and Clear wipes the directory and creates it again.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public class DataHandler<T> : IDataHandler<T>
    {
        readonly string _dirPath;

        public DataHandler(string directoryPath)
        {
            // Created up front so Write never meets a missing directory; CreateDirectory does
            // nothing when the directory already exists.
            Directory.CreateDirectory(directoryPath);
            _dirPath = directoryPath;
        }

        public void Write(string id, T data)
        {
            using (var fs = new FileStream(Path.Combine(_dirPath, id), FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(fs, data);
                fs.SetLength(fs.Position);
            }
        }

        public T Read(string id)
        {
            string filePath = Path.Combine(_dirPath, id);
            if (!File.Exists(filePath))
                return default;
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A zero-length file yields default instead of handing an empty stream to
                // Deserialize.
                return fs.Length > 0 ? (T)new BinaryFormatter().Deserialize(fs) : default;
            }
        }
        public void Delete(string id)
        {
            string filePath = Path.Combine(_dirPath, id);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public void Clear()
        {
            if (Directory.Exists(_dirPath))
            {
                Directory.Delete(_dirPath, true);
                Directory.CreateDirectory(_dirPath);
            }
        }

        public bool Exists(string id)
        {
            return File.Exists(Path.Combine(_dirPath, id));
        }
    }
}
