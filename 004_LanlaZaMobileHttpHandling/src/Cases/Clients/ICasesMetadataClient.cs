/*
 * Declares collection-level reads: cases updated after a given time, with a cancellation source,
 * and the full case list, both fetched from a URI using a token.
 */
using LanlaZa.Communicate.MetadataService.Dto;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LanlaZa.Mobile.HttpHandling.Cases.Clients
{
    public interface ICasesMetadataClient
    {
        Task<IEnumerable<UpdatedCase>> GetUpdatedCasesAsync(Uri absolutePath,
            string token, DateTime latest, CancellationTokenSource cancellationSource);
        Task<IEnumerable<Case>> GetCasesAsync(Uri absolutePath, string token);
    }
}
