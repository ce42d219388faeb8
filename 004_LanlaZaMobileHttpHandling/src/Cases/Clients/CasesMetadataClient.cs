/*
 * Reads case listings from the metadata service at a given address: either all cases, or the cases
 * updated between a given time and now. Both methods build a new MetadataServiceClient over the
 * single HttpClient owned by the instance, which the finalizer disposes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Communicate.MetadataService.Dto;

namespace LanlaZa.Mobile.HttpHandling.Cases.Clients
{
    public class CasesMetadataClient : ICasesMetadataClient
    {
        private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient(90);

        ~ CasesMetadataClient() => _httpClient?.Dispose();

        public async Task<IEnumerable<UpdatedCase>> GetUpdatedCasesAsync(Uri absolutePath, string token,
            DateTime latest, CancellationTokenSource cancellationSource)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(absolutePath, _httpClient));

            // The source is dereferenced directly, unlike in CaseMetadataClient, so callers must
            // pass a non-null CancellationTokenSource here.
            return await client.GetUpdatedCasesAsync(token, latest, DateTime.UtcNow, cancellationSource.Token);
        }

        public async Task<IEnumerable<Case>> GetCasesAsync(Uri absolutePath, string token)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(absolutePath, _httpClient));

            var response = await client.GetCasesAsync(token, 0);

            return response.Cases;
        }
    }
}
