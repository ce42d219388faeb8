/*
 * Stores and reads attachment image bytes in an ImageRepository under string keys derived from
 * each AttachmentInfo. There are three key kinds, full image, blurred image and case-list image,
 * and every read, write and existence check builds its key first and then delegates to the
 * repository. An asynchronous read moves the synchronous repository read onto the thread pool and
 * wraps the bytes in a stream. DeleteFromDisk clears the whole repository rather than a single
 * key.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Repositories;

namespace LanlaZa.Mobile.Managers.Handlers
{
    public class ImageDiskStorage
    {
        private readonly ImageRepository _repository;

        public ImageDiskStorage(ImageRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The synchronous read runs through Task.Run, and ConfigureAwait(false) lets the rest
        /// continue off the caller's context. If the repository yields null bytes, the MemoryStream
        /// constructor throws ArgumentNullException.
        /// </summary>
        public async Task<Stream> ImageStreamFromDiskAsync(AttachmentInfo attachment)
        {
            byte[] data = await Task.Run(() => ImageFromDisk(attachment)).ConfigureAwait(false);
            var stream = new MemoryStream(data);
            stream.SetLength(data.Length);
            // Resetting the position to zero means the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }

        public byte[] ImageFromDisk(AttachmentInfo attachment)
        {
            string key = KeyForImage(attachment);
            return Get(key);
        }

        public byte[] BlurredImageFromDisk(AttachmentInfo attachment)
        {
            string key = KeyForBlurredImage(attachment);
            return Get(key);
        }

        public byte[] CaseListImageFromDisk(AttachmentInfo attachment)
        {
            string key = KeyForCaseListImage(attachment);
            return Get(key);
        }

        public bool ImageExistsOnDisk(AttachmentInfo attachment)
        {
            string key = KeyForImage(attachment);
            return _repository.ImageExists(key);
        }

        public bool BlurredImageExistsOnDisk(AttachmentInfo attachment)
        {
            string key = KeyForBlurredImage(attachment);
            return _repository.ImageExists(key);
        }

        public bool CaseListImageExistsOnDisk(AttachmentInfo attachment)
        {
            string key = KeyForCaseListImage(attachment);
            return _repository.ImageExists(key);
        }

        public void WriteImageToDisk(AttachmentInfo attachment, byte[] data)
        {
            string key = KeyForImage(attachment);
            Save(key, data);
        }

        public void WriteBlurredImageToDisk(AttachmentInfo attachment, byte[] data)
        {
            string key = KeyForBlurredImage(attachment);
            Save(key, data);
        }

        public void WriteCaseListImageToDisk(AttachmentInfo attachment, byte[] data)
        {
            string key = KeyForCaseListImage(attachment);
            Save(key, data);
        }

        /// <summary>
        /// Clears the repository as a whole, removing all three image kinds for every attachment.
        /// </summary>
        public void DeleteFromDisk()
        {
            _repository.Clear();
        }

        /// <summary>
        /// Example: a Hash of "AB12" gives "ab12_case_overview". The key omits the case id, so
        /// attachments with the same hash share one case-list entry across cases.
        /// </summary>
        public string KeyForCaseListImage(AttachmentInfo attachment)
        {
            return attachment.Hash.ToLower() + "_case_overview";
        }

        /// <summary>
        /// Example: a Hash of "AB12" gives "ab12_blurred". Like the case-list key, it does not
        /// include the case id.
        /// </summary>
        public string KeyForBlurredImage(AttachmentInfo attachment)
        {
            return attachment.Hash.ToLower() + "_blurred";
        }

        /// <summary>
        /// Example: CaseId "c1" and Hash "AB12" give "c1_ab12", so the same hash stored under two
        /// cases makes two entries. A null Hash throws NullReferenceException here and in the other
        /// key builders.
        /// </summary>
        public string KeyForImage(AttachmentInfo attachment)
        {
            return attachment.CaseId + "_" + attachment.Hash.ToLower();
        }

        void Save(string key, byte[] data)
        {
            _repository.AddImage(key, data);
        }

        byte[] Get(string key)
        {
            return _repository.GetImage(key);
        }
    }
}
