using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Mobile.Data.Handlers;
using LanlaZa.Mobile.HttpHandling.Exceptions;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.HttpHandling.Images
{
	/// <summary>
	/// Single-consumer queue that downloads one attachment at a time, caching each image in the
	/// form set by the image type.
	/// </summary>
	public class ImageDownloadQueue
	{
		private readonly Action<string, Exception> _imageCompletedAction;
		private readonly CaseImageType _caseImageType;
		private readonly IImageConverters _imageConverters;
		private readonly Queue<AttachmentInfo> _caseOverviewsToDownload = new Queue<AttachmentInfo>();
		private readonly IImageCache _imageStorage;
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient();
		public bool IsBusy { get; private set; }
		/// <summary>
		/// Longest side, in pixels, that images are resized to before caching.
		/// </summary>
		public int MaxImageDimension = 600;

		public ImageDownloadQueue(IImageConverters imageConverters,
		                          IImageCache imageStorage,
		                          CaseImageType imageBlurType,
		                          Action<string, Exception> imageCompletedAction)
		{
			_caseImageType = imageBlurType;
			_imageCompletedAction = imageCompletedAction;
			_imageConverters = imageConverters;
			_imageStorage = imageStorage;
		}

		~ImageDownloadQueue()
		{
			_httpClient.Dispose();
		}


		/// <summary>
		///   Adds attachment to download queue and starts image download if idle
		/// </summary>
		/// <param name="attachment">Attachment model data</param>
		public void AddAttachmentToDownloadQueue(AttachmentInfo attachment)
		{
			_caseOverviewsToDownload.Enqueue(attachment);
			if (!IsBusy)
			{
				// A fresh token source each time the queue restarts, so one cancelled earlier does
				// not stop the new run.
				_cancellationTokenSource = new CancellationTokenSource();
				DownloadNext(_cancellationTokenSource.Token);
			}
		}

		public bool ImageExists(AttachmentInfo attachment)
		{
			return _imageStorage.ImageExists(attachment);
		}

		/// <summary>
		/// Items still queued stay in place and restart with the next enqueue.
		/// </summary>
		public void CancelLoading()
		{
			_cancellationTokenSource.Cancel();
			IsBusy = false;
		}


		/// <summary>
		///   Dequeues next attachment in the _caseOverviewsToDownload queue and downloads its image, resizes and blurs it according to the image type, stores it and activates the imageCompletedAction.
		/// </summary>
		/// <returns>The DownloadNext task, returns on request cancellation or internal fail</returns>
		private async Task DownloadNext(CancellationToken cancellationToken)
		{
			// A run that CancelLoading stopped takes nothing more from the queue, which may belong
			// to a run started since; CancelLoading has cleared IsBusy.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			IsBusy = true;

			// Every path either recurses into DownloadNext or clears IsBusy (CancelLoading clears it
			// for a cancelled run), which keeps the queue from stalling.
			if (_caseOverviewsToDownload.Count == 0)
			{
				IsBusy = false;
				return;
			}

			AttachmentInfo attachment = _caseOverviewsToDownload.Dequeue();
			if (attachment.Href == null)
			{
				_imageCompletedAction?.Invoke(null, new Exception("Href is not set"));
				// Not awaited: a missing Href is reported and the loop continues in the
				// background.
				DownloadNext(cancellationToken);
				return;
			}

			try
			{
				await GetAttachment(attachment, cancellationToken);
			}
			catch (Exception e)
			{
				// Cancellation stops the loop; any other error is reported for that case and the
				// next item proceeds. After CancelLoading, IsBusy is already cleared.
				if (e.IsCancelationType())
				{
					if (!cancellationToken.IsCancellationRequested)
						IsBusy = false;
				}
				else
				{
					_imageCompletedAction?.Invoke(attachment.CaseId, e);
					DownloadNext(cancellationToken);
				}
			}
		}


		/// <summary>
		///   Downloads the attachment image, resizes and blurs it according to the image type, stores it and activates the imageCompletedAction.
		/// </summary>
		/// <param name="attachment">Attachment model.</param>
		/// <returns>The attachment task.</returns>
		private async Task GetAttachment(AttachmentInfo attachment, CancellationToken cancellationToken)
		{
			HttpRequestExecutor httpRequestExecutor = new HttpRequestExecutor(null, _httpClient);
			MetadataServiceClient metadataClient = new MetadataServiceClient(httpRequestExecutor);
			byte[] imageByte;

			using (MemoryStream thumbnailStream = new MemoryStream())
			{
				await metadataClient.GetDataAsync(attachment.Href,
				                                  await UserManager.Instance.Token,
				                                  thumbnailStream,
				                                  (progress) => { },
				                                  cancellationToken);
				imageByte = thumbnailStream.ToArray();

				// Cancellation is checked after the download, so the bytes are fetched and then
				// thrown away. CancelLoading has cleared IsBusy.
				if (cancellationToken.IsCancellationRequested)
				{
					_imageCompletedAction?.Invoke(attachment.CaseId, new CanceledTaskException());
					return;
				}
			}

			if (await SkipImageIfInvalid(imageByte, attachment.CaseId, cancellationToken))
				return;

			byte[] coverThumbnail = await _imageConverters.Resize(imageByte, MaxImageDimension);

			if (await SkipImageIfInvalid(coverThumbnail, attachment.CaseId, cancellationToken))
				return;

			switch (_caseImageType)
			{
			case CaseImageType.Default:
				await _imageStorage.WriteImageAsync(coverThumbnail, attachment);
				break;
			case CaseImageType.CaseOverviewHalfBlurred:
				// int.MaxValue is passed as the blur limit argument exactly as it stands.
				coverThumbnail = await _imageConverters.BlurUpperHalf(coverThumbnail, int.MaxValue);
				if (await SkipImageIfInvalid(coverThumbnail, attachment.CaseId, cancellationToken))
					return;
				await _imageStorage.WriteCaseListImageAsync(coverThumbnail, attachment);
				break;
			case CaseImageType.CaseBackgroundFullBlurred:
				coverThumbnail = await _imageConverters.BlurAll(coverThumbnail, int.MaxValue);
				if (await SkipImageIfInvalid(coverThumbnail, attachment.CaseId, cancellationToken))
					return;
				await _imageStorage.WriteBlurredImageAsync(coverThumbnail, attachment);
				break;
			}

			if (cancellationToken.IsCancellationRequested)
			{
				_imageCompletedAction?.Invoke(attachment.CaseId, new CanceledTaskException());
				return;
			}
			
			_imageCompletedAction?.Invoke(attachment.CaseId, null);

			// Awaiting here chains each item's task onto the previous one, so a long queue builds
			// a deep await chain.
			await DownloadNext(cancellationToken);
		}
		
		/// <param name="image">Image byte[]</param>
		/// <returns>True if image is skipped and image queue is already in the process of downloading next</returns>
		private async Task<bool> SkipImageIfInvalid(byte[] image, string caseId, CancellationToken cancellationToken)
		{
			if (image == null || image.Length == 0)
			{
				_imageCompletedAction?.Invoke(caseId, new Exception("Image is empty."));
				await DownloadNext(cancellationToken);
				return true;
			}

			return false;
		}
	}
}
