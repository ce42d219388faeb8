/*
 * Fetches single-case metadata from the metadata service: one case, a generic DTO, the update list
 * for one local case, a case increment, a full comment, and the newest case in a listing. Every
 * method wraps the one HttpClient held by the instance in a fresh HttpRequestExecutor and
 * MetadataServiceClient, so connections are shared across calls while the clients are not. Where
 * the service call takes no address of its own, the address goes to the executor's first argument;
 * otherwise null is passed there. A null CancellationTokenSource becomes CancellationToken.None,
 * so such calls cannot be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanlaZa.Communicate.Http;
using LanlaZa.Communicate.MetadataService.Client;
using LanlaZa.Communicate.MetadataService.Dto;

namespace LanlaZa.Mobile.HttpHandling.Cases.Clients
{
    public class CaseMetadataClient : ICaseMetadataClient
    {
        /// <summary>
        /// Created once per instance and reused by every method. Only the finalizer below disposes
        /// it.
        /// </summary>
        private readonly HttpClient _httpClient = HttpClientFactory.CreateDefaultHttpClient(90);

        ~ CaseMetadataClient() => _httpClient?.Dispose();

        public async Task<Case> GetCaseAsync(Uri absolutePath, string token, CancellationTokenSource cancellationSource = null)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(null, _httpClient));

            return await client.GetCaseAsync(token, absolutePath, cancellationSource?.Token ?? CancellationToken.None);
        }

        public async Task<T> GetDtoAsync<T>(string token, Uri absolutePath, CancellationTokenSource cancellationSource = null)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(null, _httpClient));

            return await client.GetAsync<T>(token, absolutePath, cancellationSource?.Token ?? CancellationToken.None);
        }

        public async Task<IEnumerable<UpdatedCase>> GetUpdatesForCaseAsync(Managers.Models.Case.Case caseToUpdate, string token, CancellationTokenSource cancellationSource = null)
        {
            // GetUpdatedCasesAsync takes no address, so the case's Href is given to the executor.
            // The time window runs from the case's UpdatedServerTime to the current UTC time.
            var client = new MetadataServiceClient(new HttpRequestExecutor(caseToUpdate.Href, _httpClient));

            var updatedCases = await client.GetUpdatedCasesAsync(token, caseToUpdate.UpdatedServerTime, DateTime.UtcNow, cancellationSource?.Token ?? CancellationToken.None);

            // Keeps only updates whose CaseId text exactly equals the case Id and sorts them by
            // ascending Version. For example, Id "42" with updates (42,v3), (17,v1), (42,v2)
            // yields (42,v2), (42,v3). The query is deferred until the result is enumerated.
            return updatedCases.Where(uCase => uCase.CaseId.ToString() == caseToUpdate.Id)
                .OrderBy(c => c.Version);
        }

        public async Task<CaseIncrement> GetCaseIncrementAsync(string token, UpdatedCase updatedCase, CancellationTokenSource cancellationSource = null)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(null, _httpClient));

            return await client.GetCaseIncrementAsync(token, updatedCase, cancellationSource?.Token ?? CancellationToken.None);
        }

        public async Task<string> GetFullCommentAsync(string token, Uri absolutePath, CancellationTokenSource cancellationSource = null)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(null, _httpClient));

            return await client.GetFullCommentAsync(token, absolutePath, cancellationSource?.Token ?? CancellationToken.None);
        }

        public async Task<Case> GetNewestCaseAsync(Uri absolutePath, string token, CancellationTokenSource cancellationSource = null)
        {
            var client = new MetadataServiceClient(new HttpRequestExecutor(absolutePath, _httpClient));

            var casesResponse = await client.GetCasesAsync(token, cancellationSource?.Token ?? CancellationToken.None, 0);

            // Picks the case with the latest UpdatedOn. Ties keep the service's order, because
            // OrderByDescending is stable, and an empty list gives the default value.
            return casesResponse.Cases.OrderByDescending(c => c.UpdatedOn).FirstOrDefault();
        }
    }
}
