/*
 * Creates a design-studio case on the server for a patient, sending local image files as
 * attachments. The endpoint is chosen on each call from the current user's region. Requests go
 * through one HttpClient that the handler holds for its whole lifetime. Each attachment file is
 * opened as a read stream, all streams are passed to the metadata client in a single call, and
 * every stream that was opened is disposed afterward. Disposing the handler, directly or from the
 * finalizer, releases the HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.User;
using dto = LanlaZa.Communicate.MetadataService.Dto;
using mobile = LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.HttpHandling.Cases
{
    public class CaseCreationHandler : IDisposable
    {
        HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient(180);

        Uri CaseUri
        {
            get
            {
                var userRegionId = UserManager.Instance.User.RegionId;
                // Uses the first endpoint whose RegionId matches the user's region. If none match,
                // it falls back to the first configured endpoint, and First throws
                // InvalidOperationException when the list is empty.
                return new Uri((UserSettingsManager.Instance.CaseApiEndPoints.Where(service => service.RegionId == userRegionId)
                        .FirstOrDefault() ?? UserSettingsManager.Instance.CaseApiEndPoints.First()).Uri, UriKind.Absolute);
            }
        }

        public async Task CreateSmileDesignCase(string firstName, string lastName, string token,
            List<Uri> attachments)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(CaseUri, _httpClient));
            var newCase = new dto.Create.Case { PatientFirstName = firstName, PatientLastName = lastName };
            // Slots are filled in order, so if opening a file throws, the remaining slots stay
            // null; the null-conditional in the finally block skips them.
            var attachmentsDto = new dto.Create.Attachment[attachments.Count];
            try
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    // We need to wait until we upload the case before we release the streams used to read, slightly ugly.
                    var stream = new FileStream(attachments[i].LocalPath, FileMode.Open, FileAccess.Read);
                    stream.Seek(0, SeekOrigin.Begin);
                    // Every attachment is sent under the same file name, whatever its source path.
                    var attachment = new dto.Create.Attachment { FileName = "smile_design.jpg", Content = stream };
                    attachmentsDto[i] = attachment;
                }

                await client.CreateCaseAsync(token, newCase, LanlaZa.Communicate.MetadataService.Client.CaseType.DesignStudioCase, attachmentsDto);
            }
            finally
            {
                // Runs whether the upload succeeds or throws, or a file fails to open, so no file
                // handle stays open after the call.
                foreach (var attachment in attachmentsDto)
                {
                    attachment?.Content.Dispose();
                }
            }
        }

        #region IDisposable

        ~CaseCreationHandler()
        {
            Dispose();
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
            // Nulling the field makes a second Dispose call, such as the one from the finalizer, a
            // no-op.
            _httpClient = null;
        }

        #endregion
    }
}
