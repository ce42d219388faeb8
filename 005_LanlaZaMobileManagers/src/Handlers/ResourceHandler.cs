using System.IO;
using System;

namespace LanlaZa.Mobile.Managers.Handlers
{
    /// <summary>
    /// Class for handling storage and retrieval of resource data.
    /// </summary>
    public class ResourceHandler
    {
        /// <summary>
        /// Root folder; each case gets a subfolder named by its case id.
        /// </summary>
        private readonly string _pathToDirectory;

        /// <summary>
        /// Static, so every instance shares one lock, even instances with different root folders.
        /// </summary>
        static readonly object _readWriteLock = new object();

        public ResourceHandler(string pathToDirectory)
        {
            _pathToDirectory = pathToDirectory;
        }

        /// <summary>
        /// Returns the resource for the given fileName and caseId.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="fileName">File name.</param>
        /// <param name="caseId">Case identifier.</param>
        public FileStream Resource(string fileName, string caseId)
        {
            // Holding the lock keeps the existence check and the open together against a
            // concurrent move into the same path.
            lock(_readWriteLock)
            {
                string pathToResource = PathToResource(fileName, caseId);
                if (File.Exists(pathToResource))
                {
                    return File.OpenRead(pathToResource);
                }
                // A missing file throws rather than returning null, so call ResourceExists first
                // when absence is expected.
                throw new Exception("Resource does not exist on disk");
            }
        }

        /// <summary>
        /// Deletes the resources belong to the given case identifier.
        /// </summary>
        /// <param name="caseId">Case identifier.</param>
        public void DeleteResources(string caseId)
        {
            string resourceForDirectory = ResourceForDirectory(caseId);
            if (Directory.Exists(resourceForDirectory))
            {
                // Recursive delete removes every file in the case folder. It does not take the
                // read/write lock.
                Directory.Delete(resourceForDirectory, true);
            }
        }

        /// <summary>
        /// Deletes all resources.
        /// </summary>
        public void DeleteAllResources()
        {
            if (Directory.Exists(_pathToDirectory))
            {
                // Removes the root folder too; MoveResourceToDestination recreates the case
                // folders as needed.
                Directory.Delete(_pathToDirectory, true);
            }
        }

        /// <summary>
        /// Returns true if a resource exists for the file name and case id.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="caseId">Case identifier.</param>
        public bool ResourceExists(string fileName, string caseId)
        {
            lock (_readWriteLock)
            {
                return File.Exists(Path.Combine(ResourceForDirectory(caseId), fileName));
            }
        }


        /// <summary>
        /// Deletes the resource for the given file name and case id.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="caseId">Case identifier.</param>
        public void DeleteResource(string fileName, string caseId)
        {
            var resourcePath = Path.Combine(ResourceForDirectory(caseId), fileName);
            if (File.Exists(resourcePath))
            {
                File.Delete(resourcePath);
            }
        }

        /// <summary>
        /// Returns the filePath for the resource belonging to the given fileName and caseId.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="caseId">Case identifier.</param>
        public string PathToResource(string fileName, string caseId)
        {
            return Path.Combine(ResourceForDirectory(caseId), fileName);
        }

        private string ResourceForDirectory(string caseId)
        {
            return Path.Combine(_pathToDirectory, caseId);
        }

        private void CreateDirectoryForCaseId(string caseId)
        {
            string directoryToCreate = ResourceForDirectory(caseId);
            Directory.CreateDirectory(directoryToCreate);
        }

        /// <summary>
        /// Moves the resource from the source path to the destination.  Returns the destination path.
        /// </summary>
        /// <param name="sourcePath">Source path.</param>
        /// <param name="destinationFileName">Destination file name.</param>
        /// <param name="caseId">Case identifier.</param>
        public string MoveResourceToDestination(string sourcePath, string destinationFileName, string caseId)
        {
	        lock(_readWriteLock)
            {
                // CreateDirectory does nothing if the folder exists, so repeated moves for a case
                // are fine.
                CreateDirectoryForCaseId(caseId);
                string destinationPath = PathToResource(destinationFileName, caseId);

                // File.Move throws if the destination exists, so an older copy is deleted first
                // and the move acts as an overwrite.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                File.Move(sourcePath, destinationPath);
                return destinationPath;
            }
        }
    }
}
