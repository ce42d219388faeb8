/*
 * Downloads a case's model files one after another, each into a temporary file that is then handed
 * to the case manager, and reports overall progress as a fraction across all models. The outer
 * class fetches the user token, tracks InProgress and reports 0 up front. Its private nested
 * handler owns the HttpClient, walks a queue of models, and brackets the whole batch with one
 * network-activity increment and decrement. A failing or cancelled model stops the batch, so later
 * models are not fetched.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Endpoints;
using System.IO;
using System.Collections.Generic;
using LanlaZa.Mobile.Managers.Handlers;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.HttpHandling.Models
{
	public class ModelDownloadHandler : IDisposable
	{
		private readonly ModelDownloadRequestHandler _modelDownloadHandler = new ModelDownloadRequestHandler();

		public bool InProgress { get; private set; }
		public async Task DownloadModels(string caseId, IReadOnlyCollection<ModelInfo> modelsToDownload, Action<float> progressBlock, CancellationToken cancellationToken, INetworkActivity networkActivity = null)
		{
			// Zero is reported before any check, even when the list is empty.
			progressBlock.Invoke(0);
			
			try
			{
				InProgress = true;

				// An empty list skips the token request and any network activity.
				if (modelsToDownload.Count > 0)
				{
					await _modelDownloadHandler.DownloadModels(await UserManager.Instance.Token, modelsToDownload, caseId, progressBlock, cancellationToken, networkActivity);
				}
			}
			finally
			{
				InProgress = false;
			}
		}

		#region IDisposable
		/// <summary>
		/// Disposes the HttpClient shared by all downloads of this instance.
		/// </summary>
		public void Dispose()
		{
			_modelDownloadHandler.Dispose();
		}
		#endregion

		#region ModelDownloadRequestHandler
		private class ModelDownloadRequestHandler : IDisposable
		{
			private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient();

			public async Task DownloadModels(string accessToken, IReadOnlyCollection<ModelInfo> modelInfoList, string caseId, Action<float> progressBlock, CancellationToken cancellationToken, INetworkActivity networkActivity = null)
			{
				Queue<ModelInfo> downloadQueue = new Queue<ModelInfo>(modelInfoList);
				
				// Maps one file's progress onto the batch: with 4 models, while the second
				// downloads the queue holds 2, so value = (4 - 3) / 4 + 0.25 × progress, giving
				// 0.375 halfway through. It throws from inside the download's progress report once
				// cancellation is requested.
				void ProgressAction(float progress)
				{
					//One download progress complete * index of ongoing is progress to 100%
					cancellationToken.ThrowIfCancellationRequested();
					float value = (modelInfoList.Count - (downloadQueue.Count + 1)) / (float)modelInfoList.Count + (1 / (float)modelInfoList.Count) * progress;
					progressBlock.Invoke(value);
				}
				
				try
				{
					// One increment covers the whole batch, and finally balances it even when a
					// download throws.
					networkActivity?.Increment();
                    while (downloadQueue.Count > 0)
					{
						var modelToDownload = downloadQueue.Dequeue();
						await DownloadModel(modelToDownload, ProgressAction, cancellationToken, accessToken, caseId);
					}
				}
				finally
				{
					networkActivity?.Decrement();
				}
			}

			public void Dispose()
			{
				_httpClient.Dispose();
			}

			private async Task DownloadModel(ModelInfo model, Action<float> progressBlock, CancellationToken cancellationToken, string accessToken, string caseId)
			{
				string tempFileLocation = Paths.GenerateTempFileLocation();

				// Checked before the temp file is created, so a cancelled download leaves none.
				cancellationToken.ThrowIfCancellationRequested();

				using (FileStream fileStream = File.Create(tempFileLocation))
				{
					// Requests go through an executor built on the case's Href, while the model's
					// own resource URI is passed to GetDataAsync.
					HttpRequestExecutor httpRequestExecutor = new HttpRequestExecutor(CaseManager.Instance.OrderWithID(caseId).Href, _httpClient);
					MetadataServiceClient metadataServiceClient = new MetadataServiceClient(httpRequestExecutor);

					try
					{
						Uri resourceUri = new Uri(model.ModelResource.Href);
						await metadataServiceClient.GetDataAsync(resourceUri, accessToken, fileStream, progressBlock, cancellationToken);
					}
					catch (Exception)
					{
						File.Delete(tempFileLocation);
						throw;
					}
				}

				// Checked after the stream is closed so a cancelled download is never attached to
				// the case, and its temp file is deleted.
				if (cancellationToken.IsCancellationRequested)
				{
					File.Delete(tempFileLocation);
					cancellationToken.ThrowIfCancellationRequested();
				}

				try
				{
					// On success the temp file is left for AddResourceToCase, which receives its
					// path and the target file name; if that call throws, the file is deleted
					// here.
					CaseManager.Instance.AddResourceToCase(tempFileLocation, model.ModelResource.Filename, caseId);
				}
				catch (Exception)
				{
					File.Delete(tempFileLocation);
					throw;
				}
			}
		}
		#endregion
	}
}
