// Stand-in for the back-end's client SDK: HTTP with the bearer token and Newtonsoft JSON.
// A failed call throws HttpRequestException whose Message is the response body (the server answers
// {"Message": "..."}) and whose Data["StatusCode"] is the status code; cancellation surfaces as
// OperationCanceledException/TaskCanceledException.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LanlaZa.Communicate.Http
{
    public class HttpRequestExecutor
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        readonly Uri _baseAddress;
        readonly HttpClient _httpClient;

        public HttpRequestExecutor(Uri baseAddress, HttpClient httpClient)
        {
            _baseAddress = baseAddress;
            _httpClient = httpClient;
        }

        internal Uri Resolve(string relative)
        {
            if (_baseAddress == null)
                throw new InvalidOperationException("No base address for " + relative);
            var text = _baseAddress.AbsoluteUri;
            return new Uri(new Uri(text.EndsWith("/") ? text : text + "/"), relative);
        }

        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, Uri uri, string token, HttpContent content,
            CancellationToken ct, HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead)
        {
            var request = new HttpRequestMessage(method, uri) { Content = content };
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await _httpClient.SendAsync(request, completion, ct).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return response;
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            response.Dispose();
            var e = new HttpRequestException(string.IsNullOrWhiteSpace(body)
                ? $"Response status code does not indicate success: {(int)response.StatusCode} ({response.ReasonPhrase})."
                : body);
            e.Data["StatusCode"] = (int)response.StatusCode;
            throw e;
        }

        internal async Task<string> GetStringAsync(Uri uri, string token, CancellationToken ct)
        {
            using (var response = await SendAsync(HttpMethod.Get, uri, token, null, ct).ConfigureAwait(false))
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        internal async Task<T> GetJsonAsync<T>(Uri uri, string token, CancellationToken ct) =>
            JsonConvert.DeserializeObject<T>(await GetStringAsync(uri, token, ct).ConfigureAwait(false), Json);

        internal async Task PostAsync(Uri uri, string token, HttpContent content, CancellationToken ct)
        {
            using (await SendAsync(HttpMethod.Post, uri, token, content, ct).ConfigureAwait(false)) { }
        }

        internal static HttpContent JsonContent(object value) =>
            new StringContent(JsonConvert.SerializeObject(value, Json), System.Text.Encoding.UTF8, "application/json");

        internal async Task DownloadAsync(Uri uri, string token, Stream target, Action<float> progress, CancellationToken ct)
        {
            using (var response = await SendAsync(HttpMethod.Get, uri, token, null, ct, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                var length = response.Content.Headers.ContentLength ?? 0;
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                    done += read;
                    if (length > 0)
                        progress?.Invoke(Math.Min(1f, done / (float)length));
                }
                if (length <= 0)
                    progress?.Invoke(1f);
            }
        }
    }
}
