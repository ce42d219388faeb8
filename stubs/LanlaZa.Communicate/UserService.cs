// Stand-in for the back-end's client SDK: the user service (user, data services, registration, push
// subscriptions). Its calls block, as the app expects (callers run them on the thread pool).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using LanlaZa.Communicate.Http;

namespace LanlaZa.Communicate.UserService.Dto
{
    public class Region { public Guid Id { get; set; } }

    public class User
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public Region Region { get; set; }
        public List<string> Roles { get; set; }
    }

    /// <summary>A region's case API: RegionId is a GUID as text, Uri the absolute root.</summary>
    public class DataService { public string RegionId { get; set; } public string Uri { get; set; } }
}

namespace LanlaZa.Communicate.UserService.Client
{
    public class ApiServerClient
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };

        internal readonly HttpRequestExecutor Executor;

        public ApiServerClient(Uri baseUri) => Executor = new HttpRequestExecutor(baseUri, Client);
    }

    public class UserApiClient
    {
        readonly HttpRequestExecutor _executor;

        public UserApiClient(ApiServerClient server) => _executor = server.Executor;

        public Dto.User GetUser(string accessToken) =>
            _executor.GetJsonAsync<Dto.User>(_executor.Resolve(Routes.Me), accessToken, CancellationToken.None).GetAwaiter().GetResult();

        public List<Dto.DataService> GetDataServices(string accessToken) =>
            _executor.GetJsonAsync<List<Dto.DataService>>(_executor.Resolve(Routes.DataServices), accessToken, CancellationToken.None)
                .GetAwaiter().GetResult();

        public void UserSubscription(string accessToken, string recipientEndpoint, string userId) =>
            Post(Routes.Subscriptions, accessToken, new { recipientEndpoint, userId });

        public void ThirdPartyPairing(string accessToken, string thirdPartyToken, string thirdPartyId) =>
            Post(Routes.Pairings, accessToken, new { thirdPartyToken, thirdPartyId });

        public void RegisterUser(string email, string password, string pin) =>
            Post(Routes.Register, null, new { email, password, pin });

        void Post(string route, string token, object body) =>
            _executor.PostAsync(_executor.Resolve(route), token, HttpRequestExecutor.JsonContent(body), CancellationToken.None)
                .GetAwaiter().GetResult();
    }
}
