/*
 * Downloads one attachment image into a temporary file, reads it into memory, optionally resizes
 * it and writes the result to the case image disk storage, passing download progress to the
 * caller's callback. The temp file is deleted when the download fails or is cancelled, and right
 * after its bytes are read. IsInProgress is set at the start of each call and cleared in finally,
 * even when the call throws.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Mobile.Data.Handlers;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.HttpHandling.Images
{
	public class ImageRequestHandler
	{  
		private readonly IImageConverters _converters;
		private readonly HttpClient _httpClient;

		public bool IsInProgress { get; private set; }

		public ImageRequestHandler(IImageConverters imageConverter, HttpClient httpClient)
		{
			_converters = imageConverter;
			_httpClient = httpClient;
		}

		public async Task DownloadImageToCache(AttachmentInfo attachment,
		                                       CancellationTokenSource cancellationTokenSource,
		                                       Action<float> progressClosure,
		                                       int maxImageDimension)
		{
			try
			{
				IsInProgress = true;

				string tempFileLocation = Managers.Endpoints.Paths.GenerateTempFileLocation();
				byte[] imageByte;

				using (FileStream fileStream = File.Create(tempFileLocation))
				{
					HttpRequestExecutor httpRequestExecutor = new HttpRequestExecutor(null, _httpClient);
					MetadataServiceClient metadataClient = new MetadataServiceClient(httpRequestExecutor);
					try
					{
						// The user token is awaited before the request starts, and download
						// progress goes straight to progressClosure.
						await metadataClient.GetDataAsync(attachment.Href,
						                                  await UserManager.Instance.Token,
						                                  fileStream,
						                                  progressClosure,
						                                  cancellationTokenSource.Token);
					}
					catch (Exception e)
					{
						File.Delete(tempFileLocation);
						throw e;
					}
				}

				// Cancellation is checked once the file stream is closed, so a cancelled download
				// is neither read nor stored.
				if (cancellationTokenSource.IsCancellationRequested)
				{
					File.Delete(tempFileLocation);
					throw new TaskCanceledException();
				}

				imageByte = File.ReadAllBytes(tempFileLocation);
				File.Delete(tempFileLocation);

				// Resize images getting resized versions
				if (maxImageDimension != Int32.MaxValue)
				{
					// Int32.MaxValue means keep the original size; any other value is passed to
					// the converter as the largest allowed dimension.
					imageByte = await _converters.Resize(imageByte, maxImageDimension);

					if (cancellationTokenSource.IsCancellationRequested)
					{
						File.Delete(tempFileLocation);
						throw new TaskCanceledException();
					}
				}

				// The write runs only when no cancellation was seen after the download or the
				// resize; cancellation during the write itself is not checked.
				CaseManager.Instance.ImageDiskStorage.WriteImageToDisk(attachment, imageByte);
			}
			finally
			{
				IsInProgress = false;
			}
		}
	}
}
